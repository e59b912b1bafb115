/*
 * Builds the chr_mode script command from a target label in column 2 and a mode label in column 3.
 * The command keeps the mode text as written, so the text "null" stays a string here and
 * isDataNull reports it. The build info, however, receives a real null for that text through
 * SetCharacterModeWithTarget.
 */
namespace ADV
{
namespace Script
{

/// <summary>
/// キャラモードのコマンド
/// </summary>
public class CSVScriptCommandChrMode : CSVScriptCommand
{

string _targetLabel;
string _dataLabel;

private CSVScriptCommandChrMode(string indexLabel, string targetLabel, string dataLabel, int rowIndex) : base(COMMAND_INFO, indexLabel, rowIndex)
{
	_targetLabel = targetLabel;
	_dataLabel = dataLabel;
}

/// <summary>
/// ターゲットのラベル
/// </summary>
public override string targetLabel {
	get { return _targetLabel; }
}

/// <summary>
/// データ
/// </summary>
public override string dataLabel {
	get { return _dataLabel; }
}

/// <summary>
/// データがnull判定
/// </summary>
public override bool isDataNull {
	get { return "null".Equals(_dataLabel); }
}

/// <summary>
/// 作成
/// </summary>
/// <param name="buildInfo">ビルド情報</param>
/// <returns>キャラコマンド</returns>
public static CSVScriptCommandChrMode Create(CSVScript.BuildInfo buildInfo)
{
	bool result = true;
	string targetLabel;
	if(!GetTextParam(buildInfo, 2, 0, out targetLabel)) {
		result = false;
	}
	string dataLabel;
	if(!GetTextParam(buildInfo, 3, 1, out dataLabel)) {
		result = false;
	}
	if(!result) return null;
	// Called only after both columns pass, so a failed row records no mode.
	buildInfo.SetCharacterModeWithTarget(targetLabel, "null".Equals(dataLabel) ? null : dataLabel);
	return new CSVScriptCommandChrMode(buildInfo.indexLabel, targetLabel, dataLabel, buildInfo.rowIndex);
}

public static CSVScriptCommandInfo COMMAND_INFO = new CSVScriptCommandInfo(
		CSVScript.CommandID.ChrMode, "chr_mode",
		0x0010, CSVScriptCommandInfo.BitCommand.IndexLabelAny,
		Create,
		"キャララベル", "キャラモードラベル");

} // class CSVScriptCommandChrMode

} // namespace Script
} // namespace ADV
