/*
 * Holds one SaveInfoView per save slot and turns presses on them into select and execute requests.
 * Init clones the seed view once per slot in the current save scheme and points each view's
 * callbacks here. Setup then fills the views from a SaveInfoList and clears the selection. A first
 * press selects a view if viewPushed agrees, and a second press on the selected view within about
 * a second asks the handler to execute it. Toggle changes from the views are forwarded as
 * toggleChanged with the view's index, except while this class is writing toggle values itself.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using VELVEREN.UnityEngine;

namespace ADV.View
{
	/// <summary>
	/// セーブ・ロード用情報ビューの一覧。
	/// </summary>
	[Serializable]
	public class SaveInfoListView : MonoBehaviour
	{
		/// <summary>
		/// 情報ビューが押下された時に呼び出される。
		/// </summary>
		/// <param name="listView">一覧クラスのインスタンス。</param>
		/// <param name="viewIndex">ビューのインデックス。</param>
		/// <param name="execute">true: 実行, false: 選択のみか。</param>
		/// <returns>true: 選択状態が変更された。</returns>
		public delegate bool SaveInfoListViewPushed(SaveInfoListView listView, int viewIndex, bool execute);
		
		
		/// <summary>
		/// 情報ビューのトグルが変更された時に呼び出される。
		/// </summary>
		/// <param name="viewIndex">ビューのインデックス。</param>
		/// <param name="toggleIndex">トグルのインデックス。</param>
		/// <param name="value">値。</param>
		public delegate void SaveInfoViewToggleChanged(int viewIndex, int toggleIndex, bool value);
		
		
		
		// Editorで参照を設定するインスタンスフィールド
#pragma warning disable CS0649
			
		/// <summary>
		/// 基点となる情報ビュー。
		/// </summary>
		[SerializeField]
		private SaveInfoView	_seedSaveInfoView;
		
#pragma warning restore CS0649
		
		
		/// <summary>
		/// 情報ビューの押下コールバック。
		/// </summary>
		public SaveInfoListViewPushed	viewPushed;
		
		/// <summary>
		/// 情報ビューのトグルの値変更コールバック。
		/// </summary>
		public SaveInfoViewToggleChanged	toggleChanged;
		
		
		
		/// <summary>
		/// 選択中の情報ビュー。
		/// </summary>
		public int selectedInfoViewIndex
		{
			get
			{
				return _selectedInfoViewIndex;
			}
		}





		/// <summary>
		/// 初期化。
		/// </summary>
		/// <param name="forSave">セーブか。</param>
		public void Init(bool forSave)
		{
			// Stored before the early returns, so the mode is updated even when the views are not
			// rebuilt.
			_forSave = forSave;

			if (Adventure.adventure == null)
			{
				return;
			}

			// Views are built only once; a later Init with a different forSave changes only the
			// mode that Setup passes on.
			if (_saveInfoViews != null)
			{
				// 再構成はスルー。
				return;
			}

			// Existing children are cleared so only the cloned views remain in this container.
			if (_saveInfoViews == null)
			{
				// 情報ビュー生成。

				GameObjectTool.DestroyAllChilds(gameObject);

				int saveInfoViewCount
					= ADV.Data.SaveInfoScheme.currentSaveInfoScheme.saveDataCount;
				
				_saveInfoViews = new SaveInfoView[saveInfoViewCount];
				
				var saveInfoViewGO = _seedSaveInfoView.gameObject;
				
				var containerTransform = transform;
				
				for (var i = 0; i < saveInfoViewCount; i++)
				{
					var saveInfoView
						= GameObject.Instantiate(saveInfoViewGO).GetComponent<SaveInfoView>();
					
					_saveInfoViews[i] = saveInfoView;

					saveInfoView.transform.SetParent(containerTransform, false);	// worldPositionStays

					saveInfoView.pushed = SaveInfoViewPushed;
					saveInfoView.toggleChanged = ToggleChanged;
				}
			}
		}
		
		
		
		/// <summary>
		/// 情報ビュー。
		/// </summary>
		public SaveInfoView this[int index]
		{
			get
			{
				return _saveInfoViews[index];
			}
		}
		
		
		/// <summary>
		/// 情報ビュー。
		/// </summary>
		public SaveInfoView SaveInfoViewAt(int index)
		{
			return _saveInfoViews[index];
		}
		


		/// <summary>
		/// セットアップ。
		/// </summary>
		/// <param name="saveInfoList">セーブ情報リスト。</param>
		/// <param name="lockExists">施錠機能が存在するか。</param>
		/// <param name="autoloadDataIndex">-2以上の時、値に対応するビューの自動ロードを有効にする。</param>
		public void Setup(ADV.Data.SaveInfoList saveInfoList, bool lockExists, int autoloadDataIndex)
		{
			if (Adventure.adventure == null)
			{
				return;
			}

			int viewCount = ADV.Data.SaveInfoScheme.currentSaveInfoScheme.saveDataCount;

			// ビューセットアップ。

			_ignoreEvent = true;

			// A null list counts as empty. Slots past the list's count get null and show as having
			// no data. The views must already exist from Init.
			int saveInfoCount = saveInfoList != null ? saveInfoList.count : 0;
			
			// This runs with events muted, because view Setup writes toggle values that would
			// otherwise raise toggleChanged for every slot.
			for (int i = 0; i < viewCount; i++)
			{
				ADV.Data.SaveInfo saveInfo = i < saveInfoCount ? saveInfoList.SaveInfoAt(i) : null;
				// Only the view whose index equals autoloadDataIndex gets its autoload toggle on;
				// -1 or -2 matches no view.
				_saveInfoViews[i].Setup(saveInfo, _forSave, lockExists, i == autoloadDataIndex);
			}

			_ignoreEvent = false;
			
			// メンバ初期化。

			_selectedInfoViewIndex	= INFO_VIEW_INDEX_NONE;
			
			_pushFrameCount = 0;
		}
		
		
		
		// 情報ビュー押下コールバック。

		private void SaveInfoViewPushed(SaveInfoView infoView)
		{
			int index = Array.IndexOf(_saveInfoViews, infoView);
			
			// A press on the already selected view is a candidate for execution. In load mode an
			// empty or invalid slot can be selected but never executed.
			if (index == _selectedInfoViewIndex)
			{
				// 維持表示中の押下は、要ロードデータの押下を要求。

				if (!_forSave && (infoView.saveInfo == null || ! infoView.saveInfo.isValid))
				{
					// 押して離したので再度押される想定。
					_pushFrameCount = 0;
					// With the press frame at 0, the next press is measured from frame 0 instead
					// of from this one.
					return;
				}
				
				// 再度押す動作なら実行要求。
				// 2回押しのタイミングをチェック。
				
				int frameCount = Time.frameCount;
				// The frame delta is converted with the frame time. For example, 30 frames at
				// 1/60s gives 0.5s, which is under 1s and counts as a double tap.
				bool doubleTap = (frameCount - _pushFrameCount)
					* Time.deltaTime < TAP_TIME_SPAN;
				
				// Recorded whether or not this press counts, so a slow second press becomes the
				// first of a new pair.
				_pushFrameCount = frameCount;

				if (!doubleTap)
				{
					return;
				}
				
				// The selection is cleared around execution so the view returns to its normal look
				// and the next press starts over.
				infoView.selected = false;
				InfoViewPushed(index, true);
				_selectedInfoViewIndex = INFO_VIEW_INDEX_NONE;
				return;
			}
			
			// click状態で押下。
			
			_pushFrameCount = Time.frameCount;
			
			// The handler can refuse the selection by returning false; the highlight then stays
			// where it was, though the press frame was already recorded.
			if (InfoViewPushed(index, false))
			{
				if (_selectedInfoViewIndex >= 0)
				{
					_saveInfoViews[_selectedInfoViewIndex].selected = false;
				}

				infoView.selected = true;
				_selectedInfoViewIndex = index;
			}
		}
		
		
		// 情報ビュー押下報知。
		
		private bool InfoViewPushed(int viewIndex, bool execute)
		{
			// No handler counts as approval.
			return viewPushed == null || viewPushed(this, viewIndex, execute);
		}
		
		
		
		
		private void ToggleChanged(SaveInfoView infoView, int toggleIndex, bool value)
		{
			// Skipped while Setup or SetToggleValue is writing toggles.
			if (_ignoreEvent || toggleChanged == null)
			{
				return;
			}
			
			int viewIndex = Array.IndexOf(_saveInfoViews, infoView);
			if (viewIndex < 0)
			{
				return;
			}
			
			toggleChanged(viewIndex, toggleIndex, value);
		}
		
		
		
		/// <summary>
		/// 情報ビュー。
		/// </summary>
		/// <param name="viewIndex">ビューのインデックス。</param>
		/// <param name="toggleIndex">トグルのインデックス。</param>
		/// <param name="value">値。</param>
		public void SetToggleValue(int viewIndex, int toggleIndex, bool value)
		{
			// Out-of-range view indices are ignored.
			if (viewIndex < 0 || viewIndex >= VELVEREN.System.ArrayTool.GetCount(_saveInfoViews))
			{
				return;
			}

			// The previous flag is restored rather than cleared, so a call made while events are
			// already muted leaves them muted.
			bool ignoreEvent = _ignoreEvent;
			_ignoreEvent = true;

			_saveInfoViews[viewIndex].SetToggleValue(toggleIndex, value);

			_ignoreEvent = ignoreEvent;
		}

		
		
		SaveInfoView[]	_saveInfoViews;
		
		bool			_forSave;
		bool			_ignoreEvent;
		int				_pushFrameCount;
		
		// 選択中の情報ビュー
		
		private int _selectedInfoViewIndex = INFO_VIEW_INDEX_NONE;
		
		const int	INFO_VIEW_INDEX_NONE	= -1;
		const float	TAP_TIME_SPAN			= 1f;
	}
}
