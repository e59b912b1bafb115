/*
 * Holds the scene keys from a JSON definition, the bonus and finish scene subsets stored as byte
 * indices into that list, and a passed flag for each scene. Create checks the definition (at most
 * 255 unique keys, every subset key present) and returns null on any failure. The passed flags
 * start false and are set through SetPassed, either during play or when ReflectJSON restores the
 * saved passed list. AddJSON writes only the keys whose flag is true. The modified flag rises only
 * when a flag changes from false to true.
 */
using System.Collections.Generic;
using UnityEngine;
using VELVEREN.Data;
using VELVEREN.System;

namespace ADV.Data
{
//
// シーン情報プールクラス
//
public class SceneInfoPool
{
    //
    // JSON のキー
    //

    // シーンリスト
    private const string JSON_KEY_SCENES = "scenes";

    // ボーナスシーンリスト
    private const string JSON_KEY_BONUS_SCENES = "bonusScenes";

    // 完了シーンリスト
    private const string JSON_KEY_FINISH_SCENES = "finishScenes";

    // 経験シーンリスト
    private const string JSON_KEY_PASSED_SCENES = "passedScenes";

    //
    // メンバ変数
    //

    // シーンキー配列
    private string[] _sceneKeys;
    
    // ボーナス再生用シーン添字配列
    private byte[] _bonusSceneIndice;

    // 完了シーン添字配列
    private byte[] _finishSceneIndice;

    // 経験済みシーン辞書
    private Dictionary<string, bool> _passedSceneDict;

    // ユーザ上書きフラグ
    private bool _modified;
    
    //
    // 初期化
    //

    // コンストラクタ
    SceneInfoPool(string[] sceneKeys, byte[] bonusSceneIndice, byte[] finishSceneIndice)
    {
        _sceneKeys = sceneKeys;
        _bonusSceneIndice = bonusSceneIndice;
        _finishSceneIndice = finishSceneIndice;

        // Every defined key gets an entry up front, so SetPassed can ignore keys outside the
        // definition and the dictionary never grows.
        _passedSceneDict = new Dictionary<string, bool>(_sceneKeys.Length);
        foreach (var i in _sceneKeys) {
            _passedSceneDict[i] = false;
        }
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
    // アクセサ
    //

    // シーン数
    public int sceneCount
    {
        get { return _sceneKeys.Length; }
    }

    // インデックスによるシーンキー取得
    public string SceneKeyAt(int index)
    {
        return _sceneKeys.GetAt(index);
    }

    // ボーナスシーン数
    public int bonusSceneCount
    {
        get { return _bonusSceneIndice.Length; }
    }

    // インデックスによるボーナスシーンキー取得
    public string BonusSceneKeyAt(int index)
    {
        if (index < 0 || index >= _bonusSceneIndice.Length) {
            return null;
        }
        // Bonus entries hold positions in _sceneKeys, so the lookup goes through the index array;
        // for example, bonus indices [4, 1] make BonusSceneKeyAt(0) return the fifth scene key.
        return _sceneKeys[_bonusSceneIndice[index]];
    }

    //
    // 経験
    //

    // 完了シーンが含まれているか
    public bool IsFinishedSceneIncluded()
    {
        // Returns true as soon as any finish scene is marked passed; an empty finish list gives
        // false.
        foreach (var i in _finishSceneIndice) {
            string key = _sceneKeys[i];
            bool passed;
            if (!_passedSceneDict.TryGetValue(key, out passed)) {
                continue;
            }
            if (passed) {
                return true;
            }
        }
        return false;
    }

    // シーンがプレイ済みか
    public bool IsPassed(string sceneKey)
    {
        if (sceneKey == null) {
            return false;
        }

        bool passed;
        // Unknown keys read as not passed, because TryGetValue leaves the out value false.
        _passedSceneDict.TryGetValue(sceneKey, out passed);
        return passed;
    }

    // シーンをプレイ済みとしてマーク
    public void SetPassed(string sceneKey)
    {
        if (sceneKey == null) {
            return;
        }

        bool passed;
        // Keys outside the definition are ignored, and marking an already passed key does not
        // raise the modified flag.
        if (!_passedSceneDict.TryGetValue(sceneKey, out passed)) {
            return;
        }
        if (passed) {
            return;
        }

        _passedSceneDict[sceneKey] = true;
        _modified = true;
    }

    //
    // JSON
    //

    // 値積み
    public bool AddJSON(VELVEREN.Data.JSONBuilder bldr)
    {
        if (!bldr.PushArray(JSON_KEY_PASSED_SCENES)) {
            return false;
        }

        // Keys are written in dictionary enumeration order; ReflectJSON does not depend on that
        // order.
        foreach (var i in _passedSceneDict) {
            if (i.Value) {
                bldr.AddStringValue(i.Key);
            }
        }

        bldr.Pop();

        return true;
    }

    // 値過多
    public bool ReflectJSON(VELVEREN.Data.JSONAccessor acc)
    {
        // A missing passedScenes array returns false and leaves every flag as it was. Restoring
        // goes through SetPassed, so null or unknown entries are skipped and each newly passed
        // scene raises the modified flag.
        if (!acc.PushArrayForKeyIfExists(JSON_KEY_PASSED_SCENES)) {
            return false;
        }

        int count = acc.count;
        for (int i = 0; i < count; ++i) {
            SetPassed(acc.StringAtIndex(i, null));
        }

        acc.Pop();

        return true;
    }

    // シーン添字配列生成
    static byte[] CreateSceneIndice(VELVEREN.Data.ObjectTreeAccessor acc, string arrayKey, Dictionary<string, byte> sceneDict)
    {
        // Looks up every key of the named subset and logs each unknown one, so all bad keys are
        // reported before null is returned.
        string[] keys = acc.CreateStringArrayForKey(arrayKey);
        if (keys == null) {
            Debug.LogErrorFormat("シーンリスト {0} が存在しない", arrayKey);
            return null;
        }

        bool success = true;

        int count = keys.Length;
        var indice = new byte[count];
        for (int i = 0; i < count; ++i) {
            string key = keys[i];
            byte index;
            if (!sceneDict.TryGetValue(key, out index)) {
                success = false;
                Debug.LogErrorFormat("シーンキー {0} は存在しない", key);
            }
            // An unknown key stores 0 here, but in that case the whole array is discarded.
            indice[i] = index;
        }

        if (!success) {
            return null;
        }

        return indice;
    }

    // 生成
    public static SceneInfoPool Create(VELVEREN.Data.ObjectTreeAccessor acc)
    {
        if (acc == null) {
            return null;
        }

        string[] sceneKeys = acc.CreateStringArrayForKey(JSON_KEY_SCENES);
        if (sceneKeys == null) {
            return null;
        }

        int sceneCount = sceneKeys.Length;
        // Indices are stored as bytes, so more than 255 scenes are rejected. The limit also keeps
        // the byte loop counter below from wrapping: with 255 scenes it stops when it reaches 255.
        if (sceneCount > 255) {
            Debug.LogError("シーンが多すぎる");
            return null;
        }
        bool success = true;
        Dictionary<string, byte> sceneDict = new Dictionary<string, byte>(sceneCount);
        for (byte i = 0; i < sceneCount; ++i) {
            string key = sceneKeys[i];
            // Every duplicate is logged before the method fails, as with the subset keys.
            if (sceneDict.ContainsKey(key)) {
                success = false;
                Debug.LogErrorFormat("シーン {0} が重複", key);
                continue;
            }
            sceneDict[key] = i;
        }
        if (!success) {
            return null;
        }

        // Both subset arrays must be present in the definition, though an empty array is allowed.
        byte[] bonusSceneIndice = CreateSceneIndice(acc, JSON_KEY_BONUS_SCENES, sceneDict);
        byte[] finishSceneIndice = CreateSceneIndice(acc, JSON_KEY_FINISH_SCENES, sceneDict);
        if (bonusSceneIndice == null || finishSceneIndice == null) {
            return null;
        }

        return new SceneInfoPool(sceneKeys, bonusSceneIndice, finishSceneIndice);
    }

    // 生成(テキストアセット)
    public static SceneInfoPool Create(TextAsset ta)
    {
        if (ta == null) {
            return null;
        }
        string txt = ta.text;
        if (txt == null) {
            return null;
        }

        VELVEREN.Data.JSONAccessor acc = new VELVEREN.Data.JSONAccessor();
        if (!acc.Init(txt)) {
            return null;
        }

        // Verbose is set only after Init succeeds, so it applies to the reads Create makes.
        acc.verbose = true;

        return Create((VELVEREN.Data.ObjectTreeAccessor)acc);
    }

}

}
