// Stand-in for the engine's object model (UnityEngine.Object, GameObject, Component, Behaviour, MonoBehaviour,
// Transform, RectTransform): not the engine. Only the members that src/ calls, doing their plain work: objects are
// kept in memory, messages are sent in the engine's order, destroyed objects compare equal to null, and
// Instantiate clones a GameObject tree with the references inside it pointing at the clones.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field)]
	public class SerializeField : Attribute { }

	[AttributeUsage(AttributeTargets.Class)]
	public class DisallowMultipleComponent : Attribute { }

	public class Object
	{
		internal bool m_Destroyed;
		string m_Name = "";

		public virtual string name { get { return m_Name; } set { m_Name = value; } }

		static bool IsNull(Object o)
		{
			return ReferenceEquals(o, null) || o.m_Destroyed;
		}

		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			return an || bn ? an && bn : ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public static implicit operator bool(Object o) { return !IsNull(o); }

		public override bool Equals(object other)
		{
			return other is Object ? this == (Object)other : other == null && m_Destroyed;
		}

		public override int GetHashCode() { return base.GetHashCode(); }

		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Instantiate((Object)original);
		}

		public static Object Instantiate(Object original)
		{
			if (original is Component) {
				var go = (GameObject)Cloner.Clone(((Component)original).gameObject);
				return go.GetComponent(original.GetType());
			}
			return Cloner.Clone(original);
		}

		/// <summary>Takes effect at the end of the frame, as the engine does.</summary>
		public static void Destroy(Object obj)
		{
			if (!IsNull(obj)) Engine.QueueDestroy(obj);
		}

		/// <summary>
		/// This stub searches only the components of active GameObjects, so asking for GameObject
		/// itself or for a non-component type such as a ScriptableObject gives an empty array,
		/// while the engine returns those objects too.
		/// </summary>
		public static T[] FindObjectsOfType<T>() where T : Object
		{
			var found = new List<T>();
			foreach (var go in GameObject.s_All.ToArray()) {
				if (!go.activeInHierarchy) continue;
				foreach (var c in go.m_Components) {
					if (c is T) found.Add((T)(Object)c);
				}
			}
			return found.ToArray();
		}
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject
		{
			// The instance is only constructed here; the engine also calls Awake and OnEnable on a
			// new ScriptableObject, and this stub does not.
			return (T)Activator.CreateInstance(typeof(T), true);
		}
	}

	public sealed class GameObject : Object
	{
		internal static readonly List<GameObject> s_All = new List<GameObject>();
		internal readonly List<Component> m_Components = new List<Component>();
		readonly RectTransform m_Transform;
		bool m_Active = true;
		internal bool m_Asset;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name)
		{
			Engine.EnsureMainThread();
			this.name = name;
			m_Transform = new RectTransform();
			m_Transform.m_GameObject = this;
			m_Components.Add(m_Transform);
			s_All.Add(this);
		}

		public Transform transform { get { return m_Transform; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return m_Active; } }

		public bool activeInHierarchy
		{
			get { return m_Active && !m_Destroyed && !m_Asset && (m_Transform.parent == null || m_Transform.parent.gameObject.activeInHierarchy); }
		}

		internal void SetActiveSilently(bool value) { m_Active = value; }

		public void SetActive(bool value)
		{
			if (m_Active == value) return;
			m_Active = value;
			Engine.RefreshTree(this);
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type type)
		{
			// As the engine: a RectTransform takes the Transform's place, and here the Transform already is one.
			if (type == typeof(RectTransform)) return m_Transform;
			// The DisallowMultipleComponent attribute is not checked, so a second component of
			// such a type is still added here, where the engine refuses it.
			var c = (Component)Activator.CreateInstance(type, true);
			c.m_GameObject = this;
			m_Components.Add(c);
			Engine.Refresh(c);
			return c;
		}

		public T GetComponent<T>() { return m_Transform.GetComponent<T>(); }
		public Component GetComponent(Type type) { return m_Transform.GetComponent(type); }
		public T GetComponentInChildren<T>() { return m_Transform.GetComponentInChildren<T>(); }
		public T[] GetComponents<T>() { return m_Transform.GetComponents<T>(); }
	}

	public class Component : Object
	{
		internal GameObject m_GameObject;
		internal bool m_Awoken, m_On, m_Started;

		public GameObject gameObject { get { return m_GameObject; } }
		public Transform transform { get { return m_GameObject.transform; } }
		public override string name { get { return m_GameObject.name; } set { m_GameObject.name = value; } }

		public T GetComponent<T>()
		{
			foreach (var c in m_GameObject.m_Components) {
				if (c is T && !c.m_Destroyed) return (T)(object)c;
			}
			return default(T);
		}

		public Component GetComponent(Type type)
		{
			foreach (var c in m_GameObject.m_Components) {
				if (type.IsInstanceOfType(c) && !c.m_Destroyed) return c;
			}
			return null;
		}

		public T[] GetComponents<T>()
		{
			var list = new List<T>();
			foreach (var c in m_GameObject.m_Components) {
				if (c is T && !c.m_Destroyed) list.Add((T)(object)c);
			}
			return list.ToArray();
		}

		/// <summary>Depth first, this object first; inactive children are passed over.</summary>
		public T GetComponentInChildren<T>()
		{
			var found = GetComponent<T>();
			if (found != null) return found;
			foreach (var child in transform.m_Children) {
				if (!child.gameObject.activeSelf) continue;
				found = child.GetComponentInChildren<T>();
				if (found != null) return found;
			}
			return default(T);
		}
	}

	public class Behaviour : Component
	{
		bool m_Enabled = true;

		public bool enabled
		{
			get { return m_Enabled; }
			set {
				if (m_Enabled == value) return;
				m_Enabled = value;
				Engine.Refresh(this);
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (!gameObject.activeInHierarchy) {
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			return Engine.StartCoroutine(this, routine);
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null) routine.m_Stopped = true;
		}

		public void StopAllCoroutines()
		{
			Engine.StopCoroutines(this);
		}
	}

	public class Transform : Component, IEnumerable
	{
		internal Transform m_Parent;
		internal readonly List<Transform> m_Children = new List<Transform>();

		public Vector3 localPosition { get; set; }
		public Vector3 localScale { get; set; } = new Vector3(1, 1, 1);

		/// <summary>
		/// The world position is the parent's position plus localPosition, with no scale or
		/// rotation, unlike the engine: with the parent at (10,0,0) and localScale (2,2,2), a child
		/// at localPosition (1,0,0) is at (11,0,0) here and at (12,0,0) in the engine.
		/// </summary>
		public Vector3 position
		{
			get { return m_Parent == null ? localPosition : m_Parent.position + localPosition; }
			set { localPosition = m_Parent == null ? value : value - m_Parent.position; }
		}

		public Transform parent
		{
			get { return m_Parent; }
			set { SetParent(value, true); }
		}

		public int childCount { get { return m_Children.Count; } }

		public Transform GetChild(int index) { return m_Children[index]; }

		public void SetParent(Transform newParent, bool worldPositionStays)
		{
			var world = position;
			if (m_Parent != null) m_Parent.m_Children.Remove(this);
			m_Parent = newParent;
			if (newParent != null) newParent.m_Children.Add(this);
			if (worldPositionStays) position = world;
			Engine.RefreshTree(gameObject);
		}

		/// <summary>
		/// For a root this gives its index among every GameObject ever made, children included, not
		/// its place among the scene's roots as in the engine.
		/// </summary>
		public int GetSiblingIndex()
		{
			return m_Parent == null ? GameObject.s_All.IndexOf(gameObject) : m_Parent.m_Children.IndexOf(this);
		}

		/// <summary>
		/// A root's order is left unchanged here, while the engine reorders it among the scene's
		/// roots.
		/// </summary>
		public void SetSiblingIndex(int index)
		{
			if (m_Parent == null) return;
			m_Parent.m_Children.Remove(this);
			m_Parent.m_Children.Insert(Math.Max(0, Math.Min(index, m_Parent.m_Children.Count)), this);
		}

		/// <summary>A child by name, or a path of names joined by '/'.</summary>
		public Transform Find(string n)
		{
			Transform t = this;
			foreach (var part in n.Split('/')) {
				t = t.m_Children.Find(c => c.name == part);
				if (t == null) return null;
			}
			return t;
		}

		public IEnumerator GetEnumerator() { return m_Children.ToArray().GetEnumerator(); }
	}

	public class RectTransform : Transform
	{
		public Vector2 anchorMin { get; set; }
		public Vector2 anchorMax { get; set; } = Vector2.one;
		public Vector2 offsetMin { get; set; }
		public Vector2 offsetMax { get; set; }
		public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

		/// <summary>The size relative to the anchors' span in the parent (the engine's meaning).</summary>
		public Vector2 sizeDelta
		{
			get { return offsetMax - offsetMin; }
			// The offsets are rebuilt from zero around the pivot, so any earlier anchored position
			// is dropped, which the engine keeps: with size (100,50) and pivot (0.5,0.5),
			// offsetMin becomes (-50,-25) and offsetMax becomes (50,25).
			set {
				offsetMin = new Vector2(-value.x * pivot.x, -value.y * pivot.y);
				offsetMax = new Vector2(value.x * (1 - pivot.x), value.y * (1 - pivot.y));
			}
		}

		/// <summary>The rectangle in its own space: the parent's size over the anchors, plus sizeDelta.
		/// A root takes the screen's size.</summary>
		public Rect rect
		{
			get {
				var p = m_Parent as RectTransform;
				Vector2 parentSize = p != null ? p.rect.size : new Vector2(Screen.width, Screen.height);
				var size = new Vector2(parentSize.x * (anchorMax.x - anchorMin.x), parentSize.y * (anchorMax.y - anchorMin.y)) + sizeDelta;
				return new Rect(-size.x * pivot.x, -size.y * pivot.y, size.x, size.y);
			}
		}
	}

	public sealed class Coroutine
	{
		internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
		internal MonoBehaviour m_Owner;
		internal bool m_Stopped, m_Done;
		internal object m_Waiting;
		internal float m_WakeTime;
		internal int m_LastFrame = -1;
	}

	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}

	/// <summary>Stand-in cloning for Instantiate: copies a GameObject tree with its components and their fields;
	/// references to objects inside the tree point at the clones, other references are shared.</summary>
	static class Cloner
	{
		public static Object Clone(Object original)
		{
			var go = original as GameObject;
			if (go == null) {
				var copy = (Object)Activator.CreateInstance(original.GetType(), true);
				var map0 = new Dictionary<object, object>();
				CopyFields(original, copy, map0);
				return copy;
			}
			var map = new Dictionary<object, object>();
			var clone = CloneTree(go, null, map);
			clone.name = go.name + "(Clone)";
			foreach (var pair in new List<KeyValuePair<object, object>>(map)) {
				if (pair.Key is Component && !(pair.Key is Transform)) CopyFields(pair.Key, pair.Value, map);
				else if (pair.Key is RectTransform) {
					var from = (RectTransform)pair.Key;
					var to = (RectTransform)pair.Value;
					CopyFields(from, to, map, typeof(Transform));
					to.localPosition = from.localPosition;
					to.localScale = from.localScale;
				}
			}
			Engine.RefreshTree(clone);
			return clone;
		}

		static GameObject CloneTree(GameObject go, Transform parent, Dictionary<object, object> map)
		{
			var clone = new GameObject(go.name);
			clone.SetActiveSilently(go.activeSelf);
			clone.transform.m_Parent = parent;
			if (parent != null) parent.m_Children.Add(clone.transform);
			map[go] = clone;
			map[go.transform] = clone.transform;
			foreach (var c in go.m_Components) {
				if (c is Transform) continue;
				var cc = (Component)Activator.CreateInstance(c.GetType(), true);
				cc.m_GameObject = clone;
				clone.m_Components.Add(cc);
				map[c] = cc;
			}
			foreach (var child in go.transform.m_Children) CloneTree(child.gameObject, clone.transform, map);
			return clone;
		}

		static void CopyFields(object from, object to, Dictionary<object, object> map, Type stopAt = null)
		{
			for (var t = from.GetType(); t != null && t != typeof(Component) && t != typeof(Object) && t != stopAt; t = t.BaseType) {
				bool engineType = t.Assembly == typeof(Object).Assembly;
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (!engineType && (f.IsInitOnly || f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField), true)) || !IsSerialized(f.FieldType))) continue;
					f.SetValue(to, CopyValue(f.GetValue(from), map));
				}
			}
		}

		/// <summary>The kinds of field the engine serializes, and so copies.</summary>
		static bool IsSerialized(Type type)
		{
			if (type.IsArray) return IsSerialized(type.GetElementType());
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return IsSerialized(type.GetGenericArguments()[0]);
			return type.IsPrimitive || type == typeof(string) || type.IsEnum || typeof(Object).IsAssignableFrom(type)
				|| typeof(Events.UnityEventBase).IsAssignableFrom(type) || (type.IsSerializable && !typeof(Delegate).IsAssignableFrom(type) && !type.IsGenericType);
		}

		static object CopyValue(object value, Dictionary<object, object> map)
		{
			if (value == null) return null;
			object mapped;
			if (value is Object) return map.TryGetValue(value, out mapped) ? mapped : value;
			var type = value.GetType();
			if (type.IsPrimitive || value is string || type.IsEnum || value is Delegate) return value;
			if (map.TryGetValue(value, out mapped)) return mapped;
			if (value is Array) {
				var a = (Array)value;
				var copy = (Array)a.Clone();
				map[value] = copy;
				for (int i = 0; i < a.Length; i++) copy.SetValue(CopyValue(a.GetValue(i), map), i);
				return copy;
			}
			if (value is IList && type.IsGenericType) {
				var list = (IList)Activator.CreateInstance(type);
				map[value] = list;
				foreach (var item in (IList)value) list.Add(CopyValue(item, map));
				return list;
			}
			if (value is Events.UnityEventBase) {
				var e = (Events.UnityEventBase)Activator.CreateInstance(type);
				var from = (Events.UnityEventBase)value;
				for (int i = 0; i < from.m_PersistentCalls.Count; i++) e.AddPersistentListener((Object)CopyValue(from.m_PersistentCalls[i].Key, map), from.m_PersistentCalls[i].Value, from.m_PersistentArguments[i]);
				return e;
			}
			if (type.IsValueType && !type.IsPrimitive) {
				var boxed = Activator.CreateInstance(type);
				CopyFields(value, boxed, map);
				return boxed;
			}
			if (type.IsSerializable) {
				var copy = Activator.CreateInstance(type, true);
				map[value] = copy;
				CopyFields(value, copy, map);
				return copy;
			}
			return value;
		}
	}
}
