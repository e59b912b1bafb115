using ADV.Resource;

namespace ADV
{
namespace Script
{
/// <summary>
/// 背景コマンド
/// </summary>
public class CSVScriptCommandBG : CSVScriptCommand
{

BGResourceInfo _rsrcInfo;

protected CSVScriptCommandBG(string indexLabel, BGResourceInfo rsrcInfo, int rowIndex, CSVScriptCommandInfo commandInfo)
		: base(commandInfo, indexLabel, rowIndex)
{
	_rsrcInfo = rsrcInfo;
}

/// <summary>
/// もしかして: this as CSVScriptCommandBG
/// </summary>
public override CSVScriptCommandBG bgCommand {
	get { return this; }
}

/// <summary>
/// 背景リソース情報
/// </summary>
public BGResourceInfo bgResourceInfo {
	get { return _rsrcInfo; }
}

/// <summary>
/// 背景コマンドを作成
/// コマンド情報のcreatorから参照される
/// </summary>
/// <param name="buildInfo">ビルド情報</param>
/// <returns>背景コマンド</returns>
public static CSVScriptCommandBG CreateBG(CSVScript.BuildInfo buildInfo)
{
	var resourceInfo = CreateResourceInfo(buildInfo);
	if(resourceInfo == null) return null;
	return new CSVScriptCommandBG(buildInfo.indexLabel, resourceInfo, buildInfo.rowIndex, buildInfo.commandInfo);
}

/// <summary>
/// 背景リソース情報の作成
/// </summary>
/// <param name="buildInfo">ビルド情報</param>
/// <returns>背景リソース情報</returns>
protected static BGResourceInfo CreateResourceInfo(CSVScript.BuildInfo buildInfo)
{
	string label;
	// Column 2 must be non-empty, otherwise null is returned with an error naming the resource
	// label.
	if(!GetTextParam(buildInfo, 2, 0, out label)) return null;
	return BGResourceInfo.Create(label);
}

/// <summary>
/// 背景コマンド情報
/// </summary>
public static CSVScriptCommandInfo COMMAND_INFO_BG = new CSVScriptCommandInfo(
		CSVScript.CommandID.BG, "bg", 
		0x0008, CSVScriptCommandInfo.BitCommand.IndexLabelAny,
		CreateBG, "背景リソースラベル");

} // class CSVScriptCommandBG

} // namespace Script
} // namespace ADV
