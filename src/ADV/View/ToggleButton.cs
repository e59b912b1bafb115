using UnityEngine.UI;

namespace ADV.View
{
	/// <summary>
	/// A button that also holds an on/off state (the text window's auto and skip buttons).
	/// </summary>
	public class ToggleButton : Button
	{
		public bool isToggled { get; set; }
	}
}
