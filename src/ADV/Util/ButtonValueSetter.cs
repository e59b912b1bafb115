/*
 * Binds a Button or Toggle on the same GameObject to the preference described by the ValueSetter
 * base: a click, or a toggle switching on, calls SetValue, and toggles start and reset in the
 * state that matches the stored preference.
 */
using UnityEngine.UI;
using VELVEREN.Data.Pref;

namespace ADV.Util
{
	public class ButtonValueSetter : ValueSetter
	{
		private Button _button;
		private Toggle _toggle;

		protected override bool Init()
		{
			if (!base.Init()) {
				return false;
			}

			_button = GetComponent<Button>();
			_toggle = GetComponent<Toggle>();
			// Init fails, and adds no listener, when neither component exists or the value
			// descriptor is invalid.
			if (_button == null && _toggle == null) {
				return false;
			}

			if (!IsPrefsValueTypeDescriptorValueValid()) {
				return false;
			}

			if (_button != null) {
				_button.onClick.AddListener(ButtonClicked);
			}

			if (_toggle != null) {
				_toggle.onValueChanged.AddListener(ToggleChanged);
				IPreferences pref = GetTargetPreferences(true);
				if (pref != null) {
					// 内部で制御する
					innerControl = true;
					// The listener is already attached, so setting isOn here fires ToggleChanged,
					// and innerControl is raised around it. Bool toggles turn on when the stored
					// flag is true, enum toggles when the stored enum name equals this setter's
					// value.
					switch (valueType)
					{
						case PreferencesBase.PrefValueType.Bool:
							{
								if (pref.GetBoolValue(key, false))
								{
									_toggle.isOn = true;
								}
								break;
							}
						case PreferencesBase.PrefValueType.Enum:
							{
								if (pref.GetEnumValue(key).ToString() == value)
								{
									_toggle.isOn = true;
								}
								break;
							}
					}
					innerControl = false;
				}
			}

			return true;
		}

		private void ButtonClicked()
		{
			SetValue();
		}

		private void ToggleChanged(bool value)
		{
			// Switching off never writes, so in a group only the toggle that turns on sets its
			// value.
			if (!value) return;

			SetValue();
		}

		protected override void DoResetValue()
		{
			if (_toggle != null) {
				// Only enum toggles are resynced here; bool toggles keep their state.
				if (valueType == PreferencesBase.PrefValueType.Enum)
				{
					IPreferences pref = GetTargetPreferences(true);
					if (pref != null)
					{
						_toggle.isOn = pref.GetEnumValue(key).ToString() == value;
					}
				}
			}
		}
	}
}
