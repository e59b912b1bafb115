/*
 * Base class for history rows. It holds the row's text and data, forwards clicks to its
 * HistoryController, and lets subclasses refresh themselves when new data arrives. Setup must run
 * first, since it stores the controller and applies the text display settings to the row's Text.
 * Assigning data then calls DataSetted, which subclasses extend. Heights are read from the rect
 * and written through sizeDelta.
 */
using UnityEngine;
using UnityEngine.UI;
using ADV.Controller;
using ADV.Data;

namespace ADV.View
{
//
// ヒストリーのセル
//
[System.Serializable]
public abstract class HistoryCell : MonoBehaviour
{
    //
    // 入力値
    //

    // テキスト
    [SerializeField] Text _text;

    //
    // メンバ変数
    //

    // コントローラ
    HistoryController _ctrl;

    // データ
    HistoryItemData _data;

    //
    // プロパティ
    //

    // セルの種類
    public enum CellType : byte
    {
        Text, Talk
    }

    // セルタイプ
    public abstract CellType cellType {
        get;
    }

    // コントローラ
    public HistoryController controller
    {
        get { return _ctrl; }
    }

    // UI表示
    public bool isHidden
    {
        get { return !this.gameObject.activeSelf; }
        set { this.gameObject.SetActive(!value); }
    }

    // テキスト
    public Text text
    {
        get { return _text; }
    }

    // データ
    public HistoryItemData data
    {
        get { return _data; }

        set {
            if (value == _data) {
                return;
            }
            _data = value;
            // Assigning the same instance again skips the refresh.
            this.DataSetted();
        }
    }

    //
    // イベント - 派生クラス用
    //

    // データがセットされた
    protected virtual void DataSetted()
    {
        // HistoryTalkCell calls this version first and then fills in its own fields.
        _text.text = _data.text;
    }

    //
    // 値
    //

    // セルの高さ
    public float height
    {
        get { return GetHeight(this); }
        set { SetHeight(this, value); }
    }

    // テキストの高さ
    public float textHeight
    {
        get { return GetHeight(_text); }
        set { SetHeight(_text, value); }
    }

    //
    // 初期化
    //


    // セットアップ
    public void Setup(HistoryController ctrl, AttributedTextInfo tempTextInfo)
    {
        _ctrl = ctrl;

        // テキスト設定を反映させる
        tempTextInfo.text = _text;
        // The caller's info object is given this cell's Text before the settings are applied, and
        // it still points at this cell afterwards.
        GamePreferencesTool.ReflectText(tempTextInfo);
    }

    //
    // プロパティ
    //

    // オブジェクトサイズ取得
    float GetHeight(Component cpnt)
    {
        // The component must sit on a RectTransform; otherwise the cast throws.
        return ((RectTransform)cpnt.transform).rect.height;
    }

    // オブジェクトサイズ設定
    void SetHeight(Component cpnt, float height)
    {
        // 高さを調整
        RectTransform rt = (RectTransform)cpnt.transform;
        Vector2 v = rt.sizeDelta;
        // Only the height part of sizeDelta changes. With stretching anchors, sizeDelta is
        // relative to the parent, so the rect height may then differ from the value set.
        v.y = height;
        rt.sizeDelta = v;
    }

    //
    // ユーザイベント
    //

    // クリックされた
    public void OnClick()
    {
        // Clicks before Setup are ignored.
        if (_ctrl != null) {
            _ctrl.CellPushed(this);
        }
    }
}

}
