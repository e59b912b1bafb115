using System.Globalization;
using UnityEngine;
using ADV.Anim;
using VELVEREN.System.Collections.Generic;

namespace ADV
{
namespace Script
{

/// <summary>
/// CSVのスクリプトコマンドの基底クラス
/// </summary>
public abstract class CSVScriptCommand
{

CSVScriptCommandInfo _cmdInfo;
string _indexLabel;
int _rowIndex;

protected CSVScriptCommand(CSVScriptCommandInfo cmdInfo, string indexLabel, int rowIndex)
{
	_cmdInfo = cmdInfo;
	// An empty label is stored as null, so callers only need to test for null.
	_indexLabel = string.IsNullOrEmpty(indexLabel) ? null : indexLabel;
	_rowIndex = rowIndex;
}

/// <summary>
/// このスクリプトコマンドのコマンド情報
/// </summary>
public CSVScriptCommandInfo commandInfo {
	get { return _cmdInfo; }
}

public CSVScript.CommandID commandID {
	get { return _cmdInfo.commandID; }
}

// ============================================================

/// <summary>
/// もしかして: this as CSVScriptCommandBG
/// </summary>
public virtual CSVScriptCommandBG bgCommand {
	get { return null; }
}

/// <summary>
/// もしかして: this as CSVScriptCommandSE
/// </summary>
public virtual CSVScriptCommandSE seCommand {
	get { return null; }
}

/// <summary>
/// もしかして: this as CSVScriptCommandStageChange
/// </summary>
public virtual CSVScriptCommandStageChange stageChangeCommand {
	get { return null; }
}

/// <summary>
/// もしかして: this as CSVScriptCommandTextBase
/// </summary>
public virtual CSVScriptCommandTextBase textBaseCommand {
	get { return null; }
}

// ============================================================

/// <summary>
/// 行のインデックス
/// </summary>
public int rowIndex {
	get { return _rowIndex; }
}

/// <summary>
/// 名前ラベルまたは名前といった目印
/// </summary>
public virtual string indexLabel {
	get { return _indexLabel; }
}

/// <summary>
/// ターゲットのラベル
/// </summary>
public virtual string targetLabel {
	get { return null; }
}

/// <summary>
/// リソースラベル
/// </summary>
public virtual string resourceLabel {
	get { return null; }
}

/// <summary>
/// データラベル
/// </summary>
public virtual string dataLabel {
	get { return null; }
}

/// <summary>
/// アニメーションラベル
/// </summary>
public virtual AnimaterManager animaterManager {
	get { return null; }
}

/// <summary>
/// アニメーションパラメタ
/// </summary>
public virtual AnimationParams animationParams {
	get { return null; }
}

/// <summary>
/// データがnull判定
/// </summary>
public virtual bool isDataNull {
	get { return false; }
}

/// <summary>
/// データラベルの個数
/// </summary>
public virtual int dataLabelCount {
	// -1 means the command has no data labels, and CreateDataLabelArray then returns null; 0 means
	// an empty list.
	get { return -1; }
}

/// <summary>
/// Indexの値を返す
/// </summary>
/// <param name="index">インデックス</param>
/// <returns>値</returns>
public virtual string DataLabelAt(int index)
{
	return null;
}

/// <summary>
/// データラベルの配列出力
/// </summary>
/// <returns>データラベルの配列</returns>
public string[] CreateDataLabelArray()
{
	int cnt = dataLabelCount;
	if(cnt < 0) return null;
	var arr = new string[cnt];
	for(int i = 0; i < cnt; ++i) {
		arr[i] = DataLabelAt(i);
	}
	return arr;
}

/// <summary>
/// Intの値の個数
/// </summary>
public virtual int intValueCount {
	get { return -1; }
}

/// <summary>
/// Intの値を返す
/// </summary>
/// <param name="index">インデックス</param>
/// <returns>値</returns>
public virtual int IntValueAt(int index)
{
	return 0;
}

/// <summary>
/// 時間
/// </summary>
public virtual float time {
	get { return 0; }
}

/// <summary>
/// 時間がデフォルト値
/// </summary>
public virtual bool isTimeDefault {
	get { return false; }
}

/// <summary>
/// 速度
/// </summary>
public virtual float speed {
	get { return 0; }
}

/// <summary>
/// テキスト
/// </summary>
public virtual string text {
	get { return null; }
}

/// <summary>
/// オプションがあるか指定タイプと合っているか判定
/// </summary>
/// <param name="type">タイプ</param>
/// <param name="ret">戻り値</param>
/// <returns>実際にオプションがあるとき、真</returns>
public virtual bool OptionFor(string type, out bool ret)
{
	ret = false;
	return false;
}

// ============================================================

/// <summary>
/// 文字列がnullまたは、小文字で"default"が表現されているとき、真を返す
/// </summary>
/// <param name="buildInfo">ビルド情報</param>
/// <param name="columnIndex">列のインデックス</param>
/// <returns>文字列がnullまたは、小文字で"default"が表現されているとき、真</returns>
protected static bool IsDefault(CSVScript.BuildInfo buildInfo, int columnIndex)
{
	// A missing column counts as default, and so does an empty one or any casing of "default", for
	// example "Default".
	string str = buildInfo.columns.GetAt(columnIndex); // nullかも
	return string.IsNullOrEmpty(str) || string.Equals("default", str.ToLower());
}

/// <summary>
/// 時間を取得する
/// </summary>
/// <param name="buildInfo">ビルド情報</param>
/// <param name="columnIndex">列のインデックス</param>
/// <param name="cmd">取得時の操作内容</param>
/// <returns>時間</returns>
protected static float GetTime(CSVScript.BuildInfo buildInfo, int columnIndex, GetTimeCommand cmd = 0)
{
	if(columnIndex >= buildInfo.columnCount) return 0;
	string str = buildInfo.columns[columnIndex]; // nullかも
	float time;
	if(!float.TryParse(buildInfo.columns[columnIndex], NumberStyles.Float, CultureInfo.InvariantCulture, out time)) {
		AddCreatingError(string.Format("時間 {0} が数値ではない", str), buildInfo);
		return float.NaN;
	}
	if((cmd & GetTimeCommand.EnableZero) == 0) {
		// Unlike the other failures, this logs but returns 0, so callers that only check NaN
		// accept it.
		if(time == 0) {
			AddCreatingError("時間が0", buildInfo);
		}
	}
	if((cmd & GetTimeCommand.EnableMinus) == 0) {
		if(time < 0) {
			AddCreatingError(string.Format("時間 {0} が負であることは許されない", str), buildInfo);
			return float.NaN;
		}
	}
	return time;
}

/// <summary>
/// 列インデックスの範囲のチェック
/// </summary>
/// <param name="buildInfo">ビルド情報</param>
/// <param name="columnIndex">列のインデックス</param>
/// <returns>許容範囲のとき真</returns>
static bool CheckColumnIndex(CSVScript.BuildInfo buildInfo, int columnIndex)
{
	int count = buildInfo.columnCount;
	if(columnIndex < 0 || columnIndex >= count) {
		Debug.LogErrorFormat("columnIndex({0})が許容範囲(0～{1})外", columnIndex, count);
		return false;
	}
	return true;
}

/// <summary>
/// テキストパラメタ取得
/// </summary>
/// <param name="buildInfo">ビルド情報</param>
/// <param name="columnIndex">列のインデックス</param>
/// <param name="paramNameIndex">パラメタ名のインデックス</param>
/// <param name="textParam">取得したテキストパラメタ</param>
/// <returns>成功すると、真</returns>
protected static bool GetTextParam(CSVScript.BuildInfo buildInfo, int columnIndex, int paramNameIndex, out string textParam)
{
	// An index out of range is logged without the row context; an empty cell is reported against
	// the parameter name at paramNameIndex.
	if(!CheckColumnIndex(buildInfo, columnIndex)) {
		textParam = null;
		return false;
	}
	textParam = buildInfo.columns[columnIndex];
	if(string.IsNullOrEmpty(textParam)) {
		AddCreatingError(buildInfo.commandInfo.GetLabelNameAt(paramNameIndex) + "が空", buildInfo);
		return false;
	}
	return true;
}

/// <summary>
/// 整数のパラメタの取得
/// </summary>
/// <param name="buildInfo">ビルド情報</param>
/// <param name="columnIndex">列のインデックス</param>
/// <param name="paramNameIndex">パラメタ名のインデックス</param>
/// <param name="intParam">取得した整数パラメタ</param>
/// <returns>成功すると、真</returns>
protected static bool GetIntParam(CSVScript.BuildInfo buildInfo, int columnIndex, int paramNameIndex, out int intParam)
{
	if(!CheckColumnIndex(buildInfo, columnIndex)) {
		intParam = 0;
		return false;
	}
	// Unlike GetTextParam, an empty cell is reported as not an integer, and intParam is then 0.
	if(!int.TryParse(buildInfo.columns[columnIndex], out intParam)) {
		AddCreatingError(buildInfo.commandInfo.GetLabelNameAt(paramNameIndex) + "が整数ではない", buildInfo);
		return false;
	}
	return true;
}

/// <summary>
/// オプション文字列の整理
/// </summary>
/// <param name="opt">オプション</param>
/// <param name="buildInfo">ビルド情報</param>
/// <returns>整理された文字列</returns>
protected static string FitOptionString(string opt, CSVScript.BuildInfo buildInfo)
{
	if(opt == null) return null; // 毎回チェックするのが微妙。
	// アンダースコアは切る。アンダースコア単語を想定しているため、単語ごとに大文字にする
	var sb = buildInfo.stringBuilder;
	bool upper = true;
	int len = opt.Length;
	for(int i = 0; i < len; ++i) {
		char c = opt[i];
		if(c == '_') {
			upper = true;
			continue;
		}
		if(upper) {
			if(c >= 'a' && c <= 'z') c = (char)(c + 'A' - 'a');
			upper = false;
		}
		sb.Append(c);
	}
	if(sb.Length >= 2 && sb[0] == 'I' && sb[1] == 's') sb[0] = 'i';
	string result = sb.ToString();
	sb.Length = 0;
	return result;
}

/// <summary>
/// 作成時エラーをリストに追加
/// </summary>
/// <param name="text">テキスト</param>
/// <param name="buildInfo">ビルド情報</param>
/// <param name="columnIndex">列インデックス</param>
public static void AddCreatingError(string text, CSVScript.BuildInfo buildInfo, int columnIndex)
{
	// Rows and columns are reported one-based, so row index 0 prints as row 1; a negative column
	// is left out.
	string tx = "エラー 行:" + (buildInfo.rowIndex + 1);
	if(columnIndex >= 0) tx += " 列:" + (columnIndex + 1);
	tx += " コマンド:" + buildInfo.commandInfo.name;
	var ss = buildInfo.scriptCommand;
	if(ss != null) {
		tx += " スクリプト:" + ss.dataLabel;
	}
	tx += " " + text;
	Debug.LogError(tx);
}

public static void AddCreatingError(string text, CSVScript.BuildInfo buildInfo)
{
	AddCreatingError(text, buildInfo, -1);
}

public static void AddCreatingError(string text, int rowIndex)
{
	Debug.LogErrorFormat("エラー:行{0} {1}", rowIndex + 1, text);
}

public static void AddColumnCountError(CSVScript.BuildInfo buildInfo)
{
	AddCreatingError(string.Format("列数{0}は不当", buildInfo.columnCount), buildInfo);
}

/// <summary>
/// 時間取得用のコマンドの種類
/// </summary>
[System.Flags]
public enum GetTimeCommand : byte {
	Normal = 0x00,
	EnableZero = 0x01,
	EnableMinus = 0x02,
}

} // class CSVScriptCommand

} // namespace Script
} // namespace ADV
