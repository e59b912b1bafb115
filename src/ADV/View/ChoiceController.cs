/*
 * Hosts at most one popup choice window under this object and passes its result on. StartChoice
 * clones a window from the seed registered on ChoiceWindow, parents it here and points its choiced
 * callback at WindowChoiced. WindowChoiced stores the picked index and forwards it to this
 * object's own choiced delegate, and StopChoice destroys the window. The window reference doubles
 * as the choosing state, and choosable and alpha pass through to it only while it exists.
 * SetButtonPosition separately moves the save and load buttons onto their base buttons.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using VELVEREN.Display;

namespace ADV.View
{
	/// <summary>
	/// 選択コントローラ。
	/// </summary>
	[Serializable]
	public class ChoiceController : MonoBehaviour, IHidden
	{
		/// <summary>
		/// 選択肢が選択された。
		/// </summary>
		/// <param name="controller">選択コントローラ。</param>
		/// <param name="choiceIndex">ボタンのインデックス。</param>
		public delegate void Choiced(ChoiceController controller, int choiceIndex);
		

		
		// インスペクタで参照を設定するインスタンスフィールド
#pragma warning disable CS0649
		
		/// <summary>
		/// システムのセーブボタン。
		/// </summary>
		[SerializeField] private Button	_saveButton;
		
		/// <summary>
		/// システムのロードボタン。
		/// </summary>
		[SerializeField] private Button	_loadButton;
		
		/// <summary>
		/// セーブボタン用ベース。
		/// </summary>
		[SerializeField] private Button	_baseSaveButton;
		
		/// <summary>
		/// ロードボタン用ベース。
		/// </summary>
		[SerializeField] private Button	_baseLoadButton;
		
#pragma warning restore CS0649
		
		
		//* <<Choice API>> *

		
		/// <summary>
		/// 定数。非表示状態を示す選択インデックス。
		/// </summary>
		public const int CHOICE_INDEX_CLOSED = ChoiceWindow.CHOICE_INDEX_CLOSED;
		
		
		/// <summary>
		/// 選択インデックス。
		/// </summary>
		public int choiceIndex
		{
			set
			{
				_choiceIndex = value;
			}
			get
			{
				return _choiceIndex;
			}
		}


		
		
		/// <summary>
		/// 非表示状態か。
		/// </summary>
		public bool isHidden
		{
			set
			{
				// Hidden maps straight onto the GameObject's own active flag; activeSelf ignores
				// parents, so a not-hidden reading can still be invisible under an inactive
				// parent.
				gameObject.SetActive(!value);
			}
			get
			{
				return !gameObject.activeSelf;
			}
		}


		
		/// <summary>
		/// 選択中。他の処理を停止中か。
		/// </summary>
		public bool isChoosing
		{
			get
			{
				return _choiceWindow != null;
			}
		}
		


		/// <summary>
		/// 操作可能か。
		/// </summary>
		public bool choosable
		{
			set
			{
				// Without an open window, writes are dropped and the getter reports false.
				if (_choiceWindow != null)
				{
					_choiceWindow.choosable = value;
				}
			}
			get
			{
				if (_choiceWindow == null)
				{
					return false;
				}
				return _choiceWindow.choosable;
			}
		}
		

		/// <summary>
		/// 透明度。
		/// </summary>
		public float alpha
		{
			set
			{
				if (_choiceWindow != null)
				{
					_choiceWindow.alpha = value;
				}
			}
			get
			{
				// With no window alpha reads as 0 and writes are lost, so it has to be set after
				// StartChoice.
				if (_choiceWindow == null)
				{
					return 0f;
				}
				return _choiceWindow.alpha;
			}
		}


		/// <summary>
		/// 選択肢が選択された。
		/// </summary>
		public Choiced	choiced;
		


		

		/// <summary>
		/// ボタンの位置もセーブ・ロードボタンに合わせる。
		/// </summary>
		public void SetButtonPosition()
		{
			SetButtonPosition(_saveButton, _baseSaveButton);
			SetButtonPosition(_loadButton, _baseLoadButton);
		}



		// ボタンの位置もセーブ・ロードボタンに合わせる。
		private void SetButtonPosition(Button button, Button baseButton)
		{
			// World position is copied, so the buttons line up even when they sit under different
			// parents.
			button.transform.position = baseButton.transform.position;
		}



		/// <summary>
		/// 選択肢の表示開始。
		/// </summary>
		/// <param name="mask">操作無効マスク。</param>
		/// <param name="choices">選択肢テキスト。</param>
		public void StartChoice(int mask, params string[] choices)
		{
			// Only one window may be open; a second call logs an error and leaves the current
			// window and index as they are.
			if (_choiceWindow != null)
			{
				Debug.LogError("選択を多重起動した");
				return;
			}
			
			// Cleared so an index left from the previous choice is not read while the new one is
			// pending.
			_choiceIndex = CHOICE_INDEX_CLOSED;
			_choiceWindow = ChoiceWindow.CreateChoiceWindow();
			_choiceWindow.Setup(mask, choices);
			_choiceWindow.choiced = WindowChoiced;

			var transform = _choiceWindow.transform;
			// false keeps the prefab's local layout. Sibling index 0 makes it the first child, so
			// uGUI draws it beneath this object's other children.
			transform.SetParent(base.transform, false);	// worldPositionStays
			transform.SetSiblingIndex(0);
		}



		/// <summary>
		/// 選択肢の表示終了。
		/// </summary>
		public void StopChoice()
		{
			if (_choiceWindow != null)
			{
				// The index is reset too, so after StopChoice choiceIndex reads closed even if a
				// choice had been made.
				_choiceIndex = CHOICE_INDEX_CLOSED;
				Destroy(_choiceWindow.gameObject);
				_choiceWindow = null;
			}
		}
		
		

		// 選択ウィンドウに選択肢が選択された。
		void WindowChoiced(ChoiceWindow window, int choiceIndex)
		{
			// The index is stored only when something listens on choiced; with no listener the
			// press leaves choiceIndex closed.
			if (choiced != null)
			{
				_choiceIndex = choiceIndex;
				choiced(this, choiceIndex);
			}
		}

		
		
		ChoiceWindow	_choiceWindow;
		int _choiceIndex	= ChoiceWindow.CHOICE_INDEX_CLOSED;
	}
}
