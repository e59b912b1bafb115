/*
 * Builds the anim_wait script command from one CSV row: Create reads the row's column count and
 * takes an optional target label from the third column, and the command exposes it as targetLabel.
 * The static COMMAND_INFO registers Create as the creator for this command.
 */
using UnityEngine;
using ADV.Anim;

namespace ADV
{
namespace Script
{
/// <summary>
/// アニメーション待機
/// </summary>
public class CSVScriptCommandAnimWait : CSVScriptCommand
{

string _animLabel;

private CSVScriptCommandAnimWait(string indexLabel, string animLabel, int rowIndex)
		: base(COMMAND_INFO, indexLabel, rowIndex)
{
	_animLabel = animLabel;
}

/// <summary>
/// ラベル
/// </summary>
public override string targetLabel {
	get { return _animLabel; }
}

/// <summary>
/// 作成
/// </summary>
/// <param name="buildInfo">ビルド情報</param>
/// <returns>アニメーション待機コマンド</returns>
public static CSVScriptCommandAnimWait Create(CSVScript.BuildInfo buildInfo)
{
	string animLabel;
	// Two columns give no target label, and three columns use column 2 as written, without the
	// empty check that GetTextParam applies; any other count logs an error and yields no command.
	switch(buildInfo.columnCount) {
	case 2:
		animLabel = null;
		break;
	case 3:
		animLabel = buildInfo.columns[2];
		break;
	default:
		AddCreatingError("原因不明のエラー(実装不足？)", buildInfo);
		return null;
	}
	return new CSVScriptCommandAnimWait(buildInfo.indexLabel, animLabel, buildInfo.rowIndex);
}

public static CSVScriptCommandInfo COMMAND_INFO = new CSVScriptCommandInfo(
		CSVScript.CommandID.AnimWait, "anim_wait",
		0x000C, CSVScriptCommandInfo.BitCommand.IndexLabelAny
				| CSVScriptCommandInfo.BitCommand.OnNewStageUnabled,
		Create, null);

} // class CSVScriptCommandAnimWait

} // namespace Script
} // namespace ADV
