/*
 * Base for UI components that send events to an IGameSystem. It stores the serialized method,
 * target, key, value and tooltip key strings. It finds the game system by walking up the transform
 * hierarchy, with Adventure.adventure as the fallback, and caches it. When a tooltip key is set,
 * Awake adds pointer enter and exit triggers that report the tooltip to that system. Helpers read
 * a field by ValueKind, report empty ones and parse them into enums, logging with a location text
 * that names the GameObject and every field.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using VELVEREN.System;
using VELVEREN.Data;
using ADV.Chr;
using ADV.Stage;
using ADV.Anim;

namespace ADV.Util
{
	/// IGameSystem関係のイベントコンポーネントの継承用
	[System.Serializable]
	[DisallowMultipleComponent]
	public abstract class GameEventComponent : MonoBehaviour
	{
		[SerializeField] private string _method;
		[SerializeField] private string _target;
		[SerializeField] private string _key;
		[SerializeField] private string _value;
		[SerializeField] private string _toolTipKey;

		private IGameSystem _gameSys;

		protected enum PrepareMethodResult : byte 
		{
			Succeed = 0,
			Unset,
			NotImplement,
		}

		public enum ValueKind : byte
		{
			Method = 0,
			Target,
			Key,
			Value,
		}

		protected virtual void Awake()
		{
			// Triggers are added only when a tooltip key is set; the enter and exit callbacks send
			// true and false with that key.
			if (!string.IsNullOrEmpty(_toolTipKey)) {
				List <EventTrigger.Entry> triggers= gameObject.AddComponent<EventTrigger>().triggers;
				EventTrigger.Entry entry = new EventTrigger.Entry();

				entry.eventID = EventTriggerType.PointerEnter;
				entry.callback.AddListener(PointerEnterEvent);
				triggers.Add(entry);

				entry = new EventTrigger.Entry();
				entry.eventID = EventTriggerType.PointerExit;
				entry.callback.AddListener(PointerExitEvent);
				triggers.Add(entry);
			}
		}

		private void PointerEnterEvent(BaseEventData data)
		{
			IGameSystem gameSys = GetGameSystem(false);
			if (gameSys != null) {
				gameSys.TellTooltipEvent(true, _toolTipKey, gameObject);
			}
		}

		private void PointerExitEvent(BaseEventData data)
		{
			IGameSystem gameSys = GetGameSystem(false);
			if (gameSys != null) {
				gameSys.TellTooltipEvent(false, _toolTipKey, gameObject);
			}
		}

		public virtual string method { get { return _method; } set { _method = value; } }
		public virtual string target { get { return _target; } set { _target = value; } }
		public virtual string key { get { return _key; } set { _key = value; } }
		public virtual string value { get { return _value; } set { _value = value; } }
		public string toolTipKey { get { return _toolTipKey; } set { _toolTipKey = value; } }

		protected virtual string methodText { get { return null; } }

		protected string ValueWithValueKind(ValueKind kind)
		{
			string str;
			switch (kind) {
				case ValueKind.Method:
					str = _method;
					break;
				case ValueKind.Target:
					str = _target;
					break;
				case ValueKind.Key:
					str = _key;
					break;
				case ValueKind.Value:
					str = _value;
					break;
				default:
					Debug.LogError("処理が未実装");
					return null;
			}

			return str;
		}

		protected bool IsEmptyError(ValueKind kind)
		{
			bool value = string.IsNullOrEmpty(ValueWithValueKind(kind));

			if (value) {
				Debug.LogErrorFormat("{0}で、{1}が空", GetComponentLocationText(), kind);
			}

			return value;
		}

		public object ConvertStringToEnum(Type type, ValueKind valueKind, bool errorEnabled)
		{
			// A null string is reported as unset. An empty or unknown name makes Enum.Parse throw,
			// which is caught, optionally logged and turned into null; name matching is
			// case-sensitive.
			string value = ValueWithValueKind(valueKind);

			if (value == null) {
				if (errorEnabled) Debug.LogErrorFormat("{0}の{1}が設定されていない", GetComponentLocationText(), valueKind);
				return null;
			}

			object obj;
			try {
			    obj = Enum.Parse(type, value);
			} catch (Exception) {
				obj = null;
				if (errorEnabled) Debug.LogErrorFormat("{0}の{1}({2})が、Enum型{3}で未定義", GetComponentLocationText(), valueKind, value, type);
			}

			return obj;
		}

		public IGameSystem GetGameSystem(bool errorEnabled)
		{
			// Cached after the first success, so the registration below happens at most once per
			// component.
			if (_gameSys != null) {
				return _gameSys;
			}

			// The nearest IGameSystem, starting at this object and moving up through its parents,
			// wins.
			for (Transform tf = transform; tf != null; tf = tf.parent) {
			    IGameSystem gs = tf.GetComponent<IGameSystem>();

			    if (gs != null) {
					_gameSys = gs;
			        break;
			    }
			}

			// The fallback Adventure is cached, but it is not sent RegisterEventComponent and no
			// error is logged.
			if (_gameSys == null) {
				//見つからなければ、Adventureを使う
				Adventure advnt = Adventure.adventure;
				if (advnt != null) {
					_gameSys = advnt;
					return _gameSys;
				}
			} else {
				_gameSys.RegisterEventComponent(this);
			}

			// When nothing is found the cache stays null, so the next call searches again.
			if (errorEnabled && _gameSys == null) {
			    Debug.LogError("IGameSystemが取得できない");
			}

			return _gameSys;
		}

		protected string GetComponentLocationText()
		{
			string componentName = name ?? this.GetType().Name;

			return string.Format("GameObject({0})のコンポーネント({1})\nmethod:{2} target:{3} key:{4} value:{5} tooltipKey:{6}", gameObject.name, componentName, _method, _target, _key, _value, _toolTipKey);
		}
	}
}
