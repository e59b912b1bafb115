/*
 * Holds two UI helpers. SliderAdder steps a Slider by a fixed amount when its Button is clicked.
 * ValueSetter is the base for components that tie a UI control to an IPreferences entry. It lazily
 * resolves and caches the preferences object, the value type from method, and a key descriptor,
 * and clears each cache when target, method or key is reassigned. It wraps programmatic updates in
 * innerControl so that listeners do not write them back. Subclasses run Init from Start and call
 * PrefChanged after user edits.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using VELVEREN.Data.Pref;

namespace ADV.Util {
/// <summary>
/// GameObjectにアタッチすると、Slider(target)の値を増減させるボタンとして機能
/// </summary>
[Serializable, DisallowMultipleComponent]
public class SliderAdder : MonoBehaviour {
	/// <summary>
	/// The Slider that Add changes, with _value as the signed step applied per click.
	/// </summary>
	[SerializeField] Slider _target;
	[SerializeField] float _value;

	Button _button;

	void Awake()
	{
		bool failed = true;
		if (_target == null)
		{
			failed = false;
			Debug.LogErrorFormat("GameObject({0})のSliderAdderにtarget(Slider)がセットされていない", name);
		}
		if (_value == 0f)
		{
			failed = false;
			Debug.LogErrorFormat("GameObject({0})のSliderAdderのvalueが0", name);
		}
		// The Button must be on the same GameObject as this component.
		_button = GetComponent<Button>();
		if (_button == null)
		{
			failed = false;
			Debug.LogErrorFormat("GameObject({0})には、SliderAdderが扱うボタンが存在しない", name);
		}
		if (failed)
			_button.onClick.AddListener(Add);
	}

	void Add()
	{
		// The new value is clamped to the slider's range. For example, value 0.9, step 0.2 and max
		// 1 give 1.
		_target.value = Mathf.Clamp(_target.value + _value, _target.minValue, _target.maxValue);
	}
}

/// <summary>
/// 値持ち変更コンポ抽象クラス
/// </summary>
[Serializable, DisallowMultipleComponent]
public abstract class ValueSetter : GameEventComponent{
	/// <summary>
	/// Cached lookups: _tgtPrefs from target, _valueType from method, and _descriptor from key.
	/// Null, Nil and 0 mean not yet resolved.
	/// </summary>
	IPreferences _tgtPrefs;
	PreferencesBase.PrefValueType _valueType;
	int _descriptor;
	bool _innerControl;

	/// <summary>
	/// 値の設定状況
	/// 値の同期中は、値変更イベントが通知されない
	/// </summary>
	/// <value><c>true</c>設定中; otherwise, <c>false</c>.</value>
	protected bool innerControl { get { return _innerControl; } set { _innerControl = value; } }


	#region bool value setter
	/// <summary>
	/// boolの値を変更する
	/// </summary>
	/// <param name="value">値</param>
	public void SetBoolValue(bool value){
		// The flag is cleared afterwards, so only changes made during DoSetBoolValue are treated
		// as internal.
		innerControl = true;
		DoSetBoolValue(value);
		innerControl = false;
	}

	/// <summary>
	/// boolの値を変更する
	/// </summary>
	/// <param name="value">値</param>
	protected virtual void DoSetBoolValue(bool value)
	{}
	#endregion

	#region float value setter
	/// <summary>
	/// floatの値を変更する
	/// </summary>
	/// <param name="value">値</param>
	public void SetFloatValue(float value)
	{
		innerControl = true;
		DoSetFloatValue(value);
		innerControl = false;
	}

	/// <summary>
	/// floatの値を変更する
	/// </summary>
	/// <param name="value">値</param>
	protected virtual void DoSetFloatValue(float value)
	{}
	#endregion

	/// <summary>
	/// 値を再検出し、UIに反映する
	/// </summary>
	public void ResetValue()
	{
		innerControl = true;
		DoResetValue();
		innerControl = false;
	}

	/// <summary>
	/// 値を再検出し、UIに反映する
	/// </summary>
	protected virtual void DoResetValue()
	{}

	/// <summary>
	/// TgtPrefsのキーのIPreferences取得を指定しているtargetプロパティを取得、設定する
	/// 値を変更すると、TgtPrefsは未設定として扱われる
	/// </summary>
	public override string target {
		get{
			return base.target;
		}
		set{
			base.target = value;
			// Dropping the cache makes the next GetTargetPreferences call look up the new target.
			_tgtPrefs = null;
		}
	}

	/// <summary>
	/// ターゲットとなるIPreferencesをリセットする
	/// </summary>
	public void ResetTargetPreferences()
	{
		_tgtPrefs = null;
	}

	/// <summary>
	/// targetプロパティの示すIPreferencesを取得する
	/// </summary>
	/// <param name="errorEnabled">エラー検出有効無効</param>
	public IPreferences GetTargetPreferences(bool errorEnabled)
	{
		if (_tgtPrefs == null)
		{
			string tgt = target;
			// An empty target returns null without logging or caching, and so does a failed
			// lookup, so later calls retry the lookup.
			if (string.IsNullOrEmpty(tgt))
				return null;
			var gameSystem = GetGameSystem(errorEnabled);
			if (gameSystem == null)
				return null;
			_tgtPrefs = gameSystem.GetPreferencesForKey(tgt);
			if (errorEnabled && _tgtPrefs == null)
				Debug.LogErrorFormat("IGameSystemからIPreferencesが取得できない\nlocation:{0}\ntarget:{1}", GetComponentLocationText(), tgt);
		}
		return _tgtPrefs;
	}

	/// <summary>
	/// 値設定ContentタイプValueTypeを指定しているmethodプロパティを取得、設定する
	/// 値を変更すると、valueTypeは未設定として扱われる
	/// </summary>
	public override string method {
		get{
			return base.method;
		}
		set{
			base.method = value;
			_valueType = PreferencesBase.PrefValueType.Nil;
		}
	}

	/// <summary>
	/// keyプロパティで示された値の型
	/// </summary>
	public PreferencesBase.PrefValueType valueType{
		get{
			return _valueType;
		}
		set{
			_valueType = value;
			// This writes base.method directly because the overridden method setter would reset
			// _valueType back to Nil.
			base.method = _valueType.ToString();
		}
	}

	/// <summary>
	/// valueプロパティで示された値の型を取得する
	/// </summary>
	/// <param name="errorEnabled">エラー検出有効無効</param>
	public PreferencesBase.PrefValueType GetValueType(bool errorEnabled)
	{
		if (_valueType == PreferencesBase.PrefValueType.Nil)
		{
			// If the conversion yields null, _valueType stays Nil and the conversion is retried on
			// the next call.
			var enumValue = ConvertStringToEnum(typeof(PreferencesBase.PrefValueType), ValueKind.Method, errorEnabled);
			if (enumValue != null)
				_valueType = (PreferencesBase.PrefValueType)enumValue;
		}
		return _valueType;
	}

	/// <summary>
	/// TgtPrefsが扱う値を変更指示するキー変数を取得、設定する
	/// 値を変更すると、キーIDは無効な状態になる
	/// </summary>
	/// <value>The key.</value>
	public override string key{
		get{
			return base.key;
		}
		set{
			base.key = value;
			_descriptor = 0;
		}
	}

	/// <summary>
	/// TgtPrefsが扱う値を変更指示するキー変数が有効であることを確保する
	/// </summary>
	/// <returns><c>true</c>有効<c>false</c>無効</returns>
	protected bool CheckDescriptor()
	{
		// This does not resolve the preferences itself, so GetTargetPreferences must have
		// succeeded first, as Init and IsPrefsValueTypeDescriptorValueValid ensure.
		if (_tgtPrefs == null)
			return false;
		if (_descriptor != 0)
			return true;
		string keyStr = key;
		if (string.IsNullOrEmpty(keyStr))
		{
			Debug.LogErrorFormat("keyが空\n{0}", GetComponentLocationText());
			return false;
		}
		_descriptor = _tgtPrefs.GetDescriptorWithKey(keyStr);
		if (_descriptor != 0)
			return true;
		// A key without a numeric descriptor is still accepted when the preferences report that it
		// exists, and callers then address it by its string.
		return _tgtPrefs.IsExistsKey(keyStr);
	}

	/// <summary>
	/// TgtPrefsが扱う値を変更指示するキーID。
	/// 値を変更すると、キーIDは無効な状態になる
	/// </summary>
	public int descriptor{
		get{
			return _descriptor;
		}
	}

	/// <summary>
	/// 対象となる値のPrefValueType、TgtPrefs、変更対象KEY、変更値の一貫性が成立するか取得する
	/// </summary>
	public bool IsPrefsValueTypeDescriptorValueValid()
	{
		var prefs = GetTargetPreferences(true);
		if (prefs == null)
			return false;
		var valueType = GetValueType(true);
		if (valueType == PreferencesBase.PrefValueType.Nil)
			return false;
		if (!CheckDescriptor())
			return false;
		return IsValueValid(prefs, valueType, key, value, true);
	}

	/// <summary>
	/// 指定した値の一貫性が成立するか取得する
	/// </summary>
	/// <returns><c>true</c>成立<c>false</c>不一致</returns>
	/// <param name="valueType">値の形式</param>
	/// <param name="key">KEY</param>
	/// <param name="value">値の文字列表現</param>
	public bool IsValueValid(IPreferences prefs, PreferencesBase.PrefValueType valueType, string key, string value, bool errorEnabled)
	{
		// Validity is tested by parsing and catching any exception. An empty Bool value and any
		// String value pass, Enum needs an enum type registered for the key, and float.Parse uses
		// the current culture.
		try{
			switch (valueType) {
			case PreferencesBase.PrefValueType.Bool:
				if (!string.IsNullOrEmpty(value))
					bool.Parse(value);
				break;
			case PreferencesBase.PrefValueType.Enum:
				var enumType = prefs.GetEnumType(key);
				if (enumType == null)
					return false;
				Enum.Parse(enumType, value);
				break;
			case PreferencesBase.PrefValueType.Float:
				float.Parse(value);
				break;
			case PreferencesBase.PrefValueType.Int:
				int.Parse(value);
				break;
			case PreferencesBase.PrefValueType.UInt:
				uint.Parse(value);
				break;
			case PreferencesBase.PrefValueType.String:
				break;
			default:
				Debug.LogError("未実装");
				return false;
			}
		}catch(Exception){
			Debug.LogErrorFormat("値({0})は{1}型として不当\n{2}", value, valueType, GetComponentLocationText());
			return false;
		}
		return true;
	}

	/// <summary>
	/// TgtPrefsを更新する
	/// </summary>
	protected void SetValue()
	{
		if (innerControl)
			return;
		var prefs = GetTargetPreferences(false);
		if (prefs != null)
		{
			int desc = descriptor;
			// A descriptor of 0 falls back to the key string. PrefChanged runs even when no
			// preferences were found.
			if (desc == 0)
				prefs.SetValueAsString(key, value);
			else
				prefs.SetValueAsString(desc, value);
		}
		PrefChanged();
	}

	/// <summary>
	/// 設定変更イベントを発火する
	/// </summary>
	protected void PrefChanged()
	{
		if (innerControl)
			return;
		var gameSystem = GetGameSystem(false);
		if (gameSystem != null)
			gameSystem.SetGameSystemEvent("PrefChanged", target, key, value);
	}

	/// <summary>
	/// 初期化
	/// </summary>
	protected virtual bool Init()
	{
		return GetGameSystem(true) != null;
	}

	void Start()
	{
		// The result of Init is ignored, so a failed Init just leaves the component without its
		// bindings.
		Init();
	}
}}
