using UnityEngine;

namespace AW.Extension
{
	public static class TransformExtension
	{
		public static RectTransform GetRectTransform(this Transform transform)
		{
			return transform as RectTransform;
		}
	}
}
