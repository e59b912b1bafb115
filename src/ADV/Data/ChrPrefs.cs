/*
 * Holds one character's preference values on top of Preferences, typed by a ChrPrefRules instance
 * that also serves as the value converter. CreateChrPrefs checks its inputs and builds an instance
 * with defaults and the given id. Backup copies the current values into a new instance, and
 * Restore copies such a snapshot back into this one.
 */
using VELVEREN.Data.Pref;
using UnityEngine;

namespace ADV.Data
{
	/// <summary>
	/// キャライメージの設定を行う機能を提供します
	/// </summary>
	public class ChrPrefs : Preferences
	{
		protected ChrPrefs(ChrPrefRules rules_, string id_)
		{
			// The same rules object supplies both the key types and the conversion hooks.
			base.rules =  rules_;
			base.valueConverter = rules_;
			// デフォルト値
			SetBoolValue(ChrPrefRules.KEY_VOICE_ENABLED, true);
			SetStringValue(ChrPrefRules.KEY_ID, id_);
			SetFloatValue(ChrPrefRules.KEY_VOICE_VOLUME, 1);
			SetBoolValue(ChrPrefRules.KEY_TEXT_COLOR_COMMON, false);
			SetUIntValue(ChrPrefRules.KEY_TEXT_COLOR, 0xffffffff);
			SetUIntValue(ChrPrefRules.KEY_ALREADY_READ_TEXT_COLOR, 0xffffff00);
		}

		protected ChrPrefs(ChrPrefs dst)
		{
			// The copy shares the source's rules object, while SetValuesFrom copies the values
			// themselves.
			base.rules = dst.rules;
			SetValuesFrom(dst);
		}

		public virtual ChrPrefs Backup()
		{
			return new ChrPrefs(this);
		}

		/// <summary>
		/// Backupで取得したインスタンスを使って値をリストアさせます
		/// </summary>
		public virtual void Restore(ChrPrefs dst)
		{
			// A null snapshot leaves the values as they are.
			if(dst == null)
				return;
			SetValuesFrom(dst);
		}

		/// <summary>
		/// キャラクタのid
		/// </summary>
		public string id
		{
			get{return GetStringValue(ChrPrefRules.KEY_ID);}
		}
		/// <summary>
		/// ボイスを有効化するか
		/// </summary>
		public bool isVoiceEnabled
		{
			get{
				return GetBoolValue(ChrPrefRules.KEY_VOICE_ENABLED);
			}
		}
		/// <summary>
		/// キャライメージのテキストの色をtextColorで決まる色に一元化するか
		/// </summary>
		public bool isTextColorCommon
		{
			get{
				return GetBoolValue(ChrPrefRules.KEY_TEXT_COLOR_COMMON);
			}
		}
		/// <summary>
		/// ボイスの音量
		/// </summary>
		public float voiceVolume
		{
			get{
				return GetFloatValue(ChrPrefRules.KEY_VOICE_VOLUME);
			}
		}
		/// <summary>
		/// キャライメージのテキストの色
		/// </summary>
		public uint textColor
		{
			get{
				return GetUIntValue(ChrPrefRules.KEY_TEXT_COLOR);
			}
			set{
				SetUIntValue(ChrPrefRules.KEY_TEXT_COLOR, value);
			}
		}
		/// <summary>
		/// 読んだ台詞テキストの色
		/// </summary>
		public uint alreadyReadTextColor
		{
			get{
				return GetUIntValue(ChrPrefRules.KEY_ALREADY_READ_TEXT_COLOR);
			}
			set{
				SetUIntValue(ChrPrefRules.KEY_ALREADY_READ_TEXT_COLOR, value);
			}
		}

		#region override Preferences
		public override PreferenceRules rules
		{
			get{return base.rules;}
			// Assignments through this property are ignored, so the rules set through base.rules
			// in a constructor stay fixed for the instance's life.
			set{}
		}
		#endregion

		public static ChrPrefs CreateChrPrefs(ChrPrefRules rules, string id)
		{
			// Both rules and a non-empty id are required; otherwise it logs an error and returns
			// null.
			if(rules == null || string.IsNullOrEmpty(id))
			{
				Debug.LogError("rulesがnull、またはidが空");
				return null;
			}
			return new ChrPrefs(rules, id);
		}
	}
}
