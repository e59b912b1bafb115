/*
 * Wraps UnityEngine.JsonUtility so that every exception is swallowed. Reads return default(T) or
 * null, FromJsonOverwrite reports success as a bool, and writes return null. A caller therefore
 * cannot tell a failed parse from one that really produced default or null.
 */
using System;
using UnityEngine;

namespace VELVEREN.UnityEngine {
	public static class JsonUtilityTool {
		public static T FromJson<T>(string json){
			try{
				return JsonUtility.FromJson<T>(json);
			}catch(Exception){
				return default(T);
			}
		}

		public static object FromJson(string json, Type type){
			try{
				return JsonUtility.FromJson(json, type);
			}catch(Exception){
				return null;
			}
		}

		public static bool FromJsonOverwrite(string json, object objectToOverwrite){
			try{
				JsonUtility.FromJsonOverwrite(json, objectToOverwrite);
				return true;
			}catch(Exception){
				return false;
			}
		}

		public static string ToJson(object obj){
			try{
				return JsonUtility.ToJson(obj);
			}catch(Exception){
				return null;
			}
		}

		public static string ToJson(object obj, bool prettyPrint){
			try{
				return JsonUtility.ToJson(obj, prettyPrint);
			}catch(Exception){
				return null;
			}
		}
	}
}
