/*
 * Maps a file extension, given without a leading dot, to a Unity AudioType, case-insensitively
 * through ToLower; null, unlisted extensions, and aac or alac all yield AudioType.UNKNOWN.
 */
using System;

using UnityEngine;

namespace VELVEREN.UnityEngine {
	public static class AudioTypeTool {
		
		public static AudioType GetAudioTypeWithExtension(string ext){
			if(ext == null){
				return AudioType.UNKNOWN;
			}
			switch(ext.ToLower()){
			case "aif":
			case "aiff":
				return AudioType.AIFF;
			case "it":
				return AudioType.IT;
			case "mod":
				return AudioType.MOD;
			case "mp3":
			case "mp1":
			case "mp2":
				return AudioType.MPEG;
			case "ogg":
				return AudioType.OGGVORBIS;
			case "s3m":
				return AudioType.S3M;
			case "wav":
				return AudioType.WAV;
			case "xm":
				return AudioType.XM;
			case "xma":
				return AudioType.XMA;
			case "vag":
				return AudioType.VAG;
			// Listed on their own, yet they return UNKNOWN just as the default does.
			case "aac":
			case "alac":
				return AudioType.UNKNOWN;
			default:
				return AudioType.UNKNOWN;
			}
		}
	}
}
