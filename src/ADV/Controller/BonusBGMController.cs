/*
 * Lists every entry of the BGM info list in a recycled scrolling list and plays the chosen one. An
 * entry plays either as audio on this object's AudioSource or as a movie in the bonus stage
 * overlay. Init builds one BGMData per entry from the info list and localized titles, connects a
 * ListViewController with this object as data source, and clears the scroll content. PushCell
 * stops the adventure's music and any local playback before starting the new entry.
 * ViewDidDisappear stops local playback, restarts the menu music and releases loaded resources.
 * Cells are pooled between ReleaseListItemAt and PrepareListItemAt instead of being destroyed.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;

using VELVEREN.System;
using VELVEREN.System.Collections.Generic;
using VELVEREN.UnityEngine;
using VELVEREN.Controller;
using ADV.Data;
using ADV.View;
using ADV.Stage;
using ADV.Resource;


namespace ADV.Controller {

  //==============================
  // BonusBGMController

  // おまけのBGMや動画を再生するコンポーネント

  [Serializable]
  public class BonusBGMController : MonoBehaviour, ListViewControllerDataSource {

    //============================================================
    // フィールド

    // コンポーネント

    [SerializeField]
    Sprite _movieIconSprite;

    [SerializeField]
    Sprite _bgmIconSprite;

    [SerializeField]
    ScrollRect _scrollRect;

    [SerializeField]
    Slider _volumeSlider;

    [SerializeField]
    AudioSource _audioSource;

    [SerializeField]
    BonusBGMCell _cellSeed;

    /// <summary>
    /// These are exposed through the toggled-cell properties. The untoggled sprite and state are
    /// copied from the seed cell in Init.
    /// </summary>
    [SerializeField]
    Sprite _toggledCellNormalSprite;

    [SerializeField]
    SpriteState _toggledCellSpriteState;

    Sprite _cellNormalSprite;

    SpriteState _cellSpriteState;

    /// <summary>
    /// Holds one entry per BGM info list item, in the same order, indexed by list row.
    /// </summary>
    BGMData[] _dataArray;

    BonusStage _stage;

    SceneResources _rsrcs;

    ResourceHolder _hldr;

    BGMInfoList _bgmInfoList;

    ListViewController _ctrl;

    /// <summary>
    /// Holds hidden cells returned by ReleaseListItemAt; PrepareListItemAt reuses them last in,
    /// first out.
    /// </summary>
    List<BonusBGMCell> _cellBuf;

    // 現在再生中のインデックス、再生中でなかったら-1
    
    int _playingBGMIndex = -1;

    // ボリューム

    static float _volume = 0.5f;

    //============================================================
    // パブリックメソッド

    public Sprite cellNormalSprite { get { return _cellNormalSprite; } }

    public SpriteState cellSpriteState { get { return _cellSpriteState; } }

    public Sprite toggledCellNormalSprite { get { return _toggledCellNormalSprite; } }

    public SpriteState toggledCellSpriteState { get { return _toggledCellSpriteState; } }

    // セットアップ、一度きり
    
    public void Init() {
      // A non-null list controller marks setup as done. The early returns below leave it null, so
      // a later call can retry.
      if (_ctrl != null)
        return;

      _cellNormalSprite = _cellSeed.normalSprite;
      _cellSpriteState = _cellSeed.normalSpriteState;
      
      // _volume is static, so the slider reopens at the last value set by any instance; the
      // initial 0.5 shows as 50.
      _volumeSlider.value = _volume * 100.0f;
      VolumeSliderValueChanged();

      if (_stage == null) {
        // Finds the enclosing external stage; the cast expects it to be a BonusStage.
        var stage = ExternalStage.SearchExternalStageForTop(transform);
        if (stage == null)
          return;

        _stage = (BonusStage)stage;
      }

      var settings = Settings.settings;

      _bgmInfoList = settings.anyInfos.bgmInfoList;
      if (_bgmInfoList == null)
        return;

      var cnt = _bgmInfoList.count;
      _dataArray = new BGMData[cnt];
      for (int i = 0; i < cnt; i++) {
        var key = _bgmInfoList.TitleIdAt(i);
        _dataArray[i] =
          BGMData.Create(key,
                         settings.systemLocalizedStrings.StringWithKey(key + "Title"),
                         settings.ResourceTypeWithKey(key) == ResourceType.BGM,
                         _bgmInfoList.IsListenedAt(i));
      }

      _ctrl = new ListViewController();
      _ctrl.scrollRect = _scrollRect;
      _ctrl.listViewControllerDataSource = this;
      // Every row takes the seed cell's height.
      _ctrl.cellHeight = _cellSeed.GetComponent<RectTransform>().sizeDelta.y;
      _cellBuf = new List<BonusBGMCell>();

      var content = _scrollRect.content;
      // Removes existing children from last to first, so the content holds only cells this
      // controller supplies.
      for (var n = content.childCount - 1; n >= 0; n--)
        Destroy(content.GetChild(n).gameObject);

      // Triggers the first layout so the visible rows are prepared at once.
      ScrollPositionChanged();
    }

    // ビュー出現後に呼ぶメソッド
    public void ViewDidAppear() {
    }

    /// <summary>
    /// Clears local playback and the playing index, stops the adventure's BGM when an adventure
    /// exists, and returns that adventure or null.
    /// </summary>
    Adventure StopBGM() {
      _audioSource.Stop();
      _audioSource.clip = null;
      _playingBGMIndex = -1;
      Adventure adventure = Adventure.adventure;
      if (adventure != null)
        adventure.StopBGM();

      return adventure;
    }

    // ビュー消滅後に呼ぶメソッド
    public void ViewDidDisappear() {
      _audioSource.Stop();
      _audioSource.clip = null;
      _playingBGMIndex = -1;
      var adventure = Adventure.adventure;
      // Leaving the screen switches back to "menu_bgm" with a two-second change.
      if (adventure != null)
        adventure.StartBGM("menu_bgm", 2.0f);

      if (_rsrcs != null)
        _rsrcs.ReleaseAllResourceHolders(true);
    }

    public void PushCell(int index) {
      var data = _dataArray[index];
      var cnt = _bgmInfoList.count;
      // Rows for which CellAt gives null are skipped; PrepareListItemAt later restores their
      // toggle from _playingBGMIndex.
      for (int i = 0; i < cnt; i++) {
        var obj = _ctrl.CellAt(i);
        if (obj == null)
          continue;

        var cell = obj.GetComponent<BonusBGMCell>();
        cell.SetToggle(i == index);
      }
      // This cancels any PlayBGM still waiting on a load, so an earlier selection cannot start
      // after this one.
      StopAllCoroutines();
      StopBGM();
      _playingBGMIndex = index;

      if (data.isBGM) {
        StartCoroutine(PlayBGM(data.key));
      }
      else {
        // Movies go to the stage overlay, and VideoFinished returns the overlay to Nil when
        // playback ends.
        BonusOverlayController ctrl = _stage.overlayController;
        ctrl.mode = BonusOverlayController.Mode.Video;
        ctrl.Play(Settings.settings.CreateMoviePath(data.key), VideoFinished);
      }
    }

    IEnumerator PlayBGM(string key) {
      // Releases the previous selection's resource first, so at most one BGM holder is kept here.
      if (_hldr != null) {
        _rsrcs.ReleaseResource(_hldr.key, true);
        _hldr = null;
      }

      if (_rsrcs == null)
        _rsrcs = SceneResources.Create(Settings.settings.systemResources);

      ResourceHolder hldr = _rsrcs.
        GetCreateResourceHolderWithKey(key, ResourceType.BGM);
      _hldr = hldr;
      if (hldr != null) {
        // Waits frame by frame for the load to finish; a null holder leaves the entry silent.
        while (hldr.isLoading)
          yield return null;

        _audioSource.clip = hldr.audioClip;
        _audioSource.Play();
      }
    }

    void VideoFinished(VideoController ctrl, VideoController.State state) {
      _stage.overlayController.mode = BonusOverlayController.Mode.Nil;
    }

    public void VolumeSliderValueChanged() {
      // The slider value is divided by 100, so 30 gives a volume of 0.3. The static field carries
      // it to later instances.
      _volume = _volumeSlider.value / 100.0f;
      _audioSource.volume = _volume;
    }

    public void ScrollPositionChanged() {
      if (_ctrl != null)
        _ctrl.ScrollPositionChanged();
    }

    //============================================================
    // ListViewControllerDataSource

    public int listItemCount { get { return _bgmInfoList.count; } }

    public GameObject PrepareListItemAt(int index) {
      BonusBGMCell cell;
      GameObject obj;
      var bufCnt = _cellBuf.Count;
      if (bufCnt > 0) {
        // Takes the last pooled cell, so nothing new is instantiated while a released cell
        // remains.
        cell = ListTool.RemoveAt(_cellBuf, bufCnt - 1);
        obj = cell.gameObject;
      }
      else {
        obj = Instantiate(_cellSeed.gameObject);
        cell = obj.GetComponent<BonusBGMCell>();
        cell.Init(this);
      }
      
      BGMData data = _dataArray[index];
      cell.Setup(index, data.title, data.isBGM ? _bgmIconSprite : _movieIconSprite,
                 index == _playingBGMIndex);
      // Playability is applied only when an adventure exists; otherwise the flag is not used.
      if (Adventure.adventure != null)
        cell.isEnabled = data.isPlayable;

      cell.isHidden = false;
      return obj;
    }

    public void ReleaseListItemAt(int index, GameObject cellObj) {
      var cell = cellObj.GetComponent<BonusBGMCell>();
      // Hides the cell instead of destroying it, so PrepareListItemAt can reuse it.
      cell.isHidden = true;
      _cellBuf.Add(cell);
    }

    //============================================================
    // 内部クラス

    class BGMData {

      /// <summary>
      /// A per-entry record holding the key, the localized title, whether it is BGM rather than a
      /// movie, and whether it had been listened to when built. Only that listened flag decides
      /// playability.
      /// </summary>
      string _key;

      string _title;

      bool _isBGM;

      bool _playable;

      BGMData(string key, string title, bool isBGM, bool playable) {
        _key = key;
        _title = title;
        _isBGM = isBGM;
        _playable = playable;
      }

      public string key { get { return _key; } }

      public string title { get { return _title; } }

      public bool isBGM { get { return _isBGM; } }

      public bool isPlayable { get { return _playable; } }

      public static BGMData Create(string key, string title,
                                   bool isBGM, bool playable) {
        return new BGMData(key, title, isBGM, playable);
      }

    }  // class BGMData

  }  // class BonusBGMController

}  // namespace ADV.Controller
