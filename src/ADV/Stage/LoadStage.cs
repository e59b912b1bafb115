/*
 * Load screen: with forSave false, Execute needs valid data, and pressing it switches to the "ADV"
 * stage and resumes from save data built for the selected slot. Scene resources come from the
 * title.
 */
using ADV.Controller;
using ADV.Data;
using ADV.Resource;
using ADV.View;
namespace ADV.Stage
{
	[System.Serializable]
	public class LoadStage : LoadSaveStage
	{
		protected override bool forSave { get { return false; } }
		protected override void SaveInfoListViewExecute (SaveInfoListView listView, SaveInfoView view)
		{
            StageManager.stageManager.ChangeStageName ("ADV");

			// セーブ情報リストのうち、選択されているセーブ情報からゲームを再開する
			Adventure adv = Adventure.adventure;
			adv.Resume (saveInfoList.CreateSaveDataAtIndex (listView.selectedInfoViewIndex, null));
		}

		protected override SceneResources CreateSceneResources ()
		{
			return PrepareSceneResourcesFromTitle ();
		}
	}
}
