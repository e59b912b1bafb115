/*
 * Parses the "plist" TextAsset from Resources with the default creater and logs the result written
 * back as JSON.
 */
using UnityEngine;

namespace VELVEREN.Data
{
	public class PropertyTest : MonoBehaviour
	{
		private void Start()
		{
			Debug.Log(Property.FromJson(Resources.Load<TextAsset>("plist").text, null).ToString());
		}
	}
}
