/*
 * Remembers which sheet key is shown and saves it under the pageKey JSON key, raising the modified
 * flag only on a real change.
 */
using VELVEREN.Data;

namespace ADV.Data
{
//
// シートチェンジャ情報クラス
//
// どのシートを表示しているのかを管理する
//
public class SheetChangerInfo
{
    //
    // JSON 用 キー
    //
    private const string JSON_KEY_PAGE_KEY = "pageKey";

    //
    // メンバ
    //

    // ユーザ上書きフラグ
    bool _modified;

    // シートキー
    string _sheetKey = "";

    //
    // 初期化
    //

    // コンストラクタ
    public SheetChangerInfo()
    {
    }

    //
    // ユーザ上書き
    //

    // ユーザ上書きフラグ
    public bool isModified
    {
        get { return _modified; }
    }

    // ユーザ上書きフラグをクリア
    public void ClearModified()
    {
        _modified = false;
    }

    //
    // プロパティ
    //

    // 現在ページキー
    public string sheetKey 
    { 
        get {
            return _sheetKey;
        }

        set {
            // Null is stored as the empty string, so the key is never null, and setting null over
            // an empty key is not a change.
            if (value == null) {
                value = "";
            }
            if (value == _sheetKey) {
                return;
            }
            _sheetKey = value;
            _modified = true;
        }
    }

    //
    // JSON
    //

    // 値積み
    public void AddJSON(VELVEREN.Data.JSONBuilder bldr)
    {
        bldr.AddStringValue(JSON_KEY_PAGE_KEY, _sheetKey);
    }

    // 値過多
    public void ReflectJSON(VELVEREN.Data.JSONAccessor acc)
    {
        // Loading replaces the key without touching the modified flag; a missing key gives the
        // empty string.
        _sheetKey = acc.StringForKey(JSON_KEY_PAGE_KEY, "");
    }
}
}
