/*
 * Runs a normal script by passing each command to the single Adventure instance captured at
 * construction, along with its history controller and current save data. A true return lets the
 * runner go on at once. False is returned by commands that pass control elsewhere (choices, stage
 * changes, text, waits, jumps to another script), and by AnimWait while a scene animation is
 * running. State kept across calls is the current script label, set by SetScriptLabel or a Script
 * command, and the speaker id from the last Name command, which the text commands read. Instances
 * come only from Create, which returns null when no Adventure exists.
 */
using UnityEngine;

using System;
using ADV.Controller;
using ADV.Data;

namespace ADV.Script {
// 通常スクリプトの挙動を規定するクラス
public class CSVSerialScriptExecuter : CSVScriptExecuter {
    
    ///////////////////// プライベートな変数 /////////////////////

    private Adventure _adv;
    /// <summary>
    /// Every Talk, Text and Mono command adds an entry through this controller.
    /// </summary>
    private HistoryController _hstrCtrl;
    private string _scriptLabel;
    /// <summary>
    /// Stays null until the first Name command, then holds that speaker until the next Name
    /// command.
    /// </summary>
    private string _nameChrId = null;

    /////////////////////// 内部処理 ///////////////////////

    // コンストラクタ
    private CSVSerialScriptExecuter() {
        // The constructor is private and only Create calls it, after checking that
        // Adventure.adventure is not null, so these dereferences do not fail there.
        _adv = Adventure.adventure;
        _hstrCtrl = _adv.overlay.historyController;
    }

    ///////////////////// プロパティ /////////////////////

    // スクリプトラベル
    public override string scriptLabel { get { return _scriptLabel; } }

    /// <summary>
    /// スクリプトラベルを設定
    /// </summary>
    /// <param name="label">スクリプトラベル</param>
    public override void SetScriptLabel(string label) {
        // A null or empty label is rejected and the previous label is kept.
        if(string.IsNullOrEmpty(label)) {
            Debug.LogError("labelが空");
            return;
        }
        _scriptLabel = label;
    }

    /////////////////////// 各種コマンドメソッド ///////////////////////

    public override bool AnimWait(CSVScriptRunner runner, CSVScriptCommand command) {
        // Reports the command as unfinished for as long as a scene animation is running.
        if(_adv.isSceneAnimating) return false;
        return true;
    }

    public override bool BG(CSVScriptRunner runner, CSVScriptCommand command) {
        _adv.SetBackground(command.bgCommand.bgResourceInfo);
        return true;
    }

    public override bool BGM(CSVScriptRunner runner, CSVScriptCommand command) {
        _adv.StartBGM(command.resourceLabel, command.time);
        return true;
    }

    public override bool Choice(CSVScriptRunner runner, CSVScriptCommand command) {
        // The choice is recorded in the save data before the options are shown. The player's pick
        // arrives later through SetChoice.
        _adv.currentSaveData.AddChoice(_scriptLabel, command.indexLabel);
        _adv.StartChoice(command.targetLabel, command.CreateDataLabelArray());
        return false;
    }

    public override bool Chr(CSVScriptRunner runner, CSVScriptCommand command) {
        _adv.SetCharacter(command.targetLabel, command.resourceLabel);
        return true;
    }

    public override bool ChrAnim(CSVScriptRunner runner, CSVScriptCommand command) {
        // The skip flag is passed on so the animation can finish at once while skipping.
        _adv.AddCharacterAnimation(command.targetLabel, command.animaterManager
                                  , command.animationParams, _adv.isSkipNeeded);
        return true;
    }

    public override bool ChrDelete(CSVScriptRunner runner, CSVScriptCommand command) {
        _adv.DeleteCharacter(command.targetLabel);
        return true;
    }

    public override bool ChrPat(CSVScriptRunner runner, CSVScriptCommand command) {
        string errorMsg = _adv.SetCharacterPattern(command.targetLabel, command.dataLabel
                                                  , command.resourceLabel, _adv.isSkipNeeded ? null : command.animationParams);
        if(errorMsg != null) Debug.LogErrorFormat("{0}(行:{1})", errorMsg, (command.rowIndex + 1));
        return true;
    }

    public override bool ChrPos(CSVScriptRunner runner, CSVScriptCommand command) {
        _adv.SetCharacterPosition(command.targetLabel, command.dataLabel);
        return true;
    }

    public override bool GoTo(CSVScriptRunner runner, CSVScriptCommand command) {
        return this.GoToCommon(runner, command, command.dataLabel);
    }

    private bool GoToCommon(CSVScriptRunner runner, CSVScriptCommand command, string jumpLabel) {
        // 共通処理
        SaveData sv = _adv.currentSaveData;
        // The already-read key is added on every path, before deciding where to jump.
        runner.AddAlreadyReadKey(sv, command.indexLabel);

        // "*" ends the current script here: the scene is marked passed and no load happens.
        bool isSameScript = (jumpLabel == "*");
        if(!isSameScript) {
            // 同じスクリプト内にラベルがある場合は、その位置へジャンプする
            int index = runner.csvScript.IndexWithIndexLabel(jumpLabel);
            if(index >= 0) {
                runner.JumpWithIndex(index);
                return true;
            }
        }
        // This point is reached only for "*" or for a label missing from the current script. Both
        // mark this script's scene as passed.
        sv.AddSceneKey(this.scriptLabel);
        _adv.settings.anyInfos.sceneInfoPool.SetPassed(this.scriptLabel);
        if(isSameScript) {
            runner.Stop();
            return true;
        }

        // ロードされていない場合
        _adv.overlay.StartLoading("loading");
        _adv.ExecuteAutoSaveIfNeeded();
        _adv.ScriptGoToFromScript(jumpLabel, null, null);
        return false;
    }

    public override bool Label(CSVScriptRunner runner, CSVScriptCommand command) {
        return true;
    }

    public override bool Name(CSVScriptRunner runner, CSVScriptCommand command) {
        _nameChrId = command.targetLabel;
        _adv.SetName(_nameChrId);
        return true;
    }

    public override bool Script(CSVScriptRunner runner, CSVScriptCommand command) {
        SaveData sv = _adv.currentSaveData;
        // The chained assignment updates the save data's scene key and the executer's label
        // together. The last shown text is then cleared.
        sv.sceneKey = _scriptLabel = command.dataLabel;
        sv.SetText(null, null);
        return true;
    }

	public override bool SE(CSVScriptRunner runner, CSVScriptCommand command) {
		SEController sec = _adv.seController;

		string label = command.resourceLabel;
		// The command's time field is used as the volume for every SE style.
		float volume = command.time;
		bool isLoop = false;
		switch(command.seCommand.style) {
			case ADV.Script.Script.SEStyle.Loop:
				// A Loop command without a label only changes the volume of the playing loop.
				if(label == null) {
					// ラベルがない場合は、音量のみ変更する
					sec.SetLoopVolume(volume);
					break;
				}
				isLoop = true;
				// A Loop command with a label falls through to the Once case with isLoop set, so
				// both cases share clip lookup and playback.
				goto case ADV.Script.Script.SEStyle.Once;
			case ADV.Script.Script.SEStyle.Once:
				if(label == null) break;
				var clip = _adv.currentScene.resources.AudioClipWithKey(label);
				// A label with no matching clip in the current scene's resources is skipped
				// without an error.
				if(clip == null) break;
				sec.StartSE(label, clip, volume, isLoop);
			break;
			case ADV.Script.Script.SEStyle.Stop:
				sec.StopLoop(volume);
			break;
		}

		return true;
	}	

    public override bool StageAnim(CSVScriptRunner runner, CSVScriptCommand command) {
        _adv.StartStageAnimation(command.animaterManager, command.animationParams, _adv.isSkipNeeded);
        return true;
    }

    public override bool StageChange(CSVScriptRunner runner, CSVScriptCommand command) {
        CSVScriptCommandStageChange scCmd = command.stageChangeCommand;
        _adv.StartChangeNextStage(base.PrepareStage(_adv, scCmd.stageExtensionDef), scCmd.transitionLabel, command.time);
        // Returns false so the runner waits while the stage change runs.
        return false;
    }

    public override bool StageInit(CSVScriptRunner runner, CSVScriptCommand command) {
        _adv.InitNextStage();
        return true;
    }

    public override bool Switch(CSVScriptRunner runner, CSVScriptCommand command) {
        string lbl = command.targetLabel;
        int index;
        try {
            // The variable is usually written by SetChoice as a number string. A value outside the
            // data labels falls back to index 0: with two labels, a value of "2" logs an error and
            // uses index 0.
            index = Int32.Parse(_adv.currentSaveData.VariableWithKey(lbl));
            int cnt = command.dataLabelCount;
            if(index < 0 || index >= cnt) {
                Debug.LogErrorFormat("変数 {0}(値:{1}) が、分岐ラベル {2}(個数:{3}) と合っていない", lbl, index, command.indexLabel, cnt);
                index = 0;
            }
        } catch(Exception) {
            Debug.LogErrorFormat("変数 {0} が存在しない", lbl);
            index = 0;
        }
        return this.GoToCommon(runner, command, command.DataLabelAt(index));
    }

    public override bool Talk(CSVScriptRunner runner, CSVScriptCommand command) {
        return SetText(command);
    }

    public override bool Text(CSVScriptRunner runner, CSVScriptCommand command) {
        return SetText(command);
    }

    public override bool Mono(CSVScriptRunner runner, CSVScriptCommand command) {
        return SetText(command);
    }

    // text/mono/talk 共通処理
    private bool SetText(CSVScriptCommand command) {
        CSVScriptCommandTextBase textBaseCmd = command.textBaseCommand;
        ADV.Script.Script.TextType textType = textBaseCmd.textType;
        string voiceLabel = command.resourceLabel;
        string nameLabel;

        switch(textType) {
            case ADV.Script.Script.TextType.Mono:
                // Mono shows the current speaker's name unless the speaker id is "me", in which
                // case no name is shown.
                nameLabel = (_nameChrId != "me") ? _nameChrId : null;
                break;
            case ADV.Script.Script.TextType.Text:
                nameLabel = null;
                break;
            case ADV.Script.Script.TextType.Talk:
                nameLabel = _nameChrId;
                break;
            default:
                Debug.LogError("処理が未実装");
                // An unknown text type logs an error and is then handled like Text, with no name.
                goto case ADV.Script.Script.TextType.Text;
        }

        string text = command.text;

        // 履歴
        _hstrCtrl.AddHistoryItemData(HistoryItemData.Create(_scriptLabel
                                                           , command.indexLabel, _nameChrId, textType
                                                           , text, voiceLabel));

        // 最後に表示した文章の記録
        string indexLabel = command.indexLabel;
        _adv.currentSaveData.SetText(indexLabel, text);

        // タイプライター機能でセットする
        _adv.SetText(text, nameLabel, textType, (command.resourceLabel != null ? indexLabel : null)
                    , textBaseCmd.iconLabel, textBaseCmd.isAlreadyRead);
        return false;
    }

    public override bool Wait(CSVScriptRunner runner, CSVScriptCommand command) {
        _adv.SetWait(command.time);
        // The command stays unfinished while the wait set on Adventure runs.
        return false;
    }

    public override bool SetChoice(CSVScriptRunner runner, int choiceIndex) {
        CSVScriptCommand cmd = runner.executingCommand;
        // Nothing is stored when the index is negative or the executing command is not a Choice,
        // and true is returned either way.
        if(choiceIndex < 0 || cmd == null || cmd.commandID != CSVScript.CommandID.Choice) return true;
        string choice = cmd.targetLabel;
        // The chosen option's id is stored in the choice info and as a save variable named after
        // the choice. A later Switch on that label parses this value to pick its branch.
        int id = cmd.IntValueAt(choiceIndex);
        _adv.settings.anyInfos.choiceInfo.SetChoiceWithId(choice, id);
        _adv.currentSaveData.SetVariable(choice, id.ToString());
        return true;
    }

    ///////////////////// シーンを構成する主要な物 /////////////////////
    public static CSVSerialScriptExecuter Create() {
        // AdventureがなければnullでExecuterが使用されている、バグ。
        if(Adventure.adventure == null) {
            // Returns null without constructing, since the constructor would dereference a missing
            // Adventure.
            Debug.LogError("Adventureが動作していない");
            return null;
        }
        return new CSVSerialScriptExecuter();
    }
}
}
