/*
 * History row for plain text, adding nothing to the base cell except its Text cell type.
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
public class HistoryTextCell : HistoryCell
{
    //
    // プロパティ
    //

    // セルタイプ
    public override CellType cellType
    {
        get { return CellType.Text; }
    }
}

}
