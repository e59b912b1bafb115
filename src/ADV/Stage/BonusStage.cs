/*
 * Runs the bonus screen. The screen switches among CG, scene and BGM sheets through a sheet
 * changer, and those sheets share one character button panel and one overlay. Setup runs after the
 * base stage has built the scene resources, from either InitForDebug or InitForGame. It then wires
 * each sheet's controller and reopens the sheet last shown, which is kept in a static index across
 * visits. SheetChanged keeps that index current and pairs the BGM sheet's ViewDidAppear and
 * ViewDidDisappear calls, including at teardown. Sheet controllers fetch icons through GetSprite,
 * which reads atlases registered in CreateSceneResources and caches one lookup helper per atlas
 * key.
 */
namespace ADV.Stage {

using System.Collections;
using System.Collections.Generic;

using VELVEREN;
using VELVEREN.System;
using VELVEREN.UnityEngine.UI;

using UnityEngine;
using UnityEngine.UI;

using ADV.Controller;
using ADV.Util;
using ADV.Data;
using ADV.Resource;

[System.Serializable]
public class BonusStage : ExternalStage
{
    /// <summary>
    /// These are the sheet positions inside _sheetChanger. FinishSetup reads each sheet's
    /// controller at these indices, and SheetChanged and OverlayClicked compare the pushed index
    /// against them.
    /// </summary>
    const int	SHEET_INDEX_CG		= 0;
    const int	SHEET_INDEX_SCENE	= 1;
    const int	SHEET_INDEX_BGM		= 2;

    public enum DisplayStyle
    {
        Bonus,      // おまけ画面「CG　シーン　音楽」
        Video,      // ビデオ画面「オープニング　エンディング」
        Image,      // 画像画面「エンディング」
    }

    /// <summary>
    /// Resource key under which the scene thumbnail icons are registered; GetSprite accepts it as
    /// an atlas key, just like any picture group key.
    /// </summary>
    public const string	RESOURCE_KEY_SCENE_ICONS = "SceneIcons";


    //====================================================================
    [SerializeField] UnityEngine.U2D.SpriteAtlas				_spriteAtlas	    = null;

    [SerializeField] ADV.View.SheetChanger					_sheetChanger		= null;				// ビューの切り替え

    [SerializeField] ADV.Controller.BonusCharacterButtonsController	_charaButtonsCtrl	= null;				// キャラボタンパネル
    [SerializeField] ADV.Controller.BonusOverlayController			_overlayCtrl		= null;				// オーバーレイコントローラ

    private ADV.Controller.BonusCGController					_cgController		= null;				// CG管理
    private ADV.Controller.BonusSceneController				_scnController		= null;				// シーン管理
    private ADV.Controller.BonusBGMController					_bgmController		= null;				// BGM管理

    /// <summary>
    /// Holds one SpritePreparer per atlas key, filled lazily by GetSprite. The dictionary is
    /// created in CreateSceneResources, so GetSprite must not run before that.
    /// </summary>
    private Dictionary<string, SpritePreparer>					_spritePreparerDict	= null;

    /// <summary>
    /// Static, so the last shown sheet outlives this stage and is reopened by the next FinishSetup;
    /// the first visit starts on the CG sheet.
    /// </summary>
    private static int	_sheetIndex	= SHEET_INDEX_CG;


    //====================================================================
    protected override void InitForDebug()
    {
	    base.InitForDebug();

        FinishSetup(true);
    }

    public override IEnumerator InitForGame()
    {
	    yield return  base.InitForGame();

        FinishSetup(false);
    }

    /// <summary>
    /// Shared tail of both start paths; each path calls it only after base initialization has
    /// created the scene resources and _spritePreparerDict.
    /// </summary>
    private void FinishSetup(bool forDebug)
    {
        _charaButtonsCtrl.Init();
        // The panel takes its CG placement only when the remembered sheet is CG, with the second
        // argument false, whereas SheetChanged passes true.
        _charaButtonsCtrl.SetPosition(_sheetIndex == SHEET_INDEX_CG, false, null);

        _sheetChanger.Init();

        _sheetChanger.pushed = SheetChanged;
    
        // Each controller sits on its own sheet object, fetched after _sheetChanger.Init has run.
        _cgController   = _sheetChanger.SheetAt(SHEET_INDEX_CG).GetComponent<BonusCGController>();
        _scnController  = _sheetChanger.SheetAt(SHEET_INDEX_SCENE).GetComponent<BonusSceneController>();
        _bgmController  = _sheetChanger.SheetAt(SHEET_INDEX_BGM).GetComponent<BonusBGMController>();

        _cgController.Init(this);
        _scnController.Init(this);
        _bgmController.Init();
                
        _overlayCtrl.Init(OverlayClicked);

        _sheetChanger.pushed = SheetChanged;
        // _sheetIndex is reset to CG before the remembered button is pushed. When that push
        // reaches SheetChanged through pushed, a restored BGM sheet then counts as a change from
        // CG and gets ViewDidAppear.
        int restoreIndex = _sheetIndex;
        _sheetIndex = SHEET_INDEX_CG;
        _sheetChanger.PushButtonAtIndex(restoreIndex);

        // Awake takes the debug path only when Adventure.adventure is null, so this block runs on
        // the game path. It resets the game, clears the current save data, starts the menu BGM and
        // dismisses staying notifications.
        var ad = Adventure.adventure;
        if (ad != null)
        {
            ad.ResetGame();
            ad.currentSaveData = null;

            ad.StartBGM("menu_bgm", 2.0f);

            var noti = ad.notificationController;
            noti.DisappearAllStayNotification();
        }
    }

    public override IEnumerator DeinitForGame()
    {
        // Leaving while the BGM sheet is shown closes out the ViewDidAppear it got on entry; the
        // other sheets get no teardown call here.
        if (_sheetIndex == SHEET_INDEX_BGM)
        {
            _bgmController.ViewDidDisappear();
        }

        yield return base.DeinitForGame();
    }

    public BonusCharacterButtonsController charaButtonsController { get { return _charaButtonsCtrl; } }
    public BonusOverlayController overlayController { get { return _overlayCtrl; } }

    protected override SceneResources CreateSceneResources()
    {
        // Registers one icon holder per picture group, one for the scene icons and one BGM holder
        // for menu_bgm; GetSprite later reads atlases from these holders.
        var result = SceneResources.Create(settings.systemResources);

        // おまけ画面のキャラアイコン群
        var picInfoPool = settings.anyInfos.pictureInfoPool;
        foreach (var grp in picInfoPool.groupEnumerable)
        {
            result.GetCreateResourceHolderWithKey(grp.icons, ResourceType.Icons); 
        }

        // おまけ画面のシーン画像群
        result.GetCreateResourceHolderWithKey(RESOURCE_KEY_SCENE_ICONS, ResourceType.Icons);

        // 準備後
        _spritePreparerDict = new Dictionary<string, SpritePreparer>(picInfoPool.keyCount + 1);

        // メニュー画面BGM
        result.GetCreateResourceHolderWithKey("menu_bgm", ResourceType.BGM); 

        return result;
    }

    public Sprite GetSprite(string atlasKey, string spriteKey)
    {
        // Empty or null keys return null at once. Otherwise the per-atlas preparer is built on
        // first use and reused for every later sprite from that atlas.
        if (string.IsNullOrEmpty(atlasKey) || string.IsNullOrEmpty(spriteKey))
        {
            return null;
        }

        SpritePreparer pre;
        if (!_spritePreparerDict.TryGetValue(atlasKey, out pre))
        {
            // A missing holder or atlas returns null without caching anything, so a later call
            // with the same key looks it up again.
            var rsrcHold = sceneResources.ResourceHolderWithKey(atlasKey);
            if (rsrcHold == null)
            {
                return null;
            }

            var atlas = rsrcHold.spriteAtlas;
            if (atlas == null)
            {
                return null;
            }

            pre                             = SpritePreparer.Create(atlas);
            _spritePreparerDict[atlasKey]   = pre;
        }
        
        return pre.SpriteForKey(spriteKey);
    }

    private void SheetChanged(ButtonToggleGroup group, int index, Button button)
    {
        // Keeps BGM appear and disappear calls paired. For example, BGM to CG calls
        // ViewDidDisappear and CG to BGM calls ViewDidAppear; pushing BGM again while already on
        // BGM calls neither.
        if (_sheetIndex == SHEET_INDEX_BGM)
        {
            if (_sheetIndex != index)
            {
                _bgmController.ViewDidDisappear();
            }
        }
        else
        {
            if (index == SHEET_INDEX_BGM)
            {
                _bgmController.ViewDidAppear();
            }
        }

        _sheetIndex = index;

        // The panel takes its CG placement on the CG sheet only, and its other placement on the
        // scene and BGM sheets.
        _charaButtonsCtrl.SetPosition(_sheetIndex == SHEET_INDEX_CG, true, null);
    }

    public void OverlayClicked(BonusOverlayController ctrl, bool right)
    {
        // Reads the changer's pushed index rather than _sheetIndex. Only the CG sheet reacts to
        // overlay clicks, and right is passed through unchanged.
        int idx = _sheetChanger.pushedButtonIndex;

        if (idx == SHEET_INDEX_CG)
        {
            _cgController.OverlayClicked(right);
        }
    }

    //====================================================================
    private class SpritePreparer
    {
        /// <summary>
        /// Private, so instances come only from Create, which returns null for a null atlas.
        /// </summary>
        private	SpritePreparer(UnityEngine.U2D.SpriteAtlas atlas)
        {
            _atlas  = atlas;
            _dict   = new Dictionary<string, Sprite>();
        }

        public Sprite SpriteForKey(string spriteKey)
        {
            if (spriteKey == null)
            {
                return null;
            }

            Sprite   result;
            // Only sprites that were found get cached. A key missing from the atlas returns null
            // and is asked of the atlas again on every call.
            if (!_dict.TryGetValue(spriteKey, out result))
            {
                result = _atlas.GetSprite(spriteKey);
                if (result == null)
                {
                    return null;
                }

                _dict[spriteKey] = result;
            }

            return result;
        }

        public static SpritePreparer Create(UnityEngine.U2D.SpriteAtlas atlas)
        {
            if (atlas == null)
            {
                return null;
            }

            return new SpritePreparer(atlas);
        }

        //=====================================
        private UnityEngine.U2D.SpriteAtlas _atlas	= null;
        private Dictionary<string, Sprite>      _dict	= null;
    }
}

} // namespace ADV.Stage
