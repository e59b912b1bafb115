/*
 * Edits one character's preferences. A toggle group picks the character, whose preferences are
 * looked up in the game settings by the button's object name. Each change of the selected
 * preferences refreshes the icon, the two text colour swatches and the voice and text-colour
 * setters. Text colours are edited through the shared colour picker; its result is written back
 * into the preferences and reported to the system stage.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.U2D;
using VELVEREN.Display;
using VELVEREN.UnityEngine.UI;
using ADV.Data;
using ADV.Stage;
using ADV.Util;

namespace ADV.Controller {
	[System.Serializable]
	public class CharacterSettingController : MonoBehaviour {
		[SerializeField]
		private Image _chrImage;
		[SerializeField]
		private Image _normalTextColorImage;
		[SerializeField]
		private Image _alreadyReadTextColorImage;
		[SerializeField]
		private ValueSetter _textColorCommonValueSetter;
		[SerializeField]
		private ValueSetter _voiceEnabledSetter;
		[SerializeField]
		private ValueSetter _voiceVolumeSetter;
		[SerializeField]
		private ColorPickerController _colorPickerController;
		[SerializeField]
		private ButtonToggleGroup _chrChangeToggleGroup;
		[SerializeField]
		private SpriteAtlas _icons;

		private SystemStage _sysStg;

		private ChrPrefs _chrPrefs;
		private string _colorChangingKey; // 色を変更中なら、その変更作業中のキーを保持
		/// <summary>
		/// Static, so the chosen character is shared across instances and is re-selected by Init.
		/// </summary>
		private static int _selectedChrIndex = 0;

		public void Init(SystemStage systemStage) {
			_sysStg = systemStage;
			_chrChangeToggleGroup.Init();
			_chrChangeToggleGroup.pushed += ChrChangeButttonPushed;
			_chrChangeToggleGroup.PushButtonAtIndex(_selectedChrIndex);
		}

		private void ChrChangeButttonPushed(ButtonToggleGroup group, int index, Button button) {
			_selectedChrIndex = index;
			// The pushed button's GameObject name is used as the character id.
			this.chrPrefs = Settings.settings.gamePreferences.GetCharPrefsWithId(button.gameObject.name);
		}

		public ChrPrefs chrPrefs {
			get {
				return this._chrPrefs;
			}
			set {
				// Assigning the same object does nothing; TellValuesChanged refreshes the view for
				// unchanged preferences.
				if (value == this._chrPrefs) {
					return;
				}
				this._chrPrefs = value;
				ChrPrefsChanged(this._chrPrefs);
			}
		}

		public void TellValuesChanged() {
			var prefs = this._chrPrefs;
			if (prefs != null) {
				this.ChrPrefsChanged(prefs);
			}
		}

		/// <summary>
		/// Without preferences the icon is cleared, the colour images keep their colours and the three
		/// setters show the defaults.
		/// </summary>
		protected virtual void ChrPrefsChanged(ChrPrefs chrPrefs) {
			// The icon sprite name is "sysicon_" followed by the character id.
			this._chrImage.sprite = chrPrefs != null ? _icons.GetSprite("sysicon_" + chrPrefs.id) : null;
			this._voiceEnabledSetter.ResetTargetPreferences();
			this._voiceVolumeSetter.ResetTargetPreferences();
            this._textColorCommonValueSetter.ResetTargetPreferences();

			bool ve;
			float vv;
			bool tc;
			if (chrPrefs != null) {
				ve = chrPrefs.isVoiceEnabled;
				vv = chrPrefs.voiceVolume;
				tc = chrPrefs.isTextColorCommon;
				// Stored colours are ARGB32 integers and are converted to Unity colours for the
				// swatches.
				this._normalTextColorImage.color = ColorTool.ConvertARGB32ToColor(chrPrefs.textColor);
				this._alreadyReadTextColorImage.color = ColorTool.ConvertARGB32ToColor(chrPrefs.alreadyReadTextColor);
			}
			else {
				ve = true;
				vv = 0.5f;
				tc = false;
			}
			
			this._voiceEnabledSetter.SetBoolValue(ve);
			this._voiceVolumeSetter.SetFloatValue(vv);
			this._textColorCommonValueSetter.SetBoolValue(tc);
		}

		public void StartChangeTextColor(string key) {
			Image image;
			switch (key) {
				case "TextColor":
					image = this._normalTextColorImage;
					break;
				case "AlreadyReadTextColor":
					image = this._alreadyReadTextColorImage;
					break;
				// An unknown key returns before anything is stored, so no picker is opened.
				default: return;
			}
			// The key is remembered so FinishChangeColor knows which preference and swatch to
			// update.
			this._colorChangingKey = key;
			this._colorPickerController.color = image.color;
			this._colorPickerController.StartColorPick(FinishChangeColor);
		}

		private bool FinishChangeColor(ColorPickerController ctrl, bool decide) {
			if (decide) {
				Image image;
				switch (this._colorChangingKey) {
					case "TextColor":
						image = this._normalTextColorImage;
						break;
					case "AlreadyReadTextColor":
						image = this._alreadyReadTextColorImage;
						break;
					default: return false;
				}
				var newColor = ctrl.argb32;
				// The stored value is read with the new colour as its default, so a key missing
				// from the preferences compares equal and nothing is written. Only a real change
				// is saved, recolours the swatch and notifies the system stage. _chrPrefs must be
				// set here.
				if (newColor != this._chrPrefs.GetUIntValue(this._colorChangingKey, newColor)) {
					this._chrPrefs.SetUIntValue(this._colorChangingKey, newColor);
					image.color = ctrl.color;
					this._sysStg.TellChanged();
				}
			}
			SetColorPickerHidden(true);
			// Returning false makes FinishColorPick drop this callback and hide the picker.
			return false;
		}

		private void SetColorPickerHidden(bool hidden) {
			this._colorPickerController.isHidden = hidden;
		}
	}
}
