/*
 * A MonoBehaviour scene table view whose hidden state is read from its own GameObject's
 * activeSelf; Awake deactivates both that GameObject and the appear-table button, so both start
 * hidden.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using VELVEREN.Display;
using ADV.Script;

namespace ADV.Develop {
	[Serializable]
	// シーンテーブルビュー
	public class SceneTableViewController : MonoBehaviour, IHidden {
		[SerializeField] private ScrollRect _scrollRect;
		[SerializeField] private Text _cell;
		[SerializeField] private Button _saveSceneKeysButton;
		[SerializeField] private Button _appearSceneTableButton;
		private List<Text> _cellList;

		private static void SetGameObjectActive(Component cpnt, bool active)
			{ cpnt.gameObject.SetActive(active); }

		// 表示・非表示
		public bool isHidden {
			// Reads activeSelf, so an inactive parent does not make this report hidden.
			get { return !gameObject.activeSelf; }
			set {}
		}
		// 表示・非表示スワップ
		public void SwapHidden() { isHidden = !isHidden; }

		//----------<イベントハンドラー>----------

		//*セル
		public void ClickCell(Text cell)
		{
		}

		//----------<ゲームイベント関数>----------

		void Awake()
		{
			SetGameObjectActive(this, false);
			SetGameObjectActive(_appearSceneTableButton, false);
		}
	}
}
