/*
 * Parses a stage's extra settings into a StageExtensionDef from a string of name=value pairs
 * joined by '&'. StageExtension.Create then turns a definition into the runtime object, loading
 * the post-effect material when a key is given. Stage reads text window visibility through the
 * extension.
 */
using UnityEngine;
using System;

namespace ADV.Stage
{
	public class StageExtensionDef
	{
		string _postEffectMaterialKey;
		bool _textWindowHidden;

		StageExtensionDef(string postEffectMaterialKey, bool textWindowHidden)
		{
			_postEffectMaterialKey = postEffectMaterialKey;
			_textWindowHidden = textWindowHidden;
		}

		public string postEffectMaterialKey { get { return _postEffectMaterialKey; } }
		public bool textWindowHidden { get { return _textWindowHidden; } }

		public static StageExtensionDef Create(string prms)
		{
			if(string.IsNullOrEmpty(prms))
			{
				Debug.LogError("prmsが空");
				return null;
			}

			var isSucceeded = true;

			string postEffectMaterialKey = null;

			var textWindowHidden = false;

			var paramPairs = prms.Split('&');
			foreach(var paramPair in paramPairs)
			{
				// A pair fails when it has no '=', starts with one (empty name) or ends with one
				// (empty value); for example, "=x" and "textWindowHidden=" both fail.
				var eqPos = paramPair.IndexOf('=');
				if(eqPos <= 0 || eqPos == paramPair.Length-1)
				{
					isSucceeded = false;
					Debug.LogErrorFormat("引数 {0} にイコールがない、または位置が不当", paramPair);
					continue;
				}

				var paramName = paramPair.Substring(0, eqPos);
				var paramVal = paramPair.Substring(eqPos+1);

				// When a name repeats, the later value wins.
				switch(paramName)
				{
				case "postEffectMaterial":
					postEffectMaterialKey = paramVal;
					break;

				case "textWindowHidden":
					{
						bool result;
						// A value that bool.TryParse rejects is skipped without failing, leaving
						// false or the earlier value.
						if(bool.TryParse(paramVal, out result))
						{
							textWindowHidden = result;
						}
					}
					break;

				default:
					{
						isSucceeded = false;
						Debug.LogErrorFormat("パラメタ名 {0} には未対応\n{1}", paramName, paramPair);
					}
					break;
				}
			}

			// Any bad pair or unknown name rejects the whole string even if other pairs were
			// valid; for example, "postEffectMaterial=a&size=2" returns null.
			if(!isSucceeded)
			{
				return null;
			}

			return new StageExtensionDef(postEffectMaterialKey, textWindowHidden);
		}
	}

	public class StageExtension
	{
		StageExtensionDef _def;

		Material _postEffectMaterial;

		StageExtension(StageExtensionDef def, Material postEffectMaterial)
		{
			_def = def;

			_postEffectMaterial = postEffectMaterial;
		}

		public Material postEffectMaterial { get { return _postEffectMaterial; } }
		public bool textWindowHidden { get { return _def.textWindowHidden; } }

		public static StageExtension Create(StageExtensionDef def)
		{
			// A null definition, such as one from a rejected parse, yields no extension.
			if(def == null) { return null; }

			Material postEffectMaterial = null;
			var key = def.postEffectMaterialKey;
			if(key != null)
			{
				// Loaded only when a key was given, from the settings' PostEffectMaterial
				// resources.
				postEffectMaterial = (Material)Settings.settings.PrepareResource("PostEffectMaterial", key);
			}

			return new StageExtension(def, postEffectMaterial);
		}
	}
}
