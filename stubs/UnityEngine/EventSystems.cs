// Stand-in for the engine's UnityEngine.EventSystems: not the engine. Only the members that src/ calls. The
// engine's input module and raycasters are not rebuilt: the host says which object the pointer is on through
// PointerHost, a class that only the stand-in has, and the events go where the engine sends them.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
		protected virtual void Awake() { }

		/// <summary>The engine's isActiveAndEnabled: OnEnable has been sent and OnDisable has not.</summary>
		public virtual bool IsActive() { return m_On; }
	}

	public class EventSystem : UIBehaviour { }

	public abstract class PointerInputModule : UIBehaviour
	{
		public const int kMouseLeftId = -1;
		public const int kMouseRightId = -2;
	}

	public class BaseEventData { }

	public class PointerEventData : BaseEventData
	{
		public int pointerId { get; set; }
	}

	public enum EventTriggerType
	{
		PointerEnter = 0,
		PointerExit = 1,
		PointerClick = 4,
	}

	public class EventTrigger : MonoBehaviour
	{
		[Serializable]
		public class TriggerEvent : UnityEvent<BaseEventData> { }

		[Serializable]
		public class Entry
		{
			public EventTriggerType eventID = EventTriggerType.PointerClick;
			public TriggerEvent callback = new TriggerEvent();
		}

		[SerializeField] List<Entry> m_Delegates;

		public List<Entry> triggers
		{
			get {
				if (m_Delegates == null) m_Delegates = new List<Entry>();
				return m_Delegates;
			}
		}

		internal void Execute(EventTriggerType id, BaseEventData eventData)
		{
			for (int i = 0, imax = triggers.Count; i < imax; ++i) {
				var ent = triggers[i];
				if (ent.eventID == id && ent.callback != null) ent.callback.Invoke(eventData);
			}
		}
	}

	/// <summary>Stand-in only: the pointer of the host. Nothing happens without an enabled EventSystem, or on an
	/// object under a CanvasGroup that blocks no raycasts, as in the engine.</summary>
	public static class PointerHost
	{
		static GameObject s_Hovered;

		/// <summary>A press and release on go. The nearest object up from go that takes presses (a Selectable or
		/// an EventTrigger) gets the click when it also takes clicks: a left click presses a Button or flips a
		/// Toggle when they are interactable; an EventTrigger runs its PointerClick entries for either button.</summary>
		public static void Click(GameObject go, int pointerId = PointerInputModule.kMouseLeftId)
		{
			if (!Reachable(go)) return;
			var data = new PointerEventData { pointerId = pointerId };
			bool left = pointerId == PointerInputModule.kMouseLeftId;
			for (var t = go.transform; t != null; t = t.parent) {
				bool pressed = false;
				foreach (var c in t.GetComponents<Behaviour>()) {
					if (!c.m_On || !(c is Selectable || c is EventTrigger)) continue;
					pressed = true;
					var button = c as Button;
					var toggle = c as Toggle;
					if (button != null && left && Interactable(button)) button.onClick.Invoke();
					if (toggle != null && left && Interactable(toggle)) toggle.isOn = !toggle.isOn;
					if (c is EventTrigger) ((EventTrigger)c).Execute(EventTriggerType.PointerClick, data);
				}
				if (pressed) return;
			}
		}

		/// <summary>Moves the pointer onto go (null: onto nothing): the objects it leaves get PointerExit and
		/// those it enters get PointerEnter, up to the parent they share.</summary>
		public static void Hover(GameObject go)
		{
			if (go != null && !Reachable(go)) go = null;
			if (go == s_Hovered) return;
			var root = CommonRoot(s_Hovered, go);
			var data = new PointerEventData { pointerId = PointerInputModule.kMouseLeftId };
			Send(s_Hovered, root, EventTriggerType.PointerExit, data);
			Send(go, root, EventTriggerType.PointerEnter, data);
			s_Hovered = go;
		}

		static void Send(GameObject from, Transform root, EventTriggerType id, PointerEventData data)
		{
			for (var t = from == null ? null : from.transform; t != null && t != root; t = t.parent) {
				foreach (var trigger in t.GetComponents<EventTrigger>()) {
					if (trigger.m_On) trigger.Execute(id, data);
				}
			}
		}

		static Transform CommonRoot(GameObject a, GameObject b)
		{
			if (a == null || b == null) return null;
			for (var t = a.transform; t != null; t = t.parent) {
				for (var u = b.transform; u != null; u = u.parent) {
					if (t == u) return t;
				}
			}
			return null;
		}

		static bool Reachable(GameObject go)
		{
			if (!go.activeInHierarchy || !Array.Exists(Object.FindObjectsOfType<EventSystem>(), e => e.m_On)) return false;
			for (var t = go.transform; t != null; t = t.parent) {
				foreach (var g in t.GetComponents<CanvasGroup>()) {
					if (g.enabled && !g.blocksRaycasts) return false;
				}
			}
			return true;
		}

		/// <summary>The engine's Selectable.IsInteractable: its own flag and every CanvasGroup above it.</summary>
		static bool Interactable(Selectable s)
		{
			if (!s.interactable) return false;
			for (var t = s.transform; t != null; t = t.parent) {
				foreach (var g in t.GetComponents<CanvasGroup>()) {
					if (g.enabled && !g.interactable) return false;
				}
			}
			return true;
		}
	}
}
