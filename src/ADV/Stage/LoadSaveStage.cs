/*
 * Shared base for the load and save screens; it keeps the save-info list of the page chosen in the
 * page selector and connects that selector, the slot list view and the Execute, Copy and Delete
 * buttons. The page's file id picks the list: -2 and -1 reuse the auto and quick lists held by
 * Adventure, and any other id is loaded through Settings or, when nothing comes back, created new.
 * Writes to storage run on the async executer, and their results return to the main thread to
 * update the overlay, the slot view and the button states. Copying takes two steps: the Copy
 * button picks a slot, and the next press on an unlocked slot writes it there. Subclasses decide
 * through forSave how the buttons are enabled, and through SaveInfoListViewExecute what Execute
 * does.
 */
using UnityEngine;

using VELVEREN.Controller;
using AW.Extension;

using ADV.Data;
using ADV.Controller;
using ADV.View;
using ADV.Resource;

namespace ADV.Stage
{

	[System.Serializable]
	public abstract class LoadSaveStage : ExternalStageChangeButtonsStage
	{
		[SerializeField]
		SaveDataPageSelector _pageSelector;
		[SerializeField]
		SaveLoadFunctionButtons _functionButtons;
		[SerializeField]
		SaveInfoListView _saveInfoListView;
		/// <summary>
		/// List for the page on screen, replaced on each page change; InitForGame waits for it to
		/// stop being null while the async load runs.
		/// </summary>
		SaveInfoList _saveInfoList;
		SavePageInfo _savePageInfo;

		/// <summary>
		/// Slot index chosen for deletion, read later by DoDelete and its main-thread callback.
		/// </summary>
		int _fileInfoIndex;

		protected abstract bool forSave { get; }
		protected abstract void SaveInfoListViewExecute (SaveInfoListView listView, SaveInfoView view);

		/// <summary>
		/// While this is non-null the stage is in copy mode, and a press on a slot becomes a copy
		/// target instead of a selection.
		/// </summary>
		SaveInfo _pickedSaveInfo;
		string _pickedSaveData;
		protected SaveInfoList saveInfoList{ set{_saveInfoList = value;} get{return _saveInfoList;}}

		#region implementation

		protected override void InitForDebug ()
		{
			base.InitForDebug ();

			// The debug start skips page loading and builds a list through SaveInfoList.Create
			// with int.MinValue as its file id.
			_saveInfoList = SaveInfoList.Create (int.MinValue);

			InitCommon ();
		}

		public override System.Collections.IEnumerator InitForGame ()
		{
			yield return base.InitForGame ();

			InitCommon ();

			// Hooked up before the list is loaded, so presses on the view already reach this
			// stage.
			_saveInfoListView.viewPushed = SaveInfoListViewPushed;

			// ページに対応するセーブ情報リストの取得
			int fileId = _pageSelector.CreateSelectedFileId ();
			switch (fileId) {
			case -2: // オートセーブデータ
				_saveInfoList = Adventure.adventure.autoSaveInfoList;
				break;
			case -1:	// クイックセーブデータ
				_saveInfoList = Adventure.adventure.quickSaveInfoList;
				break;
			default: // ファイル
				// Any other page is loaded on the async executer; when the load gives back null a
				// new list for that file id is used.
				Settings.settings.asyncExecuter.AddLoadSaveInfoList (fileId, (SaveInfoList saveInfoList) => {
					if (saveInfoList == null) {
						saveInfoList = SaveInfoList.Create (fileId);
					}
					_saveInfoList = saveInfoList;
				});
				// Yields one frame at a time until the load callback assigns the list, so the view
				// setup below never sees a null list.
				while (_saveInfoList == null) {
					yield return null;
				}
				break;
			}

			// viewの初期化
			_saveInfoListView.Init (forSave);
			_saveInfoListView.toggleChanged = SaveInfoViewToggleChanged;

			SetupSaveInfoListView ();
		}
		#endregion

		/// <summary>
		/// Lock and autoload state for the view: the quick and auto lists (-1, -2) get isAutoLock
		/// false and file pages get true.
		/// </summary>
		private void SetupSaveInfoListView ()
		{
			bool isAutoLock;
			switch (_saveInfoList.fileId)
			{
			case -1:
			case -2:
				isAutoLock = false;
				break;
			default:
				isAutoLock = true;
				break;
			}

			// The autoload slot is shown only on its own page; for example autoloadFileId 3 with
			// index 5 gives 5 on page 3 and -1 on page 4.
			int autoloadDataIndex = _savePageInfo.currentFileId == _savePageInfo.autoloadFileId ? 
				_savePageInfo.autoloadDataIndex : -1;

			_saveInfoListView.Setup (_saveInfoList, isAutoLock, autoloadDataIndex);
		}

		/// <summary>
		/// Leaves copy mode by dropping the picked slot and its data.
		/// </summary>
		private void ResetCopy ()
		{
			_pickedSaveInfo = null;
			_pickedSaveData = null;
		}
		private void FunctionButtonPushed (SaveLoadFunctionButtons funcBtns, SaveLoadFunctionButtons.ButtonType btnType)
		{
			switch (btnType) {
			case SaveLoadFunctionButtons.ButtonType.Execute:
				SaveInfoListViewPushed (_saveInfoListView, _saveInfoListView.selectedInfoViewIndex, true);
				break;

			case SaveLoadFunctionButtons.ButtonType.Delete:
				DeleteButtonPushed ();
				break;

			// The first press picks the selected slot and disables Execute and Delete; Copy keeps
			// its state, so a second press cancels and recomputes the buttons from the current
			// selection.
			case SaveLoadFunctionButtons.ButtonType.Copy:
				if (_pickedSaveInfo != null) {
					ResetCopy ();
					SetFunctionButtonsEnabled (_saveInfoListView.selectedInfoViewIndex);
				} else {
					int index = _saveInfoListView.selectedInfoViewIndex;
					_pickedSaveInfo = _saveInfoList.SaveInfoAt (index);
					_pickedSaveData = _saveInfoList.TextSaveDataAt (index);
					_functionButtons.SetExecutable (false);
					_functionButtons.SetDeletable (false);
				}
				break;
			}
		}

		/// <summary>
		/// Common setup for both start paths. It reads the shared page info from settings, points
		/// the selector at the stored page, and starts with all buttons off.
		/// </summary>
		void InitCommon ()
		{
			// セーブページの初期化
			_savePageInfo = Settings.settings.anyInfos.savePageInfo;
			_pageSelector.Setup (_savePageInfo.currentFileId);
			// Stores the file id of the page the selector settled on, which can differ from the
			// saved id when that id is out of range.
			_savePageInfo.currentFileId = _pageSelector.CreateSelectedFileId ();
			_pageSelector.buttonSelected = PageSelectorButtonSelected;

			// 機能選択ボタンの初期化
			_functionButtons.Init ();
			_functionButtons.buttonPushed += FunctionButtonPushed;
			// -1 turns all three buttons off until a slot is selected.
			SetFunctionButtonsEnabled (-1);
		}

		/// <summary>
		/// Writes the list only if it is marked modified, for example after a lock toggle; page and
		/// autoload info are saved separately when needed.
		/// </summary>
		protected void SaveSaveInfoListIfNeeded ()
		{
			Settings settings = Settings.settings;
			// セーブを更新
			if (_saveInfoList.isModified) {
				settings.SaveSaveInfoList (_saveInfoList);
			}
			settings.SaveAnyInfosIfNeeded ();
		}

		private void PageSelectorButtonSelected (SaveDataPageSelector slct, int index)
		{
			// いまのデータ保存
			SaveSaveInfoListIfNeeded ();

			int fileId = _pageSelector.CreateSelectedFileId ();
			_savePageInfo.currentFileId = fileId;
			switch (fileId) {
			case -2: // オートセーブデータ
				_saveInfoList = Adventure.adventure.autoSaveInfoList;
				break;
			case -1:	// クイックセーブデータ
				_saveInfoList = Adventure.adventure.quickSaveInfoList;
				break;
			default:
				// Unlike InitForGame, a page change loads synchronously.
				SaveInfoList saveInfoList = Settings.settings.LoadSaveInfoList(fileId);
				if (saveInfoList == null) {
					saveInfoList = SaveInfoList.Create (fileId);
				}
				_saveInfoList = saveInfoList;
				break;
			}

			SetupSaveInfoListView ();	
			// The old selection belonged to the previous page, so all buttons go off.
			SetFunctionButtonsEnabled (-1);
		}

		/// <summary>
		/// Handles a press on a slot: execute clears copy mode and hands off to the subclass; in
		/// copy mode the slot becomes the copy target unless it is locked, in which case an alert
		/// is shown and false is returned; otherwise the buttons follow the new selection.
		/// </summary>
		private bool SaveInfoListViewPushed (SaveInfoListView listView, int viewIndex, bool execute)
		{
			SaveInfoView view = listView.SaveInfoViewAt (viewIndex);
			if (execute) {
				// 実行ボタンによる実行
				ResetCopy ();
				SaveInfoListViewExecute (listView, view);
			} else if (_pickedSaveInfo != null) {
				if (view.saveInfo.isLocked) {
					AlertTool.StartSingleButtonAlertController (transform, null, "lockAlertMessage", null);
					return false;
				} else {
					// コピー
					DoCopy (viewIndex);
				}
			} else {
				// セーブ情報の選択変更
				SetFunctionButtonsEnabled (viewIndex);
			}
			return true;
		}

		/// <summary>
		/// Toggle 0 locks a slot and only marks the list modified; the write happens later in
		/// SaveSaveInfoListIfNeeded. Toggle 1 moves the single autoload mark.
		/// </summary>
		protected void SaveInfoViewToggleChanged (int viewIndex, int toggleIndex, bool value)
		{
			switch (toggleIndex) {
			case 0:	// ロック
				_saveInfoList.SaveInfoAt (viewIndex).isLocked = value;
				_saveInfoList.SetModified ();
				break;
			case 1:	// オートロード
				if (value) {
					// いまのやつをfalse
					if (_pageSelector.CreatePageIndexFromFileId (_savePageInfo.autoloadFileId) == _pageSelector.selectedIndex) {
						_saveInfoListView.SetToggleValue (_savePageInfo.autoloadDataIndex, toggleIndex, false);
					}
					_savePageInfo.SetAutoloadIndex (_pageSelector.CreateSelectedFileId (), viewIndex);
				} else {
					_savePageInfo.SetAutoloadIndexInvalid ();
				}
				break;
			}
		}

		/// <summary>
		/// Refreshes one slot of the view from the list after a save or a delete.
		/// </summary>
		void ReflectSaveInfoViewAt (int index)
		{
			_saveInfoListView [index].saveInfo = _saveInfoList.SaveInfoAt (index);
		}

		/// <summary>
		/// Shows the loading overlay and writes the list off the main thread. On failure it hides
		/// the overlay and shows the save-failed alert. On success, back on the main thread, the
		/// written list replaces the shown one. The given save data, if any, becomes current and is
		/// marked unmodified. The quick or auto list on Adventure is replaced to match, and the
		/// slot and buttons are refreshed. Both callers in this document pass a duplicated list, so
		/// the shown list changes only after a successful write.
		/// </summary>
		protected void StartDoSave (SaveInfoList saveInfoList, SaveData saveData, int saveInfoIndex)
		{
			Adventure adv = Adventure.adventure;
			Settings settings = adv.settings;
			FrontOverlayController overlay = adv.overlay;
			overlay.StartLoading ("saving");
			ResetCopy ();

			AsyncExecuter asyncExec = settings.asyncExecuter;
			asyncExec.AddAsyncExecution ((object dummy) => {
				if (!settings.SaveSaveInfoList (saveInfoList)) {
					asyncExec.AddExecutionOnMainThread ((object dummy0) => {
						overlay.StopLoading ();
						adv.StartSaveFailedAlert ();
					}, null);
					return;
				}
				asyncExec.AddExecutionOnMainThread ((object dummy1) => {
					this.saveInfoList = saveInfoList;
					if(saveData != null)
					{
						adv.currentSaveData = saveData;
						saveData.ClearModified();
					}

					switch (saveInfoList.fileId) {	// クイック、オートは別途アップデート
						case -1:
							adv.quickSaveInfoList = saveInfoList;
							break;
						case -2:
							adv.autoSaveInfoList = saveInfoList;
							break;
					}

					// 保存場所がオートロード指定値なら、それを解除
					SavePageInfo savePageInfo = adv.settings.anyInfos.savePageInfo;
					// A slot that was overwritten stops being the autoload target.
					if (saveInfoList.fileId == savePageInfo.autoloadFileId &&
						saveInfoIndex == savePageInfo.autoloadDataIndex) {
						savePageInfo.SetAutoloadIndexInvalid ();
					}
					settings.SaveAnyInfosIfNeeded ();
					overlay.StopLoading ();

					ReflectSaveInfoViewAt (saveInfoIndex);
					SetFunctionButtonsEnabled (_saveInfoListView.selectedInfoViewIndex);
				}, null);

			}, null);
		}

		/// <summary>
		/// Nothing happens with no selection (-1) or a locked slot. With the confirm preference on,
		/// button 0 cancels, and a checked toggle 0 turns the confirmation off for later deletes.
		/// </summary>
		private void DeleteButtonPushed ()
		{
			_fileInfoIndex = _saveInfoListView.selectedInfoViewIndex;
			if (_fileInfoIndex < 0) {
				return;
			}
			if (_saveInfoList.SaveInfoAt (_fileInfoIndex).isLocked) {
				// ロック状態なので何もしない
				return;
			}
			if (Settings.settings.gamePreferences.isApproveSaveDelete) {
				AlertController alert = AlertTool.CreateCancellableAlertController (transform, null, "dataDeleteConfirmAlertMessage", "cancel", 
					"deleteButton", "dontConfirmAfter", false);
				alert.buttonPushed = (AlertController alrtCtrl, int index) => {
					if (index == 0) { // cancel
						return false;
					}
					if (alrtCtrl.ToggleValueAtIndex (0)) {
						Settings.settings.gamePreferences.isApproveSaveDelete = false;
					}
					DoDelete ();
					return false;
				};
				alert.StartOpen ();
			} else {
				DoDelete ();
			}

		}

		/// <summary>
		/// Builds the copy in a duplicate list, placing the picked info and text data at the target
		/// and unlocking it there. Confirmation is asked whenever the target already holds valid
		/// data, even with the copy preference off; an empty target is written at once only when
		/// the preference is off.
		/// </summary>
		private void DoCopy (int viewIndex)
		{
			GamePreferences prefs = settings.gamePreferences;
			SaveInfoList copiedInfoList = _saveInfoList.Duplicate ();
			SaveInfo newInfo = copiedInfoList.SetSaveInfoAtIndex (viewIndex, _pickedSaveInfo, _pickedSaveData);
			newInfo.isLocked = false;
			if (_saveInfoList.SaveInfoAt (viewIndex).isValid || prefs.isApproveSaveCopy) {
				AlertController alert = AlertTool.CreateCancellableAlertController (transform, null, "dataCopyConfirmAlertMessage", "cancel", 
					"copyButton", "dontConfirmAfter", false);
				alert.buttonPushed = (AlertController alrtCtrl, int index) => {
					if (index == 0) { // cancel
						return false;
					}
					if (alert.ToggleValueAtIndex (0)) {
						prefs.isApproveSaveCopy = false;
					}
					StartDoSave (copiedInfoList, null, viewIndex);
					return false;
				};
				alert.StartOpen ();
			} else {
				StartDoSave (copiedInfoList, null, viewIndex);
			}
		}
		/// <summary>
		/// Unlike saving, the deletion is applied to the shown list before the write, and the
		/// result only decides whether the slot is refreshed or the failure alert is shown.
		/// </summary>
		private void DoDelete ()
		{
			_saveInfoList.DeleteSaveDataAtIndex (_fileInfoIndex);

			Adventure adv = Adventure.adventure;
			FrontOverlayController overlay = adv.overlay;

			Settings settings = adv.settings;
			AsyncExecuter asyncExec = settings.asyncExecuter;

			ResetCopy ();

			overlay.StartLoading ("saving");

			asyncExec.AddAsyncExecution ((object dummy) => {
				bool succeed = settings.SaveSaveInfoList (_saveInfoList);
				asyncExec.AddExecutionOnMainThread ((object dummy1) => {
					overlay.StopLoading ();
					// Buttons go off after a delete whatever its result.
					SetFunctionButtonsEnabled (-1);
					if(succeed)
					{
						ReflectSaveInfoViewAt (_fileInfoIndex);
					}
					else
					{
						adv.StartSaveFailedAlert ();
					}
				}, null);
			}, null);
		}

		/// <summary>
		/// Index -1 turns every button off. Otherwise, for example, on the save screen an empty
		/// unlocked slot gives execute on, copy off and delete off, and on the load screen a valid
		/// locked slot gives execute on, copy on and delete off.
		/// </summary>
		private void SetFunctionButtonsEnabled (int dataIndex)
		{
			bool executable, copyable, deletable;
			if (dataIndex < 0) {
				executable = copyable = deletable = false;
			} else {
				SaveInfo saveInfo = _saveInfoList.SaveInfoAt (dataIndex);
				bool isValid = saveInfo.isValid;
				bool isLocked = saveInfo.isLocked;
				// 実行ボタンの有効無効
				if (forSave) {
					executable = !isLocked;
				} else {
					executable = isValid;
				}

				// コピーボタンの有効無効
				copyable = isValid;
				// 削除ボタンの有効無効
				deletable = isValid && (!isLocked);
			}

			_functionButtons.SetExecutable (executable);
			_functionButtons.SetCopyable (copyable);
			_functionButtons.SetDeletable (deletable);
		}

		/// <summary>
		/// A false result from the base is passed on without saving; on scene changes and exit,
		/// pending list changes are written first.
		/// </summary>
		public override bool SetGameSystemEvent (string name, params string[] values)
		{
			if (!base.SetGameSystemEvent (name, values)) {
				return false;
			}
			switch (name) {
			case "PushScene":
			case "ChangeScene":
			case "PopScene":
			case "ExitGame":
				SaveSaveInfoListIfNeeded ();
				break;
			}
			return true;
		}
	}
}
