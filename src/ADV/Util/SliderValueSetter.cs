/*
 * Binds a UI Slider to a float preference. Init reads the current value into a 0–1 slider and
 * replaces its listeners with FinishSlide, which writes user changes back and raises the
 * PrefChanged event. Programmatic updates go through DoSetFloatValue with innerControl set, so
 * they are not written back.
 */
using UnityEngine;
using UnityEngine.UI;
using VELVEREN.Data.Pref;
using VELVEREN.UI;

namespace ADV.Util {
//Slider
/// <summary>
/// Sliderにアタッチして使用するSlider用値持ち変更コンポ
/// </summary>
public class SliderValueSetter : ValueSetter, ISliderAddRatio{
	Slider _slider;

	#region implemention
	protected override void DoSetFloatValue(float value)
	{
		if (_slider != null){
			_slider.value = value;
		}
	}

	protected override void DoResetValue()
	{
		if (_slider == null)
			return;
		var prefs = GetTargetPreferences(true);
		if (prefs == null)
			return;
		_slider.value = prefs.GetFloatValue(key, 0f);
	}

	protected override bool Init()
	{
		if (_slider == null){
			_slider = GetComponent<Slider>();
			if (_slider == null){
				Debug.LogErrorFormat("{0}にSliderがない", GetComponentLocationText());
				return false;
			}
		}
		// The Slider is looked up before base Init, so a missing Slider is reported even when the
		// game system is absent.
		if (!base.Init())
			return false;
		var prefs = GetTargetPreferences(true);
		if (prefs == null)
			return false;
		if (GetValueType(true) == PreferencesBase.PrefValueType.Nil)
			return false;
		if (!CheckDescriptor())
			return false;
		_slider.minValue = 0f;
		_slider.maxValue = 1f;
		_slider.wholeNumbers = false;
		_slider.value = prefs.GetFloatValue(key, 0f);
		var se = _slider.onValueChanged;
		// RemoveAllListeners drops runtime listeners, so calling Init again does not register
		// FinishSlide twice.
		se.RemoveAllListeners();
		se.AddListener(FinishSlide);
		return true;
	}

	/// <summary>
	/// スライダーの値変更
	/// </summary>
	/// <param name="value">値</param>
	void FinishSlide(float value)
	{
		if (innerControl)
			return;
		var prefs = GetTargetPreferences(false);
		if (prefs == null)
			return;
		int desc = descriptor;
		// A descriptor of 0 means no key id was resolved, so the key string is used instead.
		if (desc == 0)
			prefs.SetFloatValue(key, value);
		else
			prefs.SetFloatValue(desc, value);
		PrefChanged();
	}
	#endregion

	#region ISliderAddRatio implementation
	/// <summary>
	/// ISliderAddRatio.SliderAddRatioの実装
	///	スライダーの値を割合で増減させる
	/// </summary>
	/// <param name="ratio">割合(1=全体)</param>
	public void SliderAddRatio(float ratio)
	{
		if (_slider != null)
			_slider.AddRatio(ratio);
	}
	#endregion
}}
