/*
 * Runs a modal alert. Setup resolves the title, message, cancel, button and toggle texts through
 * LocalizedStrings, and SetupView pushes them into an AlertView and wires its button callback; the
 * PopoverController base then animates it open and closed. A static list tracks each alert from
 * the start of its open animation until its close finishes or it is destroyed, and isActive
 * reports whether that list is non-empty. Button presses go to the buttonPushed handler, and the
 * alert closes unless that handler returns true.
 */
using System.Collections.Generic;
using UnityEngine;
using VELVEREN.System;
using VELVEREN.View;

namespace VELVEREN.Controller {
public class AlertController : PopoverController {

	public delegate bool ButtonPushed(AlertController alrtCtrl,int index);
	public const int CANCEL_BUTTON_INDEX = 0;

	/// <summary>
	/// Holds the alerts currently shown. RegisterAlert skips duplicates, so each alert appears at
	/// most once.
	/// </summary>
	private static List<AlertController>	_alertCtrlList = new List<AlertController>();
	private static AlertController			_defaultAlertController = null;

	private	AlertView		_view = null;
	private ButtonPushed	_buttonPushed = null;
	private	int				_intTag = 0;

	private	string			_title = null;
	private	string			_message = null;
	private	string			_cancel = null;
	private	string[]		_buttons = null;
	private	string[]		_toggles = null;
	private int[]			_toggleValues = null;
	private	int				_cancelButtonIndex = 0;

	public static void SetDefaultAlertController(AlertController alertController) {
		_defaultAlertController = alertController;
	}

	/// <summary>
	/// Returns null until SetDefaultAlertController has been given a template. Otherwise it clones
	/// the template's whole GameObject and returns the clone's AlertController.
	/// </summary>
	public static AlertController CreateDefaultAlertController() {
		if (_defaultAlertController == null) {
			return null;
		}
		GameObject go = Object.Instantiate<GameObject>(_defaultAlertController.gameObject);
		return go.GetComponent<AlertController>();
	}

	public static bool isActive {
		get {
			return _alertCtrlList.Count != 0;
		}
	}

	private static void RegisterAlert(AlertController alert) {
		if (_alertCtrlList.IndexOf(alert) < 0) {
			_alertCtrlList.Add(alert);
		}
	}

	private static void UnregisterAlert(AlertController alert) {
		_alertCtrlList.Remove(alert);
	}

	public override IPopoverView popoverView {
		get {
			return _view;
		}
	}

	public string title {
		get {
			return _title;
		}
	}

	public string message {
		get {
			return _message;
		}
	}

	public string cancelButtonText {
		get {
			return _cancel;
		}
	}

	public int buttonCount {
		get {
			return _buttons.GetCount();
		}
	}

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

	public int intTag {
		get {
			return _intTag;
		}
		set {
			_intTag = value;
		}
	}

	public ButtonPushed buttonPushed {
		get {
			return _buttonPushed;
		}
		set {
			_buttonPushed = value;
		}
	}

	/// <summary>
	/// Returns null when GetCount reports zero entries. Otherwise it returns an array in which each
	/// entry is replaced by strs.StringWithKey of the original entry.
	/// </summary>
	private string[] SetupStringArray(string[] array,LocalizedStrings strs) {
		if (array.GetCount() == 0) {
			return null;
		}
		array = array.Copy();
		for (int i = 0,max = array.Length; i < max; ++i) {
			array[i] = strs.StringWithKey(array[i]);
		}
		return array;
	}

	/// <summary>
	/// Must run before SetupView, which reads the resolved strings. A null strs falls back to
	/// LocalizedStrings.empty.
	/// </summary>
	public void Setup(LocalizedStrings strs,string title,string message,string cancel,string[] buttons,string[] toggles) {
		if (strs == null) {
			strs = LocalizedStrings.empty;
		}
		_title = strs.StringWithKey(title);
		_message = strs.StringWithKey(message);
		_cancel = strs.StringWithKey(cancel);
		_buttons = buttons.Copy();
		_buttons = SetupStringArray(buttons,strs);
		_toggles = SetupStringArray(toggles,strs);
	}

	public void SetupView(AlertLocalizer locl,AlertView view) {
		if (view == null) {
			Debug.LogError("viewがnull");
			return;
		}
		// The localizer is chosen in this order: the argument, then
		// AlertLocalizer.defaultAlertLocalizer, then a new AlertLocalizerJaJP.
		if (locl == null) {
			locl = AlertLocalizer.defaultAlertLocalizer;
			if (locl == null) {
				locl = new AlertLocalizerJaJP();
			}
		}
		// The cancel button counts toward the total, which is capped at the view's maxButtonCount.
		// For example, 3 buttons plus cancel with a maximum of 3 gives 3, and the localizer picks
		// the cancel slot from that count. Without cancel text, _cancelButtonIndex stays -1.
		int maxButton = view.maxButtonCount;
		int buttons = _buttons.GetCount();
		_cancelButtonIndex = -1;
		if (_cancel != null) {
			++buttons;
		}
		if (buttons > maxButton) {
			buttons = maxButton;
		}
		if (_cancel != null) {
			_cancelButtonIndex = locl.GetCancelButtonIndex(buttons);
		}
		view.title = title;
		view.message = message;
		view.SetupButtons(_buttons,_cancelButtonIndex,_cancel);
		view.SetupToggles(_toggles);
		view.Layout();
		// Passing false keeps the view's local layout values when it is parented under this
		// controller.
		view.transform.SetParent(transform,false);
		if (view.buttonCount != 0) {
			view.buttonPushed = ViewButtonPushed;
		}
		_view = view;
		// Records the view's current toggle states as bit flags in _toggleValues. The array gets
		// one int per four toggles, rounded up, so 5 toggles give 2 ints.
		int count = view.toggleCount;
		if (count != 0) {
			const int IntSize = 4;
			int valueSize = (count + IntSize - 1) / IntSize;
			_toggleValues = new int[valueSize];
			int index = 0;
			int shift = 0;
			int bit = 1;
			for (int i = 0; i < count; ++i) {
				if (shift > IntSize) {
					shift = 0;
					++index;
					bit = 1;
				}
				if (_view.ToggleValueAtIndex(i)) {
					_toggleValues[index] |= bit;
				}
				++shift;
				bit <<= 1;
			}
		} else {
			_toggleValues = null;
		}
	}

	protected virtual float openTime {
		get {
			return 0.3f;
		}
	}

	/// <summary>
	/// Opens with the overshooting popup scale and an alpha that starts at 0.5. Closing eases the
	/// scale from 1 down to 0.5 while alpha fades linearly to 0.
	/// </summary>
	public void StartOpen() {
		StartOpen(openTime,PopoverController.TransitionCurvePopup,PopoverController.TransitionCurveLinearHalf);
	}

	protected virtual float closeTime {
		get {
			return 0.3f;
		}
	}

	public void StartClose() {
		StartClose(closeTime,PopoverController.TransitionCurveEaseOutHalf,PopoverController.TransitionCurveLinear);
	}

	public bool ToggleValueAtIndex(int index) {
		return _view.ToggleValueAtIndex(index);
	}

	public void SetToggleValueAtIndex(int index,bool value) {
		_view.SetToggleValueAtIndex(index,value);
	}

	/// <summary>
	/// Index CANCEL_BUTTON_INDEX (0) is accepted only when cancel text was set. Other ids are
	/// accepted from 1 up to buttonCount, and anything else is ignored.
	/// </summary>
	protected void PushButton(int id) {
		if (id == CANCEL_BUTTON_INDEX) {
			if (_cancel == null) {
				return;
			}
		}
		else if (id < 0 || id > buttonCount) {
			return;
		}
		ViewButtonPushed(_view,id);
	}

	/// <summary>
	/// A handler that returns true keeps the alert open. With no handler, or a handler that returns
	/// false, the close animation starts.
	/// </summary>
	private void ViewButtonPushed(AlertView alertView,int id) {
		if (_buttonPushed == null || (_buttonPushed(this,id) == false)) {
			StartClose();
		}
	}

	/// <summary>
	/// Registration happens before the open animation, so isActive is already true while the alert
	/// opens.
	/// </summary>
	protected override void AnimationWillStart(bool isClose) {
		base.AnimationWillStart(isClose);
		if (!isClose) {
			RegisterAlert(this);
		}
	}

	protected override void AnimationDidFinish(bool isClose) {
		base.AnimationDidFinish(isClose);
		if (isClose) {
			UnregisterAlert(this);
		}
	}

	/// <summary>
	/// Removes the alert from the static list if it is destroyed without finishing a close
	/// animation.
	/// </summary>
	private void OnDestroy() {
		UnregisterAlert(this);
	}
}

}
