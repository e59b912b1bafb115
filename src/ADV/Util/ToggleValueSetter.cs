/*
 * Binds a UI Toggle to a bool preference, optionally inverted. The value string, parsed as a bool,
 * sets _negative, and every read and write is XORed with it.
 */
using UnityEngine;
using UnityEngine.UI;
using VELVEREN.Data.Pref;

namespace ADV.Util {
/// <summary>
/// Toggleにアタッチして使用するToggle用値持ち変更コンポ
/// </summary>
public class ToggleValueSetter : ValueSetter {
	Toggle _toggle;
	bool _negative;

	#region implemention
	protected override bool Init()
	{
		if (!base.Init())
			return false;
		_toggle = GetComponent<Toggle>();
		if (_toggle == null)
			return false;
		valueType = PreferencesBase.PrefValueType.Bool;
		if (!IsPrefsValueTypeDescriptorValueValid())
			return false;
		bool.TryParse(value, out _negative);
		// With value "true", a stored true shows the toggle as off. A value that cannot be parsed
		// leaves _negative false, so no inversion happens.
		_toggle.isOn = GetTargetPreferences(true).GetBoolValue(key, false) ^ _negative;
		_toggle.onValueChanged.AddListener(SetToggleValue);
		return true;
	}

	void SetToggleValue(bool isOn)
	{
		if (innerControl)
			return;
		var prefs = GetTargetPreferences(false);
		if (prefs == null)
			return;
		// Undoes the inversion so that the stored value matches the preference rather than the
		// toggle's display state.
		isOn ^= _negative;
		int desc = descriptor;
		if (desc == 0)
			prefs.SetBoolValue(key, isOn);
		else
			prefs.SetBoolValue(desc, isOn);
		PrefChanged();
	}

	protected override void DoSetBoolValue(bool isOn)
	{
		if (_toggle != null)
			_toggle.isOn = isOn ^ _negative;
	}

	protected override void DoResetValue()
	{
		if (_toggle == null)
			return;
		var prefs = GetTargetPreferences(false);
		if (prefs == null)
			return;
		DoSetBoolValue(prefs.GetBoolValue(key, false));
		PrefChanged();
	}
	#endregion
}}
