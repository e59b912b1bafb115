/*
 * Builds the chr_delete script command, whose only parameter is the target character label in
 * column 2. Create returns null when that column is missing or empty, after the base helper has
 * logged why, and otherwise returns a command that exposes the label as targetLabel.
 */
using UnityEngine;

namespace ADV
{
namespace Script
{
/// <summary>
/// キャラ削除のコマンド
/// </summary>
public class CSVScriptCommandChrDelete : CSVScriptCommand
{

string _targetLabel;

private CSVScriptCommandChrDelete(string indexLabel, string targetLabel, int rowIndex) : base(COMMAND_INFO, indexLabel, rowIndex)
{
	_targetLabel = targetLabel;
}

/// <summary>
/// ターゲットのラベル(キャラID)
/// </summary>
public override string targetLabel {
	get { return _targetLabel; }
}

/// <summary>
/// 作成
/// </summary>
/// <param name="buildInfo">ビルド情報</param>
/// <returns>キャラコマンド</returns>
public static CSVScriptCommandChrDelete Create(CSVScript.BuildInfo buildInfo)
{
	bool result = true;
	string targetLabel;
	if(!GetTextParam(buildInfo, 2, 0, out targetLabel)) {
		result = false;
	}
	if(!result) return null;
	return new CSVScriptCommandChrDelete(buildInfo.indexLabel, targetLabel, buildInfo.rowIndex);
}

/// <summary>
/// コマンド情報
/// </summary>
public static CSVScriptCommandInfo COMMAND_INFO = new CSVScriptCommandInfo(
		CSVScript.CommandID.ChrDelete, "chr_delete",
		0x0008, CSVScriptCommandInfo.BitCommand.IndexLabelAny
				| CSVScriptCommandInfo.BitCommand.OnNewStageUnabled,
		Create, "キャララベル");

} // class CSVScriptCommandChrDelete

} // namespace Script
} // namespace ADV
