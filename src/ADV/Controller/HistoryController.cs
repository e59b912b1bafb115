/*
 * Keeps the backlog of shown lines and serves it to a ListViewController with variable row
 * heights. Lines arrive one at a time through AddHistoryItemData. When the backlog is short,
 * AddPreviousHistory rebuilds older lines from earlier scene scripts and inserts them at the
 * front. Setup turns each new item's text into wrapped lines and a row height. The list view then
 * pulls counts, heights and cells through the data-source methods, which reuse pooled talk and
 * text cells cloned from the seeds. Pressing a row jumps play to that line, and its voice button
 * loads and plays the line's voice, keeping one voice holder at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using VELVEREN.Controller;
using VELVEREN.Display;
using VELVEREN.System.Collections.Generic;
using ADV.Data;
using ADV.Resource;
using ADV.Script;
using ADV.View;

namespace ADV.Controller {
  [System.Serializable()]
  public class HistoryController : UnityEngine.MonoBehaviour, ListViewControllerDelegate, ListViewControllerDataSource, VELVEREN.Display.IHidden {
    [UnityEngine.SerializeField()]
    UnityEngine.UI.Text _tempText;
    [UnityEngine.SerializeField()]
    UnityEngine.UI.ScrollRect _scrollRect;
    [UnityEngine.SerializeField()]
    UnityEngine.UI.Button _returnButton;
    [UnityEngine.SerializeField()]
    ADV.View.HistoryTalkCell _talkCellSeed;
    [UnityEngine.SerializeField()]
    ADV.View.HistoryTextCell _textCellSeed;

    FrontOverlayController _ovlyCtrl = null;
    UnityEngine.CanvasGroup _canvasGroup = null;
    VELVEREN.Controller.ListViewController _ctrl = null;

    JPNTextHypenatorInfo _hypenatorInfo = null;
    List<ADV.View.HistoryCell> _talkCellBuf = null;
    List<ADV.View.HistoryCell> _textCellBuf = null;
    /// <summary>
    /// Ordered oldest first: new lines are appended at the end, and rebuilt older lines are
    /// inserted at index 0.
    /// </summary>
    List<HistoryItemData> _dataList = null;
    int _maxHistoryCount;
    CellInfo _talkCellInfo;
    CellInfo _textCellInfo;
    /// <summary>
    /// Created on the first voice request and then kept; _voiceRsrcHldr is the one voice holder
    /// loaded from it, or null.
    /// </summary>
    ADV.Resource.SceneResources _rsrcs = null;
    ADV.Resource.ResourceHolder _voiceRsrcHldr = null;
    float _voiceVolume = 1.0f;
    AttributedTextInfo _tempAttrTextInfo = null;

    const int MIN_HISTORY_COUNT = 100;
    const int MAX_HISTORY_COUNT = 2000;
    /// <summary>
    /// Slack that AddHistoryItemData allows above the cap, so during play the list holds at most
    /// maxHistoryCount + 10 items.
    /// </summary>
    const int HISTORY_PLAY_COUNT = 10;

    /// <summary>
    /// Must run before anything else, since it builds the list controller and the pools and
    /// measures both seeds. The count is clamped into 100..2000 with an error log, so 50 becomes
    /// 100 and 5000 becomes 2000.
    /// </summary>
    public void Init(FrontOverlayController ovlyCtrl, int maxHistoryCount) {
      _ovlyCtrl = ovlyCtrl;
      _canvasGroup = GetComponent<UnityEngine.CanvasGroup>();

      _ctrl = new VELVEREN.Controller.ListViewController();
      _ctrl.scrollRect = _scrollRect;
      _ctrl.listViewControllerDelegate = this;
      _ctrl.listViewControllerDataSource = this;
      _ctrl.isCustomCellHeightEnabled = true;

      _talkCellBuf = new List<HistoryCell>();
      _textCellBuf = new List<HistoryCell>();

      _hypenatorInfo = new JPNTextHypenatorInfo();
      if (_tempText != null)
        _hypenatorInfo.text = _tempText;
      _hypenatorInfo.Setup(MIN_HISTORY_COUNT);
      if (maxHistoryCount < MIN_HISTORY_COUNT) {
        maxHistoryCount = MIN_HISTORY_COUNT;
        UnityEngine.Debug.LogError("maxHistoryCountが小さすぎる");
      } else if (maxHistoryCount > MAX_HISTORY_COUNT) {
        maxHistoryCount = MAX_HISTORY_COUNT;
        UnityEngine.Debug.LogError("maxHistoryCountが大きすぎる");
      }
      _maxHistoryCount = maxHistoryCount;
      _dataList = new List<HistoryItemData>(_maxHistoryCount + HISTORY_PLAY_COUNT);
      _talkCellInfo = new CellInfo(_talkCellSeed);
      _textCellInfo = new CellInfo(_textCellSeed);
      _tempAttrTextInfo = new AttributedTextInfo();
    }

    public int maxHistoryCount {
      get {return _maxHistoryCount;}
    }
    public float alpha {
      get {return _canvasGroup.alpha;}
      set {_canvasGroup.alpha = value;}
    }
    #region IHidden
    public bool isHidden {
      get {return !gameObject.activeSelf;}
      set {gameObject.SetActive(!value);}
    }
    #endregion //IHidden
    public bool isEnabled {
      get {return _canvasGroup.blocksRaycasts;}
      set {_canvasGroup.blocksRaycasts = value;}
    }
    public void ReturnButtonPushed() {
      _ovlyCtrl.StartFinishHistory(() => {
        ReleaseVoiceResourceHolder(_voiceRsrcHldr);
        _voiceRsrcHldr = null;
        });
    }
    /// <summary>
    /// Visible items are cleared before the adventure jumps to the pressed line's scene and text;
    /// history then closes exactly as through the return button.
    /// </summary>
    public void CellPushed(ADV.View.HistoryCell cell) {
      _ctrl.ClearItems();

      HistoryItemData data = cell.data;
      Adventure adv = Adventure.adventure;
      adv.StartQuickJump(data.sceneKey, data.textKey, data.text);
      ReturnButtonPushed();
    }
    /// <summary>
    /// Lines without a voice id do nothing, and the voice already loaded is replayed without
    /// reloading. Otherwise playback stops and a holder is requested for the lowercased scene key
    /// and the voice id. Only after that is the previous holder released. LoadVoiceResource plays
    /// the voice once loading ends, behind the loading indicator.
    /// </summary>
    public void CellVoiceButtonPushed(ADV.View.HistoryCell cell) {
      HistoryItemData data = cell.data;
      string voiceId = data.voiceId;
      if (voiceId == null) {
        return;
      }/*if*/
      if (_voiceRsrcHldr != null && _voiceRsrcHldr.key == voiceId) {
        PlayVoice();
        return;
      }/*if*/
      Adventure adv = Adventure.adventure;
      adv.StopVoice();
      if (_rsrcs == null) {
        _rsrcs = ADV.Resource.SceneResources.Create(Settings.settings.systemResources);
      }/*if*/
      string voiceCh = data.sceneKey.ToLower();
      ResourceHolder bkupHldr = _voiceRsrcHldr;
      _voiceRsrcHldr = _rsrcs.GetCreateVoiceResourceHolder(voiceCh, voiceId);
      _voiceVolume = adv.VolumeTextColorGetterWithCharacterID(data.chrId).voiceVolume;
      ReleaseVoiceResourceHolder(bkupHldr);
      _ovlyCtrl.StartLoading("wait");
      StartCoroutine(LoadVoiceResource(data));
    }
    /// <summary>
    /// Only called with holders taken from _rsrcs, so _rsrcs is set whenever hldr is non-null.
    /// </summary>
    void ReleaseVoiceResourceHolder(ResourceHolder hldr) {
      if (hldr != null) {
        _rsrcs.ReleaseResource(hldr.key, true);
        _rsrcs.systemResources.ReleaseUnusedResources();
      }/*if*/
    }
    /// <summary>
    /// Waits on _rsrcs as a whole, so any load in flight on it delays playback.
    /// </summary>
    IEnumerator LoadVoiceResource(HistoryItemData data) {
      while (_rsrcs.isLoading) {
        yield return null;
      }/*while*/
      _ovlyCtrl.StopLoading();
      PlayVoice();
      yield break;
    }
    void PlayVoice() {
      Adventure adv = Adventure.adventure;
      adv.PlayOtherVoice(_voiceRsrcHldr, _voiceVolume);
    }
    /// <summary>
    /// The text is resolved through Settings and wrapped into lines. These are joined with '\n' so
    /// Setup can count lines by newlines, and no lines gives an empty string.
    /// </summary>
    string CreateHistoryText(string textKey, Script.Script.TextType textType) {
      Settings settings = Settings.settings;
      List<string> lst = settings.jpnTextHypenator.ConvertText(_hypenatorInfo, settings.TextWithKey(textKey, textType), settings.hypenationKickout, settings.ReturnToSpaceWithTextType(textType));
      switch (lst.Count) {
      case 0:
        return "";
      case 1:
        return lst[0];
      default:
        return string.Join("\n", lst);
      }
    }
    public void ClearData() {
      _dataList.Clear();
    }
    /// <summary>
    /// Removes the oldest items down to maxCount; at exactly maxCount nothing is removed, but the
    /// view is still refreshed. For example, 120 items with maxCount 109 drops the first 11.
    /// </summary>
    void AdjustDataList(int maxCount) {
      int currCount = _dataList.Count;
      if (currCount < maxCount)
        return;
      int delCount = currCount - maxCount;
      _dataList.RemoveRange(0, delCount);
      ScrollPositionChanged();
    }
    public void AddHistoryItemData(HistoryItemData data) {
      if (data == null)
        return;
      AdjustDataList(_maxHistoryCount + HISTORY_PLAY_COUNT - 1);
      _dataList.Add(data);
    }
    /// <summary>
    /// Only fills a backlog that is below the cap, then cuts the oldest items back to it. For
    /// example, 80 items plus 50 inserted gives 130, and the first 30 are dropped.
    /// </summary>
    public void InsertHistoryItemDataTop(List<HistoryItemData> list) {
      if (list == null)
        return;
      int currCount = _dataList.Count;
      if (currCount >= _maxHistoryCount)
        return;
      _dataList.InsertRange(0, list);
      currCount = _dataList.Count;
      if (currCount >= _maxHistoryCount) {
        _dataList.RemoveRange(0, currCount - _maxHistoryCount);
      }/*if*/
    }
    public bool isHistoryItemCountReachMax {
      get {
        return _dataList.Count >= _maxHistoryCount;
      }
    }

    private void SetViewHidden(UnityEngine.Component cpnt, bool hidden) {
      if (cpnt == null)
        return;
      cpnt.gameObject.SetActive(!hidden);
    }
    public void StartSetup() {
      SetViewHidden(_scrollRect, true);
      SetViewHidden(_returnButton, true);
    }
    /// <summary>
    /// Items already flagged isCellHeightEnabled are skipped. The coroutine yields one frame every
    /// progressCount processed items: with 3 it yields after the 3rd, 6th and so on, and with 1 or
    /// less it yields after every item.
    /// </summary>
    public IEnumerator Setup(int progressCount) {
      if (!isHistoryItemCountReachMax) {
        yield return AddPreviousHistory();
      }/*if*/
      string text;
      Settings settings = Settings.settings;
      float extraTextHeight = 0.0f;
      int count = progressCount;
      CellInfo cellInfo;
      foreach (HistoryItemData data in _dataList) {
        if (data.isCellHeightEnabled)
          continue;
        // data.text is passed as the text key and replaced by the wrapped display text.
        data.text = CreateHistoryText(data.text, data.textType);
        int lineCount = 1;
        text = data.text;
        int cnt = text.Length;
        for (int i = 0;i < cnt;i ++) {
          if (text[i] == '\n') {
            lineCount ++;
          }/*if*/
        }/*for*/
        cnt = count - 1;
        count = cnt;
        if (cnt <= 0) {
          count = progressCount;
          yield return null;
        }/*if*/
        // Must agree with PrepareListItemAt, where Mono with a voice uses the talk layout, so the
        // height computed here fits the cell built later.
        switch (data.textType) {
        case Script.Script.TextType.Text:
          cellInfo = _textCellInfo;
          break;
        case Script.Script.TextType.Mono:
          cellInfo = data.voiceId != null ? _talkCellInfo : _textCellInfo;
          break;
        case Script.Script.TextType.Talk:
          cellInfo = _talkCellInfo;
          break;
        default:
          UnityEngine.Debug.LogError("処理が未実装");
          cellInfo = _textCellInfo;
          break;
        }/*switch*/
        // The row height is the seed height plus one textHeight per extra line: seed height 80,
        // textHeight 30 and 3 lines give 80 + 90 - 30 = 140.
        extraTextHeight = lineCount * cellInfo.textHeight;
        data.cellHeight = cellInfo.height + extraTextHeight - cellInfo.textHeight;
      }/*foreach*/
      _ctrl.ClearItems();
      Adventure adv = Adventure.adventure;
      adv.StopVoice();
    }
    /// <summary>
    /// Walks the save data's scene keys backward, starting from the scene before the oldest item's
    /// scene. It starts from the last key instead when the list is empty or that scene is unknown;
    /// with keys A, B, C and the oldest item from C, it starts at B. Each scene's lines go in
    /// front, and the walk ends at the cap or at a script that cannot be loaded.
    /// </summary>
    IEnumerator AddPreviousHistory() {
      Adventure adv = Adventure.adventure;
      SaveData saveData = adv.currentSaveData;
      int sceneKeyIndex;
      if (_dataList.GetCount() > 0) {
        sceneKeyIndex = saveData.IndexSceneKeyOf(_dataList[0].sceneKey);
        if (sceneKeyIndex >= 0) {
          sceneKeyIndex --;
        } else {
          sceneKeyIndex = saveData.sceneKeyCount - 1;
        }/*if*/
      } else {
        sceneKeyIndex = saveData.sceneKeyCount - 1;
      }/*if*/
      ADV.Resource.SceneResources rsrcs = ADV.Resource.SceneResources.Create(Settings.settings.systemResources);
      while (sceneKeyIndex >= 0) {
        string sceneKey = saveData.SceneKeyAt(sceneKeyIndex);
        rsrcs.GetCreateResourceHolderWithKey(sceneKey, ADV.Resource.ResourceType.Script);
        while (rsrcs.isLoading) {
          yield return null;
        }/*while*/
        UnityEngine.TextAsset scriptAsset = rsrcs.TextAssetWithKey(sceneKey);
        if (scriptAsset == null) {
          UnityEngine.Debug.LogErrorFormat("スクリプト {0} が得られない", sceneKey);
          break;
        }/*if*/
        string scriptText = scriptAsset.text;
        rsrcs.ReleaseAllResourceHolders(true);
        string targetLabel = null;
        CSVScript script = CSVScript.CreateWithCSVContent(scriptText, adv.resourceGetter, adv.characterAnimationManager, adv.stageAnimationManager, CSVScript.CreatingCommand.OnlyText);
        int cmdCount = script.commandCount;
        var lst = new List<HistoryItemData>(cmdCount);
        for (int i = 0;i < cmdCount;i ++) {
          CSVScriptCommand cmd = script.CommandAt(i);
          switch (cmd.commandID) {
          case CSVScript.CommandID.Label:
            continue;
          // Setting i to index - 1 lets the loop's increment land on the label; an unknown label
          // sets i past the end, which ends this scene.
          case CSVScript.CommandID.GoTo: {
            int index = script.IndexWithIndexLabel(cmd.dataLabel);
            if (index >= 0) {
              i = index - 1;
              continue;
            } else {
              i = cmdCount;
            }/*if*/
            continue;
          }
          case CSVScript.CommandID.Name:
            targetLabel = cmd.targetLabel;
            continue;
          // Picks the branch from the saved variable named by targetLabel, parsed as an int label
          // index. A missing label or any exception ends this scene's scan.
          case CSVScript.CommandID.Switch: {
            try {
              int index = script.IndexWithIndexLabel(cmd.DataLabelAt(int.Parse(saveData.VariableWithKey(cmd.targetLabel))));
              if (index >= 0) {
                i = index - 1;
                continue;
              }/*if*/
              i = cmdCount;
            } catch (System.Exception) {
              i = cmdCount;
            }/*try*/
            continue;
          }
          case CSVScript.CommandID.Mono:
          case CSVScript.CommandID.Talk:
          case CSVScript.CommandID.Text:
            break;
          default:
            continue;
          }/*switch*/
          CSVScriptCommandTextBase txtCmd = cmd.textBaseCommand;
          lst.Add(HistoryItemData.Create(sceneKey, cmd.indexLabel, targetLabel, txtCmd.textType, cmd.text, cmd.resourceLabel));
        }/*for*/
        InsertHistoryItemDataTop(lst);
        if (isHistoryItemCountReachMax)
          yield break;
        sceneKeyIndex --;
      }/*while*/
      yield break;
    }
    public void StartDisplay() {
      _ctrl.ClearItems();
      _ctrl.MoveLast();
      SetViewHidden(_scrollRect, false);
      SetViewHidden(_returnButton, false);
    }
    public void ScrollPositionChanged() {
      _ctrl.ScrollPositionChanged();
    }
    #region ListViewControllerDataSource
    public float ListItemHeightAt(int index) {
      return _dataList[index].cellHeight;
    }
    public int listItemCount {
      get {return _dataList.Count;}
    }
    /// <summary>
    /// Uses the same layout rule as Setup, taking the last pooled cell or cloning the seed and
    /// running its Setup once. textHeight reverses Setup's formula, for example 140 - 80 + 30 = 90,
    /// which is three lines of 30.
    /// </summary>
    public UnityEngine.GameObject PrepareListItemAt(int index) {
      HistoryItemData data = _dataList[index];
      List<ADV.View.HistoryCell> cellBuf;
      CellInfo cellInfo;
      ADV.View.HistoryCell cellSeed;
      bool isText;
      switch (data.textType) {
      case Script.Script.TextType.Mono:
        isText = data.voiceId == null;
        break;
      case Script.Script.TextType.Text:
        isText = true;
        break;
      case Script.Script.TextType.Talk:
        isText = false;
        break;
      default:
        UnityEngine.Debug.LogError("処理が未実装");
        isText = true;
        break;
      }/*switch*/
      if (isText) {
        cellBuf = _textCellBuf;
        cellInfo = _textCellInfo;
        cellSeed = _textCellSeed;
      } else {
        cellBuf = _talkCellBuf;
        cellInfo = _talkCellInfo;
        cellSeed = _talkCellSeed;
      }/*if*/
      int cnt = cellBuf.Count;
      if (cnt != 0) {
        cellSeed = ListTool.RemoveAt(cellBuf, cnt - 1);
      } else {
        cellSeed = UnityEngine.Object.Instantiate(cellSeed.gameObject).GetComponent<ADV.View.HistoryCell>();
	cellSeed.Setup(this, _tempAttrTextInfo);
      }/*if*/
      cellSeed.data = data;
      cellSeed.height = data.cellHeight;
      cellSeed.textHeight = data.cellHeight - cellInfo.height + cellInfo.textHeight;
      cellSeed.isHidden = false;
      cellSeed.gameObject.name = index.ToString();
      return cellSeed.gameObject;
    }
    /// <summary>
    /// Pools the cell according to its own cellType and hides it; cells of any other type are
    /// destroyed.
    /// </summary>
    public void ReleaseListItemAt(int index, UnityEngine.GameObject cellObj) {
      List<ADV.View.HistoryCell> cellBuf;
      var cell = cellObj.GetComponent<ADV.View.HistoryCell>();
      switch (cell.cellType) {
      case ADV.View.HistoryCell.CellType.Text:
        cellBuf = _textCellBuf;
        break;
      case ADV.View.HistoryCell.CellType.Talk:
        cellBuf = _talkCellBuf;
        break;
      default:
        UnityEngine.Object.Destroy(cellObj);
        return;
      }/*switch*/
      cell.isHidden = true;
      cellBuf.Add(cell);
    }
    #endregion //ListViewControllerDataSource

    /*==============================================*/
    private struct CellInfo {
      public float height;
      public float textHeight;

      /// <summary>
      /// height is the seed's RectTransform height, and textHeight is what Setup counts as one
      /// line.
      /// </summary>
      public CellInfo(View.HistoryCell cell) {
        height = ((UnityEngine.RectTransform)cell.transform).sizeDelta.y;
        textHeight = cell.textHeight;
      }/*constructor*/
    }
  }/*class HistoryController*/
}/*namespace*/
