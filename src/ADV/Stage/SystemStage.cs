/*
 * Runs the settings screen: tabbed sheets, text and automode sample previews, a reset button, and
 * a save-or-discard step on leaving. Setup activates the sheets and ends in FinishSetup, which
 * snapshots the preferences into gamePreferencesBackup and builds the sample text info.
 * PrefChanged events reapply the named preference to the screen and enable reset. Leaving compares
 * the preferences with the backup, then moves on at once, asks through an alert, or saves first.
 * _DoMoveStage clears the backup before the base change or pop.
 */
using System.Collections;
using System.Collections.Generic;

namespace ADV.Stage
{
[System.Serializable]
public class SystemStage : ExternalStageChangeButtonsStage
{

	#region Inspecter設定項目
	[UnityEngine.SerializeField] private Controller.CharacterSettingController _characterSettingController;
	[UnityEngine.SerializeField] private Controller.ColorPickerController _colorPickerController;

	// テキスト設定
	[UnityEngine.SerializeField] private View.Text _sampleText;
	[UnityEngine.SerializeField] private View.Text _automodeSampleText;
	[UnityEngine.SerializeField] private View.SheetChanger _sheetChanger;
	[UnityEngine.SerializeField] private UnityEngine.CanvasGroup _textSpeedSliderGroup;
	[UnityEngine.SerializeField] private Controller.TextSettingController _textSettingController;
	[UnityEngine.SerializeField] private UnityEngine.UI.Button _resetPreferencesButton;

	// システム設定
	[UnityEngine.SerializeField] private UnityEngine.UI.Toggle _fullScreenToggle;
	#endregion

	#region メンバ定義
	/// <summary>
	/// RegisterEventComponent fills this; it stays null until the first ValueSetter registers, and
	/// ResetUIValues skips it while null.
	/// </summary>
	private List<Util.ValueSetter> _eventVSList;
	private Data.AttributedTextInfo _sampleAttributedTextInfo;
	private Data.AttributedTextInfo _automodeAttributedTextInfo;
	private UnityEngine.Coroutine _executeAutomodeSample;
	/// <summary>
	/// Static, so the last chosen tab outlives this instance and the next FinishSetup reopens it.
	/// </summary>
	private static int _sheetIndex;
	// フルスクリーン制御用
	private bool _isFullScreen;
	/// <summary>
	/// The number of frames Update tolerates a mismatch with Screen.fullScreen before syncing;
	/// ReflectFullScreen sets it to 1.
	/// </summary>
	private int _fullScreenWaitFrame;
	#endregion

	/// <summary>
	/// The component stays disabled, so Update does not run, until FinishForDebug runs a frame
	/// later and completes InitCommonFirst and FinishSetup.
	/// </summary>
	protected override void InitForDebug()
	{
		base.InitForDebug();
		SetAllSheetActive();
		this.enabled = false;
		StartCoroutine(FinishForDebug());
	}

	private IEnumerator FinishForDebug()
	{
		yield return null;
		this.enabled = true;

		InitCommonFirst();
		FinishSetup();
	}

	public override void Update()
	{
		base.Update();

		// After ReflectFullScreen the wait is 1, so the first mismatching frame only decrements
		// it. The second frame flips _isFullScreen, which differs from the screen here, and sets
		// the toggle to match.
		if (_isFullScreen != UnityEngine.Screen.fullScreen) {
			// フルスクリーン状態の反映を複数フレーム試行する
			// (たまに反映が遅れるのを対策する為)
			if (_fullScreenWaitFrame > 0) {
				--_fullScreenWaitFrame;
				return;
			}

			_isFullScreen = !_isFullScreen;
			_fullScreenToggle.isOn = _isFullScreen;
		}
	}

	/// <summary>
	/// After the base init, full screen is applied through Adventure, and _isFullScreen is seeded
	/// from the preferences so Update starts in sync.
	/// </summary>
	public override IEnumerator InitForGame()
	{
		InitCommonFirst();
		SetAllSheetActive();
		yield return base.InitForGame();

		// フルスクリーンに設定する
		var adv = Adventure.adventure;
		adv.UpdateFullScreen();

		_isFullScreen = gamePreferences.isFullScreen;
		FinishSetup();
	}

	protected override Resource.SceneResources CreateSceneResources()
	{
		return PrepareSceneResourcesFromTitle();
	}

	/// <summary>
	/// Activates each sheet; one that is already active is logged as an error and skipped, because
	/// per the message its event handling would misbehave.
	/// </summary>
	private void SetAllSheetActive()
	{
		foreach (var sheet in _sheetChanger.GetSheetEnumerable()) {
			if (sheet.activeSelf) {
				UnityEngine.Debug.LogErrorFormat("シート \"{0}\" があらかじめActiveになっている(イベント動作がうまくいかなくなる)", sheet.gameObject.name);
				continue;
			}
			sheet.SetActive(true);
		}
	}

	/// <summary>
	/// The backup taken here is what DoMoveStage compares against and what the don't-save choice
	/// restores.
	/// </summary>
	private void FinishSetup()
	{
		// シートの設定
		if (_sheetChanger != null) {

			_sheetChanger.Init();
			_sheetChanger.PushButtonAtIndex(_sheetIndex);
			// Subscribed after the initial push, so restoring the remembered tab does not go
			// through SheetChangerPushed.
			_sheetChanger.pushed += SheetChangerPushed;
		}

		// 初期設定を保存しておく
		settings.gamePreferencesBackup = gamePreferences.Backup();

		// 設定リセットボタンを押した時
		_resetPreferencesButton.onClick.AddListener(ResetPreferencesButtonPushed);
		// 設定がリセットされていなければ、有効化する
		_resetPreferencesButton.interactable = !settings.IsGamePreferencesInitialized();

		InitCommonLast();
	}

	/// <summary>
	/// With isApproveInitialize set, a cancellable alert asks first, and only a button other than
	/// index 0 resets; otherwise the reset runs at once.
	/// </summary>
	private void ResetPreferencesButtonPushed()
	{
		if (Settings.settings.gamePreferences.isApproveInitialize) {
			var alert = Controller.AlertTool.CreateCancellableAlertController(transform, null, "resetPreferenceMessage", "cancel", "resetPreferenceButton", null, false);
			alert.buttonPushed = (VELVEREN.Controller.AlertController alrtCtrl, int index) => {
				if (index == 0) {
					return false;
				}
				DoResetPreferences();
				return false;
			};
			alert.StartOpen();
		} else {
			DoResetPreferences();
		}
	}

	/// <summary>
	/// Stopping the automode loop keeps it from restarting the sample text after the reset. The
	/// button is disabled a frame later by ResetPreferencesButtonPushedAfter.
	/// </summary>
	private void DoResetPreferences()
	{
		// 設定をリセットする
		settings.InitGamePreferences();
		ResetUIValues();
		// 文字カタカタを即時終了する
		_sampleText.FinishAnimation();
		StopExecuteAutomodeSampleCoroutine();
		_automodeSampleText.FinishAnimation();

		_textSettingController.Reset();
		_characterSettingController.TellValuesChanged();

		StartCoroutine(ResetPreferencesButtonPushedAfter());
	}
	
	private IEnumerator ResetPreferencesButtonPushedAfter()
	{
		yield return null;
		// Unity5.3.xのUpdateのScript実行順がランダム状態な為
		// 次の更新順まで待つ必要あり

		_resetPreferencesButton.interactable = false;
	}

	private void SheetChangerPushed(VELVEREN.UnityEngine.UI.ButtonToggleGroup group, int index, UnityEngine.UI.Button button)
	{
		_sheetIndex = index;
	}

	/// <summary>
	/// values[1] names the changed preference. Every PrefChanged is reported as handled, even with
	/// fewer than two values; other event names go to the base.
	/// </summary>
	public override bool SetGameSystemEvent(string name, params string[] values)
	{
		if (name == "PrefChanged") {
			var prefs = gamePreferences;


			if (2 <= values.Length) {
				// 何か設定が変わったのでリセットボタンを使用可能にする
				_resetPreferencesButton.interactable = true;

				switch (values[1]) {
					case "IsDisplayPopup":
						ReflectDisplayPopup();
						break;
					case "IsFullScreen":
						ReflectFullScreen();
						Data.GamePreferencesTool.SetResolutionWithPrefs(prefs);
						break;
					case "DisplaySize":
					case "IsAdjustAspectRatioOnFullScreen":
						Data.GamePreferencesTool.SetResolutionWithPrefs(prefs);
						break;
					case "IsTextDisplayImmediately":
						ReflectTextDisplayImmediately();
						// goto case makes IsTextDisplayImmediately also run the TextSpeedRatio
						// branch, which finishes or re-times the sample text.
						goto case "TextSpeedRatio";
					case "TextAttribute":
						ReflectTextAttribute();
						break;
					case "TextSpeedRatio":
						if (prefs.isTextDisplayImmediately) {
							// 即時表示なら、サンプルテキストの表示を完了
							_sampleText.FinishAnimation();

						} else {
							Data.GamePreferencesTool.ReflectTextSpeed(_sampleText, false);
						}
						break;
					case "IsAutomodeTextDisplayImmediately":
					case "TextSpeedOnAutoMode":
					case "TextWaitOnAutoMode":
						// Any automode change stops the running loop first, so a new
						// ExecuteAutomodeSample never overlaps an old one.
						StopExecuteAutomodeSampleCoroutine();
						if (prefs.isAutomodeTextDisplayImmediately) {
							// 即時表示なら、サンプルテキストの表示を完了
							_automodeSampleText.FinishAnimation();

						} else {
							Data.GamePreferencesTool.ReflectTextSpeed(_automodeSampleText, true);
							_automodeSampleText.StartAnimation();
							_executeAutomodeSample = StartCoroutine(ExecuteAutomodeSample());
						}
						break;
					case "VolumeTotal":
					case "VolumeBGM":
					case "IsEnableVolumeTotal":
					case "IsEnableBGM":
						ReflectVolume();
						break;
				}
			}
			return true;
		}

		return base.SetGameSystemEvent(name, values);
	}

	private void ReflectDisplayPopup()
	{
		var tooltipCtrl = tooltipController;
		if (tooltipCtrl != null) {
			tooltipCtrl.CheckVisible();
		}
	}

	/// <summary>
	/// Seeds the expected state from the preferences and gives Update one frame of grace before it
	/// syncs to Screen.fullScreen.
	/// </summary>
	private void ReflectFullScreen()
	{
		_isFullScreen = gamePreferences.isFullScreen;
		_fullScreenWaitFrame = 1;
	}

	private void ReflectTextDisplayImmediately()
	{
		_textSpeedSliderGroup.interactable = !gamePreferences.isTextDisplayImmediately;
	}

	private void ReflectTextAttribute()
	{
		var textAttribute = gamePreferences.textAttribute;
		Data.GamePreferencesTool.ReflectText(_sampleAttributedTextInfo, textAttribute);
		Data.GamePreferencesTool.ReflectText(_automodeAttributedTextInfo, textAttribute);
	}

	private void StopExecuteAutomodeSampleCoroutine()
	{
		if (_executeAutomodeSample != null) {
			StopCoroutine(_executeAutomodeSample);
			_executeAutomodeSample = null;
		}
	}

	/// <summary>
	/// Does nothing without an Adventure instance; otherwise it reapplies the BGM volume data
	/// before the BGM controller uses it.
	/// </summary>
	private void ReflectVolume()
	{
		if (Adventure.adventure != null) {
			settings.gamePreferencesReflectData.ReflectBGMVolume();
			Adventure.adventure.bgmController.SetVolume();
		}
	}

	/// <summary>
	/// プリファレンスの値が変更されたら呼ぶ
	/// </summary>
	public void TellChanged()
	{
		_resetPreferencesButton.interactable = true;
	}

	protected override void DoChangeStage(string stageName)
	{
		DoMoveStage("ChangeScene", stageName);
	}

	protected override void DoPopStage()
	{
		DoMoveStage("Pop", null);
	}

	/// <summary>
	/// Only ChangeScene and Pop move; any other event name only clears the backup.
	/// </summary>
	private void _DoMoveStage(string eventName, string eventParam)
	{
		// 初期化状態にしておかないと、
		// システムステージが固定化することになる
		settings.gamePreferencesBackup = null;

		switch (eventName) {
			case "ChangeScene":
				base.DoChangeStage(eventParam);
				break;
			case "Pop":
				base.DoPopStage();
				break;
		}
	}

	/// <summary>
	/// With preferences equal to the backup, the stage moves at once. With isApproveReflectSettings
	/// set, an alert decides. Otherwise the preferences are saved under the loading overlay, and
	/// the move happens in GamePreferencesSaveFinished.
	/// </summary>
	private void DoMoveStage(string eventName, string eventParam)
	{
		var prefs = gamePreferences;

		if (prefs.Equals(settings.gamePreferencesBackup)) {
			prefs.ClearModified();
			_DoMoveStage(eventName, eventParam);
			return;
		}

		if (prefs.isApproveReflectSettings) {
			var alert = VELVEREN.Controller.AlertController.CreateDefaultAlertController();
			alert.Setup(Settings.settings.systemLocalizedStrings, null, "savePrefConfirmAlertMessage", null, new string[] { "dontSavePrefButton", "savePrefButton" }, new string[] { "dontConfirmAfter" });
			alert.SetupView(null, VELVEREN.View.AlertView.CreateAlertViewWithKey("Default"));
			// The toggle at index 0 starts unchecked; if it is checked on exit,
			// isApproveReflectSettings is cleared and later exits skip this alert.
			alert.SetToggleValueAtIndex(0, false);
			alert.transform.SetParent(transform, false);

			alert.buttonPushed = (alrtCtrl, index) => ExitAlertButtonPushed(alert, index, eventName, eventParam);

			alert.StartOpen();
			return;
		}

		// テキスト速度等のオーディオ以外の設定を保存
		SetLoading(true);
		settings.asyncExecuter.AddSaveGamePreferences((succeed) => {
			GamePreferencesSaveFinished(succeed, eventName, eventParam);
		});
	}

	/// <summary>
	/// Index 0 keeps the stage open. Index 1 restores the backup into the preferences and the
	/// controls. Any other index keeps the edits. Every non-cancel choice saves and then moves.
	/// </summary>
	private bool ExitAlertButtonPushed(VELVEREN.Controller.AlertController alert, int index, string eventName, string eventParam)
	{
		if (index == 0) {
			// キャンセルボタンが押された
			return false;
		}

		var prefs = gamePreferences;

		// アラートのボタンインデックスで条件分岐する
		// 0は一番左のボタン、1はその右
		if (index == 1) {
			// 保存しない(つまり元に戻す)
			prefs.Restore(settings.gamePreferencesBackup);
			prefs.ClearModified();
			ResetUIValues();
		}

		// 警告最重要を弱める設定がボタンが押された
		if (alert.ToggleValueAtIndex(0)) {
			prefs.isApproveReflectSettings = false;
		}

		settings.asyncExecuter.AddSaveGamePreferences((succeed) => {
			GamePreferencesSaveFinished(succeed, eventName, eventParam);
		});
		return false;
	}

	/// <summary>
	/// The move proceeds even when saving failed; only a successful save clears the modified marks.
	/// </summary>
	private void GamePreferencesSaveFinished(bool succeed, string eventName, string eventParam)
	{
		SetLoading(false);

		if (succeed) {
			gamePreferences.ClearModified();
		}

		_DoMoveStage(eventName, eventParam);
	}

	private void SetLoading(bool enabled)
	{
		var adv = Adventure.adventure;
		if (adv != null) {
			var ctrl = adv.overlay;
			if (enabled) {
				ctrl.StartLoading("wait");
			} else {
				ctrl.StopLoading();
			}
		}
	}

	/// <summary>
	/// Each registered ValueSetter reloads its value, then every derived effect is reapplied,
	/// including the full-screen wait and the resolution.
	/// </summary>
	private void ResetUIValues()
	{
		if (_eventVSList != null) {
			foreach (var vs in _eventVSList) {
				vs.ResetValue();
			}
		}

		// 値が飛ぶ可能性があるので、明示的に読み込んでおく
		ReflectDisplayPopup();
		ReflectFullScreen();
		ReflectTextDisplayImmediately();
		ReflectTextAttribute();
		ReflectVolume();
		Data.GamePreferencesTool.SetResolutionWithPrefs(gamePreferences);
	}

	/// <summary>
	/// Replays the automode preview once. It waits for the running animation to end, counts the
	/// auto-mode wait down with frame deltas, restarts the animation and clears its own handle. At
	/// least one frame passes in each wait.
	/// </summary>
	private IEnumerator ExecuteAutomodeSample()
	{
		var prefs = gamePreferences;
		var waitTime = settings.textSpeedCreater.CalclateTextWaitTime(prefs.textWaitOnAutoMode);

		do {
			yield return null;
		} while (_automodeSampleText.isAnimating);
		do {
			waitTime -= UnityEngine.Time.deltaTime;
			yield return null;
		} while (0 < waitTime);

		_automodeSampleText.StartAnimation();
		this._executeAutomodeSample = null;
	}

	public override void Awake()
	{
		base.Awake();

		_colorPickerController.isHidden = true;
	}

	private void InitCommonFirst()
	{
		_characterSettingController.Init(this);
	}

	/// <summary>
	/// Layout groups are disabled across the hierarchy now and run again 0.1 seconds later. The
	/// sample text info that ReflectTextAttribute uses is created here.
	/// </summary>
	private void InitCommonLast()
	{
		// スクロールの最終列の場合、見た目(?)の都合で、
		// これをやらないとスクロールが最初ぴょんとなる
		VELVEREN.Display.GameObjectTool.ExplorerFromGameObject(gameObject, StopLayoutGroup);

		// サンプルテキストの表示情報を作る
		_sampleAttributedTextInfo = new Data.AttributedTextInfo(_sampleText);
		Data.GamePreferencesTool.ReflectText(_sampleAttributedTextInfo);
		_automodeAttributedTextInfo = new Data.AttributedTextInfo(_automodeSampleText);
		Data.GamePreferencesTool.ReflectText(_automodeAttributedTextInfo);

		// 即時よやらなかったスクロールの為
		StartCoroutine(StartLayoutGroupDelayed());

		_textSettingController.Init(this);
	}
	
	private IEnumerator StartLayoutGroupDelayed()
	{
		yield return new UnityEngine.WaitForSeconds(0.1f);

		VELVEREN.Display.GameObjectTool.ExplorerFromGameObject(gameObject, LayoutGroup);
	}

	/// <summary>
	/// Disables the object's IStopLayoutGroup component, if it has one.
	/// </summary>
	private void StopLayoutGroup(UnityEngine.GameObject gameObj)
	{
		// A component that implements the interface but is not a UIBehaviour stays enabled,
		// because the cast yields null.
		var stopLG = gameObj.GetComponent<VELVEREN.Display.IStopLayoutGroup>() as UnityEngine.EventSystems.UIBehaviour;
		if (stopLG != null) {
			stopLG.enabled = false;
		}
	}

	private void StopLayoutGroup(UnityEngine.UI.LayoutGroup lg)
	{
		if (lg != null) {
			lg.enabled = false;
		}
	}

	private void LayoutGroup(UnityEngine.GameObject gameObj)
	{
		var stopLG = gameObj.GetComponent<VELVEREN.Display.IStopLayoutGroup>();
		if (stopLG != null) {
			stopLG.Layout();
		}
	}

	/// <summary>
	/// Clears the reference that settings holds to the character setting controller; settings may
	/// be null here.
	/// </summary>
	private void OnDestroy()
	{
		var stgs = settings;
		if (stgs != null) {
			stgs.characterSettingController = null;
		}
	}

	#region 登録(ゲームシステムイベントからの)
	/// <summary>
	/// Keeps only ValueSetter components so that ResetUIValues can reset them. Other components are
	/// ignored, and the same component can be added twice.
	/// </summary>
	public override void RegisterEventComponent(Util.GameEventComponent cpnt)
	{
		var casted = cpnt as Util.ValueSetter;
		if (casted == null) {
			return;
		}
		if (_eventVSList == null) {
			_eventVSList = new List<Util.ValueSetter>();
		}
		_eventVSList.Add(casted);
	}

	private void RegisterValueSetter(Util.GameEventComponent cpnt, ref List<Util.ValueSetter> list)
	{
	}
	#endregion

	/// <summary>
	/// Main maps to the game preferences and SettingChar to the character setting controller's
	/// preferences; any other key logs an error and returns null.
	/// </summary>
	public override VELVEREN.Data.Pref.IPreferences GetPreferencesForKey(string key)
	{
		switch (key) {
			case "Main":
				return settings.gamePreferences;
			case "SettingChar":
				return _characterSettingController.chrPrefs;
		}
		UnityEngine.Debug.LogErrorFormat("未対応のPreferences({0})のアクセス", key);
		return null;
	}
}
}
