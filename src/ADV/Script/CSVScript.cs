/*
 * Parses CSV text into a fixed array of script commands, a table from index labels to command
 * positions, and a list of command ranges reachable by jumps. CreateWithCSVContent walks the rows
 * in order. For each row it trims trailing cells with CountColumn, looks up the command name in a
 * lazily built static dictionary, and checks ordering rules: Script first, then BGM rows, then
 * StageInit; StageInit and StageChange must pair up; Name must come before Talk. It then hands one
 * shared BuildInfo to the command's creator. Most bad rows only mark the parse as failed, so every
 * row is still checked before null is returned. Ordering errors return null at once. After
 * parsing, AddBlockInfo follows GoTo and Switch targets from index 0, and BuildInfo keeps state
 * across rows such as the speaker name and target-to-character mappings.
 */
using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

using VELVEREN.System;
using VELVEREN.System.Collections.Generic;
using VELVEREN.Data.CSV;

using ADV.Anim;
using ADV.Controller;
using ADV.Data;
using ADV.Resource;

namespace ADV.Script {

public class CSVScript : Script, IEnumerable {

	// 静的な定数｜コマンドの数
	public const int COMMAND_COUNT = 25;

	// 静的な変数｜文字から情報へのディクショナリ
	private static Dictionary<string, CSVScriptCommandInfo> _commandDict;

	// プロパティ
	public override Style style { get { return Style.CSV; } }
	public override CSVScript csvScript { get { return this; } }
	/// <summary>
	/// Returns null unless the first kept command is a Script command. The parse rules below make
	/// that command first in any script they produce.
	/// </summary>
	public override string scriptName {
		get {
			CSVScriptCommand cmd = CommandAt(0);
			if(cmd == null || cmd.commandID != CommandID.Script) return null;
			return cmd.dataLabel;
		}
	}
	public int commandCount { get { return _commands.Length; } }
	/// <summary>
	/// Incremented right after each command is added to the list, so for any instance built here it
	/// equals commandCount.
	/// </summary>
	public int enabledCommandCount { get { return _enabledCommandCount; } }

	// プライベートな変数
	private CSVScriptCommand[] _commands = null;
	private int _enabledCommandCount = 0;
	/// <summary>
	/// Values are positions in _commands, not CSV row numbers; blank and rejected rows are not
	/// counted.
	/// </summary>
	private Dictionary<string, int> _indexLabelDict;
	/// <summary>
	/// Holds ranges in the order AddBlockInfo discovers them, which also decides which range wins
	/// in SearchBlockInfoIndexWithScriptIndex.
	/// </summary>
	private BlockInfo[] _blockInfos;

	/// <summary>
	/// インスタンス化
	/// </summary>
	/// <param name="commands">コマンドの配列</param>
	/// <param name="enabledCommandCount">有効なコマンドの個数</param>
	/// <param name="indexLabelDict">インデックスラベルから行のインデックスへのディクショナリ</param>
	/// <param name="blockInfos">ブロックの配列</param>
	private CSVScript(CSVScriptCommand[] commands, int enabledCommandCount, Dictionary<string, int> indexLabelDict, BlockInfo[] blockInfos) {
		_commands = commands;
		_enabledCommandCount = enabledCommandCount;
		_indexLabelDict = indexLabelDict;
		_blockInfos = blockInfos;
	}

	/// <summary>
	/// 列挙子を返す
	/// </summary>
	/// <returns>CSVScriptCommandの列挙子</returns>
	public IEnumerator GetEnumerator() {
		// Goes through CommandAt, so it yields the commands in array order.
		for(int i = 0, l = commandCount; i < l; i++) yield return CommandAt(i);
	}

	/// <summary>
	/// 該当するインデックスのコマンドを返す
	/// </summary>
	/// <param name="index">インデックス</param>
	/// <returns>null: 該当するコマンドはない</returns>
	public CSVScriptCommand CommandAt(int index) {
		// A negative or too-large index raises IndexOutOfRangeException, which is caught so the
		// caller gets null instead.
		try {
			return _commands[index];
		} catch(IndexOutOfRangeException) {
			return null;
		}
	}

	/// <summary>
	/// インデックスラベルから、コマンドのインデックスを返す
	/// </summary>
	/// <param name="indexLabel">インデックスラベル</param>
	/// <returns>-1: 該当するインデックスはない</returns>
	public int IndexWithIndexLabel(string indexLabel) {
		// Null or empty labels never match and give -1 without touching the dictionary.
		if(String.IsNullOrEmpty(indexLabel)) return -1;

		int result;

		if(!_indexLabelDict.TryGetValue(indexLabel, out result)) result = -1;

		return result;
	}

	/// <summary>ブロック情報の個数</summary>
	public int blockInfoCount {
		get {
			return _blockInfos.Length;
		}
	}

	/// <summary>
	/// 指定したインデックスのブロック情報を返す
	/// </summary>
	/// <param name="index">インデックス</param>
	/// <returns>ブロック情報</returns>
	public BlockInfo BlockInfoAtIndex(int index) {
		if(index < 0 || index >= _blockInfos.Length) return null;
		return _blockInfos[index];
	}

	/// <summary>
	/// スクリプトコマンドのインデックスを含むブロック情報のインデックスを返す
	/// </summary>
	/// <param name="scriptIndex">スクリプトコマンドのインデックス</param>
	/// <returns>ブロック情報のインデックス</returns>
	public int SearchBlockInfoIndexWithScriptIndex(int scriptIndex) {
		// Checks ranges one by one, inclusive at both ends. Ranges can overlap, for example [3,8]
		// recorded after [5,8], and then the earlier-added range wins. Indices inside no range
		// give -1.
		if(scriptIndex < 0 || scriptIndex >= _commands.Length) return -1;

		foreach(IndexValuePair<BlockInfo> pair in ArrayTool.GetIndexValueEnumerable(_blockInfos)) {
			BlockInfo info = pair.value;
			if(scriptIndex >= info.startIndex && scriptIndex <= info.endIndex) return pair.index;
		}
		return -1;
	}

	/// <summary>
	/// 指定したインデックスを含むブロック情報を返す
	/// </summary>
	/// <param name="index">スクリプトコマンドのインデックス</param>
	/// <returns>ブロック情報</returns>
	public BlockInfo SearchBlockInfoWithIndex(int index) {
		// Reuses the parameter to hold the block position before indexing the array.
		index = SearchBlockInfoIndexWithScriptIndex(index);
		if(index < 0) return null;
		return _blockInfos[index];
	}

	/// <summary>ブロック情報の列挙型</summary>
	public IEnumerable<BlockInfo> blockInfoEnumerable { get { return ArrayTool.GetEnumerable(_blockInfos); } }

	/// <summary>
	/// ブロック情報
	/// </summary>
	public class BlockInfo {

		// プロパティ
		public int startIndex { get { return _startIndex; } }
		public int endIndex { get { return _endIndex; } }

		// プライベートな変数
		private int _startIndex;
		private int _endIndex;

		/// <summary>
		/// インスタンス化
		/// </summary>
		/// <param name="startIndex">開始インデックス</param>
		/// <param name="endIndex">終了インデックス</param>
		public BlockInfo(int startIndex, int endIndex) {
			// Both ends are inclusive, and endIndex is the position of the GoTo or Switch command
			// that closes the range.
			_startIndex = startIndex;
			_endIndex = endIndex;
		}
	}

	/// <summary>コマンドIDの列挙型</summary>
	public enum CommandID : byte {
		/// <summary>
		/// Values run from 0 to 24 in declaration order and are stored as a byte.
		/// </summary>
		Nil = 0x0,
		AnimWait,
		BG,
		BGM,
		Choice,
		Chr,
		ChrAnim,
		ChrDelete,
		ChrMode,
		ChrPat,
		ChrPos,
		EventBG,
		GoTo,
		Label,
		Mono,
		Name,
		Script,
		SE,
		StageAnim,
		StageChange,
		StageInit,
		Switch,
		Talk,
		Text,
		Wait,
	}

	// コマンドディクショナリ
	private static Dictionary<string, CSVScriptCommandInfo> commandDictionary {
		get {
			if(_commandDict == null) {
				// Names taken from these entries become dictionary keys, and Dictionary.Add throws
				// if two entries share a name.
				CSVScriptCommandInfo[] cmdInfoAry = {
					CSVScriptCommandAnimWait			.COMMAND_INFO,
					CSVScriptCommandBG					.COMMAND_INFO_BG,
					CSVScriptCommandBGM					.COMMAND_INFO,
					CSVScriptCommandChoice				.COMMAND_INFO,
					CSVScriptCommandChr					.COMMAND_INFO,
					CSVScriptCommandChrAnim				.COMMAND_INFO,
					CSVScriptCommandChrDelete			.COMMAND_INFO,
					CSVScriptCommandChrMode				.COMMAND_INFO,
					CSVScriptCommandChrPat				.COMMAND_INFO,
					CSVScriptCommandChrPos				.COMMAND_INFO,
					CSVScriptCommandEventBG				.COMMAND_INFO_EVBG,
					CSVScriptCommandGoTo				.COMMAND_INFO,
					CSVScriptCommandLabel				.COMMAND_INFO,
					CSVScriptCommandMono				.COMMAND_INFO,
					CSVScriptCommandName				.COMMAND_INFO,
					CSVScriptCommandScript				.COMMAND_INFO,
					CSVScriptCommandSE					.COMMAND_INFO,
					CSVScriptCommandStageAnim			.COMMAND_INFO,
					CSVScriptCommandStageChange			.COMMAND_INFO,
					CSVScriptCommandStageInit			.COMMAND_INFO,
					CSVScriptCommandSwitch				.COMMAND_INFO,
					CSVScriptCommandTalk				.COMMAND_INFO,
					CSVScriptCommandText				.COMMAND_INFO,
					CSVScriptCommandWait				.COMMAND_INFO,
				};
				// Capacity matches the array, so filling it never grows the table.
				_commandDict = new Dictionary<string, CSVScriptCommandInfo>(cmdInfoAry.Length);
				foreach(CSVScriptCommandInfo cmdInfo in cmdInfoAry)
					_commandDict.Add(cmdInfo.name, cmdInfo);
			}

			return _commandDict;
		}
	}

	/// <summary>
	/// CSV文字列からインスタンスを生成
	/// </summary>
	/// <param name="csvContent">CSV文字列</param>
	/// <param name="resourceGetter">リソース取得クラスのインスタンス</param>
	/// <param name="chrAnimMngr">キャラアニメーション管理クラスのインスタンス</param>
	/// <param name="stgAnimMngr">ステージアニメーション管理クラスのインスタンス</param>
	/// <returns>スクリプト部分</returns>
	public static new CSVScript CreateWithCSVContent(string csvContent, IResourceGetter resourceGetter, AnimationManager chrAnimMngr, AnimationManager stgAnimMngr, CreatingCommand crtCmd = CreatingCommand.Nil) {
		// A null parse result returns null without logging, while an empty list is logged below.
		List<List<string>> contents = Serialization.CreateListWithCSVString(csvContent);
		if(contents == null) return null;

		var cmdDict = commandDictionary;
		int length = contents.Count;

		if(length == 0) {
			Debug.Log("スクリプトに内容がない");
			return null;
		}

		var indexLabelDict = new Dictionary<string, int>(length);
		// One BuildInfo serves every row. Per-row fields are overwritten each pass, while the
		// speaker name, character mappings and script command carry over to later rows.
		var buildInfo = new BuildInfo(resourceGetter, chrAnimMngr, stgAnimMngr, crtCmd);
		CSVScriptCommandInfo cmdInfo;
		// Half the row count is only a capacity guess for the list.
		var commandList = new List<CSVScriptCommand>(length / 2);
		string columnStr;
		int refIndex;
		string name = null;
		// Once false, parsing goes on so that every row's errors get reported, and null is
		// returned after the loop.
		bool isEnabled = true;
		// True from a StageInit row until the matching StageChange row.
		bool inStageAnim = false;
		CreatingPhase phase = CreatingPhase.Init;
		int enabledCommandCount = 0;
		for(var rowIndex = 0; rowIndex < length; rowIndex++) {
			buildInfo.columns = contents[rowIndex];
			// CountColumn also removes the trimmed cells from the row list, so creators see only
			// the meaningful columns.
			buildInfo.columnCount = CountColumn(buildInfo.columns);
			// コマンドがない行はスキップする
			if(buildInfo.columnCount == 0) continue;
			// コマンドとインデックスラベルがない行はエラーとして登録する
			buildInfo.rowIndex = rowIndex;
			// A row with content only in column 0 has a label but no command name.
			if(buildInfo.columnCount < 2) {
				isEnabled = false;
				CSVScriptCommand.AddCreatingError("有効なコマンドではない", rowIndex);
				continue;
			}
			// 存在しないコマンドはエラーとして登録する
			columnStr = buildInfo.columns[1];
			// Lookup uses the default string comparer, so the name must match exactly, including
			// case.
			if(!cmdDict.TryGetValue(columnStr, out cmdInfo)) {
				isEnabled = false;
				CSVScriptCommand.AddCreatingError(columnStr + "は有効なコマンドではない", rowIndex);
				continue;
			}
			// 行の情報を追加する
			buildInfo.commandInfo = cmdInfo;
			CommandID commandID = cmdInfo.commandID;
			// Commands marked onAnimationUnabled abort the whole parse when they appear between
			// StageInit and StageChange.
			if(inStageAnim && cmdInfo.onAnimationUnabled) {
				CSVScriptCommand.AddCreatingError("次ステージ設定中に置くことはできない", buildInfo);
				return null;
			}
			switch(commandID) {
				// A StageChange with no open StageInit aborts. A second StageInit before
				// StageChange only sets the flag again.
				case CommandID.StageChange:
					if(!inStageAnim) {
						CSVScriptCommand.AddCreatingError(CSVScriptCommandStageInit.COMMAND_INFO.name + "がない", buildInfo);
						return null;
					}
					inStageAnim = false;
				break;
				case CommandID.StageInit:
					inStageAnim = true;
				break;
			}
			// Holds the state after this row's own effect: a StageInit row sees true and a
			// StageChange row sees false.
			buildInfo.inAnim = inStageAnim;
			// A Name row's creator still sees the previous speaker, because the name is updated
			// only after the command is built.
			buildInfo.name = name;
			// コマンドを生成する
			CSVScriptCommand cmd = CreateCommand(buildInfo, cmdInfo);
			// The row is dropped and the parse is marked as failed.
			if(cmd == null) {
				isEnabled = false;
				continue;
			}
			// インデックスラベルを登録する
			columnStr = cmd.indexLabel;
			if(columnStr != null) {
				// The first row to use a label keeps it, and a later duplicate is reported with
				// that 1-based row. Stored values are positions in commandList.
				if(indexLabelDict.TryGetValue(columnStr, out refIndex)) {
					isEnabled = false;
					CSVScriptCommand.AddCreatingError(String.Format("インデックスラベルが行{0}と重複", commandList[refIndex].rowIndex + 1), buildInfo);
				} else {
					// The list count before the add at the end of this pass is the index this
					// command will get.
					indexLabelDict[columnStr] = commandList.Count;
				}
			}
			// 最初のコマンドがスクリプトコマンドではない場合はエラーに登録する
			switch(phase) {
				// Invalid rows before the first command do not advance the phase, but the first
				// accepted command must be Script or the parse aborts.
				case CreatingPhase.Init:
					if(commandID == CommandID.Script) {
						phase = CreatingPhase.WaitInit;
					} else {
						CSVScriptCommand.AddCreatingError(String.Format("スクリプトの先頭は、{0}でなければならない", CSVScriptCommandScript.COMMAND_INFO.name), buildInfo);
						return null;
					}
				break;

				// Any number of BGM rows may follow Script. For example, Script, BGM, BGM,
				// StageInit reaches Any, while Script followed by Talk aborts.
				case CreatingPhase.WaitInit:
					if(commandID != CommandID.BGM) {
						if(commandID == CommandID.StageInit) {
							phase = CreatingPhase.Any;
						} else {
							CSVScriptCommand.AddCreatingError(String.Format("スクリプトの先頭は、初期化以外は{0}でなければならない", CSVScriptCommandStageInit.COMMAND_INFO.name), buildInfo);
							return null;
						}
					}
				break;
			}
			switch(commandID) {
				// The speaker stays set for every later row until another Name row replaces it.
				case CommandID.Name:
					name = cmd.targetLabel;
				break;
				case CommandID.Talk:
					// A Talk before any Name fails the parse but is still added. Setting the name
					// to "dummy" means only the first such Talk is reported.
					if(name == null) {
						isEnabled = false;
						CSVScriptCommand.AddCreatingError("名前の指定前に使用することはできない", buildInfo);
						name = "dummy";
					}
				break;
			}
			// 先頭はスクリプトコマンドのチェック
			if(rowIndex == 0) {
				if(commandID != CommandID.Script) {
					CSVScriptCommand.AddCreatingError("スクリプトコマンドで始まっていない", buildInfo);
					continue;
				}
				buildInfo.scriptCommand = (CSVScriptCommandScript) cmd;
			}
			// コマンド・個数を増やす
			commandList.Add(cmd);
			enabledCommandCount++;
		}
		// 最終的な確認
		if(inStageAnim) {
			isEnabled = false;
			Debug.Log(CSVScriptCommandStageChange.COMMAND_INFO.name + "がない");
		}
		if(!isEnabled) return null;

		var commandAry = commandList.ToArray();
		// Block discovery starts at command 0 and recursively adds each range that a jump reaches.
		var blockInfos = new List<BlockInfo>();
		// ブロック情報の登録
		AddBlockInfo(commandAry, indexLabelDict, blockInfos, 0);

		// The constructor gets its own copy of the label table.
		return new CSVScript(
			commandAry,
			enabledCommandCount,
			new Dictionary<string, int>(indexLabelDict),
			blockInfos.ToArray()
		);
	}

	/// <summary>
	/// ブロック情報にブロックを追加する
	/// </summary>
	/// <param name="cmdAry">コマンド配列</param>
	/// <param name="indexLabelDict">インデックスラベル辞書</param>
	/// <param name="blockInfos">ブロック情報リスト</param>
	/// <param name="startIndex">開始インデックス</param>
	private static void AddBlockInfo(CSVScriptCommand[] cmdAry, Dictionary<string, int> indexLabelDict, List<BlockInfo> blockInfos, int startIndex) {
		// Stops when the start already lies inside a recorded range. Because each range is added
		// before its targets are followed, a GoTo at 10 that jumps back to 0 ends here and does
		// not recurse forever.
		foreach(BlockInfo info in blockInfos) if(startIndex >= info.startIndex && startIndex <= info.endIndex) return;

		int commandCount = cmdAry.Length;
		// A range closes at the first GoTo or Switch. If the scan reaches the end of the array
		// without one, no range is added for this start.
		for(int i = startIndex; i < commandCount; i++) {
			CSVScriptCommand cmd = cmdAry[i];
			CommandID id = cmd.commandID;
			switch(id) {
				case CommandID.GoTo: {
					// The range includes the GoTo itself.
					blockInfos.Add(new BlockInfo(startIndex, i));
					int jumpIndex;
					// Labels not found in this script are skipped, so cross-script jumps add no
					// block.
					if(indexLabelDict.TryGetValue(cmd.dataLabel, out jumpIndex)) AddBlockInfo(cmdAry, indexLabelDict, blockInfos, jumpIndex);
				} return;
				// Each Switch label that exists in this script is followed depth-first, in label
				// order.
				case CommandID.Switch: {
					blockInfos.Add(new BlockInfo(startIndex, i));
					int jumpIndex;
					int labelCount = cmd.dataLabelCount;
					for(int j = 0; j < labelCount; j++) {
						if(indexLabelDict.TryGetValue(cmd.DataLabelAt(j), out jumpIndex)) AddBlockInfo(cmdAry, indexLabelDict, blockInfos, jumpIndex);
					}
				} return;
			}
		}
	}

	/// <summary>
	/// 空列とコメント列を検出し以降を全て除去する
	/// </summary>
	/// <param name="columns">文字列の配列</param>
	/// <returns>列の個数</returns>
	private static int CountColumn(List<string> columns) {
		// Trimming rules, traced: ["L","Talk","","#c"] gives 2; ["L","Talk","#c","x"] gives 2;
		// ["","Talk","hi"] gives 3 because a later non-empty cell cancels an empty one; ["#note"]
		// gives 0, so the row is skipped.
		if(columns == null) return 0;

		int columnCount = columns.Count;
		if(columnCount == 0) return 0;

		string str;
		int index;
		int nilIndex = -1;

		for(index = 0; index < columnCount; index++) {
			str = columns[index];
			// Remembers only the first empty cell of the current run of empty cells.
			if(String.IsNullOrEmpty(str)) {
				if(nilIndex < 0) nilIndex = index;
				continue;
			}
			// Only a "#" at the start of a cell marks a comment.
			if(!str.StartsWith("#")) {
				nilIndex = -1;
				continue;
			}

			// コメントマークある場合は、直前の空列の位置を調べる
			if(nilIndex >= 0) break;

			// A comment with no empty cells before it is cut at its own position.
			nilIndex = index;
			break;
		}

		if(nilIndex >= 0) {
			// 除去する
			columns.RemoveRange(nilIndex, columnCount - nilIndex);
			columnCount = nilIndex;
		}

		return columnCount;
	}

	/// <summary>
	/// 新しいコマンドを生成する
	/// </summary>
	/// <param name="buildInfo">生成情報</param>
	/// <param name="cmdInfo">生成情報</param>
	/// <returns>コマンド</returns>
	private static CSVScriptCommand CreateCommand(BuildInfo buildInfo, CSVScriptCommandInfo cmdInfo) {
		// 列数チャック
		if(!cmdInfo.IsColumnCountEnabled(buildInfo.columnCount)) {
			// Each command sets its own allowed column counts. The error is reported here and the
			// row is rejected.
			CSVScriptCommand.AddColumnCountError(buildInfo);
			return null;
		}

		// インデックスラベルチェック
		if(!GetIndexLabel(buildInfo, cmdInfo)) return null;

		// Called only after buildInfo.indexLabel is set, so the creator can read the label.
		return cmdInfo.Creater(buildInfo);
	}

	/// <summary>
	/// インデックスラベルを取得し、必要なインデックスラベルがあるか判定する
	/// </summary>
	/// <param name="buildInfo">生成情報</param>
	/// <param name="cmdInfo">コマンド情報</param>
	/// <returns>生成可能フラグ</returns>
	private static bool GetIndexLabel(BuildInfo buildInfo, CSVScriptCommandInfo cmdInfo) {
		// isNil is true when the command's rule is Need, meaning a label is required.
		bool isNil = (cmdInfo.indexLabelRule == CSVScriptCommandInfo.IndexLabelRule.Need);
		bool result = true;

		var columns = buildInfo.columns;

		if(columns == null || columns.Count == 0) {
			buildInfo.indexLabel = null;
			result = !isNil;
		} else {
			string indexLabel = columns[0];
			// An empty label cell is treated as no label.
			if(String.IsNullOrEmpty(indexLabel)) indexLabel = null;
			buildInfo.indexLabel = indexLabel;
			// A missing label fails only when the rule requires one.
			result = (indexLabel == null && isNil) ? false : true;
		}

		if(!result) CSVScriptCommand.AddCreatingError("インデックスラベルがない", buildInfo);

		return result;
	}

	/// <summary>
	/// 生成時の情報
	/// </summary>
	public class BuildInfo {
		/// <summary>
		/// The current row after CountColumn has trimmed it.
		/// </summary>
		public List<string> columns;
		public CSVScriptCommandInfo commandInfo;
		public int columnCount;
		public string indexLabel;
		public bool inAnim;
		/// <summary>
		/// Zero-based CSV row, counting blank rows.
		/// </summary>
		public int rowIndex;
		public string name;
		public CSVScriptCommandScript scriptCommand;

		/// <summary>キャラアニメーション管理クラスのインスタンス</summary>
		public AnimationManager characterAnimationManager { get { return _chrAnimMngr; } }
		/// <summary>ステージアニメーション管理クラスのインスタンス</summary>
		public AnimationManager stageAnimationManager { get { return _stgAnimMngr; } }
		/// <summary>生成対象のコマンド</summary>
		public CreatingCommand cmd { get { return _cmd; } }
		/// <summary>リソース取得クラスのインスタンス</summary>
		public IResourceGetter resourceGetter { get { return _resourceGetter; } }
		/// <summary>名前が定義されているかどうか</summary>
		public bool isNameDefined { get { return name != null; } }

		// プライベートな変数
		private AnimationManager _chrAnimMngr;
		private AnimationManager _stgAnimMngr;
		private CreatingCommand _cmd;
		private IResourceGetter _resourceGetter;
		/// <summary>
		/// These tables are created on first write, so the getters return null until something has
		/// been set.
		/// </summary>
		private Dictionary<string, string> _targetToChrDict;
		private Dictionary<string, string> _targetToModeDict;
		private Dictionary<string, Dictionary<string, string>> _chrPatDict;
		private StringBuilder _sb;

		/// <summary>
		/// インスタンス化
		/// </summary>
		/// <param name="resourceGetter">リソース取得クラスのインスタンス</param>
		/// <param name="chrAnimMngr">キャラアニメーション管理クラスのインスタンス</param>
		/// <param name="stgAnimMngr">ステージアニメーション管理クラスのインスタンス</param>
		/// <param name="cmd">生成対象のコマンド</param>
		public BuildInfo(IResourceGetter resourceGetter, AnimationManager chrAnimMngr, AnimationManager stgAnimMngr, CreatingCommand cmd) {
			_resourceGetter = resourceGetter;
			_chrAnimMngr = chrAnimMngr;
			_stgAnimMngr = stgAnimMngr;
			_cmd = cmd;
		}

		/// <summary>
		/// ターゲットに設定されているキャラIDを取得
		/// </summary>
		/// <param name="target">ターゲット</param>
		/// <returns>キャラID</returns>
		public string CharacterWithTarget(string target) {
			if(_targetToChrDict == null) return null;
			string chrID;
			_targetToChrDict.TryGetValue(target, out chrID);
			return chrID;
		}

		/// <summary>
		/// ターゲットにキャラIDを設定
		/// </summary>
		/// <param name="target">ターゲット</param>
		/// <param name="chr">キャラID</param>
		public void SetCharacterWithTarget(string target, string chr) {
			if(_targetToChrDict == null) _targetToChrDict = new Dictionary<string, string>(4);
			// Giving a target a new character clears its mode, so a mode set for the previous
			// character does not carry over.
			if(_targetToModeDict != null) _targetToModeDict.Remove(target);
			_targetToChrDict[target] = chr;
		}

		/// <summary>
		/// ターゲットに設定されているモードを取得
		/// </summary>
		/// <param name="target">ターゲット</param>
		/// <returns>モード</returns>
		public string CharacterModeWithTarget(string target) {
			if(_targetToModeDict == null) return null;
			string mode;
			_targetToModeDict.TryGetValue(target, out mode);
			return mode;
		}

		/// <summary>
		/// ターゲットにモードを設定
		/// </summary>
		/// <param name="target">ターゲット</param>
		/// <param name="mode">モード</param>
		public void SetCharacterModeWithTarget(string target, string mode) {
			if(_targetToModeDict == null) _targetToModeDict = new Dictionary<string, string>(4);
			_targetToModeDict[target] = mode;
		}

		/// <summary>
		/// キャラの立ち絵ラベルの変換を取得する
		/// </summary>
		/// <param name="target">ターゲット</param>
		/// <param name="pat">srcラベル</param>
		/// <returns>destラベル</returns>
		public string ConvertChrPatternLabel(string target, string pat) {
			// Returns null when no character has been assigned to the target.
			string chr = CharacterWithTarget(target);
			if(chr == null) return null;

			string mode = CharacterModeWithTarget(target);
			if(_chrPatDict == null) _chrPatDict = new Dictionary<string, Dictionary<string, string>>(4);
			Dictionary<string, string> dict;
			// Resource keys are cached per character, mode and pattern.
			if(!_chrPatDict.TryGetValue(chr, out dict)) {
				dict = new Dictionary<string, string>(4);
				_chrPatDict[chr] = dict;
			}
			string resourcePatLabel;
			// Cache key, for example: mode "a" and pattern "b" give "a/b", and with no mode the
			// key is just "b".
			string modePat = (mode != null) ? mode + "/" + pat : pat;
			if(!dict.TryGetValue(modePat, out resourcePatLabel)) {
				// The resource getter is asked only once per character and key, and later calls
				// reuse the cached result.
				resourcePatLabel = _resourceGetter.CreateCharacterResourceKey(chr, mode, pat);
				dict[modePat] = resourcePatLabel;
			}

			return resourcePatLabel;
		}

		/// <summary>
		/// ユーティリティメソッド込みの文字列ビルダ
		/// </summary>
		public StringBuilder stringBuilder {
			// Every access returns the same builder emptied, so text built earlier through this
			// property is wiped by the next access.
			get {
				if(_sb == null)
					_sb = new StringBuilder();
				else
					_sb.Length = 0;
				return _sb;
			}
		}
	}

	/// <summary>生成時のコマンドの列挙型</summary>
	[Flags]
	public enum CreatingCommand {
		/// <summary>
		/// Passed through BuildInfo.cmd to creators and not read anywhere in this parser.
		/// </summary>
		Nil	= 0x00,
		/// <summary>テキスト系のみ</summary>
		OnlyText = 0x01,
	}

	/// <summary>生成時の段階の列挙型</summary>
	private enum CreatingPhase : byte {
		/// <summary>
		/// Init expects Script, WaitInit accepts BGM until StageInit arrives, and Any puts no limit
		/// on order.
		/// </summary>
		Init		= 0x0,
		WaitInit	= 0x1,
		Any			= 0x2,
	}
}
}
