// Stand-in for the engine's canvas types (Canvas, CanvasGroup, Mesh, UIVertex, RectOffset): not the engine. Only
// the members that src/ calls; nothing is drawn. A CanvasGroup's interactable and blocksRaycasts are read by the
// stand-in's pointer (EventSystems.PointerHost).
using System;

namespace UnityEngine
{
	public sealed class Canvas : Behaviour { }

	public sealed class CanvasGroup : Behaviour
	{
		public float alpha { get; set; } = 1f;
		public bool interactable { get; set; } = true;
		public bool blocksRaycasts { get; set; } = true;
	}

	public sealed class Mesh : Object { }

	public struct UIVertex
	{
		public Vector3 position;
		public Color32 color;
	}

	[Serializable]
	public class RectOffset
	{
		public int top { get; set; }
		public int bottom { get; set; }
	}
}
