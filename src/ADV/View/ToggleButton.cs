using UnityEngine;
using UnityEngine.UI;

namespace ADV.View
{
	/// <summary>
	/// A button that also holds an on/off state (the text window's auto and skip buttons): on, its image is grey.
	/// </summary>
	public class ToggleButton : Button
	{
		bool _isToggled;

		public bool isToggled
		{
			get { return _isToggled; }
			set
			{
				_isToggled = value;
				image.color = value ? new Color(0.6f, 0.6f, 0.6f, 1f) : Color.white;
			}
		}
	}
}
