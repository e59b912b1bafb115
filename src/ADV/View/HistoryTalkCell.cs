/*
 * History row for spoken lines, adding a speaker name and a voice button to the text row.
 */
using UnityEngine;
using UnityEngine.UI;
using ADV.Data;

namespace ADV.View
{

//
// ヒストリーのセル
//
[System.Serializable]
public class HistoryTalkCell : HistoryCell
{
    //
    // 入力値
    //

    // キャラクタ名
    [SerializeField] Text _nameText;

    // 音声ボタン
    [SerializeField] Button _voiceButton;

    //
    // プロパティ
    //

    // セルタイプ
    public override CellType cellType
    {
        get { return CellType.Talk; }
    }

    //
    // イベント - UnityEditor 参照
    //


    // 音声ボタンが押された
    public void VoiceButtonPushed()
    {
        // Presses go to the controller stored by Setup, so Setup must have run.
        controller.CellVoiceButtonPushed(this);
    }

    //
    // イベント
    //


    // データがセットされた
    protected override void DataSetted()
    {
        base.DataSetted();

        Settings settings = Settings.settings;
        HistoryItemData data = this.data;

        // 音声があるときだけ音声ボタンを表示
        _voiceButton.gameObject.SetActive(data.voiceId != null);

        // 名前
        string chrId = data.chrId;
        // The name is looked up through Settings by character id, and lines without one show no
        // name. The voice button above is shown only when the data has a voice id.
        _nameText.text = (chrId != null ? settings.NameWithKey(chrId) : null);
    }

}

}
