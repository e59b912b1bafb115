/*
 * Keeps one save file's slots as two parallel arrays, a SaveInfo summary and the save data
 * serialized as JSON text for each slot, and moves them to and from chunk storage. Create builds a
 * list of empty slots sized by the current scheme. Load parses one text chunk holding the scheme
 * revision, the info array and the text array, then lets each info read its appended chunks; Save
 * writes the same layout in the same order. Slots change through the index-based setters,
 * InsertSaveDataTop and DeleteSaveDataAtIndex, and CreateSaveDataAtIndex turns stored text back
 * into a SaveData. The modified flag changes only through SetModified and ClearModified, never
 * through these slot edits.
 */
using System.Collections.Generic;
using UnityEngine;
using VELVEREN.IO;
using VELVEREN.Data;
using VELVEREN.System;
using VELVEREN.System.Collections.Generic;

namespace ADV.Data
{
//
// セーブ情報・リスト
//
public class SaveInfoList : System.Collections.IEnumerable
{
    //
    // 定数
    //

    // ID不当
    public const int INVALID_SAVE_FILE_ID = int.MinValue;

    // クィックセーブ
    public const int QUICK_SAVE_FILE_ID = -1;

    // オートセーブ
    public const int AUTO_SAVE_FILE_ID = -2;

    //
    // メンバ変数
    //

    // ファイルID
    private int _fileId;

    // セーブ情報配列
    private SaveInfo[] _infoArray;

    // テキスト・セーブデータ配列
    private string[] _textSaveDataArray;

    // ユーザ上書きフラグ
    private bool _modified;

    //
    // JSON用キー
    //

    // スキーム
    private const string JSON_KEY_SCHEME = "Scheme";

    // セーブ情報リスト
    private const string JSON_KEY_SAVE_INFOS = "SaveInfos";

    // テキスト・セーブデータリスト
    private const string JSON_KEY_SAVE_DATAS = "SaveDatas";

    //
    // チャンクID
    //
    private static uint _saveInfoChunkId;
    /// <summary>
    /// Both chunk ids live in static fields and change only through the setters below, which pass
    /// them to ChunkAccessor.SetId. Load and Save take the info chunk id from the scheme, not from
    /// these properties.
    /// </summary>
    private static uint _saveDataChunkId;

    //
    // 初期化
    //

    // コンストラクタ
    private SaveInfoList(SaveInfo[] infoArray, string[] textSaveDataArray, int fileId)
    {
        // The arrays are stored as given, without copying. Create, Load and Duplicate each pass
        // newly made arrays, and the modified flag starts false.
        _infoArray = infoArray;
        _textSaveDataArray = textSaveDataArray;
        _fileId = fileId;
    }

    //
    // ユーザ上書き
    //

    // ユーザ上書きフラグ
    public bool isModified
    {
        get { return _modified; }
    }

    // ユーザ上書きを印加
    public void SetModified()
    {
        // No slot-editing method calls this, so callers must mark the list themselves after any
        // change they want tracked.
        _modified = true;
    }

    // ユーザ上書きフラグを解除
    public void ClearModified()
    {
        _modified = false;
    }

    //
    // Enumerable
    //

    // セーブ情報列挙子
    public System.Collections.IEnumerator GetEnumerator()
    {
        // Yields only the SaveInfo entries; the matching texts are reached through TextSaveDataAt
        // with the same index.
        return _infoArray.GetEnumerator();
    }

    // 添字付値列挙子
    public IEnumerable<IndexValuePair<SaveInfo>> GetIndexValueEnumerable()
    {
        return _infoArray.GetIndexValueEnumerable();
    }

    //
    // プロパティ
    //

    // ファイルID取得
    public int fileId
    {
        get { return _fileId; }
    }

    // セーブデータ数取得
    public int count
    {
        // Counts slots by the info array. After Load this is the length of the SaveInfos JSON
        // array, which can differ from the scheme's slot count.
        get { return _infoArray.Length; }
    }

    //
    // 一部読み取り
    //

    // 添字によるセーブ情報取得
    public SaveInfo SaveInfoAt(int index)
    {
        return _infoArray.GetAt(index);
    }

    // 添字によるテキストセーブデータ取得
    public string TextSaveDataAt(int index)
    {
        return _textSaveDataArray.GetAt(index);
    }

    //
    // 複製
    //
    public SaveInfoList Duplicate()
    {
        // The new list starts with its modified flag cleared, whatever this list's flag is.
        return new SaveInfoList
        (_infoArray.Copy(), _textSaveDataArray.Copy(), _fileId)
        ;
    }

    //
    // 変更
    //

    // 添字指定によるセーブデータ設定
    public SaveInfo SetSaveDataAtIndex(int index, SaveData saveData)
    {
        // 添字チェック
        if (index < 0 || index >= _infoArray.Length) {
            // An out-of-range index or a null saveData logs an error, leaves the slot untouched
            // and returns null.
            Debug.LogErrorFormat("インデックス({0})が不当", index);
            return null;
        }

        // null チェック
        if (saveData == null) {
            Debug.LogError("saveDataがnull");
            return null;
        }

        // 情報
        var saveInfo = saveData.saveInfo;
        // Stores the SaveData's own SaveInfo instance, whereas SetSaveInfoAtIndex stores and
        // returns a duplicate of the info it is given.
        _infoArray[index] = saveInfo;

        // データ
        var builder = saveData.CreateJSON();
        // The slot text is the SaveData serialized to JSON, which CreateSaveDataAtIndex later
        // parses back.
        _textSaveDataArray[index] = builder.ToString();

        return saveInfo;
    }

    // 添字指定によるセーブ情報設定
    public SaveInfo SetSaveInfoAtIndex(int index, SaveInfo saveInfo, string textSaveData)
    {
        // 添字チェック
        if (index < 0 || index >= _infoArray.Length) {
            Debug.LogErrorFormat("インデックス({0})が不当", index);
            return null;
        }

        // テキストセーブデータnullチェック
        if (saveInfo == null || textSaveData == null) {
            Debug.LogError("saveInfoまたはtextSaveDataがnull");
            return null;
        }

        // 情報
        var duplicated = saveInfo.Duplicate();
        _infoArray[index] = duplicated;

        // データ
        _textSaveDataArray[index] =  textSaveData;

        return duplicated;
    }

    // 添字指定によるセーブデータ削除
    public bool DeleteSaveDataAtIndex(int index)
    {
        // 添字チェック
        int count = _infoArray.Length;
        // An out-of-range index logs an error and returns false with nothing changed. Otherwise
        // the slot is reset to the same empty entry and empty text that Create uses for unused
        // slots.
        if (index < 0 || index >= count) {
            Debug.LogErrorFormat("インデックス({0})が不当", index);
            return false;
        }

        // 情報
        _infoArray[index] = new SaveInfo(SaveInfoScheme.currentSaveInfoScheme, false);

        // データ
        _textSaveDataArray[index] =  "";

        return true;
    }

    // 先頭挿入
    //
    // 空きセーブデータ(なければ末尾)までを後退させて先頭に挿入する
    // dataIndexが後退した位置にあれば dataIndex+1 して返す
    //
    public int InsertSaveDataTop(SaveData saveData, int dataIndex)
    {
        // null チェック
        if (saveData == null) {
            Debug.LogError("saveDataがnull");
            // A null saveData changes nothing and returns dataIndex as given.
            return dataIndex;
        }

        // 空きセーブデータを探す
        int insertIndex = -1;
        int count = _infoArray.Length;
        for (int i = 0; i < count; ++i) {
            var info = _infoArray[i];
            if (!info.isValid) {
                insertIndex = i;
                break;
            }
        }
        // With no empty slot, the last slot is given up: the shift below overwrites it, so the
        // save it held is lost.
        if (insertIndex < 0) {
            insertIndex = count - 1;
        }

        // セーブデータを後退
        for (int i = insertIndex; i > 0; --i) {
            // Moves slots 0 to insertIndex-1 down by one, overwriting the slot at insertIndex.
            // Example: five slots whose first empty one is 2 give insertIndex 2; slots 0 and 1
            // move to 1 and 2, and the new save goes into slot 0.
            _infoArray[i] = _infoArray[i - 1];
            _textSaveDataArray[i] = _textSaveDataArray[i - 1];
        }

        // 複製して既読セーブキーを追加
        saveData = saveData.Duplicate();
        // The duplicate, not the caller's object, is registered with AddAlreadySaveKey under its
        // text key and then serialized for slot 0.
        Adventure.adventure.AddAlreadySaveKey(saveData, saveData.textKey);
        SaveInfo newInfo = saveData.saveInfo;
        string newTextSaveData = saveData.CreateJSON().ToString();

        // 開いた先頭を埋める
        _infoArray[0] = newInfo;
        _textSaveDataArray[0] = newTextSaveData;

        // dataIndexの再指定
        if (dataIndex >= 0 && dataIndex < insertIndex) {
            // Only shifted indices move. With insertIndex 2, dataIndex 1 becomes 2, while 2, 3 and
            // negative values are returned unchanged.
            dataIndex += 1;
        }
        return dataIndex;
    }

    // 添字指定によるセーブデータ生成
    public SaveData CreateSaveDataAtIndex(int index, VELVEREN.Data.JSONAccessor acc = null)
    {
        // 添字チェック
        if (index < 0 || index >= _textSaveDataArray.Length) {
            return null;
        }

        // 情報チェック
        SaveInfo saveInfo = _infoArray[index];
        // An empty slot gives null without its text being parsed. Null is also returned for an
        // out-of-range index or text the accessor fails to parse.
        if (!saveInfo.isValid) {
            return null;
        }

        // accチェック
        if (acc == null) {
            // Callers can pass one accessor and reuse it across slots; otherwise each call makes a
            // new one.
            acc = new VELVEREN.Data.JSONAccessor();
        }

        // 解析
        if (!acc.Init(_textSaveDataArray[index])) {
            return null;
        }

        // 生成
        bool backupVerbose = acc.verbose;
        // Verbose is forced on while SaveData.Create reads, then set back, so a caller's accessor
        // keeps its own setting afterwards.
        acc.verbose = true;
        SaveData saveData = SaveData.Create(acc, saveInfo.Duplicate());
        acc.verbose = backupVerbose;

        return saveData;
    }

    //
    // 読み書き
    //

    // 生成
    public static SaveInfoList Create(int fileId)
    {
        // セーブ情報スキーム
        SaveInfoScheme scheme = SaveInfoScheme.CurrentSaveInfoSchemeSettingErrorIfNeeded();
        // No list is made when there is no current scheme.
        if (scheme == null) {
            return null;
        }

        // 初期化
        int count = scheme.saveDataCount;
        // The slot count comes from the scheme, and every slot starts as an empty info with empty
        // text.
        var infoArray = new SaveInfo[count];
        var textArray = new string[count];
        for (int i = 0; i < count; ++i) {
            infoArray[i] = new SaveInfo(SaveInfoScheme.currentSaveInfoScheme, false);
            textArray[i] = "";
        }
        return new SaveInfoList(infoArray, textArray, fileId);
    }

    // ロード
    public static SaveInfoList Load(ChunkReader reader, int fileId)
    {
        if (reader == null) {
            Debug.LogError("readerがnull");
            return null;
        }

        // セーブ情報スキーム
        SaveInfoScheme scheme = SaveInfoScheme.CurrentSaveInfoSchemeSettingErrorIfNeeded();
        if (scheme == null) {
            return null;
        }

        // 読み込み
        TextChunk chunk = reader.GetNextText();

        // Accessor
        VELVEREN.Data.JSONAccessor acc = new VELVEREN.Data.JSONAccessor();
        // Verbose stays on for the whole parse, including CreateSaveInfos and CreateSaveDatas.
        acc.verbose = true;

        if( chunk.text == null ) {
            return null;
        }
        // 中身
        if (!acc.Init(chunk.text)) {
            return null;
        }

        // 中身を解析
        SaveInfo[] infos = null;
        string[] dataTexts = null;
        // The text chunk must carry the scheme's info chunk id; any other id makes the load fail.
        if (chunk.id != scheme.saveInfoChunkId) {
            return null;
        }

        // スキームによる再チェック
        var rev = acc.IntForKey(JSON_KEY_SCHEME, -1);
        // A missing key gives -1 and keeps the current scheme. A stored revision that differs from
        // the current one switches to that revision's scheme when one is known, so the infos are
        // parsed with the scheme that Save recorded for them.
        if (rev >= 0 && rev <= int.MaxValue && rev != scheme.revision) {
            var s = SaveInfoScheme.SaveInfoSchemeForRevision((int)rev);
            if (s != null) {
                scheme = s;
            }
        }

        // セーブ情報
        infos = CreateSaveInfos(scheme, acc);
        if (infos == null) {
            return null;
        }

        // セーブデータテキスト
        dataTexts = CreateSaveDatas(scheme, acc);
        if (dataTexts == null) {
            return null;
        }

        // サムネイル
        BufferedChunkReader buffered = BufferedChunkReader.Create(reader);
        {
            // Each info then reads its appended data from the chunks that follow, in slot order.
            // This order must match the one Save writes.
            int count = infos.Length;
            for (int i = 0; i < count; ++i) {
                infos[i].ReadAppendingFromChunk(buffered);
            }
        }

        return new SaveInfoList(infos, dataTexts, fileId);
    }

    // セーブ情報配列生成
    static SaveInfo[] CreateSaveInfos(SaveInfoScheme scheme, VELVEREN.Data.JSONAccessor acc)
    {
        SaveInfo[] infos;
        // When the SaveInfos array is present, its length decides how many infos are made, not the
        // scheme's slot count.
        if (!acc.PushArrayForKey(JSON_KEY_SAVE_INFOS)) {
            // With no info array in the JSON, every entry is an empty info.
            infos = new SaveInfo[scheme.saveDataCount];
            for (int i = 0; i < infos.Length; ++i) {
                infos[i] = new SaveInfo(scheme, false);
            }
            return infos;
        }

        int count = acc.count;
        infos = new SaveInfo[count];
        for (int i = 0; i < count; ++i) {
            // Each element is entered as a dictionary, read by ReflectJson against the chosen
            // scheme, and left again before the next element.
            acc.PushDictionaryAtIndex(i);
            SaveInfo info = new SaveInfo(scheme, false);
            info.ReflectJson(acc, scheme);
            acc.Pop();
            infos[i] = info;
        }

        // Leaves the SaveInfos array, which was entered only on this path.
        acc.Pop();
        return infos;
    }

    // セーブデータ配列生成
    static string[] CreateSaveDatas(SaveInfoScheme scheme, VELVEREN.Data.JSONAccessor acc)
    {
        string[] datas;
        // A missing SaveDatas array gives one empty string per scheme slot. Otherwise the JSON
        // array length is used, and each element is read with an empty-string default.
        if (!acc.PushArrayForKey(JSON_KEY_SAVE_DATAS)) {
            datas = new string[scheme.saveDataCount];
            datas.Fill("");
            return datas;
        }

        int count = acc.count;
        datas = new string[count];
        datas.Fill("");
        for (int i = 0; i < count; ++i) {
            datas[i] = acc.StringAtIndex(i, "");
        }
        return datas;
    }


    // セーブ
    public bool Save(ChunkWriter chunkWriter)
    {
        // スキーム
        SaveInfoScheme scheme = SaveInfoScheme.CurrentSaveInfoSchemeSettingErrorIfNeeded();
        // Returns false before anything is written when there is no current scheme.
        if (scheme == null) {
            return false;
        }

        // 中身生成
        JSONBuilder bldr = new JSONBuilder();
        // Builds one dictionary with the Scheme, SaveInfos and SaveDatas keys, which are the keys
        // Load reads back.
        bldr.PushDictionary();

        // スキーム値
        bldr.AddIntValue(JSON_KEY_SCHEME, scheme.revision);

        // セーブ情報
        bldr.PushArray(JSON_KEY_SAVE_INFOS);
        {
            foreach (var i in _infoArray) {
                bldr.PushDictionary();
                // A null slot still writes an empty dictionary, so the two arrays stay aligned by
                // index.
                if (i != null) {
                    i.AddJson(bldr);
                }
                bldr.Pop();
            }
        }
        bldr.Pop();

        // セーブデータ
        bldr.PushArray(JSON_KEY_SAVE_DATAS);
        {
            foreach (var i in _textSaveDataArray) {
                string s = i;
                // Null text is written as an empty string, the same form used for empty slots.
                if (s == null) {
                    s = "";
                }
                bldr.AddStringValue(s);
            }
        }
        bldr.Pop();

        // セーブ情報チャンク
        chunkWriter.SetString(scheme.saveInfoChunkId, bldr.ToString());

        // サムネイルチャンク
        foreach (var i in _infoArray) {
            // After the text chunk, each info appends its own chunks in slot order, which is the
            // order Load reads them back.
            i.AddAppendingToChunk(chunkWriter);
        }

        return true;
    }

    //
    // static
    //

    // セーブ情報チャンクID
    public static uint saveInfoChunkId
    {
        get {
            return _saveInfoChunkId;
        }

        set {
            ChunkAccessor.SetId(value, ref _saveInfoChunkId);
        }
    }

    // セーブデータチャンクID
    public static uint saveDataChunkId
    {
        get {
            return _saveDataChunkId;
        }

        set {
            ChunkAccessor.SetId(value, ref _saveDataChunkId);
        }
    }

}

}
