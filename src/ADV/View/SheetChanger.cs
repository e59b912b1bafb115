/*
 * Extends a button toggle group so that pressing a button shows the sheet at the same index, hides
 * the others, and fires an ITrigger on that sheet if it has one. An out-of-range index changes no
 * sheet but is still passed to the base group.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using VELVEREN.System;
using VELVEREN.Trigger;

namespace ADV.View
{

//
// シート切り替え制御
//
[System.Serializable]
public class SheetChanger : VELVEREN.UnityEngine.UI.ButtonToggleGroup
{
    //
    // input
    //

    // シート配列
    [SerializeField] GameObject[] _sheets;

    //
    // プロパティ
    //
    public int sheetCount
    {
        get { return _sheets.GetCount(); }
    }

    public GameObject SheetAt(int index)
    {
        return _sheets.GetAt(index);
    }

    public IEnumerable<GameObject> GetSheetEnumerable()
    {
        return _sheets;
    }

    //
    // ユーザイベント
    //

    protected override void ButtonPushed(int index)
    {
        // シートの表示を入れ替える
        if (index >= 0 && index < _sheets.GetCount()) {
            // Null sheets are skipped, so the array may have gaps.
            foreach (var i in _sheets.GetIndexValueEnumerable()) {
                GameObject sheet = i.value;
                if (sheet == null) {
                    continue;
                }
                sheet.SetActive(i.index == index);
            }

            // シートが要求するならトリガを起動
            GameObject go = _sheets[index];
            if (go != null) {
                ITrigger ai = go.GetComponent<ITrigger>();
                if (ai != null) {
                    // The trigger runs after its sheet has been activated.
                    ai.HitTriggerIfNeeded();
                }
            }
        }

        // The base handler runs last, after the sheets have been switched and any trigger has
        // fired.
        base.ButtonPushed(index);
    }
}

}
