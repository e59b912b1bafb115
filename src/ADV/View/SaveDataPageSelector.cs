/*
 * Builds one page toggle per save page, plus optional quick-save and auto-save pages, and moves
 * the selection with left and right arrow buttons. Setup reads the current save scheme and places
 * the extra pages after the numbered ones. It then clones the template toggle for each page and
 * selects the page derived from a file identifier. Turning a page on, by a click or an arrow
 * press, goes through SetPageIndex, which updates the arrows and raises buttonSelected. File
 * identifiers and page indices convert both ways, with -1 meaning quick save and -2 auto save.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using VELVEREN.UI;

namespace ADV.View
{
	/// <summary>
	/// セーブ・ロードのページ選択部の制御。
	/// 選択状態に応じて左右矢印ボタンの状態を変更。
	/// </summary>
	[Serializable]
	[DisallowMultipleComponent]
	public class SaveDataPageSelector : MonoBehaviour
	{
		/// <summary>
		/// ボタンが選択された時に呼び出されるメソッドのデリゲートです。
		/// </summary>
		/// <param name="slct">継承元のインスタンスの参照。</param>
		/// <param name="index">ページインデックス。</param>
		public delegate void ButtonSelected(SaveDataPageSelector slct, int index);
		
		
		
		//* <<Functions>> *

		/// <summary>
		/// セットアップ。本メソッドの呼び出し側でラップ。
		/// ページト情報が存在しない場合は何もしない。
		/// </summary>
		/// <param name="fileId">ファイル識別子。
		/// 有効時はファイル識別子に対応するページを表示。無効指定はセーブページ１に。</param>
		public void Setup(int fileId)
		{
			// An existing toggle array marks Setup as done; later calls return without rebuilding.
			if (_pageToggles != null)
			{
				return;	// 複数回実行防止。
			}
			
			var scheme = ADV.Data.SaveInfoScheme.CurrentSaveInfoSchemeSettingErrorIfNeeded();
			if (scheme == null)
			{
				return;
			}


			// ダミートグル削除。

			if (_dummyToggles != null)
			{
				foreach (var dummyToggle in _dummyToggles)
				{
					if (dummyToggle != null)
					{
						Destroy(dummyToggle);
					}
				}

				_dummyToggles = null;
			}


			// ページ数算出。

			var pageCount = scheme.savePageCount;

			if (scheme.isQuicksaveEnabled)
			{
				// Extra pages follow the numbered ones. With 5 save pages and both features on,
				// quick save is index 5, auto save is 6 and there are 7 pages. Auto save here
				// depends on isAutoloadEnabled.
				_quickSaveIndex = pageCount;
				pageCount++;
			}
			else
			{
				_quickSaveIndex = INDEX_NONE;
			}

			if (scheme.isAutoloadEnabled)
			{
				_autoSaveIndex = pageCount;
				pageCount++;
			}
			else
			{
				_autoSaveIndex = INDEX_NONE;
			}

			_pageCount = pageCount;


			// 初期表示ページ決定。

			var initialPageIndex = CreatePageIndexFromFileId(fileId);
			// The conversion reads the page count and the extra indices, so it must run after they
			// are set. An identifier that maps to no page gives -1, which is clamped to the first
			// page.
			_selectedIndex = initialPageIndex;

			if (_selectedIndex < 0)
			{
				_selectedIndex = 0;
			}
			else if (_selectedIndex >= pageCount)
			{
				_selectedIndex = pageCount - 1;
			}

			// ページトグル生成。

			if (pageCount == 0)
			{
				// With no pages the template is destroyed and _pageToggles stays null.
				Destroy(_pageToggle.gameObject);
				_pageToggle = null;
				return;
			}

			// The group is set on the template before cloning, so every clone joins the same
			// ToggleGroup and turning one on turns the others off.
			_pageToggle.group = GetComponent<ToggleGroup>();

			// Detaches the template from its parent; only the clones are placed under _toggleRoot.
			_pageToggle.transform.SetParent(null, false);	// worldPositionStays

			var pageToggleGameObject = _pageToggle.gameObject;

			_pageToggles = new Toggle[pageCount];

			for (var i = 0; i < pageCount; i++)
			{
				var pageToggle = Instantiate(pageToggleGameObject).GetComponent<Toggle>();

				// 初期選択トグルのisOn=true設定前にイベントハンドラ解除。

				var onVC = pageToggle.onValueChanged;
				onVC.RemoveAllListeners();

				// 子に追加。
				var pageToggleTransform = pageToggle.transform;
				pageToggleTransform.SetParent(_toggleRoot, false);	// worldPositionStays
				// Toggle i goes to sibling position i + 1, so the pages follow the first child of
				// _toggleRoot in page order.
				pageToggleTransform.SetSiblingIndex(i + 1);			// tm.SetAsLastSibling();より少し高速。
				
				// ページ名。
				string name;

				if (i == _quickSaveIndex)
				{
					name = NAME_QUICK;
				}
				else if (i == _autoSaveIndex)
				{
					name = NAME_AUTO;
				}
				else
				{
					name = (i + 1).ToString();
				}

				ToggleTool.SetText(pageToggle, name);
				
				// 初期選択。見た目、イベント、内部値を初期化。

				pageToggle.isOn = (i == _selectedIndex);

				// ハンドラ設定。

				int pageIndex = i;
				// The listener is added after isOn was set above, so the initial selection calls
				// neither SetPageIndex nor buttonSelected. Each lambda captures its own pageIndex.
				onVC.AddListener((Boolean isOn) =>
				{
					SetPageIndex(isOn, pageIndex);
				});

				_pageToggles[i] = pageToggle;
			}

			SetArrowButtonEnabled();
		}



		// ページ変更ボタンイベント

		private void SetPageIndex(bool isOn, int index)
		{
			// In a ToggleGroup the old toggle reports off and the new one on; only the on call
			// changes the selection.
			if (!isOn)
			{
				return;
			}

			_selectedIndex = index;

			SetArrowButtonEnabled();

			if (buttonSelected != null)
			{
				buttonSelected(this, _selectedIndex);
			}
		}



		// 矢印ボタン状態制御

		private void SetArrowButtonEnabled()
		{
			bool leftEnabled		= true;
			bool rightEnabled		= true;
			
			// The first page disables the left arrow; otherwise the last page disables the right.
			if (_selectedIndex == 0)
			{
				leftEnabled		= false;
			}
			else if (_selectedIndex == _pageCount - 1)
			{
				rightEnabled	= false;
			}
			
			_leftButton.enabled	= leftEnabled;
			_rightButton.enabled	= rightEnabled;
		}



		// 矢印ボタン動作

		private void PushArrowButton(int add)
		{
			// Before Setup has selected a page, arrow presses do nothing.
			if (_selectedIndex < 0)
			{
				return;
			}

			// The target is clamped to the page range, so pressing past either end leaves the
			// selection unchanged.
			var index = _selectedIndex + add;
			
			if (index < 0)
			{
				index = 0;
			}
			else if (index >= _pageCount)
			{
				index = _pageCount - 1;
			}
			
			if (index != _selectedIndex)
			{
				// Turning the toggle on raises SetPageIndex through its listener.
				_pageToggles[index].isOn = true;
			}
		}



		// 選択ページから識別子を作成

		public int CreateSelectedFileId()
		{
			// Inverse of CreatePageIndexFromFileId. With quick save at 5 and auto save at 6, page
			// 5 gives -1, page 6 gives -2, and numbered pages return their own index.
			if (_selectedIndex == _quickSaveIndex)
			{
				return -1;
			}
			
			if (_selectedIndex == _autoSaveIndex)
			{
				return -2;
			}

			return _selectedIndex;
		}



		// 識別子から選択ページを作成

		public int CreatePageIndexFromFileId(int fileId)
		{
			int newValue;

			switch (fileId)
			{
			case -2:
				newValue = _autoSaveIndex;
				break;

			case -1:
				newValue = _quickSaveIndex;
				break;
			
			default:
				// Non-negative identifiers are used directly as page indices and must be below the
				// page count; anything else gives INDEX_NONE.
				newValue = (fileId >= 0 && fileId < _pageCount) ? fileId : INDEX_NONE;	// 異常値はセーブページ１に。
				break;
			}
			
			return newValue;
		}



		// Awakeイベント

		private void Awake()
		{
			SetupArrowButton(_leftButton, -1);
			SetupArrowButton(_rightButton, 1);
		}



		// 矢印ボタンのハンドラ設定

		private void SetupArrowButton(Button button, int add)
		{
			if (button == null)
			{
				return;
			}

			var onClick = button.onClick;
			onClick.RemoveAllListeners();
			onClick.AddListener(() =>
			{
				PushArrowButton(add);
			});
		}



		//* <<Members>> *


		// InterfaceBuilderで参照を設定するインスタンスフィールド
#pragma warning disable CS0649

		[SerializeField] bool			_forSave;
		[SerializeField] Transform		_toggleRoot;

		[SerializeField] Button			_leftButton;
		[SerializeField] Button			_rightButton;

		[SerializeField] Toggle			_pageToggle;
		[SerializeField] GameObject[]	_dummyToggles;

#pragma warning restore CS0649
		

		/// <summary>
		/// ボタンが選択された時に呼び出されるメソッド。
		/// </summary>
		public ButtonSelected	buttonSelected;



		//* <<Accessor>> *

		/// <summary>
		/// ページ数。
		/// </summary>
		/// <value>登録されたページの数。値は0以上。</value>
		public int pageCount
		{
			get
			{
				return _pageCount;
			}
		}

		
		/// <summary>
		/// 選択中インデックス。
		/// </summary>
		/// <value>値は -1 以上、pageCount -1 以下。</value>
		public int selectedIndex
		{
			get
			{
				return _selectedIndex;
			}
		}

		
		
		
		int		_selectedIndex	= INDEX_NONE;
		int		_quickSaveIndex	= INDEX_NONE;
		int		_autoSaveIndex	= INDEX_NONE;

		
		
		//* <<Constant>> *

		const string NAME_QUICK	= @"Q";
		const string NAME_AUTO	= @"A";
		
		const int	INDEX_NONE	= -1;		// 無効な値。
		
		int			_pageCount;				// 登録されてるページ数。

		Toggle[]	_pageToggles;
	}
}
