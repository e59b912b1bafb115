// Stand-in for the engine's UnityEngine.UI: not the engine. Only the members that src/ calls, keeping their state;
// nothing is drawn and layout groups move nothing. A graphic's mesh is rebuilt as the engine does, later in the
// frame that made it dirty, only to run its IMeshModifiers on a plain vertex stream: a quad for the rectangle, or
// for a Text one quad (two triangles, six vertices) a visible character. Text is measured plainly: an ASCII
// character is half of fontSize wide, any other character fontSize; lines are fontSize times lineSpacing apart.
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public interface IMeshModifier
	{
		void ModifyMesh(Mesh mesh);
		void ModifyMesh(VertexHelper verts);
	}

	/// <summary>Keeps the mesh as a stream of triangles, three vertices each.</summary>
	public class VertexHelper
	{
		readonly List<UIVertex> m_Vertices;

		internal VertexHelper(List<UIVertex> vertices) { m_Vertices = vertices; }

		public void Clear() { m_Vertices.Clear(); }

		public void GetUIVertexStream(List<UIVertex> stream)
		{
			stream.Clear();
			stream.AddRange(m_Vertices);
		}

		public void AddUIVertexTriangleStream(List<UIVertex> verts)
		{
			if (verts == null) return;
			m_Vertices.AddRange(verts);
		}
	}

	public abstract class Graphic : UIBehaviour
	{
		static readonly List<Graphic> s_Dirty = new List<Graphic>();

		public virtual Color color { get; set; } = Color.white;
		public virtual Material material { get; set; }
		public RectTransform rectTransform { get { return transform as RectTransform; } }

		/// <summary>The rebuild runs after this frame's updates and coroutines, once however often it was asked.</summary>
		public virtual void SetVerticesDirty()
		{
			if (!IsActive() || s_Dirty.Contains(this)) return;
			if (s_Dirty.Count == 0) {
				Engine.EnsureMainThread();
				SynchronizationContext.Current.Post(RebuildDirty, null);
			}
			s_Dirty.Add(this);
		}

		static void RebuildDirty(object state)
		{
			var dirty = s_Dirty.ToArray();
			s_Dirty.Clear();
			foreach (var graphic in dirty) {
				if (graphic.IsActive()) graphic.Rebuild();
			}
		}

		void Rebuild()
		{
			var modifiers = GetComponents<IMeshModifier>();
			if (modifiers.Length == 0) return;
			var vertices = new List<UIVertex>();
			PopulateMesh(vertices);
			var helper = new VertexHelper(vertices);
			foreach (var modifier in modifiers) modifier.ModifyMesh(helper);
		}

		internal virtual void PopulateMesh(List<UIVertex> vertices)
		{
			var r = rectTransform.rect;
			AddQuad(vertices, r.xMin, r.yMin, r.xMax, r.yMax);
		}

		/// <summary>Corners bottom-left, bottom-right, top-right, top-left as the triangles (0, 1, 2) and (2, 3, 0).</summary>
		internal void AddQuad(List<UIVertex> vertices, float left, float bottom, float right, float top)
		{
			var corners = new[] { new Vector3(left, bottom), new Vector3(right, bottom), new Vector3(right, top), new Vector3(left, top) };
			foreach (int i in new[] { 0, 1, 2, 2, 3, 0 }) {
				vertices.Add(new UIVertex { position = corners[i], color = this.color });
			}
		}
	}

	public class Text : Graphic
	{
		string m_Text = "";

		public virtual string text
		{
			get { return m_Text; }
			set { m_Text = value ?? ""; }
		}

		public int fontSize { get; set; } = 14;
		public float lineSpacing { get; set; } = 1f;

		/// <summary>The width of the widest line.</summary>
		public float preferredWidth
		{
			get {
				float widest = 0, width = 0;
				foreach (char c in text) {
					width = c == '\n' ? 0 : width + CharWidth(c);
					widest = Math.Max(widest, width);
				}
				return widest;
			}
		}

		float CharWidth(char c) { return c < 0x80 ? fontSize / 2f : fontSize; }

		/// <summary>From the rectangle's top-left corner, one line a row; white space takes room but has no quad.</summary>
		internal override void PopulateMesh(List<UIVertex> vertices)
		{
			var r = rectTransform.rect;
			float x = r.xMin, top = r.yMax;
			foreach (char c in text) {
				if (c == '\n') {
					x = r.xMin;
					top -= fontSize * lineSpacing;
					continue;
				}
				if (!char.IsWhiteSpace(c)) AddQuad(vertices, x, top - fontSize, x + CharWidth(c), top);
				x += CharWidth(c);
			}
		}
	}

	public class Image : Graphic
	{
		public Sprite sprite { get; set; }
	}

	public class RawImage : Graphic
	{
		public Texture texture { get; set; }
	}

	[Serializable]
	public struct SpriteState
	{
		public Sprite pressedSprite { get; set; }
		public Sprite disabledSprite { get; set; }
	}

	public class Selectable : UIBehaviour
	{
		[SerializeField] Graphic m_TargetGraphic;

		public bool interactable { get; set; } = true;
		public SpriteState spriteState { get; set; }
		public Image image { get { return m_TargetGraphic as Image; } }

		/// <summary>As the engine: the target graphic is the object's own Graphic unless one was given.</summary>
		protected override void Awake()
		{
			if (m_TargetGraphic == null) m_TargetGraphic = GetComponent<Graphic>();
		}
	}

	public class Button : Selectable
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent { }

		[SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

		public ButtonClickedEvent onClick { get { return m_OnClick; } }
	}

	public class Toggle : Selectable
	{
		[Serializable]
		public class ToggleEvent : UnityEvent<bool> { }

		[SerializeField] ToggleGroup m_Group;
		[SerializeField] bool m_IsOn;

		public ToggleEvent onValueChanged = new ToggleEvent();

		/// <summary>Joining a group with this toggle on turns the group's other toggles off.</summary>
		public ToggleGroup group
		{
			get { return m_Group; }
			set {
				m_Group = value;
				if (m_Group != null && isOn && IsActive()) m_Group.NotifyToggleOn(this);
			}
		}

		/// <summary>In an active group, turning on turns the others off, and the last one on stays on.</summary>
		public bool isOn
		{
			get { return m_IsOn; }
			set {
				if (m_IsOn == value) return;
				m_IsOn = value;
				if (m_Group != null && m_Group.IsActive() && IsActive()) {
					if (m_IsOn || !m_Group.AnyTogglesOn()) {
						m_IsOn = true;
						m_Group.NotifyToggleOn(this);
					}
				}
				onValueChanged.Invoke(m_IsOn);
			}
		}

		void OnEnable()
		{
			if (m_Group != null && isOn) m_Group.NotifyToggleOn(this);
		}
	}

	/// <summary>Its toggles are the enabled ones whose group it is. allowSwitchOff is never set, so it keeps the
	/// engine's default, false: one toggle stays on.</summary>
	public class ToggleGroup : UIBehaviour
	{
		List<Toggle> Toggles()
		{
			return new List<Toggle>(FindObjectsOfType<Toggle>()).FindAll(t => t.group == this && t.IsActive());
		}

		internal void NotifyToggleOn(Toggle toggle)
		{
			foreach (var t in Toggles()) {
				if (t != toggle) t.isOn = false;
			}
		}

		internal bool AnyTogglesOn() { return Toggles().Exists(t => t.isOn); }
	}

	public class Slider : Selectable
	{
		[Serializable]
		public class SliderEvent : UnityEvent<float> { }

		[SerializeField] float m_MinValue;
		[SerializeField] float m_MaxValue = 1;
		[SerializeField] bool m_WholeNumbers;
		[SerializeField] float m_Value;
		[SerializeField] SliderEvent m_OnValueChanged = new SliderEvent();

		public float minValue
		{
			get { return m_MinValue; }
			set {
				if (m_MinValue == value) return;
				m_MinValue = value;
				Set(m_Value);
			}
		}

		public float maxValue
		{
			get { return m_MaxValue; }
			set {
				if (m_MaxValue == value) return;
				m_MaxValue = value;
				Set(m_Value);
			}
		}

		public bool wholeNumbers
		{
			get { return m_WholeNumbers; }
			set {
				if (m_WholeNumbers == value) return;
				m_WholeNumbers = value;
				Set(m_Value);
			}
		}

		public float value
		{
			get { return wholeNumbers ? Mathf.Round(m_Value) : m_Value; }
			set { Set(value); }
		}

		public SliderEvent onValueChanged { get { return m_OnValueChanged; } }

		/// <summary>Clamped to the range and rounded when wholeNumbers; onValueChanged fires on a change.</summary>
		void Set(float input)
		{
			float newValue = Mathf.Clamp(input, minValue, maxValue);
			if (wholeNumbers) newValue = Mathf.Round(newValue);
			if (m_Value == newValue) return;
			m_Value = newValue;
			m_OnValueChanged.Invoke(newValue);
		}
	}

	public class ScrollRect : UIBehaviour
	{
		public RectTransform content { get; set; }
		public RectTransform viewport { get; set; }
	}

	public class InputField : Selectable { }

	public class Dropdown : Selectable { }

	public abstract class LayoutGroup : UIBehaviour
	{
		public RectOffset padding { get; set; } = new RectOffset();

		public virtual void CalculateLayoutInputHorizontal() { }
	}

	public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
		public float spacing { get; set; }
	}

	public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
	{
		public virtual void SetLayoutHorizontal() { }
	}

	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
	{
		public virtual void CalculateLayoutInputVertical() { }
		public virtual void SetLayoutVertical() { }
	}

	public class GridLayoutGroup : LayoutGroup
	{
		public enum Axis { Horizontal = 0, Vertical = 1 }

		[SerializeField] protected Axis m_StartAxis = Axis.Horizontal;

		public virtual void CalculateLayoutInputVertical() { }
		public virtual void SetLayoutHorizontal() { }
		public virtual void SetLayoutVertical() { }
	}

	public class Shadow : UIBehaviour { }

	public class Outline : Shadow { }
}
