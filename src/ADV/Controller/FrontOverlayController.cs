/*
 * Drives four overlay layers (the dimming background, the history log, the choice list and the
 * loading window), each tracked by a phase in _dispPhases. Every change goes through
 * SetDisplayPhase, which permits only certain steps and applies hiding, enabling and object
 * activation. Coroutines fade a layer in or out over 0.35 s and then advance its phase to Active
 * or Idle. The background fades to half alpha while any other layer is Open or Active and fades
 * back when none is. The object is deactivated once no other layer is showing.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using VELVEREN.System;
using VELVEREN.Display;
using VELVEREN.Controller;
using VELVEREN.View;
using ADV.View;
using ADV.Util;

namespace ADV.Controller {
	[System.Serializable]
	public class FrontOverlayController : MonoBehaviour {
		/// <summary>
		/// Each value indexes _dispPhases. Background is index 0 and is skipped when deciding
		/// whether the overlay stays active. DISPLAY_TYPE_COUNT must equal the number of members.
		/// </summary>
		private enum DisplayType : byte {
			Background,
			History,
			Choice,
			Loading,
		}

		private const int DISPLAY_TYPE_COUNT = 4;

		/// <summary>
		/// Phases move Idle to Open to Active to Close to Idle, with Active to Hidden and back as a
		/// side loop; both Hidden and Close may drop to Idle.
		/// </summary>
		private enum DisplayPhase {
			Idle,
			Open,
			Active,
			Hidden, // 表示されているが反応していない状態
			Close
		}

		[SerializeField]
		private GameObject	_loadingBase;
		[SerializeField]
		private LoadingWindow	_loadingWindow;
		[SerializeField]
		private HistoryController 	_historyController;
		[SerializeField]
		private ChoiceController	_choiceController;
		[SerializeField]
		private Image				_backgroundImage;

		public ChoiceController choiceController {
			get { return this._choiceController; }
		}

		/// <summary>
		/// Created by the first SetDisplayPhase call; while null, every layer reads as Idle.
		/// </summary>
		private DisplayPhase[] _dispPhases;
		
		/// <summary>
		/// Seconds the loading window waits before fading in, so short loads keep it at alpha 0.
		/// </summary>
		private const float LOADING_ANIMATION_WAIT_TIME = 0.5f;
		/// <summary>
		/// Duration in seconds of each open and close fade.
		/// </summary>
		private const float ANIMATION_APPEAR_TIME = 0.35f;

		public bool isLoadingEnabled {
			get { return GetDisplayPhase(DisplayType.Loading) != DisplayPhase.Idle; }
		}
		
		private DisplayPhase DisplayPhaseWithType(DisplayType type) {
			if (this._dispPhases == null) {
				return DisplayPhase.Idle;
			}
			else {
				return this._dispPhases[(byte)type];
			}
		}
		
		private DisplayPhase GetDisplayPhase(DisplayType type) {
			if (this._dispPhases == null) {
				return DisplayPhase.Idle;
			}
			else {
				return this._dispPhases[(byte)type];
			}
		}

		/// <summary>
		/// A layer counts as showing when its phase is Open, Active or Close. targetPhase is used
		/// for targetType because the array still holds the old phase. The object is activated or
		/// deactivated to match. Example: History going Idle while Choice is Hidden leaves nothing
		/// showing, so the object turns off.
		/// </summary>
		private bool SetActiveIfActiveIncluded(DisplayType targetType, DisplayPhase targetPhase) {
			bool hasActive = false;
			int targetTypeI = (int)targetType;
			for (int i = 0; i < DISPLAY_TYPE_COUNT; ++i) {
				if (i != 0) {
					var phase = i == targetTypeI ? targetPhase : this._dispPhases[i];
					if (phase != DisplayPhase.Idle && phase != DisplayPhase.Hidden) {
						hasActive = true;
					}
					if (hasActive) {
						break;
					}
				}
			}
			DispActive(hasActive);
			gameObject.SetActive(hasActive);
			return hasActive;
		}
		private void DispActive(bool active) {
		}

		/// <summary>
		/// Returns false and changes nothing for a same-phase request or a step its case refuses.
		/// Allowed steps: Idle or Close to Open, Open or Hidden to Active, Active to Hidden, Open
		/// or Active to Close, Hidden or Close to Idle. The new phase is stored only after its
		/// case's side effects run.
		/// </summary>
		private bool SetDisplayPhase(DisplayType type, DisplayPhase phase) {
			if (this._dispPhases == null) {
				this._dispPhases = new DisplayPhase[DISPLAY_TYPE_COUNT];
			}
			int typeI = (byte)type;
			var prev = this._dispPhases[typeI];
			if (prev == phase) {
				// 同じ状態から同じ状態へは変化不要
				return false;
			}
			switch (phase) {
				case DisplayPhase.Idle:
				if (prev != DisplayPhase.Hidden && prev != DisplayPhase.Close) {
					// ヒドゥン、クローズの状態からしか変化しない
					return false;
				}
				// 終了する際は全て隠す
				bool hasActive = SetActiveIfActiveIncluded(type, phase);
				SetHidden(type, true);
				// When the last showing layer goes Idle, a choice still pending (index 0 or more)
				// is stopped and its index is passed to the adventure.
				if (!hasActive) {
					// 選択肢が残っていればここで終了
					int ci = this._choiceController.choiceIndex;
					if (ci >= 0) {
						// 十分に描画を停止できないので停止して結果を返す
						this._choiceController.StopChoice();
						Adventure.adventure.FinishChoice(ci);
					}
				}
				break;

				case DisplayPhase.Open:
				switch (prev) {
					case DisplayPhase.Idle:
					case DisplayPhase.Close:
						SetHidden(type, false);
						DispActive(true);
						gameObject.SetActive(true);
						// 状態を更新
						break;
					default:
						return false; // 確認してリターンしている
				}
				break;
					
				case DisplayPhase.Active:
				// オープンまたはヒドゥンのみ可能
				switch (prev) {
					case DisplayPhase.Open:
					case DisplayPhase.Hidden:
						if (type == DisplayType.Choice) {
							//他のタップ操作より優先して操作できるように設定
							this._choiceController.choosable = true;
						}
						SetHidden(type, false);
						SetEnabled(type, true);
						DispActive(true);
						gameObject.SetActive(true);
						// 状態を更新
						break;
					default:
						return false; // 確認してリターンしている
				}
				break;

				case DisplayPhase.Hidden:
				// アクティブからのみ可能
				if (prev != DisplayPhase.Active) {
					return false;
				}
				// 非表示、無効状態にする
				SetActiveIfActiveIncluded(type, phase);
				SetHidden(type, true);
				break;

				case DisplayPhase.Close:
				switch (prev) {
					case DisplayPhase.Open:
					case DisplayPhase.Active:
						SetEnabled(type, false);
						// 状態を更新
						break;
					default:
						return false; // 確認してリターンしている
				}
				break;
			}

			this._dispPhases[typeI] = phase;
			return true;
		}
		private void SetHidden(DisplayType type, bool isHidden) {
			switch (type) {
				case DisplayType.Background:
					// 隠す受け皿なしの為、無し
					break;

				case DisplayType.History:
					this._historyController.isHidden = isHidden;
					break;

				case DisplayType.Choice:
					this._choiceController.isHidden = isHidden;
					break;

				case DisplayType.Loading:
					// ローディングは別で上下に動作する
					break;
			}
		}
		private void SetEnabled(DisplayType type, bool isEnabled) {
			switch (type) {
				case DisplayType.Background:
					// 有効無効にできないので無し
					break;

				case DisplayType.History:
					this._historyController.isEnabled = isEnabled;
					break;

				case DisplayType.Choice:
					this._choiceController.choosable = isEnabled;
					break;

				case DisplayType.Loading:
					// ローディングに影響を与えるボタンはないので無し
					break;
			}
		}

		private delegate void SetAnimationRatio(float ratio, bool isClose);

		/// <summary>
		/// Moves the layer to Open first; if that step is refused, no coroutine starts and false is
		/// returned.
		/// </summary>
		private bool StartOpenAnimation(DisplayType type, SetAnimationRatio setter) {
			if (!SetDisplayPhase(type, DisplayPhase.Open)) {
				return false;
			}

			StartBackgroundIfNeeded();
			StartCoroutine(DoOpenAnimation(type, setter));
			return true;
		}

		// 出てくるアニメーションをする
		private IEnumerator DoOpenAnimation(DisplayType type, SetAnimationRatio setter) {
			// The ratio is time / 0.35, so after 0.175 s the setter gets 0.5. The loop stops early
			// if the phase leaves Open, for example when Close is requested mid-fade; otherwise it
			// ends by forcing ratio 1 and moving to Active.
			float time = 0f;

			while (true) {
				if (DisplayPhaseWithType(type) != DisplayPhase.Open) {
					// ユーザー操作などによって終了させられた
					yield break;
				}
				setter(time / FrontOverlayController.ANIMATION_APPEAR_TIME, false);
				yield return null;
				if ((time += Time.deltaTime) >= FrontOverlayController.ANIMATION_APPEAR_TIME) {
					break;
				}
			}
			
			setter(1f, false);
			SetDisplayPhase(type, DisplayPhase.Active);
		}

		private bool StartCloseAnimation(DisplayType type, SetAnimationRatio setter, Action finisher = null) {
			if (!SetDisplayPhase(type, DisplayPhase.Close)) {
				return false;
			}
			
			StopBackgroundIfNeeded();
			StartCoroutine(DoCloseAnimation(type, setter, finisher));
			return true;
		}

		// 閉じるアニメーションをする
		private IEnumerator DoCloseAnimation(DisplayType type, SetAnimationRatio setter, Action finisher = null) {
			// Mirrors the open fade for Close. The finisher runs after the last frame and before
			// the layer is set Idle, so it still sees the layer in Close.
			float time = 0f;

			while (true) {
				if (DisplayPhaseWithType(type) != DisplayPhase.Close) {
					// ユーザー操作などによって終了させられた
					yield break;
				}
				setter(time / FrontOverlayController.ANIMATION_APPEAR_TIME, true);
				yield return null;
				if ((time += Time.deltaTime) >= FrontOverlayController.ANIMATION_APPEAR_TIME) {
					break;
				}
			}
			
			setter(1f, true);
			if (finisher != null) {
				finisher();
			}
			SetDisplayPhase(type, DisplayPhase.Idle);
		}

		/// <summary>
		/// Closing uses the ease-out-half scale and linear alpha curves, and opening uses the popup
		/// scale and linear-half alpha curves. Both curves get the same ratio and direction.
		/// </summary>
		private void SetPopoverAnimationRatio(IPopoverView view, float ratio, bool isClose) {
			PopoverController.TransitionCurve scaleCurve, alphaCurve;
			if (isClose) {
				// Close
				scaleCurve = new PopoverController.TransitionCurve(PopoverController.TransitionCurveEaseOutHalf);
				alphaCurve = new PopoverController.TransitionCurve(PopoverController.TransitionCurveLinear);
			}
			else {
				// Open
				scaleCurve = new PopoverController.TransitionCurve(PopoverController.TransitionCurvePopup);
				alphaCurve = new PopoverController.TransitionCurve(PopoverController.TransitionCurveLinearHalf);
			}
			
			view.scale = scaleCurve(ratio, isClose);
			view.alpha = alphaCurve(ratio, isClose);
		}

		/// <summary>
		/// Requires _dispPhases to exist. Starts the background fade-in once any other layer is
		/// Open or Active. A repeat request is refused by SetDisplayPhase while the background is
		/// already Open or Active.
		/// </summary>
		private void StartBackgroundIfNeeded() {
			foreach (var item in this._dispPhases.GetIndexValueEnumerable()) {
				if (item.index == 0) {
					continue;
				}
				switch (item.value) {
					case DisplayPhase.Idle:
					break;
					case DisplayPhase.Hidden:
					break;
					case DisplayPhase.Close:
					break;

					// Open以上なら
					case DisplayPhase.Open:
					case DisplayPhase.Active:
					StartOpenAnimation(DisplayType.Background, SetBackgroundRatio);
					return;
				}
			}
		}

		/// <summary>
		/// Leaves the background alone while any other layer is Open, Active or Hidden. Otherwise
		/// it fades out; if the object is inactive, where no coroutine can start, the background is
		/// set Idle and given alpha 0 at once.
		/// </summary>
		private void StopBackgroundIfNeeded() {
			foreach (var item in this._dispPhases.GetIndexValueEnumerable()) {
				if (item.index == 0) {
					continue;
				}
				switch (item.value) {
					case DisplayPhase.Idle:
					break;
					case DisplayPhase.Close:
					break;

					// Open以下なら
					case DisplayPhase.Open:
					case DisplayPhase.Active:
					case DisplayPhase.Hidden:
					return;
				}
			}
			if (this.gameObject.activeSelf) {
				StartCloseAnimation(DisplayType.Background, SetBackgroundRatio, null);
			}
			else {
				if (this._dispPhases != null) {
					this._dispPhases[0] = DisplayPhase.Idle;
				}
				SetBackgroundRatio(1f, true);
			}
		}

		/// <summary>
		/// Alpha peaks at 0.5: opening at ratio 0.4 gives 0.2, and closing at ratio 0.4 gives 0.5 -
		/// 0.2 = 0.3.
		/// </summary>
		private void SetBackgroundRatio(float ratio, bool isClose) {
			float a = ratio * 0.5f;
			if (isClose) {
				a = 0.5f - a;
			}
			var color = this._backgroundImage.color;
			color.a = a;
			this._backgroundImage.color = color;
		}

		/// <summary>
		/// The message is a key into the system localized strings. The window starts at alpha 0
		/// with its base shown, and DoStartLoading fades it in.
		/// </summary>
		public void StartLoading(string msg) {
			if (!SetDisplayPhase(DisplayType.Loading, DisplayPhase.Open)) {
				return;
			}
			this._loadingWindow.alpha = 0f;
			msg = Settings.settings.systemLocalizedStrings.StringWithKey(msg);
			this._loadingWindow.text = msg;
			this._loadingBase.SetActive(true);

			StartCoroutine(DoStartLoading());
		}

		// ローディングをアニメーション付きで表示する
		private IEnumerator DoStartLoading() {
			float time = 0f;
			
			// Iterate to animation wait
			while ((time += Time.deltaTime) < LOADING_ANIMATION_WAIT_TIME) {
				if (DisplayPhaseWithType(DisplayType.Loading) != DisplayPhase.Open) {
					// ユーザー操作などによって終了させられた
					yield break;
				}
				yield return null;
			}
			
			StartBackgroundIfNeeded();
			yield return DoOpenAnimation(DisplayType.Loading, SetLoadingRatio);
		}
		
		private void SetLoadingRatio(float ratio, bool isClose) {
			if (isClose) {
				ratio = 1f - ratio;
			}
			this._loadingWindow.alpha = ratio;
		}

		/// <summary>
		/// Loading skips the close fade: it goes to Close, then straight to Idle, hiding its base.
		/// Close is refused from Idle, so a repeated call does nothing.
		/// </summary>
		public void StopLoading() {
			if (!SetDisplayPhase(DisplayType.Loading, DisplayPhase.Close)) {
				return;
			}

			this._loadingBase.SetActive(false);
			SetDisplayPhase(DisplayType.Loading, DisplayPhase.Idle);
			StopBackgroundIfNeeded();
		}

		public HistoryController historyController {
			get { return this._historyController; }
		}

		public void StartDisplayHistory() {
			// History is set to Open directly, without StartOpenAnimation. The loading window
			// covers the coroutine that builds the log, after which the history fades in and
			// becomes Active.
			if (!SetDisplayPhase(DisplayType.History, DisplayPhase.Open)) {
				return;
			}
			this._historyController.StartSetup();
			StartLoading("preareingLog");
			StartCoroutine(this.SetupHistory());
		}

		private IEnumerator SetupHistory() {
			// Waits for the history controller's setup coroutine, given 50, before switching from
			// the loading window to the log.
			yield return this._historyController.Setup(50);
			StartBackgroundIfNeeded();
			StopLoading();
			this._historyController.StartDisplay();
			StartCoroutine(DoOpenAnimation(DisplayType.History, SetHistoryAnimationRatio));
		}

		public void StartFinishHistory(Action finisher) {
			// The finisher runs once the fade-out ends, before History goes Idle; if History is
			// not Open or Active, nothing runs.
			StartCloseAnimation(DisplayType.History, SetHistoryAnimationRatio, finisher);
		}

		private void SetHistoryAnimationRatio(float ratio, bool isClose) {
			if (isClose) {
				ratio = 1f - ratio;
			}
			this._historyController.alpha = ratio;
		}

		public void StartChoice(int mask, params string[] choices) {
			// Returns without touching the choice controller unless Choice is Idle or Close.
			if (!StartOpenAnimation(DisplayType.Choice, SetChoiceRatio)) {
				return;
			}
			this._choiceController.StartChoice(mask, choices);
			StartBackgroundIfNeeded();
		}

		private void SetChoiceRatio(float ratio, bool isClose) {
			if (isClose) {
				ratio = 1f - ratio;
			}
			this._choiceController.alpha = ratio;
		}

		// 選択肢のどれかがタップされた際に呼ばれる
		public void Choiced(ChoiceController ctrl, int choiceIndex) {
			// 他のタップ操作より優先して操作できないように設定
			ctrl.choosable = false;

			// 各オートモード、スキップモードが有効であれば一時オフにして終了する
			var prefs = Settings.settings.gamePreferences;
			// Automode stops only when detailed automode settings are on and continuing after a
			// choice is off; skip mode depends only on its own flag.
			if (prefs.isContinuedAutomodeAfterChoosing == false && prefs.isEnableAutomodeDetailedSettings == true) {
				StopTextMode(TextWindow.TextMode.Auto);
			}
			if (prefs.isContinuedSkipModeAfterChoosing == false) {
				StopTextMode(TextWindow.TextMode.Skip);
			}

			StopBackgroundIfNeeded();

			// If Choice cannot enter Close (it is Hidden, Idle or already Close), the result is
			// delivered at once. Otherwise it is delivered when the fade ends and Choice goes Idle
			// with no other layer showing.
			if (!StartCloseAnimation(DisplayType.Choice, SetChoiceRatio, null)) {
				this._choiceController.StopChoice();
				Adventure.adventure.FinishChoice(choiceIndex);
			}
		}

		/// <summary>
		/// Calls the text window's change method for a mode only when that mode is the current one.
		/// </summary>
		private void StopTextMode(TextWindow.TextMode textMode) {
			var tw = Adventure.adventure.mainStageController.textWindow;
			if (tw.textMode != textMode) {
				return;
			}
			switch (textMode) {
			case TextWindow.TextMode.Auto:
				tw.ChangeAutomode();
				break;
			case TextWindow.TextMode.Skip:
				tw.ChangeSkipmode();
				break;
			}
		}

		public bool isChoosing {
			get {
				if (this._dispPhases == null) {
					return false;
				}
				switch (this._dispPhases[(byte)DisplayType.Choice]) {
					case DisplayPhase.Idle:
					case DisplayPhase.Close:
					return false;
					case DisplayPhase.Open:
					case DisplayPhase.Active:
					case DisplayPhase.Hidden:
					return true;
				}
				
				Debug.LogError("処理が未実装");
				return false;
			}
		}
		
		public void SetChoiceHidden(bool hidden) {
			// Hidden is accepted only from Active, and Active only from Open or Hidden; other
			// requests are ignored.
			SetDisplayPhase(DisplayType.Choice, hidden ? DisplayPhase.Hidden : DisplayPhase.Active);
		}

		public void BreakChoice() {
			// From Open or Active this passes through Close to Idle. From Hidden, the Close step
			// is refused and Idle is reached directly.
			this._choiceController.StopChoice();
			SetDisplayPhase(DisplayType.Choice, DisplayPhase.Close);
			SetDisplayPhase(DisplayType.Choice, DisplayPhase.Idle);
		}
	
		// 最初に呼ばれ、以降は呼ばれない
		void Start() {
			this._historyController.Init(this, Settings.settings.maxHistoryCount);
			this._choiceController.choiced = Choiced;

			// Every layer is hidden and disabled and the object is turned off, so nothing shows
			// until a layer is opened.
			foreach (DisplayType type in Enum.GetValues(typeof(DisplayType))) {
				SetHidden(type, true);
				SetEnabled(type, false);
			}
			this.gameObject.SetActive(false);
		}
	}
}
