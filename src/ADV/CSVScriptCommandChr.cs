/*
 * Builds the chr script command, which pairs a target label from column 2 with a character label
 * from column 3 and exposes them as targetLabel and resourceLabel. A successful Create also
 * records this pairing on the build info through SetCharacterWithTarget.
 */
using ADV.Resource;

namespace ADV
{
namespace Script
{
/// <summary>
/// キャラコマンド
/// </summary>
public class CSVScriptCommandChr : CSVScriptCommand
{

string _targetLabel;
string _rsrcLabel;

private CSVScriptCommandChr(string indexLabel, string targetLabel, string rsrcLabel, int rowIndex)
		: base(COMMAND_INFO, indexLabel, rowIndex)
{
	_targetLabel = targetLabel;
	_rsrcLabel = rsrcLabel;
}

/// <summary>
/// ターゲットのラベル(キャラID)
/// </summary>
public override string targetLabel {
	get { return _targetLabel; }
}

/// <summary>
/// リソースラベル
/// </summary>
public override string resourceLabel {
	get { return _rsrcLabel; }
}

/// <summary>
/// 作成
/// </summary>
/// <param name="buildInfo">ビルド情報</param>
/// <returns>キャラコマンド</returns>
public static CSVScriptCommandChr Create(CSVScript.BuildInfo buildInfo)
{
	bool result = true;
	string targetLabel;
	if(!GetTextParam(buildInfo, 2, 0, out targetLabel)) {
		result = false;
	}
	string rsrcLabel;
	if(!GetTextParam(buildInfo, 3, 1, out rsrcLabel)) {
		result = false;
	} else {
		var rsrcDataList = Data.ChrDataList.chrDataList;
		// The character label is checked only when the character data list exists; without that
		// list, any non-empty label is accepted.
		if(rsrcDataList != null && rsrcDataList.ChrDataWithID(rsrcLabel) == null) {
			result = false;
			AddCreatingError(string.Format("キャララベル({0})は不当", rsrcLabel), buildInfo);
		}
	}
	if(!result) return null;
	// This runs only after every check passes, so a rejected row records no pairing on the build
	// info.
	buildInfo.SetCharacterWithTarget(targetLabel, rsrcLabel);
	return new CSVScriptCommandChr(buildInfo.indexLabel, targetLabel, rsrcLabel, buildInfo.rowIndex);
}

public static CSVScriptCommandInfo COMMAND_INFO = new CSVScriptCommandInfo(
		CSVScript.CommandID.Chr, "chr",
		0x0010, CSVScriptCommandInfo.BitCommand.IndexLabelAny,
		Create,
		"キャララベル", "キャラ名ラベル");

} // class CSVScriptCommandChr

} // namespace Script
} // namespace ADV
