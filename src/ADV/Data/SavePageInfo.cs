/*
 * Keeps page state for the save screen that is separate from save contents: the file page the UI
 * was on, and the file and slot to load automatically. It serializes this state as three integer
 * keys. Setters raise the modified flag only when a value actually changes. ReflectFromJSON checks
 * the stored values against the current scheme and clears the flag, so freshly loaded state counts
 * as unmodified. File ids are page numbers from 0, or the quick (-1) and auto (-2) ids; an
 * autoload target that fails the checks becomes int.MinValue with index -1.
 */
using VELVEREN.Data;

namespace ADV.Data
{
//
// セーブページ情報クラス
//
// セーブとは関わりない、純粋なページ単位の情報
//
// - UIのどのページにいたか
// - どのページのどのセーブデータをオートロードするか
//
public class SavePageInfo
{
    //
    // JSON 用 キー
    //
    private const string JSON_KEY_CURRENT_FILE_ID = "currentFileId";
    private const string JSON_KEY_AUTOLOAD_FILE_ID = "autoloadFileId";
    private const string JSON_KEY_AUTOLOAD_DATA_INDEX = "autoloadDataIndex";

    //
    // メンバ
    //

    // ページID
    int _currentFileId;

    // オートロードページID
    int _autoloadFileId;

    // オートローダセーブデータ添字
    int _autoloadDataIndex;

    // ユーザ上書きフラグ
    bool _modified;

    //
    // 初期化
    //

    // コンストラクタ
    public SavePageInfo()
    {
        // Both ids start at int.MinValue, the same value as SaveInfoList.INVALID_SAVE_FILE_ID, and
        // the index starts at -1, so isAutoloadIndiceValid is false until a target is set.
        _autoloadFileId = _currentFileId = int.MinValue;
        _autoloadDataIndex = -1;
        _modified = false;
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

    // 現在ファイルID
    public int currentFileId 
    { 
        get {
            return _currentFileId;
        }

        set {
            // Assigning the current value leaves the modified flag alone.
            if (value == _currentFileId) {
                return;
            }
            _currentFileId = value;
            _modified = true;
        }
    }

    // オートロードページID(quick:-1, auto:-2)
    public int autoloadFileId
    {
        get { return _autoloadFileId; }
    }

    // オートローダセーブデータ添字
    public int autoloadDataIndex
    {
        get { return _autoloadDataIndex; }
    }

    // アクセサ - オートローダインデックスが有効か
    public bool isAutoloadIndiceValid
    {
        // Only the index is checked. Every path that sets the target either sets both file id and
        // index to valid values or sets both to invalid ones, so a valid index always has a valid
        // file id.
        get { return _autoloadDataIndex >= 0; }
    }

    // オートローダインデックス設定
    public void SetAutoloadIndex(int fileId, int dataIndex)
    {
        // Rejected arguments return silently and keep the previous target. Example with a scheme
        // of 10 pages and 6 slots: (3, 5) and (-2, 0) are accepted, while (10, 0), (-3, 0) and (0,
        // 6) are ignored.
        SaveInfoScheme scheme = SaveInfoScheme.currentSaveInfoScheme;

        // ファイルIDチェック
        if (fileId < 0) {
            // マイナス: quick, auto
            if (fileId != SaveInfoList.QUICK_SAVE_FILE_ID && fileId != SaveInfoList.AUTO_SAVE_FILE_ID) {
                return;
            }
        } else {
            // プラス: 通常ページ
            if (fileId >= scheme.savePageCount) {
                return;
            }
        }

        // セーブデータ添字
        if (dataIndex < 0 || dataIndex >= scheme.saveDataCount) {
            return;
        }

        this._SetAutoloadIndex(fileId, dataIndex);
    }

    // オートローダインデックス設定(内部)
    void _SetAutoloadIndex(int fileId, int dataIndex)
    {
        // Flags a change only when either value differs, but always writes both.
        if (fileId != _autoloadFileId ||
            dataIndex != _autoloadDataIndex) {
            _modified = true;
        }
        _autoloadFileId = fileId;
        _autoloadDataIndex = dataIndex;
    }

    // オートローダンデックスをオフに
    public void SetAutoloadIndexInvalid()
    {
        _SetAutoloadIndex(int.MinValue, -1);
    }

    //
    // JSON
    //

    // 値過多
    public void ReflectFromJSON(VELVEREN.Data.JSONAccessor acc)
    {
        SaveInfoScheme scheme = SaveInfoScheme.currentSaveInfoScheme;

        // The values are read as long so that out-of-int values can be checked before narrowing. A
        // missing current id falls back to page 0.
        long currentFileId = acc.IntForKey(JSON_KEY_CURRENT_FILE_ID, 0);
        long autoFileId = acc.IntForKey(JSON_KEY_AUTOLOAD_FILE_ID, -1);
        long autoDataIndex = acc.IntForKey(JSON_KEY_AUTOLOAD_DATA_INDEX, -1);

        // currentFileId チェック
        // ... intの範囲外なら、0:first page
        if (currentFileId < SaveInfoList.AUTO_SAVE_FILE_ID || currentFileId >= int.MaxValue) {
            currentFileId = 0;
        }

        // autoFileId チェック
        // ... オートローダファイルIDが無効ならば、dataIndexも無効
        if (autoFileId < SaveInfoList.AUTO_SAVE_FILE_ID || autoFileId >= scheme.savePageCount ||
            autoDataIndex < 0 || autoDataIndex >= scheme.saveDataCount) {
            // A missing or out-of-range file id or index disables both together. For example, file
            // 1 with the missing-key index default of -1 ends as int.MinValue and -1.
            autoFileId = SaveInfoList.INVALID_SAVE_FILE_ID;
            autoDataIndex = -1;
        }

        _currentFileId = (int)currentFileId;
        _autoloadFileId = (int)autoFileId;
        _autoloadDataIndex = (int)autoDataIndex;
        // Values read from JSON count as unmodified.
        _modified = false;
    }

    // 値積み
    public void AddJSON(VELVEREN.Data.JSONBuilder bldr)
    {
        // Writes the three values as they are, including int.MinValue and -1 for a disabled
        // autoload, which ReflectFromJSON maps back to the disabled state.
        bldr.AddIntValue(JSON_KEY_CURRENT_FILE_ID, _currentFileId);
        bldr.AddIntValue(JSON_KEY_AUTOLOAD_FILE_ID, _autoloadFileId);
        bldr.AddIntValue(JSON_KEY_AUTOLOAD_DATA_INDEX, _autoloadDataIndex);
    }
}
}
