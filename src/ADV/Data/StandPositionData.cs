/*
 * Maps stand position names read from JSON to horizontal coordinates. Two reserved names, *left
 * and *right, place a character just past the screen edge. Create builds the table from every key
 * of the accessor. StandPositionWithKey looks a name up and computes the reserved positions from
 * the window width and the character's display width; a null or unknown name gives NaN.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using VELVEREN.Data;
using ADV.Chr;

namespace ADV.Data
{

//
// 立ち位置データ
//
public class StandPositionData 
{
    //
    // 座標に使用するウインドウ幅
    //

    // 幅
    float _windowWidth;

    //
    // 立ち位置辞書
    //
    Dictionary<string, float> _dict;

    //
    // 初期化
    //

    // コンストラクタ
    StandPositionData(Dictionary<string, float> dict)
    { 
        // This is the default window width until SetWindowWidth replaces it; only the off-screen
        // positions use it.
        _windowWidth = 1280f; 
        _dict = dict;
    }

    //
    // アクセサ
    //

    // 枠視設定 
    // ... 無視位置:画面左|右 呼び出し時に使用されるので、ぐらいに考えておけばヨシ
    public void SetWindowWidth(float windowWidth)
    {
        _windowWidth = windowWidth;
    }

    //
    // 参照
    //

    // 立ち位置有効確認
    public bool IsStandPositionEnabled(string key)
    {
        if (key == null) {
            Debug.LogError("keyがnull");
            return false;
        }

        // 無視位置
        if (key == "*left" || 
            key == "*right") {
            // The off-screen names are always accepted, even though they are not in the table.
            return true;
        }

        // 通常位置
        return _dict.ContainsKey(key);
    }

    // 立ち位置からキャラクタ位置を求める
    public float StandPositionWithKey(string key, Character chr)
    {
        if (key == null) {
            Debug.LogError("keyがnull");
            return float.NaN;
        }

        // KEYで分岐
        float x;
        switch (key) {
            // 無視位置 左
            case "*left":
                x = CreateOverPosition(chr, true);
                break;

            // 無視位置 右
            case "*right":
                x = CreateOverPosition(chr, false);
                break;
            
            // それ以外
            default:
                // 辞書から求め、ログ出力
                if (!_dict.TryGetValue(key, out x)) {
                    Debug.LogErrorFormat("立ち位置 {0} は不当", key);
                    // An unknown key logs an error and gives NaN, as a null key does.
                    x = float.NaN;
                }
                break;
        }
        return x;
    }

    // 無視位置の求め方
    float CreateOverPosition(Character chr, bool isLeft)
    {
        if (chr == null) {
            // Without a character, the position is 0.
            return 0.0f;
        }

        // 表示がnullならば、暫定計算
        float width;

        CharacterDisplay display = chr.display;
        if (display == null) {
            Debug.LogWarning("chr.displayがnullなので暫定位置を計算する");
            width = 0;
        } else {
            width = display.width;
        }

        // 画面外までの幅を1/2した値が、立ち位置
        width += _windowWidth;

        // 左なら符号反転
        if (isLeft) {
            width = -width;
        }

        // The result is half of the window width plus the character width, negated for left. With
        // a 1280 window and a 300-wide display, *right gives 790 and *left gives -790; without a
        // display the width counts as 0, giving ±640.
        return width / 2;
    }


    // 生成
    public static StandPositionData Create(VELVEREN.Data.ObjectTreeAccessor acc)
    {
        // JSONで上書きするデータ
        if (acc == null) {
            return null;
        }

        // 指名リスト
        var key = acc.keys;
        if (key == null) {
            return null;
        }

        // 辞書を作る
        var dict = new Dictionary<string, float>(key.Count);
        foreach (var i in key) {
            // Every key becomes a position: its value is read as a real with 0 as the default and
            // narrowed to float.
            dict[i] = (float)acc.RealForKey(i, 0.0);
        }

        return new StandPositionData(dict);
    }
}

}
