/*
 * Save screen. Execute stops with an alert when the current save data is marked dontSave, or when
 * the target slot holds data and is locked. Otherwise it keeps the slot index. If that slot holds
 * data and overwrite confirmation is on, it opens an alert tagged 201; if not, it saves at once.
 * Saving duplicates the current save data, records its text key as saved and attaches a thumbnail
 * and the current time. It puts the copy, unlocked, into a duplicate list at the kept index and
 * hands both to the base StartDoSave.
 */
using UnityEngine;

using VELVEREN.Controller;

using ADV.Data;
using ADV.Controller;
using ADV.View;
namespace ADV.Stage
{
	[System.Serializable]
	public class SaveStage : LoadSaveStage
	{
		protected override bool forSave { get { return true; } }
		/// <summary>
		/// Carries the slot index from Execute across the confirmation alert to StartDoSave; it is
		/// -1 before any execute.
		/// </summary>
		private int _saveDataIndex = -1;
		private const int ALERT_TAG_SAVE_CONFIRM = 201;

		protected override void SaveInfoListViewExecute (SaveInfoListView listView, SaveInfoView view)
		{
			Adventure adv = Adventure.adventure;
			if (adv.currentSaveData.dontSave) {
				AlertTool.StartSingleButtonAlertController (transform, null, "デバッグ用データのため保存できません", "OK");
			} else {
				SaveInfo saveInfo = view.saveInfo;
				// A locked slot blocks saving only when it holds data.
				if (saveInfo.isValid && saveInfo.isLocked) {
					AlertTool.StartSingleButtonAlertController (transform, null, "lockAlertMessage", null);
				} else {
					// 上書きするデータの主キー
					_saveDataIndex = listView.selectedInfoViewIndex;
					if (saveInfo.isValid && adv.preferences.isApproveSaveOverwrite) {
						AlertController alert = AlertTool.CreateCancellableAlertController (transform, null, "saveAlertTitle", "cancel",
							"saveDoButton", "dontConfirmAfter", false);
						alert.intTag = ALERT_TAG_SAVE_CONFIRM;
						alert.buttonPushed = AlertButtonPushed;
						alert.StartOpen ();
					} else {
						StartDoSave ();
					}
				}
			}
		}

		bool AlertButtonPushed (AlertController alrtCtrl, int index)
		{
			if (index == 0) { // cancel
				return false;
			}
			int tag = alrtCtrl.intTag;
			if (tag == ALERT_TAG_SAVE_CONFIRM) {
				// Toggle 0 is the "don't confirm" box, which turns overwrite confirmation off for
				// later saves.
				if (alrtCtrl.ToggleValueAtIndex (0)) {
					settings.gamePreferences.isApproveSaveOverwrite = false;
				}
				StartDoSave ();
			}
			return false;
		}

		void StartDoSave ()
		{
			Adventure adv = Adventure.adventure;

			SaveData saveData = adv.currentSaveData.Duplicate ();
			adv.AddAlreadySaveKey (saveData, saveData.textKey);
			SaveInfo saveInfo = saveData.saveInfo;

            Texture2D thumbnail = adv.TakeThumbnail(adv.mainStageController.evacuateStage);

			saveInfo.SetThumbnailDataWithTexture (thumbnail);
			// The texture is destroyed right after SetThumbnailDataWithTexture; nothing here keeps
			// a reference to it.
			Object.Destroy (thumbnail);

            saveInfo.dateTime = System.DateTime.Now;
			SaveInfoList copiedInfoList = saveInfoList.Duplicate ();
			copiedInfoList.SetSaveDataAtIndex (_saveDataIndex, saveData).isLocked = false;

			StartDoSave (copiedInfoList, saveData, _saveDataIndex);
		}
	}
}
