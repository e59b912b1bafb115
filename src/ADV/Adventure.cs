/*
 * Runs the adventure part of the game as a single MonoBehaviour that other code reaches through
 * the static adventure property, set in Start. Start wires the text window and stage controller,
 * and SetupAsync initialises settings, preferences and the quick and auto save lists before Update
 * is enabled. ScriptGoTo builds a Scene and ExecuteScene loads it and starts the CSV script
 * runner. Script commands then call SetText, SetWait, StartChoice and the stage methods, and each
 * finished step comes back through NextScriptCommand, which waits while the overlay is active.
 * Update, OnClick and SetGameSystemEvent turn input into text feeding, skip and auto modes, save,
 * load and menu stages. WantsToQuit holds back the application quit and runs the confirmation
 * chain DoStartQuitApplication, DoQuit1, DoQuit2.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using VELVEREN.Controller;
using VELVEREN.Data.Pref;
using VELVEREN.System;
using ADV.Anim;
using ADV.Chr;
using ADV.Controller;
using ADV.Data;
using ADV.Resource;
using ADV.Stage;
using ADV.Util;
using ADV.View;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.U2D;
using Object = UnityEngine.Object;
using Time = UnityEngine.Time;

namespace ADV
{
	/// <summary>
	/// Update stays disabled until SetupAsync has finished. Until then _prefs and both save lists
	/// are null, and the input and save paths read them without null checks.
	/// </summary>
	[Serializable]
	public class Adventure: MonoBehaviour, IGameSystem
	{
		/// <summary>
		/// These four keys are part of the trigger key array, and Update maps them to the save
		/// stage, the load stage, configuration and return to title.
		/// </summary>
		public const KeyCode KEYCODE_SAVE = KeyCode.F8;
		public const KeyCode KEYCODE_LOAD = KeyCode.F9;
		public const KeyCode KEYCODE_CONFIGURATION = KeyCode.F10;
		public const KeyCode KEYCODE_TITLE = KeyCode.F11;

		/// <summary>
		/// Assigned in Start. It is null until an instance has started, so callers that reach it
		/// during scene loading must not run earlier.
		/// </summary>
		private static Adventure _adventure;

		public static Adventure adventure
		{
			get
			{
				return _adventure;
			}
		}

		/// <summary>
		/// Taken from _settings.gamePreferences in SetupAsync once InitForGame has completed. It is
		/// null before that.
		/// </summary>
		private GamePreferences _prefs;
		[SerializeField]
		private Settings _settings;
		[SerializeField]
		private string _settingsClass;
		[SerializeField]
		private ScreenStageController _mainStageCtrl;
		[SerializeField]
		private RectTransform _resolutionRoot;
		[SerializeField]
		private RectTransform _resolutionPadding;
		[SerializeField]
		private FrontOverlayController _overlay;
		[SerializeField]
		private TooltipController _tooltipController;
		[SerializeField]
		private NotificationController _notificationController;
		[SerializeField]
		private ThumbnailTaker _thumbnailTaker;
		[SerializeField]
		private BGMController _bgmCtrl;
		[SerializeField]
		private VoiceController _voiceCtrl;
		[SerializeField]
		private GameObject _voiceIconObj;
		[SerializeField]
		private SEController _seCtrl;
		[SerializeField]
		private GameObject _sceneStage;
		[SerializeField]
		private GameObject _simpleImageCharacterDisplay;
		[SerializeField]
		private Material _ruleClipMaterial;
		[SerializeField]
		private SpriteAtlas[] _defaultSpriteAtlases;

        /// <summary>
        /// Exposes the serialized Settings object through the resource-getter interface, so it is
        /// the same instance as settings.
        /// </summary>
        public IResourceGetter resourceGetter
        {
            get
            {
                return _settings;
            }
        }

		public Settings settings
		{
			get
			{
				return _settings;
			}
			set
			{
				_settings = value;
			}
		}

		public string settingsClass
		{
			get
			{
				return _settingsClass;
			}
		}

        public ScreenStageController mainStageController
        {
            get
            {
                return _mainStageCtrl;
            }
        }

        public RectTransform resolutionRoot
        {
            get
            {
                return _resolutionRoot;
            }
        }

        public RectTransform resolutionPadding
        {
            get
            {
                return _resolutionPadding;
            }
        }

        public FrontOverlayController overlay
        {
            get
            {
                return _overlay;
            }
        }

        public NotificationController notificationController
        {
            get
            {
                return _notificationController;
            }
        }

        public ThumbnailTaker thumbnailTaker
        {
            get
            {
                return _thumbnailTaker;
            }
        }

        public Material ruleClipMaterial
        {
            get
            {
                return _ruleClipMaterial;
            }
        }

        public GamePreferences preferences
        {
            get
            {
                return _prefs;
            }
        }

		/// <summary>
		/// Created in Start and only read by StartChangeNextStage, which looks up transitions by
		/// name.
		/// </summary>
		private StageTransitionDefList _trsDefList;

        public StageTransitionDefList stageTransitionDefList
        {
            get
            {
                return _trsDefList;
            }
        }

		/// <summary>
		/// Update scans this array in order and acts on only the first key released in a frame. If
		/// Return and F2 are both released in the same frame, only Return is handled.
		/// </summary>
		private KeyCode[] _trigKeyCodes;
		private void PrepareTriggerKeyCodes()
		{
			_trigKeyCodes = new []
			{
				KeyCode.Return, KeyCode.KeypadEnter,
				KeyCode.Escape, KeyCode.Backspace,
				KeyCode.Space,
				KeyCode.F1, KeyCode.F2, KeyCode.F3, KeyCode.F4, KeyCode.F5, KeyCode.F6, KeyCode.F7,
				KEYCODE_SAVE, KEYCODE_LOAD, KEYCODE_CONFIGURATION, KEYCODE_TITLE,
			};
		}

		/// <summary>
		/// Created once in Start. ExecuteScene re-initialises it with each new scene's CSV script,
		/// and ScriptGoTo stops it before the swap.
		/// </summary>
		private ADV.Script.CSVScriptRunner _scriptRunner;

        public ADV.Script.ScriptRunner scriptRunner
        {
            get
            {
                return _scriptRunner;
            }
        }

        /// <summary>
        /// Holds the outgoing scene while the new one loads, so that Scene.Load can receive its
        /// resources. ExecuteScene disposes it and sets it back to null after a successful load.
        /// </summary>
        private Scene _prevScene = null;

		private Scene _thisScene = null;
		private SaveData _currentSaveData;

        /// <summary>
        /// Assigning the same instance does nothing. Otherwise the modified callback moves from the
        /// old data to the new data. It is invoked once straight away with changed true, so the
        /// quick-save button state matches the new data at once.
        /// </summary>
        public SaveData currentSaveData
        {
            get
            {
                return _currentSaveData;
            }
            set
            {
                if (value == _currentSaveData) {
                    return;
                }
                if (_currentSaveData != null) {
                    _currentSaveData.modified = null;
                }
                _currentSaveData = value;
                if (_currentSaveData != null) {
                    _currentSaveData.modified = SaveDataModified;
                    SaveDataModified(_currentSaveData, true);
                }
            }
        }

        /// <summary>
        /// Only calls with changed true update the window. The quick-save button is then made
        /// interactable exactly when the save data reports isModified.
        /// </summary>
        private void SaveDataModified(SaveData saveData, bool changed)
        {
            if (changed) {
                _mainStageCtrl.textWindow.isQuickSaveButtonIntaractable = saveData
                    .isModified;
            }
        }
        private SaveInfoList _quickSaveInfoList;

        public SaveInfoList quickSaveInfoList
        {
            get
            {
                return _quickSaveInfoList;
            }
            // A null value is logged and refused, which leaves the old list in place. SetupAsync
            // and the save paths write the backing field directly instead.
            set
            {
                if (value == null)
                {
                    Debug.LogError("クイックセーブ用セーブ情報リストをnullにすることはできない");
                    return;
                }
                _quickSaveInfoList = value;
            }
        }
        private SaveInfoList _autoSaveInfoList;

        public SaveInfoList autoSaveInfoList
        {
            get
            {
                return _autoSaveInfoList;
            }
            // Behaves like the quick-save setter: null is refused with an error log and the
            // previous list is kept.
            set
            {
                if (value == null)
                {
                    Debug.LogError("オートロード用セーブ情報リストをnullにすることはできない");
                    return;
                }
                _autoSaveInfoList = value;
            }
        }

        public string bgmResourceKey {
            get {
                return _bgmCtrl.resourceKey;
            }
        }

        public VoiceController voiceController {
            get {
                return _voiceCtrl;
            }
        }

        public SEController seController {
            get {
                return _seCtrl;
            }
        }

        public Scene currentScene {
            get {
                return _thisScene;
            }
        }

        /// <summary>
        /// StartStage sets this to true. DoWait stops counting down its timer while it is true, but
        /// the wait can still end through a skip request.
        /// </summary>
        private bool _scenarioPaused;

        public bool isScenarioPaused {
            get {
                return _scenarioPaused;
            }
            set {
                _scenarioPaused = value;
            }
        }

        /// <summary>
        /// This is true only for the Ctrl instant skip or the already-read auto skip. isSkipNeeded
        /// also counts the text window's own skip state.
        /// </summary>
        public bool hasSkipRequesting {
            get {
                return _skipInstantType != SkipInstantType.Nil;
            }
        }

        public bool isSkipNeeded {
            get {
                return _skipInstantType != SkipInstantType.Nil || _mainStageCtrl.textWindow.isTextSkipped;
            }
        }

        public void ResetInstantSkip()
        {
            _skipInstantType = SkipInstantType.Nil;
        }

        public SceneResources currentSceneResources {
            get {
                if (_thisScene == null) {
                    return null;
                }
                return _thisScene.resources;
            }
        }

        public AnimationManager characterAnimationManager {
            get {
                if (_settings == null) {
                    return null;
                }
                return _settings.characterAnimationManager;
            }
        }

        public AnimationManager stageAnimationManager {
            get {
                if (_settings == null) {
                    return null;
                }
                return _settings.stageAnimationManager;
            }
        }

        /// <summary>
        /// Toggles invisibility. Escape, Backspace, Space (when it is not mapped to Enter) and the
        /// right-click path all reach this.
        /// </summary>
        public void ChangeTextWindowInvisible()
        {
            TextWindow textWindow = _mainStageCtrl.textWindow;
            textWindow.isInvisible = !textWindow.isInvisible;
        }

        public bool InitNextStage()
        {
            return _mainStageCtrl.InitNextStage(currentSceneResources);
        }

        public Stage.Stage GetRemoveNextStage()
        {
            return _mainStageCtrl.GetRemoveNextStage();
        }

        /// <summary>
        /// A null stage is ignored. The tooltip is hidden first. If Settings forbids this
        /// transition between the current and new stage, the definition becomes null. An unknown
        /// label such as "wipe" falls back to "fade_cross", and the definition stays null if that
        /// name is also missing.
        /// </summary>
        public void StartChangeNextStage(Stage.Stage stage, string transitionLabel, float time)
        {
            if (stage == null) {
                return;
            }
            _tooltipController.Disappear();
            if (!Settings.settings.IsTransitionEnabled(transitionLabel, _mainStageCtrl.currentStage, stage)) {
                transitionLabel = null;
            }
            StageTransitionDef def;
            if (transitionLabel == null) {
                def = null;
            } else {
                def = _trsDefList.StageTransitionDefWithName(transitionLabel);
                if (def == null) {
                    def = _trsDefList.StageTransitionDefWithName("fade_cross");
                }
            }
            _mainStageCtrl.StartTransition(stage, def, time);
        }

        /// <summary>
        /// The flag passed to the stage controller is the seen or listened state read before this
        /// call. The resource is marked only after that read, so the first display of an image
        /// gives false and later ones give true. Movies are tracked in the BGM info list by ID, and
        /// any other background type passes false.
        /// </summary>
        public void SetBackground(BGResourceInfo rsrcInfo)
        {
		    String label = rsrcInfo.resourceLabel;
            bool unread;
            switch (rsrcInfo.bgType) {
                case BGResourceInfo.BGType.Image: {
                    PictureInfoPool pictureInfoPool = _settings.anyInfos.pictureInfoPool;
                    unread = pictureInfoPool.IsSeen(label);
                    pictureInfoPool.SetSeen(label);
                    break;
                }
                case BGResourceInfo.BGType.Movie: {
                    BGMInfoList bgmInfoList = _settings.anyInfos.bgmInfoList;
                    unread = bgmInfoList.IsListenedWithID(label);
                    bgmInfoList.SetListenedWithID(label);
                    break;
                }
                default: {
                    unread = false;
                    break;
                }
            }
            _mainStageCtrl.SetBackground(rsrcInfo, unread);
        }

        public BGMController bgmController
        {
            get {
                return _bgmCtrl;
            }
        }

        /// <summary>
        /// The change time defaults to 2 seconds. DoOnClick calls this with a null key when a
        /// finished script returns to the title.
        /// </summary>
        public void StartBGM(string rsrcKey, float changeTime = 2)
        {
            _bgmCtrl.StartBGM(rsrcKey, changeTime);
        }

        public void StopBGM()
        {
            _bgmCtrl.StopBGM();
        }

        public void SetCharacter(string targetKey, string chrKey) {
            _mainStageCtrl.SetCharacter(targetKey, chrKey);
        }

        public void DeleteCharacter(string targetKey) {
            _mainStageCtrl.DeleteCharacter(targetKey);
        }

        public string SetCharacterPattern (string targetKey, string patKey, string rsrcKey, AnimationParams prms) {
            return _mainStageCtrl.SetCharacterPattern(targetKey, patKey, rsrcKey, prms);
        }

        public void SetCharacterPosition(string targetLabel, string posLabel) {
            _mainStageCtrl.SetCharacterPosition(targetLabel, posLabel);
        }

        public void AddCharacterAnimation(string targetLabel, AnimaterManager manager, AnimationParams prms, bool finished) {
            _mainStageCtrl.AddCharacterAnimation(targetLabel, manager, prms, finished);
        }

        public void RemoveCharacterAnimation(string targetLabel, string dataLabel) {
            _mainStageCtrl.RemoveCharacterAnimation(targetLabel, dataLabel);
        }

        public void StartStageAnimation(AnimaterManager manager, AnimationParams prms, bool finished) {
            _mainStageCtrl.StartStageAnimation(manager, prms, finished);
        }

        public void StopStageAnimation(string id) {
            _mainStageCtrl.StopStageAnimation(id);
        }

        /// <summary>
        /// True while the next stage is still being prepared or any stage animation is running.
        /// </summary>
        public bool isSceneAnimating {
            get {
                return _mainStageCtrl.isNextStagePreparing || _mainStageCtrl.isAnimating;
            }
        }

        /// <summary>
        /// In Omake mode a jump requested by the script ends the bonus scene by popping the stage
        /// instead of following the jump. Otherwise it jumps and keeps the history.
        /// </summary>
        public void ScriptGoToFromScript(string scriptLabel, string textLabel, string notfTextKey) {
            SaveData saveData = currentSaveData;
            if (saveData != null && saveData.mode == SaveData.Mode.Omake) {
                StageManager.stageManager.PopStage(null);
                return;
            }
            ScriptGoTo(scriptLabel, textLabel, notfTextKey, false);
        }

        /// <summary>
        /// Expects currentSaveData to be set, because its mode is read without a check. Voice, text
        /// and, when asked, history are cleared first. Omake mode offers only Auto, Skip, Log and
        /// System. Normal play adds Save, Load, the quick buttons and PreviousChoose.
        /// </summary>
        public void ScriptGoTo(string scriptLabel, string textLabel, string notfTextKey, bool clearHistory) {
            _voiceCtrl.Clear();
            ClearText();
            if (clearHistory) {
                _overlay.historyController.ClearData();
            }
            if (_currentSaveData.mode == SaveData.Mode.Omake) {
                _mainStageCtrl.textWindow.SetButtonEnabled(TextWindow.ButtonEnabled.Auto | TextWindow.ButtonEnabled.Skip | TextWindow.ButtonEnabled.Log | TextWindow.ButtonEnabled.System);
            } else {
                _mainStageCtrl.textWindow.SetButtonEnabled(TextWindow.ButtonEnabled.Save | TextWindow.ButtonEnabled.Load | TextWindow.ButtonEnabled.QuickSave | TextWindow.ButtonEnabled.QuickLoad | TextWindow.ButtonEnabled.Auto | TextWindow.ButtonEnabled.Skip | TextWindow.ButtonEnabled.Log | TextWindow.ButtonEnabled.PreviousChoose | TextWindow.ButtonEnabled.System);
            }
            // If Scene.Create returns null nothing further happens, even though voice and text
            // were already cleared. On success the current scene becomes _prevScene, the runner
            // and SE are stopped, and the loading overlay is shown before the coroutine starts.
            Scene scene = Scene.Create(scriptLabel, SceneResources.Create(_settings.systemResources));
            if (scene != null) {
                _prevScene = _thisScene;
                _thisScene = scene;
                _scriptRunner.Stop();
                _seCtrl.Clear();
                _overlay.StartLoading("loading");
                StartCoroutine(ExecuteScene(scriptLabel, textLabel, notfTextKey));
            }
        }

        private IEnumerator ExecuteScene(string scriptLabel, string textLabel, string notfTextKey) {
            // The previous scene's resources are passed in so the new scene can reuse them. Null
            // is passed on the first scene.
            yield return _thisScene.Load(_prevScene != null ? _prevScene.resources : null);
            // On a failed load the overlay is removed and the coroutine ends. The previous scene
            // stays in _prevScene and is not disposed here.
            if (!_thisScene.isInitSucceed) {
                _overlay.StopLoading();
                yield break;
            } else {
                Stage.Stage stage = _mainStageCtrl.currentStage;
                // An External stage still on screen is deinitialised before the loading overlay
                // goes away.
                if (stage != null && stage.stageType == Stage.Stage.StageType.External) {
                    yield return stage.DeinitForGame();
                }
                _overlay.StopLoading();
            }

            // The old scene is disposed only after the new one has loaded. Releasing unused system
            // resources follows the disposal, so it runs while the new scene already holds its own
            // resources.
            if (_prevScene != null) {
                _prevScene.Dispose();
                _prevScene = null;
                _settings.systemResources.ReleaseUnusedResources();
            }

            _scriptRunner.Init(_thisScene.script.csvScript, ADV.Script.CSVSerialScriptExecuter.Create());

            SaveData saveData = currentSaveData;
            string[] selectableKeys = null;
            // Removes trailing choices recorded for this scene whose text key is one of the choice
            // keys reachable from the starting text label. The keys are extracted once, lazily.
            // For example, if the last two choices are ("s1","c2") and ("s1","c1") and both keys
            // are extractable from textLabel in scene "s1", both are removed, and the loop stops
            // at the first entry that does not match.
            for (;;) {
                SaveData.Choice nextChoice = saveData.lastChoice;
                if (nextChoice.sceneKey != scriptLabel) {
                    break;
                }
                if (selectableKeys == null) {
                    selectableKeys = _scriptRunner.ExtractChoiceKeys(textLabel);
                    if (ArrayTool.GetCount(selectableKeys) < 0) {
                        break;
                    }
                }
                if (ArrayTool.IndexOf(selectableKeys, nextChoice.textKey) < 0) {
                    break;
                }
                saveData.RemoveLastChoice();
            }

            bool resumed = false;
            // The runner reports through this callback whether it resumed an in-progress command.
            // The first command is only started with NextScriptCommand when it did not resume.
            yield return _scriptRunner.Beginning(textLabel, delegate (ADV.Script.ScriptRunner runner, bool resumed0)
            {
                resumed = resumed0;
            });
            _mainStageCtrl.textWindow.isHidden = false;

            // Omake mode always shows the bonus scene title. A caller-supplied notification key,
            // such as "finishLoad" or "quickJumped", is shown in addition.
            if (_currentSaveData.mode == SaveData.Mode.Omake) {
                _notificationController.AppearNotification(_settings.systemLocalizedStrings, "bonusSceneTitle", "bonusSceneTitle", true);
            }

            if (notfTextKey != null) {
                _notificationController.AppearNotification(_settings.systemLocalizedStrings, "", notfTextKey, false);
            }
            if (!resumed) {
                NextScriptCommand();
            }
        }

        public void SetName(string nameKey) {
            _mainStageCtrl.textWindow.SetName(_settings.NameWithKey(nameKey));
        }

        /// <summary>
        /// Maps directly to the active state of the voice icon object: hidden means the object is
        /// inactive.
        /// </summary>
        private bool voiceIconHidden
        {
            get
            {
                return !_voiceIconObj.activeSelf;
            }
            set
            {
                _voiceIconObj.SetActive(!value);
            }
        }

        /// <summary>
        /// The icon is shown only once a voiced line has started playing in WaitText, or for a line
        /// that has a voice key. Restarting is skipped otherwise.
        /// </summary>
        public void RestartVoice() {
            if (!voiceIconHidden) {
                _voiceCtrl.RestartVoice();
            }
        }

        /// <summary>
        /// Resolution order: the preference data for the character ID itself, then the data for
        /// that character's prefChrId from ChrDataList, then the global preference data. A null ID
        /// goes straight to the global data.
        /// </summary>
        public IVolumeTextColorGetter VolumeTextColorGetterWithCharacterID(string chrId) {
            GamePreferencesReflectData gamePreferencesReflectData = _settings.gamePreferencesReflectData;
            IVolumeTextColorGetter vtcg;
            if (chrId != null) {
                ChrPrefsReflectData chrPrefsReflectData = gamePreferencesReflectData.ChrDataWithId(chrId);
                if (chrPrefsReflectData == null) {
                    chrPrefsReflectData = gamePreferencesReflectData.ChrDataWithId(ChrDataList.chrDataList.ChrDataWithID(chrId).prefChrId);
                }
                if (chrPrefsReflectData != null) {
                    vtcg = chrPrefsReflectData;
                } else {
                    vtcg = gamePreferencesReflectData;
                }
            } else {
                vtcg = gamePreferencesReflectData;
            }
            return vtcg;
        }

        public void SetText(string textKey, string chrId, Script.Script.TextType textType, string voiceKey, string iconKey, bool alreadyRead) {
            // The auto skip state machine. Nil becomes AlreadyText on read text when the
            // preference allows it, and AlreadyText falls back to Nil at the first unread line.
            // Instant, set while Ctrl is held, is left unchanged here.
            switch (_skipInstantType) {
            case SkipInstantType.Nil:
                if (alreadyRead && _prefs.isAlreadyTextSkipAutomatic) {
                    _skipInstantType = SkipInstantType.AlreadyText;
                }
                break;
            case SkipInstantType.AlreadyText:
                if (!alreadyRead) {
                    _skipInstantType = SkipInstantType.Nil;
                }
                break;
            }

            var volumeTextColorGetter = VolumeTextColorGetterWithCharacterID(chrId);

            bool hideName;
            // Talk lines always show the name. Mono lines show it only when they have a voice key.
            // Every other text type hides it.
            switch (textType) {
            case Script.Script.TextType.Talk:
                hideName = false;
                break;
            case Script.Script.TextType.Mono:
                hideName = (voiceKey == null);
                break;
            default:
                hideName = true;
                break;
            }
            Color color = alreadyRead ? volumeTextColorGetter.alreadyReadTextColor : volumeTextColorGetter.textColor;
            // In skip mode no voice is played and text is always displayed. Otherwise a true
            // result from PlayWithKey sends the line through WaitText with the loading overlay up,
            // and false shows the text at once with the icon visible only if there is a voice key.
            if (_mainStageCtrl.textWindow.textMode == TextWindow.TextMode.Skip) {
                voiceIconHidden = true;
                _SetText(textKey, color, chrId, textType, iconKey, alreadyRead, true, hideName);
            } else {
                float volume = volumeTextColorGetter.voiceVolume;
                // Unvoiced lines always display text. Voiced lines display it only when the
                // character's preference says text is shown during voice.
                bool textDisplay = voiceKey == null || volumeTextColorGetter.isTextDisplayOnVoice;
                if (_voiceCtrl.PlayWithKey(voiceKey, chrId, volume)) {
                    voiceIconHidden = true;
                    _overlay.StartLoading("wait");
                    StartCoroutine(WaitText(textKey, color, chrId, textType, voiceKey, volume, iconKey, alreadyRead, textDisplay, hideName));
                } else {
                    voiceIconHidden = (voiceKey == null);
                    _SetText(textKey, color, chrId, textType, iconKey, alreadyRead, textDisplay, hideName);
                }
            }
        }

        /// <summary>
        /// A true result from PlayWithKey is treated as not yet playable, and the call is retried
        /// once per frame until it returns false. Only then is the icon shown, the overlay removed
        /// and the text set.
        /// </summary>
        private IEnumerator WaitText(string textKey, Color color, string chrId, Script.Script.TextType textType, string voiceKey, float volume, string iconKey, bool alreadyRead, bool textDisplay, bool nameHidden) {
            // 音声再生可能になるまで待つ
            do {
                yield return null;
            } while (_voiceCtrl.PlayWithKey(voiceKey, chrId, volume));
            voiceIconHidden = false;
            _overlay.StopLoading();
            _SetText(textKey, color, chrId, textType, iconKey, alreadyRead, textDisplay, nameHidden);
        }

        /// <summary>
        /// Applies the name visibility and face icon before the text. The line-break-to-space flag
        /// comes from Settings for each text type.
        /// </summary>
        private void _SetText(string textKey, Color color, string chrId, Script.Script.TextType textType, string iconKey, bool alreadyRead, bool textDisplay, bool nameHidden) {
            TextWindow textWindow = _mainStageCtrl.textWindow;
            textWindow.nameHidden = nameHidden;
            textWindow.SetFaceIconWithKey(iconKey);
            var text = _settings.TextWithKey(textKey, textType);
            textWindow.SetText(text, chrId, color, _settings.ReturnToSpaceWithTextType(textType), alreadyRead, textDisplay);
        }

        /// <summary>
        /// Clears with null text and a clear colour, and passes true for the text display flag.
        /// </summary>
        public void ClearText() {
            _mainStageCtrl.textWindow.SetText(null, null, Color.clear, false, false, true);
        }

        /// <summary>
        /// Registered as the text window's finish handler in Start. Every completed line hides the
        /// voice icon and asks for the next command.
        /// </summary>
        public void FinishText(TextWindow textWindow) {
            voiceIconHidden = true;
            NextScriptCommand();
        }

        /// <summary>
        /// While the overlay object is active, for example during loading or a choice, the next
        /// command is deferred until it closes. Otherwise the runner advances in the same call.
        /// </summary>
        private void NextScriptCommand() {
            if (_overlay.gameObject.activeSelf) {
                StartCoroutine(WaitNextScriptCommand());
            } else {
                _scriptRunner.Next();
            }
        }

        private IEnumerator WaitNextScriptCommand()
        {
            yield return null; // オーバーレイが有効になるのを一瞬待つ
            // Polls every frame. The runner advances on the first frame on which the overlay
            // object is inactive.
            while (_overlay.gameObject.activeSelf) {
                yield return null;
            }
            _scriptRunner.Next();
        }

        /// <summary>
        /// In Omake mode with a variable name, the recorded choice bits are masked to the choice
        /// count. With three choices the mask is 0b111. Bits 0b100 give a single choice, so index 2
        /// is chosen without showing the panel. Bits 0b101 are passed to the overlay as they are. A
        /// result of zero becomes 1, the first choice. Outside Omake, -1 is passed.
        /// </summary>
        public void StartChoice(string varName, params string[] choices) {
            int onlyOneChoose;
            SaveData saveData = currentSaveData;
            if (varName != null && saveData != null && saveData.mode == SaveData.Mode.Omake) {
                int count = choices.Length;
                onlyOneChoose = _settings.anyInfos.choiceInfo.ChoiceBitsWithId(varName) & ((1 << count) - 1);
                if (onlyOneChoose == 0) {
                    onlyOneChoose = 1;
                }
                if ((onlyOneChoose & (onlyOneChoose - 1)) == 0) {
                    int i = 0;
                    int bit = 1;
                    int choiceIndex = 0;
                    while (i < count) {
                        // Finds the position of the single set bit. For 0b100, bit becomes 1, 2, 4
                        // and matches at i = 2.
                        if (onlyOneChoose == bit) {
                            choiceIndex = i;
                            break;
                        }
                        ++i;
                        bit <<= 1;
                    }
                    FinishChoice(choiceIndex);
                    return;
                }
            } else {
                onlyOneChoose = -1;
            }
            _overlay.StartChoice(onlyOneChoose, choices);
        }

        /// <summary>
        /// The script only advances when the runner accepts the index.
        /// </summary>
        public void FinishChoice(int choiceIndex) {
            if (_scriptRunner.SetChoice(choiceIndex)) {
                NextScriptCommand();
            }
        }

        public void PlayOtherVoice(ResourceHolder rsrc, float volume) {
            _voiceCtrl.PlayOtherVoice(rsrc, volume);
        }

        public void StopVoice() {
            _voiceCtrl.StopVoice();
        }

        /// <summary>
        /// Subscribed in SetupAsync. BGM is lowered while a voice runs and restored when it stops,
        /// but only when the preference is on. With the preference off the decreased flag is left
        /// as it was.
        /// </summary>
        private void NotifiedVoice(VoiceController ctrl, bool isStart) {
            if (!_prefs.isReduceBGMVolumeOnVoice) {
                return;
            }
            _bgmCtrl.isVolumeDecreased = isStart;
        }

        public void SetWait(float time) {
            StartCoroutine(DoWait(time));
        }

        /// <summary>
        /// The first loop check runs synchronously inside StartCoroutine, so a time of zero or
        /// less, or an active skip, advances the script immediately. For 1.5 seconds at 60 frames
        /// per second, about 90 unpaused frames pass. Paused frames do not count.
        /// </summary>
        private IEnumerator DoWait(float time) {
            while (time > 0 && !isSkipNeeded) {
                if (!_scenarioPaused) {
                    time -= Time.deltaTime;
                }
                yield return null;
            }
            NextScriptCommand();
        }

        private void StageTransitionFinished(ScreenStageController stageCtrl, Stage.Stage.StageType prevStageType) {
            // When "ADV" is no longer on the stage manager, the parked scene stage, voices and
            // scene are discarded. Unused system resources are released after every transition.
            if (!StageManager.stageManager.Contains("ADV")) {
                _mainStageCtrl.DeleteEvacuateStage();
                _voiceCtrl.Clear();
                if (_thisScene != null) {
                    _thisScene.Dispose();
                }
            }
            _settings.systemResources.ReleaseUnusedResources();

            Stage.Stage stage = _mainStageCtrl.currentStage;
            // The current stage is dereferenced without a check, so a transition must always leave
            // a current stage.
            Stage.Stage.StageType stageType = stage.stageType;
            switch (stageType) {
            case Stage.Stage.StageType.Scene: {
                TextWindow textWindow = _mainStageCtrl.textWindow;
                // The text window reappears only if the stage is not playing and does not hide the
                // window. A pending choice panel is shown again.
                if (!stage.isPlaying && !stage.textWindowHidden) {
                    textWindow.isHidden = false;
                }
                textWindow.isTextPaused = false;
                bool choicing = _overlay.isChoosing;
                if (choicing) {
                    _overlay.SetChoiceHidden(false);
                }
                // The script advances after a transition when the runner flagged a pending
                // command, or when text has stopped animating and the next icon is hidden, meaning
                // no line is waiting for input. It never advances while a choice is open.
                if (!choicing && (_scriptRunner.isNextCommandExecuteNeeded || (!textWindow.isTextAnimating && textWindow.nextIconHidden))) {
                    _scriptRunner.isNextCommandExecuteNeeded = false;
                    NextScriptCommand();
                }
                break;
            }
            }
        }

        /// <summary>
        /// Advances only when the runner is waiting on animations and none are running any more.
        /// </summary>
        public void AnimationFinished() {
            if (_scriptRunner.inAnimationWaiting && !_mainStageCtrl.isAnimating) {
                NextScriptCommand();
            }
        }

        /// <summary>
        /// Ignores null data or data with no scene key. A duplicate becomes the current data, so
        /// the stored save entry is not changed by play. Its modified state is cleared before the
        /// scene jump, which also clears the history.
        /// </summary>
        public void Resume(SaveData saveData) {
            if (saveData == null) {
                return;
            }
            string sceneKey = saveData.sceneKey;
            if (sceneKey == null) {
                return;
            }
            currentSaveData = saveData.Duplicate();
            _currentSaveData.ClearModified();
            ResetGame();
            ScriptGoTo(sceneKey, _currentSaveData.textKey, "finishLoad", true);
        }

        /// <summary>
        /// Stops voice and instant skip, clears the text window and cancels any open choice. It is
        /// run before every jump.
        /// </summary>
        public void ResetGame() {
            StopVoice();
            ResetInstantSkip();
            _mainStageCtrl.textWindow.Clear();
            _overlay.BreakChoice();
        }

        /// <summary>
        /// Does nothing if the save data refuses the move. Otherwise it records the given text for
        /// the target key, makes the data current and jumps with the "quickJumped" notification.
        /// </summary>
        private void Move(SaveData saveData, string sceneKey, string textKey, string text, bool clearHistory) {
            if (saveData == null) {
                return;
            }
            if (saveData.Move(sceneKey, textKey)) {
                saveData.SetText(textKey, text);
                currentSaveData = saveData;
                ResetGame();
                ScriptGoTo(sceneKey, textKey, "quickJumped", clearHistory);
            }
        }

        /// <summary>
        /// Moves the data back to the scene and text of the last choice, then removes that choice
        /// so it can be made again. This requires at least one recorded choice.
        /// </summary>
        public void MoveLastChoose(SaveData saveData) {
            if (saveData == null || saveData.choiceCount == 0) {
                return;
            }
            SaveData.Choice choice = saveData.lastChoice;
            if (saveData.Move(choice.sceneKey, choice.textKey)) {
                saveData.RemoveLastChoice();
                currentSaveData = saveData;
                ResetGame();
                ScriptGoTo(saveData.sceneKey, saveData.textKey, "returnPrevChoice", true);
            }
        }

        /// <summary>
        /// Pushes the "ADV" stage name before the jump. The formatted debug text is passed as the
        /// notification key.
        /// </summary>
        public void StartDebugSceneStage(string sceneKey) {
            currentSaveData = SaveData.CreateForDebug();
            ResetGame();
            StopBGM();
            StageManager.stageManager.PushStageName("ADV");

            ScriptGoTo(sceneKey, null, string.Format(("デバッグ用に {0} を起動"), sceneKey), true);
        }

        /// <summary>
        /// Pauses the scenario. When leaving a Scene stage it also pauses the text and stops the
        /// voice, then shows the loading overlay, which the branches below remove again.
        /// </summary>
        public void StartStage(string stageId) {
            _scenarioPaused = true;

            Stage.Stage stage = _mainStageCtrl.currentStage;
            if (stage != null && stage.stageType == Stage.Stage.StageType.Scene) {
                _mainStageCtrl.textWindow.isTextPaused = true;
                _voiceCtrl.StopVoice();
            }
            _overlay.StartLoading("loading");

            // Returning to "ADV" re-applies preferences. If a scene stage was parked earlier, it
            // is brought back with a cross fade. Otherwise a new game starts at the initial scene
            // key.
            if (stageId == "ADV") {
                ReflectGamePreferences();
                Stage.Stage evacuateStage = _mainStageCtrl.RemoveEvacuateStage();
                if (evacuateStage != null) {
                    _overlay.StopLoading();
                    StartChangeNextStage(evacuateStage, "fade_cross", -1f);
                } else {
                    currentSaveData = SaveData.Create();
                    ResetGame();
                    ScriptGoTo(_settings.initialSceneKey, null, null, true);
                }
            } else {
                // Any other stage is built by the Settings preparer and finished in InitStage once
                // it has been prepared.
                _settings.CreateStagePreparer(stageId).StartPrepareStage((stgPrep, id, stage0) => {
                    StartCoroutine(InitStage(stage0));
                });
            }
        }

        /// <summary>
        /// The new stage is fully initialised before an outgoing External stage is deinitialised.
        /// Only after that is the overlay removed and the cross fade started, with a time of -1.
        /// </summary>
        private IEnumerator InitStage(Stage.Stage stage) {
            yield return stage.InitForGame();
            stage.FinishInitForGame();
            Stage.Stage stage0 = _mainStageCtrl.currentStage;
            if (stage0 != null && stage0.stageType == Stage.Stage.StageType.External) {
                yield return stage0.DeinitForGame();
            }
            _overlay.StopLoading();
            StartChangeNextStage(stage, "fade_cross", -1f);
        }

        /// <summary>
        /// Pushes SE and BGM volumes, system resource settings, tooltip visibility and text window
        /// settings from the current preferences. It runs at setup and on every return to "ADV".
        /// </summary>
        private void ReflectGamePreferences() {
            GamePreferencesReflectData gamePreferencesReflectData = _settings.gamePreferencesReflectData;
            _seCtrl.SetBaseVolume(gamePreferencesReflectData.seVolume);
            _bgmCtrl.SetVolume();
            _settings.systemResources.ReflectGamePreferences();
            _tooltipController.CheckVisible();
            _mainStageCtrl.textWindow.ReflectGamePreferences();
        }


        /// <summary>
        /// ChangeAutomode and ChangeSkipmode act as toggles, so calling the one that matches the
        /// current mode turns it off. Normal mode is left alone. Instant and already-read skip are
        /// reset in every case.
        /// </summary>
        private void StopSkip() {
            TextWindow textWindow = _mainStageCtrl.textWindow;
            switch (textWindow.textMode) {
            case TextWindow.TextMode.Auto:
                textWindow.ChangeAutomode();
                break;
            case TextWindow.TextMode.Skip:
                textWindow.ChangeSkipmode();
                break;
            }
            _skipInstantType = SkipInstantType.Nil;
        }

        private void StartConfiguration() {
            StopSkip();
            if (_mainStageCtrl.textWindow.isSystemButtonEnabled) {
                SetGameSystemEvent("PushScene", "system");
            }
        }

        /// <summary>
        /// Skip is always stopped first. The load is ignored when the current data has no unsaved
        /// change or the button is disabled. Only slot 0 of the quick list is used, and an invalid
        /// slot shows the failure alert.
        /// </summary>
        public void StartQuickLoad() {
            StopSkip();
            if (!_currentSaveData.isModified || !_mainStageCtrl.textWindow.isQuickLoadButtonEnabled) {
                return;
            }
            if (!_quickSaveInfoList.SaveInfoAt(0).isValid) {
                AlertTool.StartSingleButtonAlertController(null, null, "quickLoadFailedMessage", "OK");
            } else {
                if (_prefs.isApproveLoad) {
                    AlertController alert = AlertTool.CreateCancellableAlertController(null, null, "loadAlertMessage", "cancel", "loadDoButton", "dontConfirmAfter", false);
                    // Button 0 is cancel. Otherwise toggle 0, "don't confirm again", turns the
                    // confirmation preference off and saves preferences if they changed, before
                    // loading.
                    alert.buttonPushed = delegate(AlertController alrtCtrl, int index)
                    {
                        if (index != 0) {
                            if (alert.ToggleValueAtIndex(0)) {
                                _prefs.isApproveLoad = false;
                            }
                            if (_prefs.isModified) {
                                _settings.SaveGamePreferences();
                            }
                            DoQuickLoad();
                        }
                        return false;
                    };
                    alert.StartOpen();
                } else {
                    DoQuickLoad();
                }
            }
        }

        private void DoQuickLoad() {
            // Resume duplicates this data again, so the instance created here is not kept as
            // current data.
            SaveData saveData = _quickSaveInfoList.CreateSaveDataAtIndex(0, null);
            if (saveData != null) {
                Resume(saveData);
            }
        }

        public void StartQuickSave() {
            StopSkip();
            if (!_mainStageCtrl.textWindow.isQuickSaveButtonEnabled) {
                return;
            }
            // Data flagged dontSave only shows an alert. Otherwise a new list replaces the held
            // one only when the write succeeded, and a failure shows the save-failed alert.
            if (_currentSaveData.dontSave) {
                AlertTool.StartSingleButtonAlertController(null, null, "デバッグ用データのため保存できません", "OK");
            } else {
                SaveInfoList saveInfoList = InsertSaveDataTop(_quickSaveInfoList, true);
                if (saveInfoList == null) {
                    StartSaveFailedAlert();
                } else {
                    _quickSaveInfoList = saveInfoList;
                }
            }
        }

        /// <summary>
        /// Auto save applies only to normal play, not to Omake or dontSave data, and only when
        /// current data exists.
        /// </summary>
        public bool isAutoSaveNeeded {
            get {
                return _currentSaveData != null
                    && _currentSaveData.mode != SaveData.Mode.Omake
                    && !_currentSaveData.dontSave;
            }
        }

        public bool ExecuteAutoSave() {
            SaveInfoList saveInfoList = InsertSaveDataTop(_autoSaveInfoList, false);
            bool success = saveInfoList != null;
            if (saveInfoList != null) {
                _autoSaveInfoList = saveInfoList;
            }
            return success;
        }

        /// <summary>
        /// Returns true when no auto save is needed, so the result means nothing failed.
        /// </summary>
        public bool ExecuteAutoSaveIfNeeded() {
            return !isAutoSaveNeeded || ExecuteAutoSave();
        }

        /// <summary>
        /// Works on a duplicate, so the held list is unchanged if writing fails, and the caller
        /// swaps lists only on a non-null result. The autoload index is passed only when this
        /// list's file is the autoload file, and -1 otherwise. The returned index, when
        /// non-negative, is then recorded for that file.
        /// </summary>
        private SaveInfoList InsertSaveDataTop(SaveInfoList saveInfoList, bool isQuickSave) {
            saveInfoList = saveInfoList.Duplicate();

            SavePageInfo savePageInfo = _settings.anyInfos.savePageInfo;
            int prevAutoloadFileId = savePageInfo.autoloadFileId;
            int dataIndex = saveInfoList.InsertSaveDataTop(_currentSaveData, (prevAutoloadFileId == saveInfoList.fileId) ? savePageInfo.autoloadDataIndex : -1);
            // The new entry at position 0 receives the thumbnail and timestamp before the list is
            // written.
            SetThumbnailToSaveInfo(saveInfoList.SaveInfoAt(0));

            if (!_settings.SaveSaveInfoList(saveInfoList)) {
                saveInfoList = null;
            } else {
                if (dataIndex >= 0) {
                    savePageInfo.SetAutoloadIndex(prevAutoloadFileId, dataIndex);
                }
            }

            // The quick-save notification is shown whether or not the write succeeded. The current
            // data's modified state is cleared only on success, and any-infos are saved in every
            // case.
            if (isQuickSave) {
                _notificationController.AppearNotification(_settings.systemLocalizedStrings, "", "finishQuickSave", false);
            }
            if (saveInfoList != null) {
                _currentSaveData.ClearModified();
            }
            _settings.SaveAnyInfosIfNeeded();
            return saveInfoList;
        }

        /// <summary>
        /// Waits a quarter second, removes the loading overlay and then calls the callback with a
        /// null state argument.
        /// </summary>
        private IEnumerator StopLoadingAfterDelay(SendOrPostCallback finished) {
            yield return new WaitForSeconds(0.25f);
            _overlay.StopLoading();
            if (finished != null) {
                finished.Invoke(null);
            }
            yield break;
        }

        private void SetThumbnailToSaveInfo(SaveInfo saveInfo) {
            // Prefers the parked stage when one exists, so a save made while another stage is in
            // front pictures the scene rather than that stage. The texture is destroyed once its
            // data has been copied into the save info.
            Stage.Stage currentStage = _mainStageCtrl.evacuateStage;
            if (currentStage == null) {
                currentStage = _mainStageCtrl.currentStage;
            }
            Texture2D texture = TakeThumbnail(currentStage);
            saveInfo.SetThumbnailDataWithTexture(texture);
            Object.Destroy(texture);
            saveInfo.dateTime = DateTime.Now;
        }

        /// <summary>
        /// Settings may supply the thumbnail itself. Otherwise ThumbnailTaker renders the stage,
        /// and the stage's original parent and sibling index are put back afterwards. The returned
        /// texture belongs to the caller, which must destroy it.
        /// </summary>
        public Texture2D TakeThumbnail(Stage.Stage stage) {
            Texture2D texture = _settings.TakeThumbnail(stage);
            if (texture != null) {
                return texture;
            }
            Transform stageTransform = stage.transform;
            Transform parentTransform = stageTransform.parent;
            int stageIndex = stageTransform.GetSiblingIndex();
            SaveInfoScheme saveInfoScheme = SaveInfoScheme.currentSaveInfoScheme;
            _thumbnailTaker.TakeThumbnail(stageTransform as RectTransform, saveInfoScheme.thumbnailWidth, saveInfoScheme.thumbnailHeight);
            stageTransform.SetParent(parentTransform, false);
            stageTransform.SetSiblingIndex(stageIndex);
            return _thumbnailTaker.MoveTexture();
        }

        public void StartSaveFailedAlert() {
            AlertTool.StartSingleButtonAlertController(null, null, "saveFailedAlertMessage", "OK");
        }

        public void StartQuickJump(string sceneKey, string indexLabel, string text) {
            // Works on a duplicate, and marks the line currently shown as read in that copy before
            // jumping, so the jump does not lose the read state.
            SaveData saveData = _currentSaveData.Duplicate();
            _scriptRunner.AddAlreadyReadKey(saveData, saveData.textKey);
            if (_prefs.isApproveQuickJump) {
                AlertController alert = AlertTool.CreateCancellableAlertController(
                    null, 
                    null, 
                    "quickJumpAlertMessage", 
                    "cancel", 
                    "returnButton", "dontConfirmAfter", false);
                // As with quick load, index 0 cancels. Preferences are saved here only when the
                // "don't confirm" toggle was set and changed them.
                alert.buttonPushed = delegate (AlertController alert0, int index)
                {
                    if (index != 0) {
                        if (alert.ToggleValueAtIndex(0)) {
                            _prefs.isApproveQuickJump = false;
                            if (_prefs.isModified) {
                                _settings.SaveGamePreferences();
                            }
                        }
                        Move(saveData, sceneKey, indexLabel, text, true);
                    }
                    return false;
                };
                alert.StartOpen();
            } else {
                Move(saveData, sceneKey, indexLabel, text, true);
            }
        }

        private void StartDisplayHistory() {
            StopSkip();
            _overlay.StartDisplayHistory();
        }

        /// <summary>
        /// Stops skip, then checks the button. With no recorded choice an alert opens. Otherwise a
        /// duplicate marked as read is moved back after the optional confirmation.
        /// </summary>
        public void StartMoveLastChoose() {
            StopSkip();
            if (!_mainStageCtrl.textWindow.isPreviousChooseButtonEnabled) {
                return;
            }
            if (_currentSaveData.choiceCount == 0) {
                AlertTool.StartSingleButtonAlertController(null, null, "returnPrevNotExistsAlertMessage", "OK").StartOpen();
            } else {
                SaveData saveData = _currentSaveData.Duplicate();
                _scriptRunner.AddAlreadyReadKey(saveData, saveData.textKey);
                if (_prefs.isApproveJumpPrevChoose) {
                    AlertController alert = AlertTool.CreateCancellableAlertController(
                        null, 
                        null, 
                        "returnPrevChoiceAlertMessage", 
                        "cancel",
                        "returnButton", "dontConfirmAfter", false);
                    alert.buttonPushed = delegate (AlertController alert0, int index)
                    {
                        if (index != 0) {
                            if (alert.ToggleValueAtIndex(0)) {
                                _prefs.isApproveJumpPrevChoose = false;
                                if (_prefs.isModified) {
                                    _settings.SaveGamePreferences();
                                }
                            }
                            MoveLastChoose(saveData);
                        }
                        return false;
                    };
                    alert.StartOpen();
                } else {
                    MoveLastChoose(saveData);
                }
            }
        }

        /// <summary>
        /// Order matters. The text window handler and hidden state are set before the stage
        /// controller's Init, and the transition callback is assigned after it. The script runner
        /// must exist before SetupAsync can lead into a scene.
        /// </summary>
        private void Start() {
            _adventure = this;
            // Every quit request from the application passes through WantsToQuit from now on.
            Application.wantsToQuit += WantsToQuit;

            _trsDefList = new StageTransitionDefList();
            TextWindow textWindow = _mainStageCtrl.textWindow;
            textWindow.hyphnationKickout = _settings.hypenationKickout;
            textWindow.finishTextHandler = FinishText;
            textWindow.isHidden = true;
            _mainStageCtrl.Init();
            _mainStageCtrl.transitionFinished = StageTransitionFinished;
            PrepareTriggerKeyCodes();
            _scriptRunner = new ADV.Script.CSVScriptRunner();
            StartCoroutine(SetupAsync());
            enabled = false; // 準備が完了するまで動かしてはならない
        }

        /// <summary>
        /// _settings is null-checked for InitForGame but dereferenced right after, so it must be
        /// assigned in the scene.
        /// </summary>
        private IEnumerator SetupAsync() {
            if (_settings != null) {
                yield return _settings.InitForGame();
            }
            _prefs = _settings.gamePreferences;
            ReflectGamePreferences();

            _isFullScreen = _prefs.isFullScreen;
            GamePreferencesTool.SetResolutionWithPrefs(_prefs);
            // File IDs -1 and -2 are the quick and auto save lists. A load that gives null is
            // replaced by a new empty list with the same ID, so the wait below always ends.
            _settings.asyncExecuter.AddLoadSaveInfoList(-1, saveInfoList =>
            {
                if (saveInfoList == null) {
                    saveInfoList = SaveInfoList.Create(-1);
                }
                _quickSaveInfoList = saveInfoList;
            });
            _settings.asyncExecuter.AddLoadSaveInfoList(-2, saveInfoList =>
            {
                if (saveInfoList == null) {
                    saveInfoList = SaveInfoList.Create(-2);
                }
                _autoSaveInfoList = saveInfoList;
            });

            // Waits until both save-info lists have arrived.
            while (_quickSaveInfoList == null || _autoSaveInfoList == null) {
                yield return null;
            }
            // Stage helpers, tooltips and voice are set up only after both lists exist. The title
            // stage is then pushed and Update is enabled.
            SceneStage.Init(_sceneStage);
            SimpleImageCharacterDisplay.Init(_simpleImageCharacterDisplay);
            _tooltipController.Setup(null);
            _voiceCtrl.Init();
            _voiceCtrl.voiceRunningNotify += NotifiedVoice;
            StageManager.stageManager.PushStage("title");
            enabled = true;
        }

        public void AddAlreadySaveKey(SaveData saveData, string indexLabel) {
            _scriptRunner.AddAlreadyReadKey(saveData, indexLabel);
        }

        /// <summary>
        /// Follows full-screen changes made outside the preferences. The local flag flips to match
        /// Screen.fullScreen, and the preference is written and saved only when it differs.
        /// </summary>
        public void UpdateFullScreen() {
            if (_isFullScreen != Screen.fullScreen) {
                _isFullScreen = !_isFullScreen;
                if (_isFullScreen != _prefs.isFullScreen) {
                    _prefs.isFullScreen = _isFullScreen;
                    if (_prefs.isModified) {
                        _settings.SaveGamePreferences();
                    }
                }
            }
        }

        #region // Input //

        /// <summary>
        /// Nil means no automatic skip. Instant is set while Ctrl is held. AlreadyText is the
        /// read-text auto skip managed in SetText.
        /// </summary>
        private enum SkipInstantType : byte
        {
            Nil,
            Instant,
            AlreadyText,
        }
        private SkipInstantType _skipInstantType;

        /// <summary>
        /// Set when F4 is down while Alt is held, and consumed by the next F4 release, so that
        /// Alt+F4 does not also toggle skip mode. Once Alt is up it is dropped on any frame without
        /// an F4 release.
        /// </summary>
        private bool _f4UpPass;

        private bool _isFullScreen;

        /// <summary>
        /// Set only by DoQuit2 just before Application.Quit, so that quit request passes
        /// WantsToQuit instead of starting the confirmation chain again.
        /// </summary>
        private bool _quittable;

        /// <summary>
        /// Polled every frame; input is ignored while an alert, the overlay or a stage transition
        /// is active, or while the text window is hidden, but for a right click on a menu stage opened
        /// from the game.
        /// </summary>
        private void Update() {
            // 直前また同時に押して Alt と F4 を離しても F4 up を無視するための施策
            if (UnityEngine.Input.GetKey(KeyCode.LeftAlt) || UnityEngine.Input.GetKey(KeyCode.RightAlt)) {
                if (UnityEngine.Input.GetKey(KeyCode.F4)) {
                    _f4UpPass = true;
                }
            } else {
                if (_f4UpPass && !UnityEngine.Input.GetKeyUp(KeyCode.F4)) {
                    _f4UpPass = false;
                }
            }

            // モーダルまたはステージトランジション中は一律殺しの殺したまま
            if (AlertController.isActive || _overlay.gameObject.activeSelf
                    || _mainStageCtrl.isTransitioning || (_mainStageCtrl.textWindow.isHidden && StageManager.stageManager.previousStageName != "ADV")) {
                return;
            }

            // A right click goes to the current stage whatever its type, and is handled before the
            // scene-only checks below.
            if (UnityEngine.Input.GetMouseButtonUp(1)) {
                _mainStageCtrl.currentStage.OnClick(PointerInputModule.kMouseRightId);
                return;
            }
            Stage.Stage stage = _mainStageCtrl.currentStage;
            if (stage == null || stage.stageType != Stage.Stage.StageType.Scene) {
                return;
            }
            UpdateFullScreen();
            // Mouse buttons 2 to 4 become pointer IDs -3, -4 and -5 for DoOnClick: inverted right
            // click, auto mode toggle and return to the previous choice.
            for (int button = 2; button <= 4; ++button) {
                if (UnityEngine.Input.GetMouseButtonUp(button)) {
                    DoOnClick(-1 - button);
                    _skipInstantType = SkipInstantType.Nil;
                    return;
                }
            }

            // Holding Ctrl keeps Instant skip on. Entering it first reveals an invisible window
            // instead of starting the skip. Releasing Ctrl drops back to Nil on the next frame.
            if (UnityEngine.Input.GetKey(KeyCode.LeftControl) || UnityEngine.Input.GetKey(KeyCode.RightControl)) {
                if (_skipInstantType != SkipInstantType.Instant) {
                    _skipInstantType = SkipInstantType.Instant;
                    TextWindow textWindow = _mainStageCtrl.textWindow;
                    if (textWindow.isInvisibleNotHidden) {
                        textWindow.isInvisible = false;
                    } else {
                        textWindow.StartInstantSkip();
                    }
                }
                return;
            }
            if (_skipInstantType == SkipInstantType.Instant) {
                _skipInstantType = SkipInstantType.Nil;
            }
            KeyCode code = default(KeyCode);
            int n = _trigKeyCodes.Length;
            int i = 0;
            for (;i < n; ++i) {
                code = _trigKeyCodes[i];
                if (UnityEngine.Input.GetKeyUp(code)) {
                    break;
                }
            }
            // Any trigger key release cancels automatic skip before its own action runs.
            if (i < n) {
                _skipInstantType = SkipInstantType.Nil;
                switch (code) {
                case KeyCode.Return:
                case KeyCode.KeypadEnter:
                    // Return may leave auto mode unless the preference limits leaving auto mode to
                    // right click. It also reveals an invisible window.
                    FeedText(!_settings.gamePreferencesReflectData.isAutomodeExitOnlyRightClick, true);
                    break;
                case KeyCode.Escape:
                case KeyCode.Backspace:
                    ChangeTextWindowInvisible();
                    break;
                case KeyCode.Space:
                    if (_settings.gamePreferences.isSpaceKeySameEnterKey) {
                        FeedText(!_settings.gamePreferencesReflectData.isAutomodeExitOnlyRightClick, true);
                    } else {
                        ChangeTextWindowInvisible();
                    }
                    break;
                case KeyCode.F1: // 音声のリスタート
                    RestartVoice();
                    break;
                case KeyCode.F2: // クイックセーブ
                    StartQuickSave();
                    break;
                case KeyCode.F3: // クイックロード
                    StartQuickLoad();
                    break;
                case KeyCode.F4: // スキップ
                    if (_f4UpPass) {
                        _f4UpPass = false;
                    } else {
                        _mainStageCtrl.textWindow.ChangeSkipmode();
                    }
                    break;
                case KeyCode.F5: // オート
                    _mainStageCtrl.textWindow.ChangeAutomode();
                    break;
                case KeyCode.F6: // ログ
                    StartDisplayHistory();
                    break;
                case KeyCode.F7: // 選択肢1つ前へ戻す
                    StartMoveLastChoose();
                    break;
                case KEYCODE_SAVE: // セーブ
                    if (_mainStageCtrl.textWindow.isSaveButtonEnabled) {
                        SetGameSystemEvent("PushScene", "save");
                    }
                    break;
                case KEYCODE_LOAD: // ロード
                    if(_mainStageCtrl.textWindow.isLoadButtonEnabled) {
                        SetGameSystemEvent("PushScene", "load");
                    }
                    break;
                case KEYCODE_CONFIGURATION: // コンフィグ
                    StartConfiguration();
                    break;
                case KEYCODE_TITLE: // タイトル
                    SetGameSystemEvent("PushScene", "title");
                    break;
                default:
                    break;
                }
            }
            // Wheel up opens the history. Wheel down feeds text without revealing an invisible
            // window.
            float number = UnityEngine.Input.GetAxis("Mouse ScrollWheel");
            if (number != 0) {
                if (number > 0) { // スクロールアップ
                    StartDisplayHistory();
                } else { // スクロールダウン
                    FeedText(!_settings.gamePreferencesReflectData.isAutomodeExitOnlyRightClick, false);
                }
            }
        }

        /// <summary>
        /// With invisibleCancellable, the first press only reveals an invisible window. A hidden or
        /// invisible window otherwise ignores the feed.
        /// </summary>
        private void FeedText(bool automodeChangable, bool invisibleCancellable) {
            TextWindow textWindow = _mainStageCtrl.textWindow;
            if (invisibleCancellable && textWindow.isInvisibleNotHidden) {
                textWindow.isInvisible = false;
                return;
            }
            if (textWindow.isHiddenOrInvisible) {
                return;
            }
            textWindow.FeedText(automodeChangable);
        }

        /// <summary>
        /// Handles only left-button pointer events, and only on a Scene stage with no alert,
        /// overlay or transition. Right clicks arrive through Update instead.
        /// </summary>
        public void OnClick(BaseEventData eventData) {
            int pointerId = ((PointerEventData) eventData).pointerId;
            if (pointerId != PointerInputModule.kMouseLeftId) {
                return;
            }
            if (AlertController.isActive || _overlay.gameObject.activeSelf || _mainStageCtrl.isTransitioning) {
                return;
            }

            Stage.Stage stage = _mainStageCtrl.currentStage;
            if (stage == null || stage.stageType != Stage.Stage.StageType.Scene) {
                return;
            }
            DoOnClick(pointerId);
        }

        /// <summary>
        /// A left click first reveals an invisible window. When the script has finished, it stops
        /// BGM and SE and pops to "title", or pops to the previous stage in Omake mode. In auto
        /// mode it either leaves auto or just feeds text, depending on the right-click-only
        /// preference.
        /// </summary>
        public void DoOnClick(int pointerId)
        {
            TextWindow textWindow = _mainStageCtrl.textWindow;
            GamePreferencesReflectData gamePreferencesReflectData = _settings.gamePreferencesReflectData;
            switch (pointerId) {
                case PointerInputModule.kMouseLeftId:
                {
                    if (textWindow.isInvisibleNotHidden) {
                        textWindow.isInvisible = false;
                    } else if (_scriptRunner.isScriptFinished) {
                        StartBGM(null, 2f);
                        _seCtrl.Clear();
                        StageManager.stageManager.PopStage(_currentSaveData.mode == SaveData.Mode.Omake ? null : "title");
                    } else if (textWindow.textMode == TextWindow.TextMode.Auto) {
                        if (!gamePreferencesReflectData.isAutomodeExitOnlyRightClick) {
                            _mainStageCtrl.textWindow.ChangeAutomode();
                        } else {
                            FeedText(false, false);
                        }
                    } else {
                        _skipInstantType = SkipInstantType.Nil;
                        FeedText(!gamePreferencesReflectData.isAutomodeExitOnlyRightClick, false);
                    }
                    break;
                }
                case PointerInputModule.kMouseRightId:
                {
                    if (textWindow.textMode == TextWindow.TextMode.Auto) {
                        textWindow.ChangeAutomode();
                    } else {
                        RightClick(false);
                    }
                    break;
                }
                case -3:
                {
                    RightClick(true);
                    break;
                }
                case -4:
                {
                    textWindow.ChangeAutomode();
                    ResetInstantSkip();
                    break;
                }
                case -5:
                {
                    StartMoveLastChoose();
                    StopSkip();
                    break;
                }
            }
        }

        /// <summary>
        /// The preference is XORed with negative. With the preference on, a right click opens
        /// configuration and the middle button toggles window invisibility. With it off, the roles
        /// swap.
        /// </summary>
        private void RightClick(bool negative) {
            if (_settings.gamePreferences.isRightClickToSystemPreferences ^ negative) {
                StartConfiguration();
            } else {
                StageExtension stageExt = _mainStageCtrl.currentStage.stageExtension;
                // A stage extension that hides the text window blocks the toggle. The early return
                // also skips StopSkip.
                if (stageExt != null && stageExt.textWindowHidden) {
                    return;
                }
                ChangeTextWindowInvisible();
            }
            StopSkip();
        }

        /// <summary>
        /// Returns true once quitting is allowed or a fatal error is shown. While an alert or
        /// loading is active, or a confirmation preference applies, it refuses the quit and starts
        /// the confirmation chain instead.
        /// </summary>
        private bool WantsToQuit() {
            Debug.Log("WantsToQuit");
            if (_quittable || Settings.isFatalErrorShown) {
                return true;
            }
            if (AlertController.isActive || _overlay.isLoadingEnabled || _prefs.isApproveQuitGame || (_prefs.isModified && _settings.gamePreferencesBackup != null && _prefs.isApproveReflectSettings)) {
                StopSkip();
                StartQuitApplication();
                return false;
            }
            return true;
        }

        /// <summary>
        /// If an alert or loading is in progress, the chain waits until both have ended before it
        /// starts.
        /// </summary>
        public void StartQuitApplication() {
            Debug.Log("StartQuitApplication");
            if (AlertController.isActive || _overlay.isLoadingEnabled) {
                // 終了の確定待ち中または他の終了シーケンス中ならば終わらせる
                StartCoroutine(WaitStartingQuitApplication());
            } else {
                DoStartQuitApplication();
            }
        }

        private IEnumerator WaitStartingQuitApplication() {
            Debug.Log("WaitStartingQuitApplication");
            while (AlertController.isActive || _overlay.isLoadingEnabled) {
                yield return null;
            }
            DoStartQuitApplication();
        }

        private void DoStartQuitApplication() {
            Debug.Log("DoStartQuitApplication");
            // Captured before any alert opens, so the settings question in DoQuit1 depends on the
            // state at the moment quitting began.
            bool prefsModified = _prefs.isModified && _settings.gamePreferencesBackup != null;
            if (_prefs.isApproveQuitGame) {
                AlertController alert = AlertTool.CreateCancellableAlertController(
                    null, 
                    null, 
                    "quitGameAlertTitle", 
                    "cancel",
                    "quitGameButton", "dontConfirmAfter", false);
                // Index 0 cancels the whole quit. Toggle 0 turns off the quit confirmation, and
                // that is saved later in DoQuit2.
                alert.buttonPushed = delegate (AlertController ctrl, int index) {
                    if (index != 0) {
                        if (ctrl.ToggleValueAtIndex(0)) {
                            _prefs.isApproveQuitGame = false;
                        }
                        DoQuit1(prefsModified);
                    }
                    return false;
                };
                alert.StartOpen();
            } else {
                DoQuit1(prefsModified);
            }
        }

        /// <summary>
        /// The settings question appears only when preferences changed, a backup exists and the
        /// confirmation preference is on. Every button continues to DoQuit2, because this alert has
        /// no cancel label.
        /// </summary>
        private void DoQuit1(bool prefsModified) {
            Debug.Log("DoQuit1");
            if (prefsModified && _prefs.isApproveReflectSettings) {
                AlertController alert = AlertTool.CreateAlertController(
                    null, 
                    null, 
                    "savePrefConfirmAlertMessage", 
                    null,
                    new string[] {"dontSavePrefButton", "savePrefButton"},
                    "dontConfirmAfter", true);
                alert.buttonPushed = delegate (AlertController ctrl, int index) {
                    if (ctrl.ToggleValueAtIndex(0)) {
                        _prefs.isApproveReflectSettings = false;
                    }
                    // Button 1 throws away the changed preferences, but the two confirmation flags
                    // are saved first and put back afterwards, so a "don't confirm" choice made
                    // during this quit sequence survives the restore.
                    if (index == 1) {
                        bool isApproveQuitGame = _prefs.isApproveQuitGame;
                        bool isApproveReflectSettings = _prefs.isApproveReflectSettings;
                        _prefs.Restore(_settings.gamePreferencesBackup);
                        _prefs.isApproveQuitGame = isApproveQuitGame;
                        _prefs.isApproveReflectSettings = isApproveReflectSettings;
                    }
                    DoQuit2();
                    return false;
                };
                alert.StartOpen();
            } else {
                DoQuit2();
            }
        }

        /// <summary>
        /// Auto-saves if needed, stores the real full-screen state, saves changed preferences and
        /// any-infos, and then allows the quit through _quittable before calling Application.Quit.
        /// </summary>
        private void DoQuit2() {
            Debug.Log("DoQuit2");
            if (isAutoSaveNeeded) {
                ExecuteAutoSave();
            }
            _prefs.isFullScreen = Screen.fullScreen;
            if (_prefs.isModified) {
                _settings.SaveGamePreferences();
            }
            _settings.SaveAnyInfosIfNeeded();
            _overlay.StopLoading();
            _quittable = true;
            Application.Quit();
        }

        /// <summary>
        /// Refuses any event and returns false while an alert or transition is active. PushScene
        /// and Action read values[0], so callers must pass at least one value for them.
        /// </summary>
        public bool SetGameSystemEvent(string name, params string[] values) {
            if (AlertController.isActive || _mainStageCtrl.isTransitioning) {
                return false;
            }
            bool success = true;
            switch (name)
            {
                case "PushScene":
                {
                    StopSkip();
                    string stageKey = values[0];
                    switch (stageKey)
                    {
                        // The title asks for confirmation when the preference is on, with a
                        // message built from the localized template and the stage name. Confirming
                        // auto-saves and pops to the title.
                        case "title":
                        {
                            if (_prefs.isApproveReturnTitle) {
                                LocalizedStrings localized = _settings.systemLocalizedStrings;
                                AlertController alert = AlertTool.CreateAlertController(null, null,
                                    string.Format(localized.StringWithKey("returnConfirmAlertTitle"), localized.StringWithKey(stageKey)),
                                    "cancel",
                                    new []
                                    {
                                        "returnButton",
                                    },
                                    "dontConfirmAfter", false);
                                alert.buttonPushed = delegate(AlertController ctrl, int index) {
                                    if (index != 0)
                                    {
                                        if (alert.ToggleValueAtIndex(0))
                                        {
                                            settings.gamePreferences.isApproveReturnTitle = false;
                                        }
                                        // Auto-saves before popping to the title.
                                        ExecuteAutoSaveIfNeeded();
                                        StageManager.stageManager.PopStage(stageKey);
                                    }
                                    return false;
                                };
                                alert.StartOpen();
                            } else {
                                ExecuteAutoSaveIfNeeded();
                                StageManager.stageManager.PopStage(stageKey);
                            }
                            break;
                        }
                        default:
                        {
                            // Any other stage hides the choice panel before it is pushed, and
                            // StageTransitionFinished shows the panel again later.
                            _overlay.SetChoiceHidden(true);
                            StageManager.stageManager.PushStage(stageKey);
                            break;
                        }
                    }
                    break;
                }
                // Logs an error but still reports success. PopScene, ExitGame and unknown names
                // return false.
                case "ChangeScene":
                {
                    Debug.LogError("ADVからChangeSceneを行うことはできない");
                    break;
                }
                case "PopScene":
                case "ExitGame":
                {
                    success = false;
                    break;
                }
                case "Action":
                {
                    switch (values[0])
                    {
                        // The key is matched exactly as spelled here, so callers must send this
                        // spelling to reach StartMoveLastChoose.
                        case "MoveLastChooce":
                        {
                            StartMoveLastChoose();
                            break;
                        }
                        case "QuickLoad":
                        {
                            StartQuickLoad();
                            break;
                        }
                        case "QuickSave":
                        {
                            StartQuickSave();
                            break;
                        }
                        case "History":
                        {
                            StartDisplayHistory();
                            break;
                        }
                        case "Automode":
                        {
                            _mainStageCtrl.textWindow.ChangeAutomode();
                            break;
                        }
                        case "Skipmode":
                        {
                            _mainStageCtrl.textWindow.ChangeSkipmode();
                            break;
                        }
                        default:
                        {
                            Debug.LogErrorFormat("アクション {0} は実行できない", values[0]);
                            break;
                        }
                    }
                    break;
                }
                default:
                {
                    success = false;
                    break;
                }
            }
            return success;
        }

        public void TellTooltipEvent(bool enter, string key, GameObject obj)
        {
            _tooltipController.TellTooltipEvent(enter, key, obj);
        }

        #endregion


        /// <summary>
        /// Only logs the component's key as a warning and keeps no reference to it.
        /// </summary>
        public void RegisterEventComponent(GameEventComponent cpnt)
        {
            Debug.LogWarningFormat("登録 {0}", cpnt.key);
        }

        /// <summary>
        /// Only the key "Main" is served, and it returns the game preferences. Any other key logs
        /// an error and returns null.
        /// </summary>
        public IPreferences GetPreferencesForKey(string key)
        {
            if (key == "Main")
            {
                return _settings.gamePreferences;
            }
            Debug.LogErrorFormat("Main以外のPreferences({0})のアクセス", key);
            return null;
        }

    }
}
