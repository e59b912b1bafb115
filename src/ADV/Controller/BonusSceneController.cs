/*
 * Shows the bonus scenes as pages of icon buttons. Init wires every icon child to IconButtonPushed
 * and fills a page toggle group with one numbered button per page; choosing a page stores its
 * number and refreshes the icons through SetupPage. Setup waits until the object is active.
 * Tapping an icon resumes the adventure with a bonus save for the scene in that slot.
 */
using UnityEngine;
using UnityEngine.UI;
using VELVEREN.System.Collections.Generic;
using VELVEREN.UnityEngine;
using VELVEREN.UnityEngine.UI;
using VELVEREN.Display;
using ADV.Data;
using ADV.Stage;
using ADV.View;

namespace ADV.Controller {
	public class BonusSceneController : MonoBehaviour {
		public static int PAGE_SCENE_COUNT = 12;
		/// <summary>
		/// Static, so the last chosen page is shared by every instance and is selected again when
		/// the screen reopens.
		/// </summary>
		private static int _pageIndex = 0;

		[SerializeField]
		private GameObject _iconButtonGroup;
		[SerializeField]
		private ButtonToggleGroup _pageButtons;

		private BonusStage _stage;
		private SceneInfoPool _scnInfoPool;

		private bool _setupNeeded;

		public void Init(BonusStage stage) {
			// Only the first call binds a stage; later calls return before listeners would be
			// added a second time.
			if (_stage != null) {
				return;
			}
			this._stage = stage;

			_scnInfoPool = _stage.settings.anyInfos.sceneInfoPool;

			foreach (var item in _iconButtonGroup.transform.GetChildComponentIndexValueEnumerable<Button>()) {
				int index = item.index;
				item.value.onClick.AddListener(() => {
					this.IconButtonPushed(index);
				});
			};

			_pageButtons.SetupForProviding(
				CreatePageButton, SetupPageButton);
			_pageButtons.pushed = PageButtonPushed;
			// Ceiling division: 25 bonus scenes give (25 + 11) / 12 = 3 pages, and 0 scenes give 0
			// pages.
			_pageButtons.SetButtonCount((_scnInfoPool.bonusSceneCount + PAGE_SCENE_COUNT - 1) / PAGE_SCENE_COUNT);

			_setupNeeded = true;
			SetupIfNeeded();
		}

		void OnEnable() {
			SetupIfNeeded();
		}

		private void SetupIfNeeded() {
			if (_setupNeeded == false || !gameObject.activeSelf) {
				// 初期化が必要ではないか、非表示状態なら何もしない
				return;
			}
			_setupNeeded = false;
			// A page is pushed only when none is selected yet, so re-enabling the screen keeps the
			// current page.
			if (_pageButtons.pushedButtonIndex < 0) {
				_pageButtons.PushButtonAtIndex(_pageIndex);
			}
		}

		private void IconButtonPushed(int index) {
			// Icon 3 on page 1 maps to scene 1 * 12 + 3 = 15.
			string key = _scnInfoPool.BonusSceneKeyAt(_pageIndex * PAGE_SCENE_COUNT + index);
			var adv = Adventure.adventure;
			// Without a running adventure the key is only logged.
			if (adv == null) {
				Debug.LogFormat("Omake {0}", key);
				return;
			}

			var save = SaveData.CreateForOmake();
			save.sceneKey = key;
			StageManager.stageManager.PushStageName("ADV");
			adv.Resume(save);
		}

		private Button CreatePageButton(ButtonToggleGroup group, int index) {
			var result = Instantiate(group.ButtonAtIndex(0).gameObject).GetComponent<Button>();
			SetupPageButton(group, index, result);
			return result;
		}
		private void SetupPageButton(ButtonToggleGroup group, int index, Button button) {
			string text = (index + 1).ToString();
			button.SetButtonText(text);
			button.gameObject.name = text;
		}
		private void PageButtonPushed(ButtonToggleGroup group, int index, Button button) {
			_pageIndex = index;
			SetupPage();
		}

		// すでに表示に設定されているので必要なシーンアイコン、非表示のシーンアイコンを設定する
		private void SetupPage() {
			int key = _pageIndex * PAGE_SCENE_COUNT;
			int count = _scnInfoPool.bonusSceneCount;
			bool started = Adventure.adventure != null;
			foreach (var item in _iconButtonGroup.transform.GetChildComponentEnumerable<Button>()) {
				int i = key;
				// With 30 scenes, page 2 starts at scene 24, so it shows scenes 24 to 29 and hides
				// the remaining six icons, clearing their sprites.
				bool active = i < count;
				item.gameObject.SetActive(active);
				var image = item.image;
				if (!active) {
					image.sprite = null;
					continue;
				}
				string sceneKey = this._scnInfoPool.BonusSceneKeyAt(i);
				item.image.sprite = this._stage.GetSprite("SceneIcons", sceneKey);
				// Interactable is changed only while an adventure exists; otherwise each button
				// keeps its previous state.
				if (started) {
					// ADVが開始されていればセーブデータと比較して決める
					item.interactable = this._scnInfoPool.IsPassed(sceneKey) ;
				}
				++key;
			}
		}
	}
}
