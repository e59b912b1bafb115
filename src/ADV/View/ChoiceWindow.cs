/*
 * Builds a vertical list of choice buttons from strings and reports which one is pressed. A static
 * seed is registered once and cloned by CreateChoiceWindow. Each clone's Awake caches its
 * CanvasGroup and layout padding and hides the template button. Setup grows or shrinks a pooled
 * button list to the choice count, spreads the buttons evenly over the window height, applies the
 * enable mask and wires each button to ButtonPushed, which records the index and calls choiced.
 * The CanvasGroup backs alpha and, through blocksRaycasts, whether the buttons accept input.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using VELVEREN.Display;
using VELVEREN.UnityEngine;
using VELVEREN.View;

namespace ADV.View
{
	/// <summary>
	/// 選択肢ウィンドウ。
	/// </summary>
	[Serializable]
	public class ChoiceWindow : MonoBehaviour, IPopoverView, IHidden
	{
		/// <summary>
		/// 選択肢ボタンが選択された。
		/// </summary>
		/// <param name="choiceWindow">選択ウィンドウ。</param>
		/// <param name="choiceIndex">選択肢インデックス。</param>
		public delegate void Choiced(ChoiceWindow choiceWindow, int choiceIndex);
		
		
		
		
		//* <<Static API>> *

		
		/// <summary>
		/// 選択ウィンドウのシードを登録する。
		/// </summary>
		/// <param name="choiceWindowSeed">選択ウィンドウのシード。</param>
		public static void SetChoiceWindowSeed(ChoiceWindow choiceWindowSeed)
		{
			_choiceWindowSeed = choiceWindowSeed;
		}



		/// <summary>
		/// 選択ウィンドウを生成する。
		/// </summary>
		/// <returns>生成した選択ウィンドウ。</returns>
		public static ChoiceWindow CreateChoiceWindow()
		{
			// SetChoiceWindowSeed has to have run first; the seed's whole GameObject is cloned and
			// the ChoiceWindow on the clone is returned.
			return Instantiate(_choiceWindowSeed.gameObject).GetComponent<ChoiceWindow>();
		}
		

		
		

		//* <<インスタンススコープ>> *


		// InterfaceBuilderで参照を設定するインスタンスフィールド
#pragma warning disable CS0649

		/// <summary>
		/// ボタンシード。
		/// </summary>
		[SerializeField] Button	_button;

#pragma warning restore CS0649

		
		
		
		/// <summary>
		/// 選択肢ボタンが選択された。
		/// </summary>
		public Choiced choiced;

		
		/// <summary>
		/// 定数。非表示状態を示す選択インデックス。
		/// </summary>
		public const int CHOICE_INDEX_CLOSED = -1;
		

		/// <summary>
		/// 選択インデックス。
		/// </summary>
		public int choiceIndex
		{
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
				gameObject.SetActive(!value);
			}
			get
			{
				return !gameObject.activeSelf;
			}
		}
		
		
		/// <summary>
		/// 透明度。
		/// </summary>
		public float alpha
		{
			set
			{
				_canvasGroup.alpha = value;
			}
			get
			{
				return _canvasGroup.alpha;
			}
		}


		/// <summary>
		/// スケール。
		/// </summary>
		public float scale
		{
			get
			{
				var transform = base.transform;
				return transform.localScale.x;
			}
			set
			{
				var transform = base.transform;
				var localScale = transform.localScale;
				// Only x and y are set, both to the same value; z keeps its scale, and the getter
				// reports x.
				localScale.y = localScale.x = value;
				transform.localScale = localScale;
			}
		}
		
		
		
		/// <summary>
		/// ボタンを操作可能状態にする。
		/// </summary>
		public bool choosable
		{
			set
			{
				// With blocksRaycasts off, pointer hits pass through the group, so the buttons
				// stay drawn but cannot be clicked.
				_canvasGroup.blocksRaycasts = value;
			}
			get
			{
				return _canvasGroup.blocksRaycasts;
			}
		}
		
		
		// Awakeイベント。
		void Awake()
		{
			_canvasGroup = GetComponent<CanvasGroup>();

			// The template stays inactive; only clones made in Setup are switched on and shown.
			_button.gameObject.SetActive(false);

			_layoutGroup = GetComponent<VerticalLayoutGroup>();
			
			var padding = _layoutGroup.padding;
			// The prefab's padding is kept so each Setup computes from these values instead of
			// stacking on the previous call's result.
			_paddingTop = padding.top;
			_paddingBottom = padding.bottom;
		}
		

		/// <summary>
		/// 選択肢を高さの100[%]に均等割りして表示する。
		/// </summary>
		/// <param name="mask">ボタンの操作無効マスク。</param>
		/// <param name="choices">選択肢。</param>
		public void Setup(int mask, params string[] choices)
		{
			int count;
			// Null or empty input returns before anything changes, leaving any buttons from an
			// earlier Setup as they were.
			if (choices == null || (count = choices.Length) == 0)
			{
				return;
			}

			if (_buttonList == null)
			{
				_buttonList = new List<Button>(3);
			}

			Button button;
			int buttonCount;
			// Adds or removes one button per pass until the list length equals the choice count.
			// Removed buttons are parked in _unusedButtonList and reused last-in first-out before
			// any new clone is made.
			while ((buttonCount = _buttonList.Count) != count)
			{
				if (buttonCount < count)
				{
					button = null;
					bool reused = false;

					if (_unusedButtonList != null)
					{
						int unusedCount;
						if ((unusedCount = _unusedButtonList.Count) != 0)
						{
							button = _unusedButtonList[--unusedCount];
							_unusedButtonList.RemoveAt(unusedCount);
							reused = true;
						}
					}

					if (!reused)
					{
						var buttonGO = Instantiate(_button.gameObject);
						// Clones of the inactive template start inactive, so they are switched on
						// here.
						buttonGO.SetActive(true);
						button = buttonGO.GetComponent<Button>();
					}

					button.transform.SetParent(base.transform, false);	// worldPositionStays
					_buttonList.Add(button);
				}
				else
				{
					if (_unusedButtonList == null)
					{
						_unusedButtonList = new List<Button>(3);
					}

					var lastIndex = buttonCount - 1;
					button = _buttonList[lastIndex];
					// Detached buttons leave this window's children and wait in the pool instead
					// of being destroyed.
					button.transform.parent = null;		// SetParentは遅い。
					_unusedButtonList.Add(button);
					_buttonList.RemoveAt(lastIndex);
				}
			}
			
			var rectTransform = GetComponent<RectTransform>();
			var buttonHeight = _button.GetComponent<RectTransform>().sizeDelta.y;
			
			var padding = _layoutGroup.padding;	// RectOffset is class.

			// Free height is split into count + 1 equal gaps: one between each pair of buttons,
			// plus one added to both the top and the bottom padding. A 400-high window with 20/20
			// padding and three 60-high buttons gives (400 - 40 - 180) / 4 = 45, so the padding
			// becomes 65/65 and 65 + 3*60 + 2*45 + 65 = 400.
			var spacing = rectTransform.sizeDelta.y - (_paddingTop + _paddingBottom);
			spacing -= buttonHeight * count;
			spacing /= count + 1;

			_layoutGroup.spacing = spacing;
			// Padding is an int, so the fractional part of spacing is dropped here while the
			// spacing itself keeps it.
			padding.top = (int)(_paddingTop + spacing);
			padding.bottom = (int)(_paddingBottom + spacing);
			
			_layoutGroup.padding = padding;

			int buttonMask = 1;

			for (var i = 0; i < count; i++)
			{
				button = _buttonList[i];
				
				button.transform.GetChild(0).GetComponent<Text>().text = choices[i];
				// Bit i of mask enables button i. Mask 5 (binary 101) makes buttons 0 and 2
				// clickable and disables button 1.
				button.interactable = (mask & buttonMask) != 0;
				buttonMask <<= 1;
				
				var onClick = button.onClick;
				// Pooled buttons still hold the listener from their last use, so clearing first
				// stops a press reporting an old index. The per-iteration copy buttonIndex gives
				// each lambda its own index rather than the shared loop variable.
				onClick.RemoveAllListeners();
				int buttonIndex = i;
				onClick.AddListener(() =>
				{
					ButtonPushed(buttonIndex);
				});
			}
		}
		
		
		
		// ボタンが押されたイベント。
		void ButtonPushed(int index)
		{
			// The index is recorded even when no choiced handler is set.
			_choiceIndex = index;
			
			if (choiced != null)
			{
				choiced(this, index);
			}
		}
		
		
		
		
		static ChoiceWindow	_choiceWindowSeed;
		
		CanvasGroup			_canvasGroup;
		int					_choiceIndex	= CHOICE_INDEX_CLOSED;
	
		List<Button>		_buttonList;
		List<Button>		_unusedButtonList;
		
		VerticalLayoutGroup _layoutGroup;
		int					_paddingTop;
		int					_paddingBottom;
		
		IEnumerator			_fadeCoroutine;
		int					_fadeCommand;
	}
}
