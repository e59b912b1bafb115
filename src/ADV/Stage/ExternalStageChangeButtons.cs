/*
 * Wires a stage's save, load, system, title and exit buttons to game system events. Awake finds
 * the enclosing stage, disables the buttons forbidden in the current context and adds click
 * listeners only to the enabled ones. A click, or InvokeButtonPushed on an interactable button,
 * sends an event when the stage implements IGameSystem.
 */
using System;
using ADV;

using UnityEngine;
using UnityEngine.UI;

namespace ADV.Stage
{


/// <summary>
/// 外部ステージ変更ボタン
/// </summary>
[Serializable]
public class ExternalStageChangeButtons : MonoBehaviour
{

public enum ButtonId : byte {
	Save, Load, System, Title, Exit,
}

[SerializeField]
Button _saveButton;
[SerializeField]
Button _loadButton;
[SerializeField]
Button _systemButton;
[SerializeField]
Button _titleButton;
[SerializeField]
Button _exitButton;

Button[] _buttons;
IGameSystem _gameSys;

public void InvokeButtonPushed(ButtonId id)
{
	if(!_buttons[(byte)id].interactable) return;
	ButtonPushed(id);
}

void ButtonPushed(ButtonId id)
{
	if(_gameSys == null) return;
	switch(id) {
	case ButtonId.Title:
		_gameSys.SetGameSystemEvent("PopScene", "title");
		break;
	case ButtonId.Exit:
		_gameSys.SetGameSystemEvent("ExitGame", null);
		break;
	default:
		// Save, Load and System send ChangeScene with the lower-case enum name, for example
		// "save".
		_gameSys.SetGameSystemEvent("ChangeScene", System.Enum.GetName(typeof(ButtonId), id).ToLower());
		break;
	}
}

const int ALERT_TAG_APPROVE_RETURN_TO_TITLE = 1;

void Awake()
{
	// The array order must match ButtonId, because index i is both the id and bit i of the flag
	// masks.
	_buttons = new Button[] {
		_saveButton, _loadButton, _systemButton, _titleButton, _exitButton,};
	var forbidFlags = 0;
	var stage = Stage.FindStageForUpstream(transform);
	if(stage == null) {
		Debug.LogError("ステージが見つからない");
	} else {
		_gameSys = stage as IGameSystem;
		try {
			// A stage named after a button, in any letter case, disables that button; for example,
			// stage "Load" sets bit 1. Other names throw, and the exception is ignored.
			forbidFlags |= (1 << (byte)Enum.Parse(typeof(ButtonId), stage.stageName, true));
		} catch(Exception) {}
	}
	var sm = StageManager.stageManager;
	// The title check takes priority, so only Save is blocked when coming from the title (there is
	// no game to save), even during bonus.
	if(sm.previousStageName == "title") { // タイトルから来たときはセーブ禁止
		forbidFlags |= 1 << (byte)ButtonId.Save;
	} else if(sm.Contains("bonus")) { // ボーナス中にはロード禁止とタイトルボタン禁止
		forbidFlags |= (1 << (byte)ButtonId.Load) | (1 << (byte)ButtonId.Title);
	}
	int len = _buttons.Length;
	var allowFlags = ~forbidFlags;
	int flag = 1;
	for(int i = 0; i < len; ++i) {
		var b = _buttons[i];
		if(b != null) {
			bool inter = (allowFlags & flag) != 0;
			b.interactable = inter;
			if(inter) {
				// Copied on each iteration so that each listener keeps its own id.
				var buttonId = (ButtonId)(byte)i;
				b.onClick.AddListener(() => {ButtonPushed(buttonId);});
			}
		}
		flag <<= 1;
	}
}

} // class ExternalStageChangeButtons

} // namespace ADV
