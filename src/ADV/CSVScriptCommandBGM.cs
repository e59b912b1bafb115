/*
 * Builds the bgm script command from a CSV row: Create reads a resource label from column 2 and an
 * optional switch time from column 3, logging each problem through the base helpers before giving
 * up, and the command exposes both through resourceLabel and time.
 */
using UnityEngine;

namespace ADV
{
namespace Script
{

/// <summary>
/// BGMコマンド
/// </summary>
public class CSVScriptCommandBGM : CSVScriptCommand
{

string _rsrcLabel;
float _time;

private CSVScriptCommandBGM(string indexLabel, string rsrcLabel, float time, int rowIndex) : base(COMMAND_INFO, indexLabel, rowIndex)
{
	_rsrcLabel = rsrcLabel;
	_time = time;
}

/// <summary>
/// リソースラベル
/// </summary>
public override string resourceLabel {
	get { return _rsrcLabel; }
}

/// <summary>
/// 時間
/// </summary>
public override float time {
	get { return _time; }
}

/// <summary>
/// 作成
/// </summary>
/// <param name="buildInfo">ビルド情報</param>
/// <returns>BGMコマンド</returns>
public static CSVScriptCommandBGM Create(CSVScript.BuildInfo buildInfo)
{
	bool result = true;
	// Switch time used when the row has only three columns.
	float outTime = 2f;
	string tx = null;
	int columnCount = buildInfo.columnCount;
	if(columnCount == 3 || columnCount == 4) {
		if(columnCount == 4) {
			outTime = GetTime(buildInfo, 3);
			if(float.IsNaN(outTime)) {
				result = false;
			} else if(outTime < 1f || outTime > 5f) {
				AddCreatingError("切り替え時間が不当", buildInfo, 3);
				result = false;
			}
		}
		if(!GetTextParam(buildInfo, 2, 0, out tx)) {
			result = false;
		}
		if("null".Equals(tx)) tx = null; // 音声無しの文字列表現はnull
	}
	if(!result) return null;
	return new CSVScriptCommandBGM(buildInfo.indexLabel, tx, outTime, buildInfo.rowIndex);
}

public static CSVScriptCommandInfo COMMAND_INFO = new CSVScriptCommandInfo(
		CSVScript.CommandID.BGM, "bgm", 
		0x0018, CSVScriptCommandInfo.BitCommand.IndexLabelAny
				| CSVScriptCommandInfo.BitCommand.OnNewStageUnabled, 
		Create, "BGMリソースラベル", "切り替え時間");

} // class CSVScriptCommandBGM

} // namespace Script
} // namespace ADV
