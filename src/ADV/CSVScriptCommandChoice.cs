/*
 * Builds the choice script command: Create reads a variable name, then pairs of choice text and
 * integer value. The command serves the texts through DataLabelAt and the values through
 * IntValueAt, indexed alike, so choice i goes with value i. Every column is checked before the
 * result is decided, so one row reports all of its faulty columns at once.
 */
using UnityEngine;
using VELVEREN.System;

namespace ADV
{
namespace Script
{

/// <summary>
/// 選択肢のコマンド
/// </summary>
public class CSVScriptCommandChoice : CSVScriptCommand
{

string _varLabel;
string[] _choiceArray;
int[] _valueArray;

private CSVScriptCommandChoice(string indexLabel, string varLabel, string[] choiceArray, int[] valueArray, int rowIndex)
		: base(COMMAND_INFO, indexLabel, rowIndex)
{
	_varLabel = varLabel;
	_choiceArray = choiceArray;
	_valueArray = valueArray;
}

/// <summary>
/// ターゲットのラベル(変数名)
/// </summary>
public override string targetLabel {
	get { return _varLabel; }
}

/// <summary>
/// 選択肢の個数
/// </summary>
public override int dataLabelCount {
	get {
		// Returning 0 instead of the base -1 makes CreateDataLabelArray give an empty array rather
		// than null.
		if(_choiceArray == null) return 0;
		return _choiceArray.Length;
	}
}

/// <summary>
/// 選択肢
/// </summary>
/// <param name="index">インデックス</param>
/// <returns>選択肢</returns>
public override string DataLabelAt(int index)
{
	// Any exception, such as an index outside the array, yields null.
	try {
		return _choiceArray[index];
	} catch(System.Exception) {}
	return null;
}

/// <summary>
/// 値の個数
/// </summary>
public override int intValueCount {
	get { return _valueArray.GetCount(); }
}

/// <summary>
/// 値
/// </summary>
/// <param name="index">インデックス</param>
/// <returns>値</returns>
public override int IntValueAt(int index)
{
	return _valueArray.GetAt(index);
}

/// <summary>
/// 作成
/// </summary>
/// <param name="buildInfo">ビルド情報</param>
/// <returns>選択肢コマンド</returns>
public static CSVScriptCommandChoice Create(CSVScript.BuildInfo buildInfo)
{
	bool result = true;
	string varLabel;
	if(!GetTextParam(buildInfo, 2, 0, out varLabel)) {
		result = false;
	}
	int columnCount = buildInfo.columnCount;
	// Each pair takes two columns after the first three; for 7 columns, len is 2 and the loop
	// reads columns 3/4 and then 5/6.
	int len = (columnCount - 3) / 2;
	string[] cArray = new string[len];
	int[] vArray = new int[len];
	for(int i = 0, j = 3; j < columnCount; j += 2, i++) {
		// Parameter names are offset by 2 from the columns, so column 3 reports name 1 (選択肢1) and
		// column 4 reports name 2 (値1); name 0 is the variable name.
		int k = j - 2;
		if(!GetTextParam(buildInfo, j, k, out cArray[i])) {
			result = false;
		}
		if(!GetIntParam(buildInfo, j + 1, k + 1, out vArray[i])) {
			result = false;
		}
	}
	if(!result) return null;
	return new CSVScriptCommandChoice(buildInfo.indexLabel, varLabel, cArray, vArray, buildInfo.rowIndex);
}

public static CSVScriptCommandInfo COMMAND_INFO = new CSVScriptCommandInfo(
		CSVScript.CommandID.Choice, "choice", 
		0x0A80, CSVScriptCommandInfo.BitCommand.OnNewStageUnabled,
		Create, "変数名",
		"選択肢1", "値1", "選択肢2", "値2", "選択肢3", "値3", "選択肢4", "値4");

} // class CSVScriptCommandChoice

} // namespace Script
} // namespace ADV
