/*
 * Shows picture groups from the picture info pool with one selector button per group, a paged grid
 * of icon buttons, and a full-screen viewer in the stage overlay. Init labels the selector buttons
 * and connects the selector, icon and page callbacks. SetupIfNeeded rebuilds the page buttons for
 * the selected group, and the page handler refills the icon grid through SetupPage. Pressing an
 * icon loads the first picture of its list. Each non-right click then advances through that list
 * until the overlay closes and all loaded resources are released. The selected group index is
 * static, so the gallery reopens on the last group chosen.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;

using VELVEREN.System.Collections.Generic;
using VELVEREN.UnityEngine;
using VELVEREN.UnityEngine.UI;
using VELVEREN.Controller;
using ADV.Data;
using ADV.Resource;
using ADV.Stage;


namespace ADV.Controller {

  //==============================
  // BonusCGController

  // おまけのCG再生コンポーネント
  //
  // ・CGボタンの一つ一つがPictureInfoListに対応する

  [Serializable]
  public class BonusCGController : MonoBehaviour {

    //============================================================
    // 定数

    // 1ページに含まれるCGの数

    public static int PAGE_PICTURE_COUNT = 12;

    //============================================================
    // フィールド
    
    // static

    static int _picPoolIndex = 0;
    
    // コンポーネント

    [SerializeField]
    GameObject _iconButtonGroup;

    [SerializeField]
    ButtonToggleGroup _pageButtons;

    BonusStage _stage;

    SceneResources _rsrcs;

    ResourceHolder _rsrcHldr;

    /// <summary>
    /// This defers group setup until SetupIfNeeded runs with a stage present, including from
    /// OnEnable.
    /// </summary>
    bool _setupNeeded;

    PictureInfoPool _picInfoPool;

    /// <summary>
    /// Counts the groups that have both a selector button and a pool entry.
    /// </summary>
    int _maxCount;

    PictureInfoGroup _picInfoGroup;

    /// <summary>
    /// Index of the first list on the current page, always a multiple of PAGE_PICTURE_COUNT.
    /// </summary>
    int _picInfoListStartIndex;

    PictureInfoList _picInfoList;

    /// <summary>
    /// Position within _picInfoList of the picture shown in the overlay.
    /// </summary>
    int _picIndex;

    //============================================================
    // パブリックメソッド

    // セットアップ

    public void Init(BonusStage stage) {
      // Init runs once per instance, and a set stage marks that it already ran.
      if (_stage != null)
        return;

      _stage = stage;

      var settings = Settings.settings;
      _picInfoPool = settings.anyInfos.pictureInfoPool;

      // ------------------------------
      // 一番上のボタン群のコンポーネント

      var buttons = _stage.charaButtonsController.buttons;

      // ボタンとピクチャーグループの最大数
      var buttonCnt = buttons.buttonCount;
      var picCnt = _picInfoPool.keyCount;
      // With 8 buttons and 5 groups this gives 5, so only five buttons get titles and
      // SelectButtonPushed ignores indexes 5 to 7.
      _maxCount = buttonCnt < picCnt ? buttonCnt : picCnt;

      // ボタンのテキストを決める
      var chrDataList = ChrDataList.chrDataList;
      var strs = settings.systemLocalizedStrings;
      for (int i = 0; i < _maxCount; i++) {
        var key = _picInfoPool.KeyAt(i);
        var chrData = chrDataList.ChrDataWithID(key);
        string title;
        // The title comes from character data when the key names a character, otherwise from
        // "cgTitle_" plus the key, and finally from the bare key.
        if (chrData != null)
          title = chrData.name;
        else {
          title = strs.StringWithKey("cgTitle_" + key);
          if (title == null)
            title = key;
        }

        ButtonTool.SetButtonText(buttons.ButtonAtIndex(i), title);
      }

      // Pushes the statically remembered group; the selector handler is attached only after this
      // initial push.
      buttons.PushButtonAtIndex(_picPoolIndex);
      buttons.pushed += SelectButtonPushed;
      
      // ------------------------------
      // アイコンボタン群のコンポーネント

      // アイコンボタンのリスナを登録
      foreach (var ivp in _iconButtonGroup.transform.GetChildComponentIndexValueEnumerable<Button>())
        ivp.value.onClick.AddListener(() => { IconButtonPushed(ivp.index); });

      // ----------

      _pageButtons.SetupForProviding(CreatePageButton, SetupPageButton);
      // Assigning replaces any earlier page handler, unlike the += used for the selector buttons.
      _pageButtons.pushed = PageButtonPushed;

      _setupNeeded = true;
      SetupIfNeeded();
    }

    // ビューが現れる直前にコントローラが呼ぶ
    void SetupIfNeeded() {
      if (!_setupNeeded || _stage == null)
        return;

      _setupNeeded = false;
      _picInfoGroup = _picInfoPool.GroupAt(_picPoolIndex);
      _picInfoListStartIndex = 0;
      // The page count rounds up: 25 lists give (25 + 11) / 12 = 3 pages, and zero lists give zero
      // pages.
      _pageButtons.SetButtonCount((_picInfoGroup.listCount + PAGE_PICTURE_COUNT - 1) /
                                  PAGE_PICTURE_COUNT);
      _pageButtons.PushButtonAtIndex(0);
    }

    Button CreatePageButton(ButtonToggleGroup group, int index) {
      // New page buttons are copies of the first one, so the group must already hold at least one
      // button.
      var button = Instantiate(group.ButtonAtIndex(0).gameObject
                               ).GetComponent<Button>();
      SetupPageButton(group, index, button);
      return button;
    }

    void SetupPageButton(ButtonToggleGroup group, int index, Button button) {
      var text = (index + 1).ToString();
      ButtonTool.SetButtonText(button, text);
      button.gameObject.name = text;
    }

    void PageButtonPushed(ButtonToggleGroup group, int index, Button button) {
      // Rejects indexes outside the current buttons, such as -1.
      if (index < 0 || index >= group.buttonCount)
        return;

      _picInfoListStartIndex = index * PAGE_PICTURE_COUNT;
      SetupPage();
    }

    void SetupPage() {
      var listCnt = _picInfoGroup.listCount;
      bool isAdv = Adventure.adventure != null;
      foreach (var ivp in _iconButtonGroup.transform.GetChildComponentIndexValueEnumerable<Button>()) {
        var button = ivp.value;
        // On the second page (start 12), the fourth icon shows list 15; icons past the group's end
        // are hidden.
        var idx = ivp.index + _picInfoListStartIndex;
        var isActive = idx < listCnt;
        button.gameObject.SetActive(isActive);
        if (isActive) {
          var list = _picInfoGroup.ListAt(idx);
          // An empty list is never interactable, and inside an adventure a list also needs a seen
          // picture in the pool.
          var isInteractable = list.count != 0;
          button.image.sprite = _stage.GetSprite(_picInfoGroup.icons, list.icon);
          if (isInteractable & isAdv)
            isInteractable = list.IsSeenIncluded(_picInfoPool);

          button.interactable = isInteractable;
        }
      }

      // Frees assets that are no longer referenced after the icon sprites change.
      Resources.UnloadUnusedAssets();
    }

    void IconButtonPushed(int index) {
      StartLoading();

      // The icon index counts from the page start, so the start is added to get the list index.
      _picInfoList = _picInfoGroup.ListAt(index + _picInfoListStartIndex);
      _picIndex = 0;
      StartCoroutine(LoadImage());      
    }

    IEnumerator LoadImage() {
      var settings = Settings.settings;
      // リソースが対応するResourceTypeを調査してResourceHolderを作る
      if (_rsrcs == null)
        _rsrcs = SceneResources.Create(settings.systemResources);

      var key = _picInfoList.KeyAt(_picIndex);
      ResourceHolder rsrcHldr =
        _rsrcs.GetCreateResourceHolderWithKey(
          key, (settings.ResourceTypeWithKey(key) == ResourceType.Background) ?
          ResourceType.Background : ResourceType.EventBG);
      // The loading display stays up until the texture has loaded.
      while(rsrcHldr.isLoading)
        yield return null;

      StopLoading();

      BonusOverlayController ctrl = _stage.overlayController;
      ctrl.mode = BonusOverlayController.Mode.Image;
      ctrl.imageTexture = rsrcHldr.texture;
      ctrl.imageColor = Color.white;

      // The previous picture is released only after the new one is displayed, so the old texture
      // stays valid until it is replaced.
      if (_rsrcHldr != null)
        _rsrcs.ReleaseResource(_rsrcHldr.key, true);

      _rsrcHldr = rsrcHldr;
    }

    public void OverlayClicked(bool right) {
      if (!right) {
        // A non-right click moves to the next picture; a click past the last picture, or a right
        // click, closes the viewer.
        if (++_picIndex < _picInfoList.count) {
          StartCoroutine(LoadImage());
          return;
        }
      }

      StopAllCoroutines();
      _stage.overlayController.mode = BonusOverlayController.Mode.Nil;
      _rsrcHldr = null;
      // Clearing _rsrcHldr first keeps a later LoadImage from releasing a key already released
      // here.
      _rsrcs.ReleaseAllResourceHolders(true);
    }

    // ロード表示を開始する

    void StartLoading() {
      Adventure adv = Adventure.adventure;
      if (adv == null)
        return;

      // The loading display exists only in an adventure; elsewhere the load runs with no
      // indicator.
      adv.overlay.StartLoading("wait");
    }

    // ロード表示を終了する

    void StopLoading() {
      Adventure adv = Adventure.adventure;
      if (adv == null)
        return;

      adv.overlay.StopLoading();
    }

    //============================================================
    // 有効化時

    void OnEnable() {
      SetupIfNeeded();
    }

    void SelectButtonPushed(ButtonToggleGroup group, int index, Button button) {
      // Choosing the current group, or a button at or beyond _maxCount, does nothing.
      if (index == _picPoolIndex || index >= _maxCount)
        return;

      _picPoolIndex = index;
      _setupNeeded = true;
      SetupIfNeeded();
    }

  }  // class BonusCGController

}  // namepace ADV.Controller
