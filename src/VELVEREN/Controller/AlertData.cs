/*
 * Serializable record of one alert definition: an id, a style, and the texts for the title,
 * message, cancel, buttons and toggles. Unity serialization fills these fields, and they are
 * exposed only through read-only accessors.
 */
using UnityEngine;
using VELVEREN.System;

namespace VELVEREN.Controller {
[global::System.Serializable]
public class AlertData {

	[SerializeField]	private	string		_id = null;
	[SerializeField]	private	string		_style = null;
	[SerializeField]	private	string		_title = null;
	[SerializeField]	private	string		_message = null;
	[SerializeField]	private	string		_cancel = null;
	[SerializeField]	private	string[]	_buttons = null;
	[SerializeField]	private	string[]	_toggles = null;

	public string id {
		get {
			return _id;
		}
	}

	public string style {
		get {
			return _style;
		}
	}

	public string message {
		get {
			return _message;
		}
	}

	public string cancel {
		get {
			return _cancel;
		}
	}

	public int buttonCount {
		get {
			return _buttons.GetCount();
		}
	}

	/// <summary>
	/// ButtonAt and ToggleAt read entries by index through GetAt. The matching counts come from
	/// GetCount.
	/// </summary>
	public string ButtonAt(int index) {
		return _buttons.GetAt(index);
	}

	public int toggleCount {
		get {
			return _toggles.GetCount();
		}
	}

	public string ToggleAt(int index) {
		return _toggles.GetAt(index);
	}
}

}
