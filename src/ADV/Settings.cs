/*
 * Holds the game-independent setup of the adventure runtime as a ScriptableObject: serialized
 * window size and UI seeds, the single static Settings instance, and the loaded preferences,
 * any-infos, stand positions and animation managers. Initialization first runs FirstInit. It then
 * gathers four Init resource holders, and ReflectInitData turns their text assets into data.
 * InitForGame waits for the holders and then loads preferences and any-infos asynchronously, while
 * InitForDebug loads preferences synchronously. Preferences, any-infos and save-info lists are
 * written through one temporary file in the cache path, and save-info lists are then moved into
 * the persistent data path. Most other virtual members are defaults that a derived game's settings
 * override, and the instance also serves as its own text speed creator.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using MiniJSON;
using VELVEREN.IO;
using VELVEREN.System;
using VELVEREN.System.Collections.Generic;
using ADV.Anim;
using ADV.Resource;
using ADV.Data;
using ADV.IO;
using ADV.Controller;
using ADV.Stage;
using ADV.View;
using VELVEREN.Controller;
using VELVEREN.View;
using ADV.Script;
using ADV.Chr;

namespace ADV
{
	///各ゲームのSettingの共通部分
	[System.Serializable]
	public abstract class Settings : ScriptableObject, IResourceGetter, ITextSpeedCreater
	{
		/// <summary>
		/// Window size defaults; at runtime they change only through SetWindowSize, which also
		/// pushes the width into the stand position data.
		/// </summary>
		[SerializeField] private int _windowWidth = 1280;
		[SerializeField] private int _windowHeight = 720;
		[SerializeField] private bool _hypenationKickout;
		[SerializeField] private int _maxHistoryCount;
		[SerializeField] private AlertController _alertControllerSeed;
		[SerializeField] private AlertView[] _alertViewSeeds;
		[SerializeField] private ChoiceWindow _choiceWindowSeed;

		public const string DEFAULT_BUNDLE_RESOURCE_DIRECTORY = "Resources";
		public const string BASE_KEY = "0123456789012345";
		private const string PREFERENCES_FILE_EXT = "prefs.dat";
		private const string ANY_INFOS_FILE_EXT = "anyInfos.dat";

		public const uint CHUNK_ID_PREFERENCES = 0x46455250;
		public const uint CHUNK_ID_SAVE_INFO = 0x004c4953;
		public const uint CHUNK_ID_SAVE_INFO_THUMBNAIL = 0x4d544953;

		public const string RESOURCE_TYPE_POST_EFFECT_MATERIAL = "PostEffectMaterial";

		/// <summary>
		/// Static so that FatalError shows its message box at most once per process, whichever
		/// instance calls it.
		/// </summary>
		private static bool _fatalErrorShown;

		/// <summary>
		/// The one initialized instance, claimed at the start of InitForDebug or InitForGame and
		/// read through the static settings property and isInited.
		/// </summary>
		private static Settings _settings;

		private LocalizedStrings _sysLoclStrs;
		private AsyncExecuter _asyncExec;
		private string _persistentDataPath;
		private string _temporaryFileNamePath;

		private SystemResources _sysRsrcs;
		private GamePreferences _gamePrefs;
		private GamePreferences _initGamePrefs;	// 初期値を避難
		private GamePreferences _gamePrefsBackup;
		private GamePreferencesReflectData _gamePrefRflcData;
		private AnyInfos _anyInfos;
		private StandPositionData _standPosData;
		private CharacterSettingController _chrSetCtrl;
		private AnimationManager _chrAnimMngr;
		private AnimationManager _stgAnimMngr;
		private JPNTextHypenator _jpnHypenator;

		private int _markerCount;	// 複数回の非同期を目印するカウンタ

		private bool _isDebug;

		public abstract string initialSceneKey { get; }
		public abstract IResourcePreparer resourcePreparer { get; }

		public static bool isFatalErrorShown { get { return _fatalErrorShown; } }

		public static void FatalError(string title = null, string msg = null)
		{
			if (_fatalErrorShown) return;
			_fatalErrorShown = true;

			title = "Fatal Error";
			msg = "Reinstall please.";

			System.Windows.Forms.MessageBox.Show(msg, title, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
		}

		/// <summary>
		/// Debug helper that logs the chunk ID ChunkAccessor.CreateChunkID derives from each of the
		/// listed four-letter tags.
		/// </summary>
		private void DispChunkIDs()
		{
			string[] kw = { "PREF", "SVIF", "SITM" };
			string msg = "ChunkIDList\n";

			foreach (string k in kw) {
				msg += string.Format("{0} {1}\n", k, ChunkAccessor.CreateChunkID(k));
			}

			Debug.Log(msg);
		}

		/// <summary>
		/// Key handed to the chunk readers and writers when saving preferences, any-infos and
		/// save-info lists; a derived settings class can override it.
		/// </summary>
		public virtual string baseKey { get { return BASE_KEY; } }		//暗号化用キー

		public int windowWidth { get { return _windowWidth; } }
		public int windowHeight { get { return _windowHeight; } }

		/// <summary>
		/// Only valid after ReflectInitData has set _standPosData; before that the field is null.
		/// </summary>
		public void SetWindowSize(int width, int height)
		{
			_windowWidth = width;
			_windowHeight = height;

			_standPosData.SetWindowWidth(_windowWidth);
		}

		public bool hypenationKickout { get { return _hypenationKickout; } set { _hypenationKickout = value; } }

		public int maxHistoryCount { get { return _maxHistoryCount; } }

		public LocalizedStrings systemLocalizedStrings { get { return _sysLoclStrs; } }
		public AsyncExecuter asyncExecuter { get { return _asyncExec; } }

		public string persistentDataPath { get { return _persistentDataPath; } }
		public string temporaryFileNamePath { get { return _temporaryFileNamePath; } }

		public StandPositionData standPositionData { get { return _standPosData; } }

		public bool isDebug { get { return _isDebug; } }

		/// <summary>
		/// Runs before any resource loading. It creates the runtime helpers and fixes the temporary
		/// file as temp.dat in the cache path. It builds both animation managers through the
		/// overridable creator properties and registers the serialized seeds as static defaults for
		/// choice windows and alerts, each alert view under its GameObject name.
		/// </summary>
		protected virtual void FirstInit()
		{
			_anyInfos = new AnyInfos();
			_asyncExec = new AsyncExecuter();
			_persistentDataPath = Application.persistentDataPath;
			_temporaryFileNamePath = Path.Combine(Application.temporaryCachePath, "temp.dat");
			_chrAnimMngr = AnimationManager.Create(characterAnimaterManagerCreater);
			_stgAnimMngr = AnimationManager.Create(stageAnimaterManagerCreater);
			ChoiceWindow.SetChoiceWindowSeed(_choiceWindowSeed);
			AlertController.SetDefaultAlertController(_alertControllerSeed);
			foreach (AlertView av in _alertViewSeeds) {
				AlertView.SetDefaultAlertView(av.name, av);
			}
		}

		protected virtual InitData CreateInitData()
		{
			return new InitData();
		}

		/// <summary>
		/// Asks SystemResources for an Init holder for each key in order, so index i of the result
		/// matches keys[i], which ReflectInitData relies on. If any holder is null the whole result
		/// is null: a missing picInfos gives null even when the other three exist. Going through
		/// the systemResources property here also creates _sysRsrcs, which ReflectInitData later
		/// uses directly.
		/// </summary>
		private ResourceHolder[] CreateInitResourceHolders()
		{
			string[] keys = { "gameData", "sceneData", "picInfos", "sysLocalStr_Ja_JP" };
			SystemResources sysRsrcs = systemResources;
			bool loadShouldNext = true;
			ResourceHolder[] rsrcHldrs = new ResourceHolder[keys.Length];

			foreach (IndexValuePair<string> kvp in ArrayTool.GetIndexValueEnumerable(keys)) {
				ResourceHolder rsrcHldr = sysRsrcs.GetCreateResourceHolderWithKey(kvp.value, ResourceType.Init);

				if (rsrcHldr == null) {
					loadShouldNext = false;
				}

				rsrcHldrs[kvp.index] = rsrcHldr;
			}

			return loadShouldNext ? rsrcHldrs : null;
		}

		/// <summary>
		/// Expects holders in CreateInitResourceHolders order: 0 game data, 1 scene data, 2 picture
		/// infos, 3 system localized strings; reordering the keys there breaks these indexes.
		/// </summary>
		protected virtual void ReflectInitData(ResourceHolder[] rsrcHldrs)
		{
			InitData initData = CreateInitData();

			// The game data asset yields the character list, the BGM list and the stand positions,
			// wired to both animation managers.
			initData.Init(rsrcHldrs[0].textAsset, _chrAnimMngr, _stgAnimMngr);

			ChrDataList.chrDataList = initData.chrDataList;
			_standPosData = initData.standPositionData;
			_standPosData.SetWindowWidth(_windowWidth);
			SceneInfoPool scnInfoPl = SceneInfoPool.Create(rsrcHldrs[1].textAsset);
			PictureInfoPool picInfoPl = PictureInfoPool.Create(rsrcHldrs[2].textAsset);

			_anyInfos.Setup(scnInfoPl, initData.bgmInfoList, picInfoPl);

			// The localized string asset must deserialize to a JSON array; anything else leaves
			// _sysLoclStrs unset without an error.
			List<object> jsonList = Json.Deserialize(rsrcHldrs[3].textAsset.text) as List<object>;
			if (jsonList != null) {
				_sysLoclStrs = LocalizedStrings.CreateWithStringEnumerable(jsonList.Count, jsonList.GetStringEnumerable());
			}
			
			_gamePrefs = CreateGamePreferences();
			// The snapshot is taken before preferences are read from disk, so _initGamePrefs holds
			// the defaults that IsGamePreferencesInitialized compares against and
			// InitGamePreferences restores.
			_initGamePrefs = _gamePrefs.Backup();

			_gamePrefRflcData = GamePreferencesReflectData.Create(_gamePrefs);

			// Runs once the four init assets have been consumed.
			_sysRsrcs.ReleaseUnusedResources();
		}

		/// <summary>
		/// 継承先でGamePreferencesを生成する場合は、オーバーライドしてください
		/// </summary>
		protected virtual GamePreferences CreateGamePreferences()
		{
			return new GamePreferences(CHUNK_ID_PREFERENCES);	// 基本型
		}

		//----------------------
		/// <summary>
		/// 初期化済みかどうか
		/// </summary>
		protected bool isInited { get { return _settings != null; } }

		/// <summary>
		/// デバック用の初期化
		/// </summary>
		public virtual void InitForDebug(string stageName)
		{
			if (isInited) {
				return;
			}

			// Claimed before loading, so any later InitForDebug or InitForGame call on this or
			// another instance returns at once; this synchronous path reads the holders without
			// waiting for isLoading to clear.
			_settings = this;
			_isDebug = true;

			FirstInit();

			ReflectInitData(CreateInitResourceHolders());
			LoadFinishGamePreferences();
		}
		/// <summary>
		/// Load画面から実行する初期化
		/// </summary>
		public virtual IEnumerator InitForGame()
		{
			if (isInited) {
				yield break;
			}
			
			// Same claim as in the debug path, made before any loading begins.
			_settings = this;
			_isDebug = false;

			FirstInit();

			ResourceHolder[] rsrcHldrs = CreateInitResourceHolders();
			// With any holder missing, the coroutine yields forever and never completes, so
			// whatever waits on it keeps waiting.
			if (rsrcHldrs == null) {
				while (true) {
					yield return null;
				}
			}

			// Polls once per frame until no holder reports isLoading.
			while (true) {
				bool isLoading = false;
				foreach (ResourceHolder rh in rsrcHldrs) {
					if (rh.isLoading) {
						isLoading = true;
						break;
					}
				}

				if (!isLoading) {
					break;
				}

				yield return null;
			}

			ReflectInitData(rsrcHldrs);

			// Set to the number of async loads queued below; each completion callback decrements
			// it and the wait ends at zero, so queuing another load here means raising this count.
			_markerCount = 2;
			_asyncExec.AddLoadGamePreferences(FinishAppendedLoad);	//GamePreferencesをロード
			_asyncExec.AddLoadAnyInfos(FinishAppendedLoad);			//AnyInfosをロード

			while (_markerCount != 0) {
				yield return null; 
			}
		}

		/// <summary>
		/// Completion callback shared by both queued loads.
		/// </summary>
		private void FinishAppendedLoad()
		{
			_markerCount--;
		}

		//----------------------
		/// <summary>
		/// ゲーム設定情報をロードする。HDに読み込んだものをロード
		/// </summary>
		public void LoadGamePreferences()
		{
			// Reads the preferences file from the persistent data path, then clears the modified
			// flag so freshly loaded values don't count as unsaved changes.
			_gamePrefs.Load(Path.Combine(_persistentDataPath, PREFERENCES_FILE_EXT), BASE_KEY, CHUNK_ID_PREFERENCES);
			// フラグを下ろす
			_gamePrefs.ClearModified();
		}

		/// <summary>
		/// ロードした設定情報を反映する
		/// </summary>
		public void FinishLoadGamePreferences()
		{
			_gamePrefRflcData.Reflect();
		}

		/// <summary>
		/// ロードしてから設定情報を反映する
		/// </summary>
		public void LoadFinishGamePreferences()
		{
			// Loading must come first so that the reflected values are the ones just read from
			// disk.
			LoadGamePreferences();
			FinishLoadGamePreferences();
		}

		//----------------------
		/// <summary>
		/// 付随データをロードする。データはHDから読み込む
		/// </summary>
		public void LoadAnyInfos()
		{
			_anyInfos.Load(Path.Combine(_persistentDataPath, ANY_INFOS_FILE_EXT), BASE_KEY);
		}

		/// <summary>
		/// デフォルトで使われるアセットバンドルのファイルパス.
		/// </summary>
		protected virtual string defaultAssetBundlePath { get { return null; } }

		//----------------------
		///<summary>
		///ゲーム設定を反映してから保存する
		///</summary>
		public bool SaveGamePreferences()
		{
			// Reflect runs before writing; Save is given the temporary file path, the key and the
			// final preferences path.
			_gamePrefRflcData.Reflect();
			return _gamePrefs.Save(_temporaryFileNamePath, baseKey, Path.Combine(_persistentDataPath, PREFERENCES_FILE_EXT));
		}

		//----------------------
		///<summary>
		///付随情報の設定を保存する
		///</summary>
		public bool SaveAnyInfos()
		{
			return _anyInfos.Save(_temporaryFileNamePath, Path.Combine(_persistentDataPath, ANY_INFOS_FILE_EXT), baseKey, null);
		}

		///<summary>
		///付随情報に変更があった場合のみ保存する
		///</summary>
		public bool SaveAnyInfosIfNeeded()
		{
			// Returns true without writing when nothing changed, so callers treat "no save needed"
			// as success.
			if (!_anyInfos.isModified) return true;

			return SaveAnyInfos();
		}

		/// <summary>
		/// Maps a slot id to a file under the persistent data path: 3 gives "/3.dat", -1 gives
		/// "/Q.dat", -2 gives "/A.dat"; any value below -2 logs an error and returns null.
		/// </summary>
		private string CreateSaveInfoListPathWithFileId(int fileId)
		{
			string idStr;
			if (fileId >= 0) {
				idStr = fileId.ToString();
			} else if (fileId == -2) {
				idStr = "A";
			} else if (fileId == -1) {
				idStr = "Q";
			} else {
				Debug.LogErrorFormat("fileId {0} が不当", fileId);
				return null;
			}

			return _persistentDataPath + "/" + idStr + ".dat";
		}

		public SaveInfoList LoadSaveInfoList(int fileId)
		{
			string filePath = CreateSaveInfoListPathWithFileId(fileId);
			if (filePath == null) return null;

			SaveInfoList sivf = null;

			// When no reader is created the method returns null without loading anything.
			using (ChunkReader cr = FileTool.CreateChunkReader(filePath, baseKey)) {
				if (cr != null) {
					sivf = SaveInfoList.Load(cr, fileId);
				}
			}

			return sivf;
		}

		public bool SaveSaveInfoList(SaveInfoList saveInfoList)
		{
			if (saveInfoList == null) {
				Debug.LogError("saveInfoListがnull");
				return false;
			}

			string filePath = CreateSaveInfoListPathWithFileId(saveInfoList.fileId);
			if (filePath == null) {
				return false;
			}

			bool isSucceeded = false;
			// The list is written to the shared temporary file first; a failed write returns false
			// and leaves the existing slot file untouched.
			using (ChunkWriter cw = FileTool.CreateChunkWriter(_temporaryFileNamePath, baseKey)) {
				isSucceeded = saveInfoList.Save(cw);
			}

			if (!isSucceeded) return false;

			// The old slot file is deleted first because File.Move throws when the destination
			// already exists.
			if (File.Exists(filePath)) {
				File.Delete(filePath);
			}
			File.Move(_temporaryFileNamePath, filePath);

			// The modified flag is cleared only once the new file is in place.
			saveInfoList.ClearModified();
			return isSucceeded;
		}

		/// <summary>
		/// Checks the serialized seeds and only logs errors; nothing is changed or disabled.
		/// </summary>
		protected virtual void OnEnable()
		{
			CheckNull(_choiceWindowSeed, "_choiceWindowSeedが未設定");
			CheckNull(_alertControllerSeed, "_alertControllerが未設定");
			// Contents are checked only when the array itself is set; an empty array or one
			// containing a null is reported.
			if (CheckNull(_alertViewSeeds, "_alertViewSeedsが未設定")) {
				if (_alertViewSeeds.Length == 0 || ArrayTool.IndexOf(_alertViewSeeds, null) >= 0) {
					Debug.LogError("_alertViewSeedsが空またはnullが含まれている");
				}
			}
		}

		/// <summary>
		/// Returns whether the field is set, logging msg when it is not.
		/// </summary>
		private bool CheckNull(object field, string msg)
		{
			if (field != null) return true;

			Debug.LogErrorFormat("{0} が未設定", msg);
			return false;
		}

		// propertys
		public SystemResources systemResources
		{
			// Created lazily on first access from the derived class's resource preparer.
			get {
				if (_sysRsrcs == null) {
					_sysRsrcs = SystemResources.Create(resourcePreparer);
				}
				return _sysRsrcs;
			}
		}

		public GamePreferences gamePreferences { get { return _gamePrefs; } }

		public GamePreferences gamePreferencesBackup { get { return _gamePrefsBackup; } set { _gamePrefsBackup = value; } }

		public GamePreferencesReflectData gamePreferencesReflectData { get { return _gamePrefRflcData; } }

		public AnyInfos anyInfos { get { return _anyInfos; } }

		public AnimationManager characterAnimationManager { get { return _chrAnimMngr; } }
		public AnimationManager stageAnimationManager { get { return _stgAnimMngr; } }
		public JPNTextHypenator jpnTextHypenator { get {
				if (_jpnHypenator == null) {
					_jpnHypenator = new JPNTextHypenator();
				}
				return _jpnHypenator; } }

		/// <summary>
		/// True when the current preferences equal the defaults snapshot taken in ReflectInitData.
		/// </summary>
		public bool IsGamePreferencesInitialized()
		{
			return _gamePrefs.Equals(_initGamePrefs);
		}

		/// <summary>
		/// Keeps the same _gamePrefs object and restores the defaults snapshot into it.
		/// </summary>
		public void InitGamePreferences()
		{
			_gamePrefs.Restore(_initGamePrefs);
		}

		public CharacterSettingController characterSettingController {
			get { return _chrSetCtrl; }

			set {
				// Assigning the same controller again does nothing.
				if (value == _chrSetCtrl) {
					return;
				}

				_chrSetCtrl = value;
			}
		}

		//------
		//accessors
		//------
		public static Settings settings { get { return _settings; } }

		public virtual StagePreparer CreateStagePreparer(string id)
		{
			return null;
		}

		/// キー文字列で名前を決める
		public virtual bool IsNameKeyEnabled(string key)
		{
			// Uses the static character list that ReflectInitData sets; before that, keys report
			// as disabled and names as null.
			ChrDataList cdl = ChrDataList.chrDataList;
			if (cdl == null) {
				return false;
			}

			return cdl.IsIDEnabled(key);
		}

		public virtual string NameWithKey(string key)
		{
			ChrDataList cdl = ChrDataList.chrDataList;
			if (cdl == null) {
				return null;
			}

			return cdl.ChrNameWithID(key);
		}

		//chr:キャラ id
		//mode:モード
		//pat:パターン

		public virtual string CreateCharacterResourceKey(string chr, string mode, string pat)
		{
			// Without a mode the key has two parts: chr "a" and pat "01" give "a/01"; with mode
			// "m" they give "a/m/01". An empty mode is not null and gives "a//01".
			if (mode == null) {
				return string.Format("{0}/{1}", chr, pat);
			} else {
				return string.Format("{0}/{1}/{2}", chr, mode, pat);
			}
		}

		public virtual bool IsTextKeyEnabled(string key)
		{
			return true;
		}

		public virtual string TextWithKey(string key, Script.Script.TextType textType)
		{
			// By default the key itself is returned as the text.
			return key;
		}

		public virtual bool ReturnToSpaceWithTextType(Script.Script.TextType textType)
		{
			return false;
		}

		public ITextSpeedCreater textSpeedCreater { get { return this; } }

		public virtual float CalclateTextAppearsCharCountInSecond(float speedRatio, out float charAppearTime)
		{
			// The base mapping passes the ratio through unchanged, both as the per-second count
			// and as the out appear time.
			charAppearTime = speedRatio;
			return speedRatio;
		}

		public virtual float CalclateTextWaitTime(float waitTimeRatio)
		{
			return waitTimeRatio;
		}

		public virtual AnimationManager CreateStageAnimationManager()
		{
			return null;
		}

		public virtual AnimationManager.CreateAnimaterManager characterAnimaterManagerCreater {
			get { return CreateDefaultCharacterAnimaterManager; }
		}
		public virtual AnimationManager.CreateAnimaterManager stageAnimaterManagerCreater {
			get { return CreateDefaultStageAnimaterManager; }
		}

		/// <summary>
		/// Wraps the builtin factory. An error is logged only when the factory returns true but
		/// yields no manager, and the manager, possibly null, is returned either way.
		/// </summary>
		private AnimaterManager CreateDefaultCharacterAnimaterManager(string builtinId, string registingId)
		{
			AnimaterManager animMgr;
			if (CharacterAnimaterManager.CreateBuiltinCharacterAnimaterManager(builtinId, registingId, out animMgr) && animMgr == null) {
				Debug.LogErrorFormat("キャラクタアニメータマネージャ(builtinId:{0} registingId:{1})の生成に失敗", builtinId, registingId);
			}

			return animMgr;
		}

		private AnimaterManager CreateDefaultStageAnimaterManager(string builtinId, string registingId)
		{
			AnimaterManager animMgr;
			if (StageAnimaterManager.CreateBuiltinStageAnimaterManager(builtinId, registingId, out animMgr) && animMgr == null) {
				Debug.LogErrorFormat("ステージアニメータマネージャ(builtinId:{0} registingId:{1})の生成に失敗", builtinId, registingId);
			}

			return animMgr;
		}

		// resource manager ==================================================

		/// リソース名でResourceTypeを返す
		public virtual ResourceType ResourceTypeWithKey(string key)
		{
			return ResourceType.Nil;
		}

		/// リソース名とキーを与えてメモリ上に展開されている実体を返す
		public virtual object PrepareResource(string type, string key)
		{
			// The base class supports no resource type: both switch branches log an error, so
			// every input returns null.
			if (string.IsNullOrEmpty(type) || string.IsNullOrEmpty(key)) {
				Debug.LogError("typeまたはkeyが空");
				return null;
			}

			object o = null;

			switch (type) {
				case RESOURCE_TYPE_POST_EFFECT_MATERIAL:
					Debug.LogErrorFormat("{0} 用の キー {1} には未対応", RESOURCE_TYPE_POST_EFFECT_MATERIAL, key);
					break;
				default:
					Debug.LogErrorFormat("type {0} には未対応", type);
					break;
			}

			return o;
		}

		public virtual string CreateChrPatKeyFromResourceKey(string rsrcKey, out string patKey)
		{
			patKey = null;
			return null;
		}

		//movie
		public virtual string CreateMoviePath(string movieKey)
		{
			if (string.IsNullOrEmpty(movieKey)) {
				Debug.LogError("movieKeyが空");
				return null;
			}

			// Movie keys resolve relative to Application.dataPath.
			return VELVEREN.System.IO.Path.Combine(Application.dataPath, movieKey);
		}

		public virtual Vector2 CreateFaceIconOffset(string key)
		{
			return Vector2.zero;
		}

		public virtual float CreateCharacterDisplayScaleWithPatternKey(string patKey)
		{
			return 1.0f;
		}

		public virtual bool IsEffectEnabled(AnimaterManager animMgr, AnimationParams animPrms)
		{
			return true;
		}

		public virtual bool IsTransitionEnabled(string transitionLabel, Stage.Stage currentStage, Stage.Stage nextStage)
		{
			return true;
		}

		public virtual bool IsRestrictedBackground(string key)
		{
			return false;
		}

		public virtual Texture2D TakeThumbnail(Stage.Stage stage)
		{
			return null;
		}
	}
}
