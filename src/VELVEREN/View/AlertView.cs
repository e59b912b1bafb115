/*
 * A Unity UI alert dialog built from one prefab, holding a title, a message, a row of buttons with
 * an optional cancel button, and a column of toggles. Templates are registered per key in a static
 * dictionary and cloned by CreateAlertViewWithKey. Awake caches the child buttons and toggles and
 * measures the prefab's margins and sizes. SetupButtons and SetupToggles then reuse or clone those
 * children, and Layout must be called afterwards to place the toggle column and set the dialog
 * height from the counts they stored. Button clicks reach the buttonPushed delegate with 0 for
 * cancel and 1 upward for the others.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using VELVEREN.System;
using VELVEREN.System.Collections.Generic;

namespace VELVEREN.View {

	/// <summary>
	/// アラートビュー
	/// </summary>
	[Serializable]
	public class AlertView : MonoBehaviour, IPopoverView {

		#region ユーザーデータ
		/// <summary>
		/// Its top offset, negated, becomes _windowMargin in Awake.
		/// </summary>
		[SerializeField] private RectTransform _innerTransform;
		[SerializeField] private Text _titleText;
		[SerializeField] private Text _messageText;

		[SerializeField] private HorizontalLayoutGroup _buttonGroup;
		[SerializeField] private Button _cancelButton; // キャンセルボタンは特別扱い

		/// <summary>
		/// Entry n-2 is the horizontal spacing for a row of n buttons, so the array's length sets
		/// how many buttons fit.
		/// </summary>
		[SerializeField] private float[] _buttonHorizontalSpacings;

		[SerializeField] private VerticalLayoutGroup _toggleGroup;
		#endregion

		#region キャッシュデータ
		private CanvasGroup _canvasGroup;

		/// <summary>
		/// Filled in Awake from the button group's children other than the cancel button. Its first
		/// entry is the template cloned when more buttons are needed, so growing the list requires
		/// at least one.
		/// </summary>
		private List<Button> _normalButtons;
		private List<Toggle> _toggles;

		/// <summary>
		/// Measured once in Awake from the prefab geometry, so every Layout call starts from the
		/// original sizes rather than from what earlier calls changed.
		/// </summary>
		private float _windowMargin;
		private float _buttonHeight;
		private float _buttonToggleMargin;
		private float _toggleX;
		private float _toggleWidth;
		private float _toggleHeight;

		private int _buttonCount;
		private int _toggleCount;
		#endregion

		/// <summary>
		/// 最大ボタン数
		/// </summary>
		public int maxButtonCount{
			get{
				// Each count from 2 buttons up takes one spacing, so three spacings give 4.
				return _buttonHorizontalSpacings.GetCount() + 1;
			}
		}

		/// <summary>
		/// ユーザ定義メソッド
		/// </summary>
		/// <param name="alertView">アラートビュー</param>
		/// <param name="id">キャンセルボタンの場合は0、そのほかのボタンの場合は1～</param>
		public delegate void ButtonPushed(AlertView alertView, int id);

		/// <summary>
		/// ボタンが押された際の処理(ユーザ定義メソッド)
		/// </summary>
		public ButtonPushed buttonPushed;
		
		#region キャンセルボタン
		/// <summary>
		/// -1 means there is no cancel button in the row; otherwise it holds the slot position the
		/// cancel button occupies.
		/// </summary>
		private int _cancelButtonIndex = -1;
		#endregion

		#region デフォルト値
		/// <summary>
		/// Holds template GameObjects, not components, and stays null until the first
		/// SetDefaultAlertView.
		/// </summary>
		private static Dictionary<string,GameObject> _defaultAlertViewDict;

		public const string KEY_DEFAULT_ALERT_VIEW = "Default";

		public static void SetDefaultAlertView(string key, AlertView alertView){
			if(string.IsNullOrEmpty(key)){
				Debug.LogError("keyがnull");
				return;
			}

			if(_defaultAlertViewDict == null){
				_defaultAlertViewDict = new Dictionary<string,GameObject>();
			}

			// A null view unregisters the key instead of storing null.
			if(alertView == null){
				_defaultAlertViewDict.Remove(key);
				return;
			}
			_defaultAlertViewDict[key] = alertView.gameObject;
		}

		public static void ClearDefaultAlertViews(){
			_defaultAlertViewDict = null;
		}

		public static AlertView CreateAlertViewWithKey(string key){
			GameObject defaultObj;
			try{
				// The catch covers both an empty registry (null dictionary) and an unknown key,
				// each giving null.
				defaultObj = _defaultAlertViewDict[key];
			}catch(Exception){
				return null;
			}
			if(defaultObj == null){
				return null;
			}

			// Clones the registered template, and the clone's Awake does its own caching; a
			// template without an AlertView yields null.
			return Instantiate(defaultObj).GetComponent<AlertView>();
		}
		#endregion

		#region プロパティ
		private float _scale = 1f;

		public float scale{
			set{
				_scale = value;
				// Z stays 1 so only the 2D size changes.
				transform.localScale = new Vector3(_scale, _scale, 1);
			}
			get{
				return _scale;
			}
		}

		public float alpha{
			set{
				if(_canvasGroup != null){
					_canvasGroup.alpha = value;
				}
			}
			get{
				// Without a CanvasGroup the view reads as opaque and alpha writes are dropped.
				return _canvasGroup != null ? _canvasGroup.alpha : 1;
			}
		}

		public string title{
			set{
				if(_titleText != null){
					_titleText.text = value;
				}
			}
			get{
				return _titleText != null ? _titleText.text : null;
			}
		}

		public string message{
			set{
				if(_messageText != null){
					_messageText.text = value;
				}
			}
			get{
				return _messageText != null ? _messageText.text : null;
			}
		}

		public int buttonCount{
			get{
				return _buttonCount;
			}
		}

		public int cancelButtonIndex{
			get{
				return _cancelButtonIndex;
			}
		}

		public int toggleCount{
			get{
				return _toggleCount;
			}
		}

		public CanvasGroup canvasGroup{
			get{
				return _canvasGroup;
			}
		}
		#endregion

		#region シーン配置
		/// <summary>
		/// Deactivates every cached item, moves it out of its layout group under parent and runs
		/// the resetter, then clones list[0] until the list holds count. Items past count stay
		/// inactive, so the list only grows: with 2 cached and count 4, two clones are added.
		/// </summary>
		private void ResetAndRefill<T>(List<T> list, int count, Transform parent, Resetter<T> rstr) where T : Component {		// T is Button or Toggle
			int listCount = list.GetCount();

			// すべてのGameObjectをリセット

			for(int i = 0; i < listCount; i++){
				T cpnt = list[i];

				cpnt.gameObject.SetActive(false);
				cpnt.transform.SetParent(parent, false);

				if(rstr != null){
					rstr(list[i]);
				}
			}

			// 不足分を追加

			int diff = count - list.Count;
			if(diff > 0){
				GameObject cpntObject = list[0].gameObject;
				while(diff-- > 0){
					GameObject instObject = Instantiate(cpntObject);
					T cpnt = instObject.GetComponent<T>();
					list.Add(cpnt);
					instObject.transform.SetParent(parent, false);
				}
			}
		}

		private delegate void Resetter<T>(T cpnt) where T : Component;

		private void ResetButton(Button button){
			button.onClick.RemoveAllListeners();
		}

		private void ResetButton(Button button, Transform parent){
			button.gameObject.SetActive(false);
			button.transform.SetParent(parent, false);
			ResetButton(button);
		}

		/// <summary>
		/// Slots are numbered with the cancel button counted in: texts OK and Retry with
		/// cancelIndex 1 give OK as id 1, cancel as id 0 and Retry as id 2, and use spacing entry
		/// 1.
		/// </summary>
		public void SetupButtons(string[] buttonTexts, int cancelIndex, string cancelText){
			int buttonCount, totalButtonCount;
			buttonCount = totalButtonCount = buttonTexts.GetCount();

			if(cancelIndex >= 0){
				totalButtonCount++;
			}

			int maxButtonCount = _buttonHorizontalSpacings.GetCount() + 1;
			// A count above the spacing table's capacity is logged and forced to a single slot.
			if(totalButtonCount < 0 || totalButtonCount > maxButtonCount){
				Debug.LogErrorFormat("ボタン数({0})が不当(1～{1})", totalButtonCount, maxButtonCount);
				totalButtonCount = 1;
			}

			// A cancel slot past the end of the row is dropped and the total is trimmed back to
			// the text count. For example, two texts with cancelIndex 3 give a total of 3, so
			// cancel is removed and two buttons remain. Index 0 always passes this check.
			if(cancelIndex > 0 && cancelIndex >= totalButtonCount){
				Debug.LogErrorFormat("cancelIndex({0})が不当(～{1})", cancelIndex, totalButtonCount - 1);
				cancelIndex = -1;
				totalButtonCount = totalButtonCount > buttonCount ? buttonCount : totalButtonCount;
			}

			var thisTransform = transform;

			// The cancel button is parked outside the group on every call and returns only if a
			// slot selects it.
			ResetButton(_cancelButton, thisTransform);
			this.ResetAndRefill(_normalButtons, buttonCount, thisTransform, ResetButton);

			Transform groupTrs = _buttonGroup.transform;
			int buttonIdx = 0;
			for(int buttonId = 0; buttonId < totalButtonCount; buttonId++){
				// Declared inside the loop so each click closure captures its own id; capturing
				// the shared for-loop variable would give every button the final value.
				int buttonId0;
				Button button;
				string text;
			

				if(buttonId == cancelIndex){
					buttonId0 = 0;
					button = _cancelButton;
					text = cancelText;
				}else{
					button = _normalButtons[buttonIdx];
					text = buttonTexts[buttonIdx];

					// Pre-increment numbers the normal buttons 1, 2 and so on in row order,
					// skipping the cancel slot.
					buttonId0 = ++buttonIdx;
				}

				Transform buttonTrs = button.transform;
				Text buttonText = buttonTrs.GetComponentInChildren<Text>();
				if(buttonText != null){
					buttonText.text = text;
				}
				// SetParent appends the button as the last child, so row order follows slot order.
				buttonTrs.SetParent(groupTrs, false);
				button.gameObject.SetActive(true);

				button.onClick.AddListener(() => DoButtonPushed(buttonId0));
			}
			// Rows of zero or one button need no spacing.
			_buttonGroup.spacing = totalButtonCount >= 2 ? _buttonHorizontalSpacings[totalButtonCount - 2] : 0;

			_buttonCount = totalButtonCount;
			_cancelButtonIndex = cancelIndex;
		}

		public void SetupToggles(string[] toggleTexts){
			var thisTransform = transform;
			int toggleCount = toggleTexts.GetCount();
			// There is no resetter, so reused toggles keep their previous isOn state.
			this.ResetAndRefill(_toggles, toggleCount, thisTransform, null);

			Transform groupTrs = _toggleGroup.transform;
			for(int i = 0; i < toggleCount; i++){
				Component cpnt = _toggles[i];
				Transform trs = cpnt.transform;
				Text text = trs.GetComponentInChildren<Text>();
				if(text != null){
					text.text = toggleTexts[i];
				}
				trs.SetParent(groupTrs, false);
				cpnt.gameObject.SetActive(true);
			}

			_toggleCount = toggleCount;
		}

		/// <summary>
		/// Moves the top edge through offsetMax, which also changes the height, so Layout sets the
		/// height afterwards.
		/// </summary>
		private void SetYPosition(Component cpnt, float y){
			RectTransform rtrs = cpnt.transform as RectTransform;
			Vector2 pos = rtrs.offsetMax;
			pos.y = y;
			rtrs.offsetMax = pos;
		}

		private void SetHeight(Component cpnt, float height){
			RectTransform rtrs = cpnt.transform as RectTransform;
			Vector2 size = rtrs.sizeDelta;
			size.y = height;
			rtrs.sizeDelta = size;
		}

		/// <summary>
		/// シーン配置を整列させる。
		/// </summary>
		public void Layout(){
			//--- シーン配置 ---

			float baseY = (_buttonGroup.transform as RectTransform).offsetMax.y;

			// baseY works down from the button group's top edge, dropping by the button row, the
			// button-toggle gap, the toggle column and twice the margin; the negated result is the
			// dialog height. For example, top -20, buttons 40, no toggles and margin 10 give baseY
			// -80 and height 80.
			bool hasButton = buttonCount != 0;
			bool hasToggle = toggleCount != 0;

			_buttonGroup.gameObject.SetActive(hasButton);
			_toggleGroup.gameObject.SetActive(hasToggle);

			if(hasButton){
				baseY -= _buttonHeight;
				if(hasToggle){
					baseY -= _buttonToggleMargin;
				}
			}

			if(hasToggle){
				// チェックボックスのカラムを整列させる

				float finalX = 0;
				// finalX ends as the right edge of the widest label, which is the column's text
				// width.
				for(int i = 0; i < _toggleCount; i++){
					Text text = _toggles[i].GetComponentInChildren<Text>();
					if(text != null){
						float x0 = (text.transform as RectTransform).offsetMin.x;
						float w = text.preferredWidth;
						float x = x0 + w;
						if(x > finalX){
							finalX = x;	// チェックボックスのテキスト部はカラムのつもり
						}
					}
				}

				// チェックボックスのカラムを左寄せで中央揃えする

				var rtrs = _toggleGroup.transform as RectTransform;
				SetYPosition(_toggleGroup, baseY);
				Vector3 pos = rtrs.position;
				// Centers the column within the prefab width from the cached left position, so
				// width 300 and finalX 200 shift it 50 to the right. Starting from the cached
				// _toggleX keeps repeated calls from drifting.
				pos.x = _toggleX + (_toggleWidth - finalX) / 2;
				rtrs.position = pos;

				// チェックボックスの高さを調整する

				float height = _toggleHeight * _toggleCount
							+ _toggleGroup.spacing * (_toggleCount - 1);
				// For example, three toggles of 30 with spacing 5 give 100.
				SetHeight(_toggleGroup, height);

				baseY -= height;
			}

			// 左右下の余白を調整する

			baseY -= _windowMargin * 2;

			// このGameObjectの高さを調整する

			SetHeight(this, -baseY);
		}
		#endregion

		#region トグル値
		public bool ToggleValueAtIndex(int index){
			Toggle toggle = _toggles.GetAt(index);
			// A null toggle from GetAt reads as off.
			return toggle != null ? toggle.isOn : false;
		}

		public void SetToggleValueAtIndex(int index, bool value){
			Toggle toggle = _toggles.GetAt(index);
			if(toggle != null){
				toggle.isOn = value;
			}		
		}
		#endregion

		#region Unityメソッド
		private void Awake(){
			// Optional, since alpha and canvasGroup both tolerate its absence.
			_canvasGroup = GetComponent<CanvasGroup>();

			//--- ボタンのキャッシュ化 ---

			Transform gtrs = _buttonGroup.transform;
			var gtrsCount = gtrs.childCount;
			_normalButtons = new List<Button>(gtrsCount);
			for(int gtrsIndex = 0; gtrsIndex < gtrsCount; gtrsIndex++){
				Transform btrs = gtrs.GetChild(gtrsIndex);
				var button = btrs.GetComponent<Button>();
				// Every other child of the button group is treated as a normal button.
				if(button != _cancelButton){
					_normalButtons.Add(button);
				}
			}

			//--- トグルのキャッシュ化 ---

			gtrs = _toggleGroup.transform;
			gtrsCount = gtrs.childCount;
			_toggles = new List<Toggle>(gtrsCount);
			for(int gtrsIndex = 0; gtrsIndex < gtrsCount; gtrsIndex++){
				Transform btrs = gtrs.GetChild(gtrsIndex);
				_toggles.Add(btrs.GetComponent<Toggle>());
			}

			//--- その他のキャッシュ化 ---

			_windowMargin = - _innerTransform.offsetMax.y;

			var rtrs = _buttonGroup.transform as RectTransform;
			Vector2 buttonOffsetMin = rtrs.offsetMin;
			_buttonHeight = rtrs.offsetMax.y - buttonOffsetMin.y;

			rtrs = _toggleGroup.transform as RectTransform;
			Vector2 toggleOffsetMax = rtrs.offsetMax;
			// The gap between the bottom of the button row and the top of the toggle column.
			_buttonToggleMargin = buttonOffsetMin.y - toggleOffsetMax.y;

			// The world x of the toggle group, which is the fixed origin Layout centers from.
			_toggleX = rtrs.position.x;
			Vector2 toggleOffsetMin = rtrs.offsetMin;
			var toggleSize = toggleOffsetMax - toggleOffsetMin;
			_toggleWidth = toggleSize.x;
			_toggleHeight = toggleSize.y;
		}

		private void OnDestroy(){
			// Clears the click listeners that SetupButtons attached.
			foreach(var button in _normalButtons){
				button.onClick.RemoveAllListeners();
			}
			foreach(var toggle in _toggles){
				toggle.onValueChanged.RemoveAllListeners();
			}
		}
		#endregion

		#region ユーザーメソッド
		private void DoButtonPushed(int id){
			// Clicks without a subscriber are ignored.
			if(buttonPushed != null){
				buttonPushed(this, id);
			}
		}
		#endregion
	}
}
