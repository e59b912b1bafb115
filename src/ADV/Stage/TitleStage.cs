/*
 * Prepares the title screen and the save data behind its continue button. InitForGame resets the
 * game, starts the menu BGM and clears stay notifications. It then picks a save list from the
 * saved autoload indices, or the autosave list when those are invalid, and builds _saveData at the
 * chosen index. A file id other than -2 or -1 is loaded asynchronously, and the coroutine yields
 * each frame until the callback clears _loadingFlag. Continue stays disabled while _saveData is
 * null.
 */
using UnityEngine.UI;
using UnityEngine;
using System.Collections;

namespace ADV.Stage
{
[System.Serializable]
public class TitleStage : ExternalStage
{

	public const string STAGE_KEY = "title";

	#region Inspecter設定
	[SerializeField] Button _continueButton;
	[SerializeField] Button _loadButton;
	[SerializeField] Button _bonusButton;
	#endregion

	Data.SaveData _saveData;
	bool _loadingFlag;


	public override System.Collections.IEnumerator InitForGame()
	{
		yield return base.InitForGame();

		// コンティニュー用データの用意
		// データが壊れていなければ再開可能
		var adv = Adventure.adventure;
		var settings = adv.settings;
		
		// (リザルト画面やバックログで壊れる事があるので)改めて初期化
		adv.ResetGame();
		adv.currentSaveData = null;
		// タイトルBGMをスタートさせる
		adv.StartBGM("menu_bgm", 2f);
		adv.notificationController.DisappearAllStayNotification();

		_loadingFlag = false;
		Data.SaveInfoList autoLoadSaveInfoList = null;
		// Stays 0 when the autoload indices are invalid, so the first autosave entry is used.
		int autoLoadDataIndex = 0;
		// ロード種別の指定があればそれに従う
		var savePage = settings.anyInfos.savePageInfo;
		if (savePage.isAutoloadIndiceValid) {
			int fileId = savePage.autoloadFileId;
			autoLoadDataIndex = savePage.autoloadDataIndex;

			switch (fileId) {
				case -2:
					// オートセーブ
					autoLoadSaveInfoList = adv.autoSaveInfoList;
					break;
				case -1:
					// クイックセーブ
					autoLoadSaveInfoList = adv.quickSaveInfoList;
					break;
				default:
					autoLoadSaveInfoList = null;
					_loadingFlag = true;
					settings.asyncExecuter.AddLoadSaveInfoList(fileId, (saveInfoList0) => {
						if (saveInfoList0 != null) {
							_saveData = saveInfoList0.CreateSaveDataAtIndex(autoLoadDataIndex);
						}
						_loadingFlag = false;
					});
					break;
			}
		} else {
			autoLoadSaveInfoList = adv.autoSaveInfoList;
		}

		if (autoLoadSaveInfoList == null) {
			do {
				yield return null;
			} while (_loadingFlag);
		} else {
			_saveData = autoLoadSaveInfoList.CreateSaveDataAtIndex(autoLoadDataIndex);
		}
		_continueButton.interactable = _saveData != null;
		// 鑑賞モードは１つでもシナリオが終わっていれば使える
		_bonusButton.interactable = this.settings.anyInfos.sceneInfoPool.IsFinishedSceneIncluded();
	}

	protected override Resource.SceneResources CreateSceneResources()
	{
		var res = Resource.SceneResources.Create(settings.systemResources);
		res.GetCreateResourceHolderWithKey("menu_bgm", Resource.ResourceType.BGM);
		return res;
	}

	protected override UnityEngine.KeyCode[] CreateShortcutKeycodeArray()
	{
		// F9 is the only shortcut, and it fires the load button's click only while that button is
		// interactable.
		return new UnityEngine.KeyCode[] {KeyCode.F9};
	}

	protected override void ExecuteShortcut(UnityEngine.KeyCode keyCode)
	{
		switch (keyCode) {
			case KeyCode.F9:
				if (_loadButton.interactable) {
					_loadButton.onClick.Invoke();
				}
				break;

			default:
				break;
		}
	}

	#region (コンティニュー)
	public override bool SetGameSystemEvent(string name, params string[] values)
	{
		if (name == "SetValue") {
		   if (2 <= values.Length
		       && values[0] == "Execute"
		       && values[1] == "Continue")
		    {
		    	// Resumes once the ADV stage is pushed (refused with no Adventure); _saveData is
		    	// passed as is even when it is null.
		    	if (StageManager.stageManager.PushStageName("ADV")) {
		    		Adventure.adventure.Resume(_saveData);
		    	}
		    }

		    // Any SetValue event is reported as handled, even when it is not the Continue request.
		    return true;
		}
		return base.SetGameSystemEvent(name, values);
	}
	#endregion

}
}
