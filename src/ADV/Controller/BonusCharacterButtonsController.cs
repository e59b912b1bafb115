/*
 * Slides the top row of selector buttons in and out horizontally, either at once or through a
 * coroutine, and exposes that button group to other controllers. Init records the shown x
 * position. SetPosition targets that x when appearing and DIST_X further right when hiding. During
 * an animated move a cover object is shown, and it is removed at the end. The finished callback
 * runs after the move in both modes, but not when the requested state already holds.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using VELVEREN.UnityEngine;
using VELVEREN.UnityEngine.UI;
using VELVEREN.Controller;


namespace ADV.Controller {
  
  //========================================
  // BonusCharacterButtonsController

  // 上のボタン群を出しひっこめするコントローラコンポーネント

  [Serializable]
  public class BonusCharacterButtonsController : MonoBehaviour {

    [SerializeField]
    ButtonToggleGroup _buttons;

    [SerializeField]
    GameObject _coverObj;
    
    /// <summary>
    /// The hidden position lies this many units to the right of the shown one.
    /// </summary>
    const float DIST_X = 184.0f;

    const float TIME = 0.2f;

    /// <summary>
    /// This starts true, so Init expects the buttons to be in the shown position when it runs.
    /// </summary>
    bool _appear = true;
    
    float _baseX;

    //============================================================
    // パブリックメソッド

    public void Init() {
      // Init must run before SetPosition, since both target positions are measured from this x.
      _baseX = transform.localPosition.x;  // このままでは動かさない

      SetCoverEnabled(false);
    }

    public ButtonToggleGroup buttons { get { return _buttons; } }

    public void SetPosition(bool appear, bool async, Action finished) {
      if (appear == _appear)
        return;
      
      // 位置
      var x = appear ? _baseX : _baseX + DIST_X;

      // appearフィールド値の更新
      _appear = appear;

      // 現在のアニメーションを強制ストップ
      StopAllCoroutines();

      // Any running animation has just been stopped, so the new move starts from wherever the row
      // currently is.
      if (async) {
        // 非同期アニメーションの場合は裏にカバーを敷く
        SetCoverEnabled(true);
        // コルーチンで非同期アニメーション
        StartCoroutine(Animation(x, appear, finished));
      }
      else {
        // 指定した位置に直ちに移動
        SetPosition(x);
        CallFinished(finished);
      }
    }

    // 非同期アニメーション用コルーチン

    IEnumerator Animation(float lastPos, bool appear, Action finished) {
      var firstPos = transform.localPosition.x;
      var dist = lastPos - firstPos;  // 距離

      // 総所要時間 (距離にも比例させる)
      float totalTime = Mathf.Abs(dist) * TIME / DIST_X;
      // Duration scales with distance: a full DIST_X move takes TIME (0.2 s), while reversing at
      // the halfway point covers 92 units in 0.1 s.
      for (float passTime = Time.deltaTime; passTime < totalTime; passTime += Time.deltaTime) {
        SetPosition(dist * passTime / totalTime + firstPos); // 等速で動かす
        yield return null;
      }

      // 指定位置
      SetPosition(lastPos);

      // カバーを解除
      SetCoverEnabled(false);

      CallFinished(finished);
    }

    void SetCoverEnabled(bool enabled) { _coverObj.SetActive(enabled); }


    // コンポーネント更新

    void SetPosition(float x) {
      var t = transform;
      var pos = t.localPosition;
      pos.x = x;
      t.localPosition = pos;
    }

    // 完了ハンドラがnullでなければ完了ハンドラを実行する
    void CallFinished(Action finished) {
      if (finished != null)
        finished();
    }
    
  }  // class BonusCharacterButtonsController

}  // namespace ADV.Controller
