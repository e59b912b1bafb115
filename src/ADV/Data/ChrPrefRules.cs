/*
 * Declares the per-character preference keys and their value types. It also implements the value
 * converter hooks; ChrPrefs installs one instance as both its rules and its converter. Every hook
 * accepts its value as given, except the float one, which clamps the voice volume.
 */
using System;
using VELVEREN.Data.Pref;
using UnityEngine;

namespace ADV.Data
{
	/// <summary>
	/// 個別キャラクタのコンフィグ情報のための拡張
	/// </summary>
	public class ChrPrefRules : PreferenceRules, Preferences.IValueConverter
	{
		/// <summary>
		/// キャラクタのid
		/// </summary>
		public const string KEY_ID = "ID";
		/// <summary>
		/// このキャラの台詞でボイスを再生するか？
		/// </summary>
		public const string KEY_VOICE_ENABLED = "VoiceEnabled";
		/// <summary>
		/// このキャラの台詞のボイスの音量
		/// </summary>
		public const string KEY_VOICE_VOLUME = "VoiceVolume";
		/// <summary>
		/// このキャラの台詞テキストの色を共通色にするか？
		/// </summary>
		public const string KEY_TEXT_COLOR_COMMON = "TextColorCommon";
		/// <summary>
		/// このキャラの台詞テキストの色
		/// </summary>
		public const string KEY_TEXT_COLOR = "TextColor";
		/// <summary>
		/// このキャラが既読の台詞テキストの色
		/// </summary>
		public const string KEY_ALREADY_READ_TEXT_COLOR = "AlreadyReadTextColor";

		public ChrPrefRules() : base()
		{
			// The id is a string, the voice and common-color switches are bools, the volume is a
			// float, and both text colors are unsigned ints.
			CreateValue(PreferencesBase.PrefValueType.String, KEY_ID);
			CreateValues(PreferencesBase.PrefValueType.Bool, KEY_VOICE_ENABLED, KEY_TEXT_COLOR_COMMON);
			CreateValue(PreferencesBase.PrefValueType.Float, KEY_VOICE_VOLUME);
			CreateValues(PreferencesBase.PrefValueType.UInt, KEY_TEXT_COLOR, KEY_ALREADY_READ_TEXT_COLOR);
		}

		#region implement Preferences.IValueConvertor
		/// <summary>
		/// Returning true with the value untouched accepts it as given.
		/// </summary>
		public virtual bool ConvertBoolValue(Preferences prefs, int descriptor, ref bool value)
		{
			return true;
		}
		public virtual bool ConvertFloatValue(Preferences prefs, int descriptor, ref float value)
		{
			// The descriptor is mapped back to its key so only VoiceVolume is clamped: 1.5 becomes
			// 1 and -0.2 becomes 0, while other float keys pass through.
			var key = prefs.GetKeyWithDescriptor(descriptor);
			if(key == KEY_VOICE_VOLUME)
			{
				value = Mathf.Clamp(value, 0f, 1f);
			}
			return true;
		}
		public virtual bool ConvertIntValue(Preferences prefs, int descriptor, ref int value)
		{
			return true;
		}
		public virtual bool ConvertUIntValue(Preferences prefs, int descriptor, ref uint value)
		{
			return true;
		}
		public virtual bool ConvertStringValue(Preferences prefs, int descriptor, ref string value)
		{
			return true;
		}
		#endregion
	}
}
