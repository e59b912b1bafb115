/*
 * Base for stages outside the main adventure scene; it handles their start, teardown, resource
 * loading, keyboard shortcuts and transition events. A stage started with no Adventure instance
 * sets itself up at Awake through InitForDebug. Otherwise the game calls InitForGame, which builds
 * the subclass's scene resources, waits for them to load and readies tooltips, and then
 * FinishInitForGame enables Update so that shortcuts are polled. Subclasses supply resources and
 * shortcut keys through the virtual factories and act on keys in ExecuteShortcut.
 * SetGameSystemEvent turns named events into stage pushes, changes and pops, storing the pop
 * target in a field that the later confirmation, autosave and pop steps all read.
 */
namespace ADV.Stage {

using System.Collections;
using System.Collections.Generic;

using VELVEREN;
using VELVEREN.Data.Pref;
using VELVEREN.Controller;

using UnityEngine;

using ADV.Controller;
using ADV.Data;
using ADV.Resource;
using ADV.Util;

[System.Serializable]
public class ExternalStage : Stage, IGameSystem
{
    //====================================================================
    // Stage

    public override StageType   stageType   { get { return StageType.External; } }
    public override ExternalStage externalStage { get { return this; } }

    [SerializeField] private string						_stageName			= null;	// Stage名
    public override string							stageName			{ get { return _stageName; } }
    public void     SetStageName(string stageName)      { _stageName = stageName; }

    //====================================================================
    [SerializeField] private ADV.Controller.TooltipController	_tooltipController	= null;                 // Tooltip

    protected ADV.Controller.TooltipController  tooltipController   { get { return _tooltipController; } }

    [SerializeField] private ADV.Settings			_settings			= null;			// 設定

    public Settings    settings                        { get { return _settings; } }

    /// <summary>
    /// Cached on the first read from _settings; it stays null while _settings is unset.
    /// </summary>
    protected GamePreferences           gamePreferences
    { 
        get
        {
            if ((_gamePrefs == null) && (_settings != null))
            {
                _gamePrefs  = _settings.gamePreferences;
            }
            
            return  _gamePrefs;
        }
    }

    private GamePreferences				    _gamePrefs	    = null;

    /// <summary>
    /// Set by each PopScene event and read afterwards by CheckConfirmPopStage, isAutosaveNeeded and
    /// DoPopStage, so those steps depend on that event having run first.
    /// </summary>
    private string							_eventTarget	= null;			// 戻る場合のターゲット


    private SceneResources					_scnRsrcs		= null;			// このシーン専用リソース情報
    public SceneResources				    sceneResources	{ get { return _scnRsrcs; } }

    /// <summary>
    /// Stays null until InitShortcuts runs with an Adventure present, and stays null when the
    /// subclass supplies no keys; in both cases ControlShortcut returns at once.
    /// </summary>
    private KeyCode[]                       _shortcutKeyCodes   = null;

    //====================================================================
    // 開発初期化
    public virtual void Awake()
    {
        // Reports both a missing stage name and missing settings before returning early. In that
        // case the component is left enabled and uninitialised.
        bool fail       = false;

        if (string.IsNullOrEmpty(_stageName))
        {
            fail    = true;

            Debug.LogErrorFormat("ステージ名が空(クラス:{0})", GetType().ToString());
        }

        if (_settings == null)
        {
            fail    = true;

            Debug.LogErrorFormat("_settingsが未設定");
        }

        if (fail)
        {
            return;
        }

        // With no Adventure, the stage was started on its own, so it initialises itself instead of
        // waiting for InitForGame.
        if (Adventure.adventure == null)
        {
            InitForDebug();
        }

        // Update stays off until FinishInitForGame re-enables it, so no shortcuts are polled
        // during setup.
        enabled = false;
    }

    // ショートカット処理
    public virtual void Update()
    {
        ControlShortcut();
    }


    // デバッグ(Awake直後)
    protected virtual void InitForDebug()
    {
        // Adventure is absent on this path, so InitShortcuts returns at once and debug stages get
        // no shortcuts. Resources are created without the loading wait that InitForGame performs.
        if (_settings != null)
        {
            _settings.InitForDebug(_stageName);
        }

        InitShortcuts();

        // リソースマネージャの初期化
        _scnRsrcs   = CreateSceneResources();
    }

    // 開始
    public override IEnumerator InitForGame()
    {
        yield return base.InitForGame();

        InitShortcuts();

        // リソースマネージャの初期化
        _scnRsrcs   = CreateSceneResources();

        // リソースローディング待ち
        if (_scnRsrcs != null)
        {
            // Yields one frame at a time until the resources finish loading; a null result from
            // CreateSceneResources skips the wait entirely.
            while (_scnRsrcs.isLoading)
            {
                yield return null;
            }
        }

        // ステージ初期化後
        if (_tooltipController != null)
        {
            _tooltipController.Setup(null);
        }
    }

    // 開始
    public override void FinishInitForGame()
    {
        base.FinishInitForGame();

        enabled = true;
    }

    // 終了
    public override IEnumerator DeinitForGame()
    {
        // The stage's resource holders are released before the base teardown runs.
        if (_scnRsrcs != null)
        {
            _scnRsrcs.ReleaseAllResourceHolders(false);
        }

        yield return base.DeinitForGame();
    }

    protected virtual string localizedStringsResourcePath { get { return null; } }

    // シーンリソースを作る
    protected virtual SceneResources CreateSceneResources()
    {
        // By default a stage has no resources of its own; a null result makes InitForGame skip its
        // loading wait.
        return null;
    }

    // タイトル画面を元にシーンリソースを作る
    protected SceneResources PrepareSceneResourcesFromTitle()
    {
        // Only a stage entered from the title gets resources here, and they hold only the menu
        // BGM; any other previous stage yields null.
        if (StageManager.stageManager.previousStageName == "title")
        {
            var result = SceneResources.Create(settings.systemResources);
            result.GetCreateResourceHolderWithKey("menu_bgm", ResourceType.BGM); 
            return result; 
        }

        return null;
    }

    //====================================================================
    // ゲームシステム

    // シーン遷移
    public virtual bool SetGameSystemEvent(string name, params string[] values)
    {
        // Returns true when name is one of the handled events and false for any other name.
        // PushScene and ChangeScene read values[0], so they need at least one value.
        bool    result = true;

        switch (name)
        {
            case "PushScene":
                StageManager.stageManager.PushStage(values[0]);
                break;

            case "ChangeScene":
                DoChangeStage(values[0]);
                break;

            case "PopScene":
                var prvStageName    = StageManager.stageManager.previousStageName;
                // The first value, when given, names the stage to return to; otherwise the target
                // is the previous stage.
                _eventTarget        = VELVEREN.System.ArrayTool.GetAt(values, 0);
                if (_eventTarget == null)
                {
                    _eventTarget    = prvStageName;
                }

                // 確認が必要かどうかな
                if (string.Equals(prvStageName, "ADV") && !string.Equals(_eventTarget, prvStageName))
                {
                    // For example, a previous stage of ADV with a target of title goes through
                    // confirmation. A previous stage of ADV with no value targets ADV itself and
                    // pops directly, as does any pop whose previous stage is not ADV.
                    CheckConfirmPopStage();
                }
                else
                {
                    DoPopStage();
                }
                break;

            // 終了
            case "ExitGame":
                var ad  = Adventure.adventure;
                if (ad != null)
                {
                    ad.StartQuitApplication();
                }
                break;

            default:
                result  = false;
                break;
        }

        return result;
    }

    public virtual void RegisterEventComponent(GameEventComponent cpnt)
    {

    }

    /// <summary>
    /// True only for a pop to title while an Adventure exists and reports that an autosave is
    /// needed; every other target gives false.
    /// </summary>
    protected bool isAutosaveNeeded     { get { return (_eventTarget != "title") ? false : ((Adventure.adventure != null) ? Adventure.adventure.isAutoSaveNeeded : false); } }

    private void CheckConfirmPopStage()
    {
        bool    isConfirmNeeded;
        // Only a return to title can ask for confirmation, and only while the isApproveReturnTitle
        // preference is on.
        switch (_eventTarget)
        {
            case "title":
                isConfirmNeeded = settings.gamePreferences.isApproveReturnTitle;
                break;

            default:
                isConfirmNeeded = false;
                break;
        }
        
        if (isConfirmNeeded)
        {
            var strs    = Settings.settings.systemLocalizedStrings;

            var alert   = ADV.Controller.AlertTool.CreateReturnAlertController(transform, null, _eventTarget, true);
            alert.buttonPushed = (AlertController ctrl, int index) =>
                {
                    // Button index 0 leaves without popping the stage.
                    if (index == 0)
                    {
                        return  false;
                    }

                    // A checked first toggle turns the title confirmation preference off, so later
                    // returns to title pop without asking.
                    if (alert.ToggleValueAtIndex(0))
                    {
                        switch (_eventTarget)
                        {
                            case "title":
                                settings.gamePreferences.isApproveReturnTitle  = false;
                                break;
                        }
                    }

                    DoPopStage();

                    return  false;
                };

            alert.StartOpen();
        }
        else
        {
            DoPopStage();
        }
    }

    protected virtual void DoChangeStage(string stageName)
    {
        StageManager.stageManager.ChangeStage(stageName);
    }

    protected virtual void DoPopStage()
    {
        StageManager stgMgr = StageManager.stageManager;

        // The autosave runs before PopStage is asked to leave for _eventTarget.
        if (isAutosaveNeeded)
        {
            ADV.Adventure.adventure.ExecuteAutoSave();
        }

        stgMgr.PopStage(_eventTarget);
    }

    //====================================================================
    // ショートカット

    private void InitShortcuts()
    {
        if (ADV.Adventure.adventure == null)
        {
            return;
        }

        _shortcutKeyCodes   = CreateShortcutKeycodeArray();
    }

    protected virtual KeyCode[] CreateShortcutKeycodeArray()
    {
        return null;
    }

    private void ControlShortcut()
    {
        if (_shortcutKeyCodes == null)
        {
            return;
        }

        var ad      = Adventure.adventure;

        // No shortcut fires while an alert is open. When an Adventure exists, none fires either
        // while its overlay is shown or while the main stage is transitioning.
        if (AlertController.isActive)
        {
            return;
        }

        var mstStg  = (ad != null) ? ad.mainStageController : null;
        if (ad != null)
        {
            if (ad.overlay.gameObject.activeSelf || mstStg.isTransitioning)
            {
                return;
            }
        }

        KeyCode kc  = KeyCode.None;
        int ix, max = _shortcutKeyCodes.Length;
        // Keys are checked in array order and the first one released this frame wins, so at most
        // one shortcut runs per frame; ix reaching max means no key was released.
        for (ix=0; ix<max; ++ix)
        {
            kc  = _shortcutKeyCodes[ix];

            if (Input.GetKeyUp(kc))
            {
                break;
            }
        }

        if (ix >= max)
        {
            return;
        }

        kc  = _shortcutKeyCodes[ix];

        ExecuteShortcut(kc);
    }

    protected virtual void ExecuteShortcut(KeyCode keyCode)
    {
    }

    public virtual IPreferences GetPreferencesForKey(string key)
    {
        // Only the Main key is served; any other key logs an error and returns null.
        if (key == "Main")
        {
            return  _settings.gamePreferences;
        }
        else
        {
            Debug.LogErrorFormat("Main以外のPreferences({0})のアクセス", key);
        }

        return  null;
    }

    // Tooltip
    public void TellTooltipEvent(bool enter, string key, GameObject obj)
    {
        if (_tooltipController != null)
        {
            _tooltipController.TellTooltipEvent(enter, key, obj);
        }
    }

    //====================================================================
    // ユーティリティ

    public static ExternalStage SearchExternalStageForTop(Transform trs)
    {
        // Starts at trs itself and walks up through the parents, returning the nearest
        // ExternalStage, or null once the root is passed.
        for (; trs != null; trs = trs.parent)
        {
            var stage = trs.GetComponent<ExternalStage>();
            if (stage != null)
            {
                return stage;
            }
        }

        return null;
    }

    public override void OnClick(int pointerId)
    {
        // Only pointer id -2 is handled. It raises the same PopScene event used for going back,
        // with a null values array.
        if (pointerId == -2)
        {
            SetGameSystemEvent("PopScene", null);
        }
    }
}

} // namespace ADV.Stage
