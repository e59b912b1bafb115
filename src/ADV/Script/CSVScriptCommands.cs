/*
 * Builds script commands from CSV rows. Each command class has a private constructor and a static
 * Create. Create reads the row's columns from a CSVScript.BuildInfo, checks them, records problems
 * through AddCreatingError, and returns null if any check failed. Each class registers itself
 * through a static CSVScriptCommandInfo. That info pairs a command ID and name with a bit mask of
 * allowed column counts, the index-label rule and stage flag, the Create delegate, and names for
 * the parameter columns. Parameters start at column 2. Built commands hand their values back
 * through CSVScriptCommand overrides such as targetLabel, dataLabel, resourceLabel, time and
 * animationParams. Some checks use Adventure.adventure or the build's managers and are skipped
 * when those are null.
 */
using UnityEngine;
using System;
using ADV.Anim;
using ADV.Chr;
using ADV.Resource;
using ADV.Script;
using ADV.Stage;
using TextType = ADV.Script.Script.TextType;
using SEStyle = ADV.Script.Script.SEStyle;

namespace ADV.Script {
	/// <summary>
	/// フィグラコマンド実行命令
	/// </summary>
	public class CSVScriptCommandChrPat : CSVScriptCommand {

		#region 変数

		/// <summary>
		/// キャラクター<para/>
		/// ターゲット
		/// </summary>
		private string _targetLabel;

		/// <summary>
		/// キャラクター<para/>
		/// データ
		/// </summary>
		private string _dataLabel;

		/// <summary>
		/// キャラクター<para/>
		/// リソース
		/// </summary>
		private string _rsrcLabel;

		/// <summary>
		/// キャラクター<para/>
		/// アニメーションパラメタ
		/// </summary>
		private AnimationParams _animPrms;

		#endregion

		#region コンストラクタ

		/// <summary>
		/// コンストラクタ
		/// </summary>
		private CSVScriptCommandChrPat(string indexLabel, string targetLabel, string dataLabel, string rsrcLabel, AnimationParams animPrms, int rowIndex) : base(COMMAND_INFO, indexLabel, rowIndex) {
			// The parameters are stored as given and may be null. Create passes null when column 4
			// holds an explicit zero time.
			_targetLabel = targetLabel;
			_dataLabel = dataLabel;
			_rsrcLabel = rsrcLabel;
			_animPrms = animPrms;
		}

		#endregion

		#region CSVScriptCommand 実装
		/// <summary>
		/// 指定したターゲットラベル配列を返す<para/>
		/// 有効になるのはターゲットラベルがセットされている時のみ<para/>
		/// thisがセットされている場合は、それと同じ物を返す
		/// </summary>
		public override string targetLabel {
			get { return _targetLabel; }
		}

		/// <summary>
		/// 指定したデータラベル配列を返す<para/>
		/// 有効になるのはデータラベルがセットされている時のみ
		/// </summary>
		public override string dataLabel {
			get { return _dataLabel; }
		}

		/// <summary>
		/// リソースラベル
		/// </summary>
		public override string resourceLabel {
			get { return _rsrcLabel; }
		}

		/// <summary>
		/// データラベルが nullか
		/// </summary>
		public override bool isDataNull {
			// Compares against the literal text "null" written in the data column, not against a
			// null reference. A null _dataLabel therefore gives false.
			get { return "null".Equals(_dataLabel); }
		}

		/// <summary>
		/// アニメーションパラメタ
		/// </summary>
		public override AnimationParams animationParams {
			get { return _animPrms; }
		}

		#endregion

		#region その他

		/// <summary>
		/// ビルド情報から生成<para/>
		/// エラー関連の操作を行うので、エラーがある場合呼び出し元でコマンド破棄
		/// </summary>
		public static CSVScriptCommandChrPat Create(CSVScript.BuildInfo buildInfo) {

			// Failures are gathered in tIsOK instead of returning at once. This way the target and
			// the data column are both checked, and each can report its own error for the same
			// row.
			bool tIsOK = true;

			string tTargetLabel;
			string tDataLabel;
			string tResourceLabel;
			AnimationParams animParams;

			// ターゲット
			if (!GetTextParam(buildInfo, 2, 0, out tTargetLabel)) {
				tIsOK = false;
			}

			// データ
			if (!GetTextParam(buildInfo, 3, 1, out tDataLabel)) {
				tIsOK = false;
			}

			// 時間
			animParams = null;
			// COMMAND_INFO accepts four or five columns ((1 << 4) | (1 << 5)). Column 4, when
			// present, holds the time.
			switch (buildInfo.columnCount) {
			// Without a time column, and for any other count reaching this switch, the default
			// appear/disappear parameters from CharacterAppearDisappearAnimaterManager are used.
			case 4:
			default:
				animParams = CharacterAppearDisappearAnimaterManager.PrepareDefaultAppearDisappearAnimationParams();
				break;
			case 5:
				// While buildInfo.inAnim is set, a fifth column is rejected outright, even if it
				// says default.
				if (buildInfo.inAnim) {
					tIsOK = false;
					AddCreatingError("ステージ初期化中は時間を指定することはできない", buildInfo);

				} else if (IsDefault(buildInfo, 4)) {
					// A default marker in column 4 selects the same parameters as a four-column
					// row.
					animParams = CharacterAppearDisappearAnimaterManager.PrepareDefaultAppearDisappearAnimationParams();

				} else {
					float tTime = GetTime(buildInfo, 4, GetTimeCommand.EnableZero);
					// A time that is not a number or negative (NaN from GetTime) is a build error.
					// Zero leaves animParams null so the pattern switches at once. A positive time
					// such as 0.5 becomes a TimeAnimationParams of 0.5 seconds.
					if (float.IsNaN(tTime)) {
						tIsOK = false;
					} else if (tTime > 0.0f) {
						animParams = new TimeAnimationParams(tTime);
					} else {
						animParams = null;
					}
				}
				break;
			}

			// Returning here keeps ConvertChrPatternLabel from being called with a target or data
			// label that failed to parse.
			if (!tIsOK) return null;

			// リソースラベルの変換
			if (tDataLabel != "null") {
				// ConvertChrPatternLabel derives the resource label from the target and data
				// labels. A null result means no character is tied to the target, and the row is
				// dropped with an error.
				tResourceLabel = buildInfo.ConvertChrPatternLabel(tTargetLabel, tDataLabel);
				if (tResourceLabel == null) {
					AddCreatingError(string.Format("ターゲット{0}にキャラクタが関連付けられていない", tTargetLabel), buildInfo);
					return null;
				}
			} else {
				// A data label of "null" names no pattern, so the command carries no resource
				// label to request.
				tResourceLabel = null;
			}

			return new CSVScriptCommandChrPat(buildInfo.indexLabel, tTargetLabel, tDataLabel, tResourceLabel, animParams, buildInfo.rowIndex);
		}

		/// <summary>
		/// コマンド情報
		/// </summary>
		public static CSVScriptCommandInfo COMMAND_INFO = new CSVScriptCommandInfo(CSVScript.CommandID.ChrPat, "chr_pat", (1 << 4) | (1 << 5), CSVScriptCommandInfo.BitCommand.IndexLabelAny, Create, "キャララベル", "キャラ感情ラベル", "時間");

		#endregion



	}

	/// <summary>
	/// 立ち位置変更命令
	/// </summary>
	public class CSVScriptCommandChrPos : CSVScriptCommand {

		#region 変数

		/// <summary>
		/// キャラクター<para/>
		/// ターゲット
		/// </summary>
		private string _targetLabel;

		/// <summary>
		/// キャラクター<para/>
		/// データ
		/// </summary>
		private string _dataLabel;

		/// <summary>
		/// キャラクター<para/>
		/// 時間
		/// </summary>
		private float _time;

		#endregion

		#region コンストラクタ

		/// <summary>
		/// コンストラクタ
		/// </summary>
		private CSVScriptCommandChrPos(string indexLabel, string targetLabel, string dataLabel, float time, int rowIndex) : base(COMMAND_INFO, indexLabel, rowIndex) {
			_targetLabel = targetLabel;
			_dataLabel = dataLabel;
			_time = time;
		}

		#endregion

		#region CSVScriptCommand 実装
		/// <summary>
		/// 指定したターゲットラベル配列を返す<para/>
		/// 有効になるのはターゲットラベルがセットされている時のみ<para/>
		/// thisがセットされている場合は、それと同じ物を返す
		/// </summary>
		public override string targetLabel {
			get { return _targetLabel; }
		}

		/// <summary>
		/// 指定したデータラベル配列を返す<para/>
		/// 有効になるのはデータラベルがセットされている時のみ
		/// </summary>
		public override string dataLabel {
			get { return _dataLabel; }
		}

		/// <summary>
		/// 時間（解除時）
		/// </summary>
		public override float time {
			// 0 unless a fifth column gave an explicit time.
			get { return _time; }
		}

		#endregion

		#region その他

		/// <summary>
		/// ビルド情報から生成<para/>
		/// エラー関連の操作を行うので、エラーがある場合呼び出し元でコマンド破棄
		/// </summary>
		public static CSVScriptCommandChrPos Create(CSVScript.BuildInfo buildInfo) {

			// As in chr_pat, target and data are checked independently, so a row with both wrong
			// reports both.
			bool tIsOK = true;

			string tTargetLabel, tDataLabel;

			// ターゲット
			if (!GetTextParam(buildInfo, 2, 0, out tTargetLabel)) {
				tIsOK = false;
			}

			// データ
			if (!GetTextParam(buildInfo, 3, 1, out tDataLabel)) {
				tIsOK = false;

			} else {
				// The stand position is checked only when Adventure.adventure exists. Without it,
				// any data label that parses is accepted.
				Adventure tAdventure = Adventure.adventure;
				if (tAdventure != null && !tAdventure.settings.standPositionData.IsStandPositionEnabled(tDataLabel)) {
					tIsOK = false;
					AddCreatingError(string.Format("立ち位置 {0} は無効", tDataLabel), buildInfo, 3);
				}
			}

			// 時間
			float tTime = 0.0f;
			// Time comes only from a fifth column. Four columns, or a default marker in column 4,
			// keep 0.
			if (buildInfo.columnCount == 5) {
				if (IsDefault(buildInfo, 4)) {
					tTime = 0.0f;
				} else {
					// EnableZero lets an explicit 0 through. NaN from GetTime marks a rejected
					// value and fails the row.
					tTime = GetTime(buildInfo, 4, GetTimeCommand.EnableZero);
					if (float.IsNaN(tTime)) {
						tIsOK = false;
					}
				}
			} 

			if (!tIsOK) return null;

			// The time reaches callers through the time override.
			return new CSVScriptCommandChrPos(buildInfo.indexLabel, tTargetLabel, tDataLabel, tTime, buildInfo.rowIndex);
		}

		/// <summary>
		/// コマンド情報
		/// </summary>
		public static CSVScriptCommandInfo COMMAND_INFO = new CSVScriptCommandInfo(CSVScript.CommandID.ChrPos, "chr_pos", (1 << 4) | (1 << 5), CSVScriptCommandInfo.BitCommand.IndexLabelAny, Create, "キャララベル", "キャラ位置ラベル", "時間");

		#endregion

	}

	/// <summary>
	/// 背景イベント命令
	/// </summary>
	public class CSVScriptCommandEventBG : CSVScriptCommandBG {

		#region コンストラクタ

		/// <summary>
		/// コンストラクタ
		/// </summary>
		private CSVScriptCommandEventBG(string indexLabel, BGResourceInfo rsrcInfo, int rowIndex, CSVScriptCommandInfo commandInfo) : base(indexLabel, rsrcInfo, rowIndex, commandInfo) {
		}

		#endregion

		#region その他

		/// <summary>
		/// ビルド情報から生成<para/>
		/// エラー関連の操作を行うので、エラーがある場合呼び出し元でコマンド破棄
		/// </summary>
		/// <param name="buildInfo">ビルド情報</param>
		public static CSVScriptCommandEventBG CreateEventBG(CSVScript.BuildInfo buildInfo) {
			// CreateResourceInfo, inherited from CSVScriptCommandBG, reads and checks the
			// background column. Null means that check already failed.
			BGResourceInfo tRsrcInfo = CreateResourceInfo(buildInfo);
			if (tRsrcInfo == null) return null;
			// buildInfo.commandInfo is passed on, so the command carries whatever info the build
			// handed in rather than naming COMMAND_INFO_EVBG itself.
			return new CSVScriptCommandEventBG(buildInfo.indexLabel, tRsrcInfo, buildInfo.rowIndex, buildInfo.commandInfo);
		}

		/// <summary>
		/// コマンド情報
		/// </summary>
		public static CSVScriptCommandInfo COMMAND_INFO_EVBG = new CSVScriptCommandInfo(CSVScript.CommandID.EventBG, "evbg", (1 << 3), CSVScriptCommandInfo.BitCommand.IndexLabelAny, CreateEventBG, "背景リソースラベル");

		#endregion
	}

	/// <summary>
	/// フラグによるジャンプ命令
	/// </summary>
	public class CSVScriptCommandGoTo : CSVScriptCommand {

		#region 変数

		/// <summary>
		/// データ
		/// </summary>
		private string _dataLabel;

		#endregion

		#region コンストラクタ

		/// <summary>
		/// コンストラクタ
		/// </summary>
		private CSVScriptCommandGoTo(string indexLabel, string dataLabel, int rowIndex) : base(COMMAND_INFO, indexLabel, rowIndex) {
			_dataLabel = dataLabel;
		}

		#endregion

		#region CSVScriptCommand 実装
		/// <summary>
		/// 指定したデータラベル
		/// </summary>
		public override string dataLabel {
			get { return _dataLabel; }
		}

		/// <summary>
		/// 指定したデータラベル配列の数
		/// </summary>
		public override int dataLabelCount {
			// Always one: the jump target is the only data label of this command.
			get { return 1;}
		}

		/// <summary>
		/// 0以上：指定したインデックスに対応したデータラベル
		/// 範囲外の場合は null
		/// </summary>
		public override string DataLabelAt(int index) {
			// Any index other than 0, negative ones included, gives null.
			if (index != 0) return null;
			return _dataLabel;
		}

		#endregion

		#region その他

		/// <summary>
		/// ビルド情報から生成<para/>
		/// エラー関連の操作を行うので、エラーがある場合呼び出し元でコマンド破棄
		/// </summary>
		public static CSVScriptCommandGoTo Create(CSVScript.BuildInfo buildInfo) {

			bool tIsOK = true;

			string tDataLabel;

			// データ
			if (!GetTextParam(buildInfo, 2, 0, out tDataLabel)) {
				tIsOK = false;
			}

			if (!tIsOK) return null;

			// COMMAND_INFO requires an index label (IndexLabelNeeded) and exactly three columns,
			// with the jump target in column 2.
			return new CSVScriptCommandGoTo(buildInfo.indexLabel, tDataLabel, buildInfo.rowIndex);
		}

		/// <summary>
		/// コマンド情報
		/// </summary>
		public static CSVScriptCommandInfo COMMAND_INFO = new CSVScriptCommandInfo(CSVScript.CommandID.GoTo, "goto", (1 << 3), CSVScriptCommandInfo.BitCommand.IndexLabelNeeded, Create, "ジャンプ先ラベル");

		#endregion
	}

	/// <summary>
	/// CSVスクリプトのコマンド情報<para/>
	/// CSVScriptCommand.BuildInfo内に存在してはいけない
	/// CSVScriptCommand派生クラス内部で処理を行うようにすること
	/// </summary>
	public class CSVScriptCommandInfo {

		#region 定数

		/// <summary>
		/// IndexLabelRuleを得るためのマスク
		/// </summary>
		private static byte INDEX_LABEL_MASK = (byte)3;

		/// <summary>
		/// ビット演算用のコマンド
		/// </summary>
		[Flags]
		public enum BitCommand : byte {

			/// <summary>
			/// 立ち入りに必要
			/// </summary>
			IndexLabelNeeded = 0,

			/// <summary>
			/// 立ち入りに対応しない（ラベル付けすることはできない）
			/// </summary>
			IndexLabelProhibided = 1,

			/// <summary>
			/// 立ち入りに関係ない
			/// </summary>
			IndexLabelAny = 2,

			/// <summary>
			/// ステージ初期化後には利用できない
			/// </summary>
			OnNewStageUnabled = (1 << 2)

		}

		/// <summary>
		/// 立ち入りルール
		/// </summary>
		public enum IndexLabelRule : byte {
			/// <summary>
			/// 立ち入りに必要
			/// </summary>
			Need = 0,

			/// <summary>
			/// 立ち入りに対応しない（ラベル付けすることはできない）
			/// </summary>
			Prohibided = 1,

			/// <summary>
			/// 立ち入りに関係ない
			/// </summary>
			Any = 2,
		}

		/// <summary>
		/// コマンドそのものを生成するための方法
		/// </summary>
		/// <param name="buildInfo">実行時の情報</param>
		public delegate CSVScriptCommand CommandCreater(CSVScript.BuildInfo buildInfo);

		#endregion

		#region 変数

		/// <summary>
		/// コマンドID
		/// </summary>
		private CSVScript.CommandID _cmdID;

		/// <summary>
		/// コマンド名
		/// </summary>
		private string _name;

		/// <summary>
		/// カラム数のビット値<para/>
		/// (1 << カラム数) が含まれているかでチェック
		/// </summary>
		private int _columnCountBits;

		/// <summary>
		/// ビット演算用コマンド
		/// </summary>
		private BitCommand _bitCommands;

		/// <summary>
		/// コマンドを作成するためのデリゲード
		/// </summary>
		private CommandCreater _creater;

		/// <summary>
		/// ラベル名
		/// </summary>
		private string[] _labelNames;

		#endregion

		#region コンストラクタ

		/// <summary>
		/// 作成<para/>
		/// 先頭に立ち入り処理が存在する場合は、ラベル付け可能部分はcolumns[1]から始まる
		/// </summary>
		public CSVScriptCommandInfo(CSVScript.CommandID cmdID, string pName, int columnCountBits, BitCommand bitCommands, CommandCreater pCreater, params string[] labelNames) {
			// A lone null argument for labelNames makes the array itself null rather than a
			// one-element array, as the Label and StageInit infos pass. GetLabelNameAt then
			// returns null for every index.
			_cmdID = cmdID;
			_name = pName;
			_columnCountBits = columnCountBits;
			_bitCommands = bitCommands;
			_creater = pCreater;
			_labelNames = labelNames;
		}

		#endregion

		#region 公開関数

		/// <summary>
		/// コマンドID
		/// </summary>
		public CSVScript.CommandID commandID {
			get { return _cmdID; }
		}

		/// <summary>
		/// コマンド名
		/// </summary>
		public string name {
			get { return _name; }
		}

		/// <summary>
		/// カラム数が有効か
		/// </summary>
		public bool IsColumnCountEnabled(int columnCount) {
			// Bit n of _columnCountBits allows a row of n columns, and a mask of 0 allows any
			// count. For example, (1 << 3) | (1 << 4) gives 24: a count of 4 tests 24 & 16, which
			// is nonzero and accepted, while a count of 5 tests 24 & 32, which is 0 and rejected.
			return (_columnCountBits == 0) || ((_columnCountBits & (1 << columnCount)) != 0);
		}

		/// <summary>
		/// ラベルルール
		/// </summary>
		public IndexLabelRule indexLabelRule {
			get {
				// Only the low two bits (INDEX_LABEL_MASK) hold the rule, so OnNewStageUnabled
				// does not disturb it. Name's IndexLabelProhibided | OnNewStageUnabled is 5, and 5
				// & 3 = 1 gives Prohibided.
				switch ((BitCommand)(((byte)_bitCommands) & INDEX_LABEL_MASK)) {
				// IndexLabelNeeded is 0. Any info that sets neither IndexLabelAny nor
				// IndexLabelProhibided therefore requires an index label, such as mono's, which
				// passes OnNewStageUnabled alone.
				case BitCommand.IndexLabelNeeded:
					return IndexLabelRule.Need;
				case BitCommand.IndexLabelAny:
					return IndexLabelRule.Any;
				// A value of 1, or of 3 with both low bits set, lands here and forbids an index
				// label.
				default:
					return IndexLabelRule.Prohibided;
				}
			}
		}

		/// <summary>
		/// ステージ初期化後のスクリプトで実行可能か
		/// </summary>
		public bool onAnimationUnabled {
			// True when the OnNewStageUnabled bit is set, as it is for mono, name, script,
			// stage_init, switch, talk, text and wait.
			get { return (_bitCommands & BitCommand.OnNewStageUnabled) != 0; }
		}

		/// <summary>
		/// コマンド生成用デリゲードを得る
		/// </summary>
		public CommandCreater Creater {
			get { return _creater; }
		}

		/// <summary>
		/// ラベル名の数を得る
		/// </summary>
		public int labelNameCount {
			get { return _labelNames.Length; }
		}

		/// <summary>
		/// 指定したインデックスのラベル名を得る
		/// </summary>
		public string GetLabelNameAt(int index) {
			try {
				// An index outside the array, or a null array, is caught and gives null instead of
				// an exception.
				return _labelNames[index];
			} catch (Exception) {
				return null;
			}
		}
		#endregion
	}

	/// <summary>
	/// 立ち入り対象
	/// </summary>
	public class CSVScriptCommandLabel : CSVScriptCommand {

		#region コンストラクタ

		/// <summary>
		/// コンストラクタ
		/// </summary>
		private CSVScriptCommandLabel(string indexLabel, int rowIndex) : base(COMMAND_INFO, indexLabel, rowIndex) {
		}

		#endregion

		#region その他

		/// <summary>
		/// ビルド情報から生成<para/>
		/// エラー関連の操作を行うので、エラーがある場合呼び出し元でコマンド破棄
		/// </summary>
		public static CSVScriptCommandLabel Create(CSVScript.BuildInfo buildInfo) {
			// A label row takes only two columns ((1 << 2)) and carries nothing beyond its index
			// label, which COMMAND_INFO makes required.
			return new CSVScriptCommandLabel(buildInfo.indexLabel, buildInfo.rowIndex);
		}

		/// <summary>
		/// コマンド情報
		/// </summary>
		public static CSVScriptCommandInfo COMMAND_INFO = new CSVScriptCommandInfo(CSVScript.CommandID.Label, "label", (1 << 2), CSVScriptCommandInfo.BitCommand.IndexLabelNeeded, Create, null);

		#endregion

	}

	/// <summary>
	/// 独り言テキスト
	/// </summary>
	public class CSVScriptCommandMono : CSVScriptCommandTextBase {

		#region 変数

		/// <summary>
		/// ボイス<para/>
		/// </summary>
		private string _voiceLabel;

		#endregion

		#region コンストラクタ

		/// <summary>
		/// コンストラクタ
		/// </summary>
		private CSVScriptCommandMono(string idxLbl, string txtLbl, string vceLbl, int rowIndex) : base(COMMAND_INFO, txtLbl, idxLbl, rowIndex) {
			// The voice label is null when the row has no fourth column.
			_voiceLabel = vceLbl;
		}

		#endregion

		#region 公開実装

		/// <summary>
		/// テキストの種類
		/// </summary>
		public override TextType textType {
			get { return TextType.Mono; }
		}

		/// <summary>
		/// リソースラベル
		/// </summary>
		public override string resourceLabel {
			// For a monologue the resource to request is the voice. The text label is exposed
			// through text instead.
			get { return _voiceLabel; }
		}

		#endregion

		#region その他

		/// <summary>
		/// ビルド情報から生成<para/>
		/// エラー関連の操作を行うので、エラーがある場合呼び出し元でコマンド破棄
		/// </summary>
		public static CSVScriptCommandMono Create(CSVScript.BuildInfo buildInfo) {

			bool tIsOK = true;

			string tTextLabel;
			string tVoiceLabel;

			// Column 2 holds the text label, parameter 0.
			if (!GetTextParam(buildInfo, 2, 0, out tTextLabel)) {
				tIsOK = false;
			}

			// COMMAND_INFO allows three or four columns. A fourth column is always passed to
			// GetTextParam, whereas talk first skips an empty voice column.
			if (buildInfo.columnCount >= 4) {
				if (!GetTextParam(buildInfo, 3, 1, out tVoiceLabel)) {
					tIsOK = false;
				}
			} else {
				tVoiceLabel = null;
			}

			if (!tIsOK) return null;

			return new CSVScriptCommandMono(buildInfo.indexLabel, tTextLabel, tVoiceLabel, buildInfo.rowIndex);
		}

		/// <summary>
		/// コマンド情報
		/// </summary>
		public static CSVScriptCommandInfo COMMAND_INFO = new CSVScriptCommandInfo(CSVScript.CommandID.Mono, "mono", (1 << 3) | (1 << 4), CSVScriptCommandInfo.BitCommand.OnNewStageUnabled, Create, "テキストリソースラベル", "ボイスリソースラベル");

		#endregion
	}

	/// <summary>
	/// 名前変更命令
	/// </summary>
	public class CSVScriptCommandName : CSVScriptCommand {

		#region 変数

		/// <summary>
		/// 目標ラベル
		/// </summary>
		private string _targetLabel;

		#endregion

		#region プロパティ

		/// <summary>
		/// 指定したターゲットラベル配列を返す<para/>
		/// 有効になるのはターゲットラベルがセットされている時のみ<para/>
		/// thisがセットされている場合は、それと同じ物を返す
		/// </summary>
		public override string targetLabel {
			get { return _targetLabel; }
		}


		#endregion

		#region コンストラクタ

		/// <summary>
		/// コンストラクタ
		/// </summary>
		private CSVScriptCommandName(string indexLabel, string targetLabel, int rowIndex) : base(COMMAND_INFO, indexLabel, rowIndex) {
			_targetLabel = targetLabel;
		}

		#endregion

		#region その他

		/// <summary>
		/// ビルド情報から生成<para/>
		/// エラー関連の操作を行うので、エラーがある場合呼び出し元でコマンド破棄
		/// </summary>
		public static CSVScriptCommandName Create(CSVScript.BuildInfo buildInfo) {

			bool tIsOK = true;

			string tTargetLabel;

			// ターゲット
			if (!GetTextParam(buildInfo, 2, 0, out tTargetLabel)) {
				tIsOK = false;

			} else {
				// The name key is checked only when the build has a resource getter. Without one,
				// any label that parses is accepted.
				IResourceGetter tResourceGetter = buildInfo.resourceGetter;
				if (tResourceGetter != null && (!tResourceGetter.IsNameKeyEnabled(tTargetLabel))) {
					tIsOK = false;
					AddCreatingError(string.Format("名前ラベル{0}は無効", tTargetLabel), buildInfo);
				}
			}

			if (!tIsOK) return null;

			return new CSVScriptCommandName(buildInfo.indexLabel, tTargetLabel, buildInfo.rowIndex);
		}

		/// <summary>
		/// コマンド情報
		/// </summary>
		public static CSVScriptCommandInfo COMMAND_INFO = new CSVScriptCommandInfo(CSVScript.CommandID.Name, "name", (1 << 3), CSVScriptCommandInfo.BitCommand.IndexLabelProhibided | CSVScriptCommandInfo.BitCommand.OnNewStageUnabled, Create, "名前ラベル");

		#endregion
	}

	/// <summary>
	/// スクリプト実行命令
	/// </summary>
	public class CSVScriptCommandScript : CSVScriptCommand {

		#region 変数

		/// <summary>
		/// スクリプトラベル
		/// </summary>
		private string _scriptLabel;

		#endregion

		#region コンストラクタ

		/// <summary>
		/// コンストラクタ
		/// </summary>
		private CSVScriptCommandScript(string indexLabel, string scriptLabel, int rowIndex) : base(COMMAND_INFO, null, rowIndex) {
			_scriptLabel = scriptLabel;
		}

		#endregion

		#region CSVScriptCommand 実装

		/// <summary>
		/// パスラベル<para/>
		/// </summary>
		public override string dataLabel {
			// The script to run is reported through dataLabel, the same slot goto uses for its
			// jump target.
			get { return _scriptLabel; }
		}

		#endregion

		#region その他

		/// <summary>
		/// ビルド情報から生成<para/>
		/// エラー関連の操作を行うので、エラーがある場合呼び出し元でコマンド破棄
		/// </summary>
		public static CSVScriptCommandScript Create(CSVScript.BuildInfo buildInfo) {

			bool tIsOK = true;

			string tScriptLabel;

			// スクリプトラベル
			if (!GetTextParam(buildInfo, 2, 0, out tScriptLabel)) {
				tIsOK = false;
			}

			if (!tIsOK) return null;

			return new CSVScriptCommandScript(buildInfo.indexLabel, tScriptLabel, buildInfo.rowIndex);
		}

		/// <summary>
		/// コマンド情報
		/// </summary>
		public static CSVScriptCommandInfo COMMAND_INFO = new CSVScriptCommandInfo(CSVScript.CommandID.Script, "script", (1 << 3), CSVScriptCommandInfo.BitCommand.IndexLabelAny | CSVScriptCommandInfo.BitCommand.OnNewStageUnabled, Create, "スクリプトラベル");

		#endregion
	}

	/// <summary>
	/// SE実行命令
	/// </summary>
	public class CSVScriptCommandSE : CSVScriptCommand {

		#region 変数

		/// <summary>
		/// SE<para/>
		/// リソースラベル
		/// </summary>
		private string _rsrcLabel;

		/// <summary>
		/// SE<para/>
		/// スタイル
		/// </summary>
		private SEStyle _style;
		
		/// <summary>
		/// 時間
		/// </summary>
		private float _time;

		#endregion

		#region コンストラクタ

		/// <summary>
		/// コンストラクタ
		/// </summary>
		private CSVScriptCommandSE(string rsrcLabel, SEStyle style, float time, int rowIndex) : base(COMMAND_INFO, null, rowIndex) {
			_rsrcLabel = rsrcLabel;
			_time = time;
			_style = style;
		}

		#endregion

		#region CSVScriptCommand 実装

		/// <summary>
		/// Returns itself so code holding a CSVScriptCommand can reach style and the SE fields
		/// without a cast.
		/// </summary>
		public override CSVScriptCommandSE seCommand {
			get { return this; }
		}

		/// <summary>
		/// リソースラベル
		/// </summary>
		public override string resourceLabel {
			get { return _rsrcLabel; }
		}

		/// <summary>
		/// style
		/// </summary>
		public SEStyle style {
			get { return _style; }
		}

		/// <summary>
		/// 時間
		/// </summary>
		public override float time {
			// For Once and Loop this is the column-4 volume, 1.0 when absent. For Stop it is the
			// column-4 value, or 0 when absent.
			get { return _time; }
		}

		#endregion

		#region その他

		/// <summary>
		/// ビルド情報から生成<para/>
		/// エラー関連の操作を行うので、エラーがある場合呼び出し元でコマンド破棄
		/// </summary>
		public static CSVScriptCommandSE Create(CSVScript.BuildInfo buildInfo) {

			bool tIsOK = true;

			// tSEStyle keeps the raw column-4 text. Below it only records whether that column was
			// given, which decides the volume range check and the Stop default.
			string tSEStyle = null;
			// 1.0 remains when column 4 is absent. Stop replaces it with 0 further down.
			float tTime = 1.0f;
			SEStyle tStyle = SEStyle.Once;
			string tResourceLabel = null;

			int tColumnCount = buildInfo.columnCount;
			// A row outside 3 to 5 columns skips all parsing. It keeps style Once with no resource
			// label, and so fails the missing-label check below.
			if (tColumnCount >= 3 && tColumnCount <= 5) {

				// ボリューム/時間
				if (tColumnCount == 5) {
					tSEStyle = buildInfo.columns[4];
					// Column 4 is parsed by GetTime whatever the style, so a volume goes through
					// the same number rules as a time.
					tTime = GetTime(buildInfo, 4, GetTimeCommand.EnableZero);
					if (float.IsNaN(tTime)) {
						tIsOK = false;
					}
				}

				// スタイル
				if (tColumnCount >= 4) {
					string tStyleText = buildInfo.columns[3];
					// The style name is matched ignoring case, so "loop" and "Loop" both give
					// SEStyle.Loop.
					if (!Enum.TryParse<SEStyle>(tStyleText, true, out tStyle)) {
						tIsOK = false;
						AddCreatingError(string.Format("SEスタイル {0} は不当", tStyleText), buildInfo, 3);
					}
				}

				// リソースラベル
				string tLabelText = buildInfo.columns[2];
				// An empty label column is allowed at this point and leaves tResourceLabel null.
				// Whether that is acceptable depends on the style below.
				if (!string.IsNullOrEmpty(tLabelText) && !GetTextParam(buildInfo, 2, 0, out tResourceLabel)) {
					tIsOK = false;
				}
			}

			// Style-specific checks run only after every column has parsed, so a bad style never
			// reaches them.
			if (!tIsOK) return null;

			switch (tStyle) {
			case SEStyle.Once:
			case SEStyle.Loop:
				// Once needs a resource label, while Loop may have none.
				if (tStyle == SEStyle.Once && tResourceLabel == null) {
					tIsOK = false;
					AddCreatingError("リソースラベルが指定されていない", buildInfo);
					break;
				}
				if (tSEStyle != null) {
					// An explicit column 4 is a volume for Once and Loop and must lie in 0..1. For
					// example, "0.5" passes and "1.5" is reported against column 4.
					if (tTime < 0.0f || tTime > 1.0f) {
						tIsOK = false;
						AddCreatingError(string.Format("ボリューム {0} は不当", tSEStyle), buildInfo, 4);
					}
				}
				break;
			case SEStyle.Stop:
				// Stop drops any resource label. Without a column 4, its time becomes 0 instead of
				// the 1.0 default.
				tResourceLabel = null;
				if (tSEStyle == null) {
					tTime = 0.0f;
				}
				break;
			}

			if (!tIsOK) return null;

			return new CSVScriptCommandSE(tResourceLabel, tStyle, tTime, buildInfo.rowIndex);
		}

		/// <summary>
		/// コマンド情報
		/// </summary>
		public static CSVScriptCommandInfo COMMAND_INFO = new CSVScriptCommandInfo(CSVScript.CommandID.SE, "se", (1 << 3) | (1 << 4) | (1 << 5), CSVScriptCommandInfo.BitCommand.IndexLabelProhibided, Create, "SEリソースラベル", "スタイル", "ボリューム/時間");

		#endregion
	}

	/// <summary>
	/// ステージアニメーション命令
	/// </summary>
	public class CSVScriptCommandStageAnim : CSVScriptCommand {

		#region 変数

		/// <summary>
		/// アニメーションマネージャ
		/// </summary>
		private AnimaterManager _anmtMang;

		/// <summary>
		/// アニメーションパラメタ
		/// </summary>
		private AnimationParams _animPrms;

		#endregion

		#region コンストラクタ

		/// <summary>
		/// コンストラクタ
		/// </summary>
		private CSVScriptCommandStageAnim(AnimaterManager anmtMang, AnimationParams animPrms, int rowIndex) : base(COMMAND_INFO, null, rowIndex) {
			// Both values may be null. The manager is null when the build had no stage animation
			// manager, and the parameters are null for "stop".
			_anmtMang = anmtMang;
			_animPrms = animPrms;
		}

		#endregion

		#region CSVScriptCommand 実装

		/// <summary>
		/// アニメーションマネージャ
		/// </summary>
		public override AnimaterManager animaterManager {
			get { return _anmtMang; }
		}

		/// <summary>
		/// アニメーションパラメタ
		/// </summary>
		public override AnimationParams animationParams {
			get { return _animPrms; }
		}

		#endregion

		#region その他

		/// <summary>
		/// ビルド情報から生成<para/>
		/// エラー関連の操作を行うので、エラーがある場合呼び出し元でコマンド破棄
		/// </summary>
		public static CSVScriptCommandStageAnim Create(CSVScript.BuildInfo buildInfo) {

			bool tIsOK = true;

			string tAnimtLbl;

			// アニメーションラベル
			AnimaterManager tAnimater = null;
			// Column 2 names the stage animation.
			if (!GetTextParam(buildInfo, 2, 0, out tAnimtLbl)) {
				tIsOK = false;
			} else {
				AnimationManager tAnimationManager = buildInfo.stageAnimationManager;
				// Without a stage animation manager, the lookup and the parameter column are
				// skipped. tAnimater and animPrms stay null, and the command is still built.
				if (tAnimationManager != null) {
					tAnimater = tAnimationManager.AnimaterManagerWithId(tAnimtLbl);
					if (tAnimater == null) {
						tIsOK = false;
						AddCreatingError(string.Format("ステージアニメーション {0} は存在しない", tAnimtLbl), buildInfo, 3);
					}
				}
			}

			// パラメタ
			AnimationParams animPrms = null;
			if (tAnimater != null) {
				// COMMAND_INFO allows three or four columns. Column 3, when present, holds the
				// parameters.
				switch (buildInfo.columnCount) {
				case 3:		// パラメータ無
					animPrms = tAnimater.PrepareDefaultAnimationParams();
					break;

				case 4:
					if (IsDefault(buildInfo, 3)) {	// デフォルトのパラメータ
						animPrms = tAnimater.PrepareDefaultAnimationParams();
						break;
					}
					// tAnimtLbl is reused to hold the parameter text of column 3.
					tAnimtLbl = buildInfo.columns[3];
					// "stop" is compared exactly, case included, and leaves animPrms null.
					if ("stop" == tAnimtLbl) {
						// アニメ参照無し・停止
						animPrms = null;
					} else {
						// Any other text goes to the animater's CreateAnimationParams, and a null
						// result is an error.
						animPrms = tAnimater.CreateAnimationParams(tAnimtLbl);
						if (animPrms == null) {
							tIsOK = false;
							AddCreatingError("ステージアニメーションパラメタが不当", buildInfo);
						}
					}
					break;
				}
			}

			if (!tIsOK) return null;

			return new CSVScriptCommandStageAnim(tAnimater, animPrms, buildInfo.rowIndex);
		}

		/// <summary>
		/// コマンド情報
		/// </summary>
		public static CSVScriptCommandInfo COMMAND_INFO = new CSVScriptCommandInfo(CSVScript.CommandID.StageAnim, "stage_anim", (1 << 3) | (1 << 4), CSVScriptCommandInfo.BitCommand.IndexLabelProhibided, Create, "ステージアニメーションラベル", "アニメーションパラメタ");

		#endregion
	}

	/// <summary>
	/// ステージ変更命令
	/// </summary>
	public class CSVScriptCommandStageChange : CSVScriptCommand {

		#region 変数

		/// <summary>
		/// トランジションラベル
		/// </summary>
		private string _trsLbl;

		/// <summary>
		/// 変更時間
		/// </summary>
		private float _time;

		/// <summary>
		/// ステージ拡張定義
		/// </summary>
		private StageExtensionDef _extDef;

		#endregion

		#region プロパティ

		/// <summary>
		/// ステージ変更命令
		/// </summary>
		public override CSVScriptCommandStageChange stageChangeCommand {
			get { return this; }
		}

		/// <summary>
		/// トランジションラベル
		/// </summary>
		public string transitionLabel {
			get { return _trsLbl; }
		}

		/// <summary>
		/// 変更時間（秒）
		/// </summary>
		public override float time {
			get { return _time; }
		}

		/// <summary>
		/// デフォルトの変更時間か
		/// </summary>
		public override bool isTimeDefault {
			get { return float.IsNaN(_time); }
		}

		/// <summary>
		/// ステージ拡張定義
		/// </summary>
		public StageExtensionDef stageExtensionDef {
			get { return _extDef; }
		}

		#endregion

		#region コンストラクタ

		/// <summary>
		/// コンストラクタ
		/// </summary>
		private CSVScriptCommandStageChange(string trsLbl, float time, StageExtensionDef extDef, int rowIndex) : base(COMMAND_INFO, null, rowIndex) {
			_trsLbl = trsLbl;
			_time = time;
			_extDef = extDef;
		}

		#endregion

		#region その他

		/// <summary>
		/// ビルド情報から生成<para/>
		/// エラー関連の操作を行うので、エラーがある場合呼び出し元でコマンド破棄
		/// </summary>
		public static CSVScriptCommandStageChange Create(CSVScript.BuildInfo buildInfo) {

			bool tIsOK = true;
			// -1 remains the time when the row has only three columns. Because it is not NaN, no
			// default is substituted below.
			float tTime = -1.0f;
			StageExtensionDef tExtDef = null;
			StageTransitionDef tTransDef = null;

			int tColumnCount = buildInfo.columnCount;
			// COMMAND_INFO allows 3 to 5 columns: column 2 is the transition label, column 3 the
			// time, and column 4 the extension definition.
			if (tColumnCount >= 3 && tColumnCount <= 5) {

				// ステージ拡張定義
				if (tColumnCount == 5) {
					// StageExtensionDef.Create parses column 4. A null result fails the row.
					tExtDef = StageExtensionDef.Create(buildInfo.columns[4]);
					if (tExtDef == null) {
						tIsOK = false;
						AddCreatingError("ステージ拡張定義の作成に失敗", buildInfo);
					}
				}

				// タイムチェック
				if (tColumnCount >= 4) {
					if (IsDefault(buildInfo, 3)) {
						// NaN marks a default here and is replaced after all checks, once the
						// transition definition is known.
						tTime = float.NaN;
					} else {
						tTime = GetTime(buildInfo, 3, GetTimeCommand.Normal);
						if (float.IsNaN(tTime)) {
							tIsOK = false;
						}
					}
				}

				// ステージ変更定義ファイルからトランジションラベルをロードしているかチェック
				string tTransLabel;
				if (!GetTextParam(buildInfo, 2, 0, out tTransLabel)) {
					tIsOK = false;
				} else {
					Adventure tAdventure = Adventure.adventure;
					if (tAdventure != null) {
						// The label must name a definition in the adventure's
						// stageTransitionDefList. Without Adventure.adventure the check is skipped
						// and tTransDef stays null.
						tTransDef = tAdventure.stageTransitionDefList.StageTransitionDefWithName(tTransLabel);
						if (tTransDef == null) {
							tIsOK = false;
							AddCreatingError(string.Format("トランジションラベル {0} は不当", tTransLabel), buildInfo);
						}
					}
				}
			}

			if (!tIsOK) return null;

			// For example, a default time with a transition whose defaultTime is 0.8 yields 0.8.
			// With no definition looked up, it yields 0.
			if (float.IsNaN(tTime)) {
				tTime = 0.0f;
				if (tTransDef != null) {
					tTime = tTransDef.defaultTime;
				}
			}

			// The stored label is the definition's name, or an empty string when no definition was
			// looked up.
			return new CSVScriptCommandStageChange(tTransDef != null ? tTransDef.name : "", tTime, tExtDef, buildInfo.rowIndex);
		}

		/// <summary>
		/// コマンド情報
		/// </summary>
		public static CSVScriptCommandInfo COMMAND_INFO = new CSVScriptCommandInfo(CSVScript.CommandID.StageChange, "stage_change", (1 << 3) | (1 << 4) | (1 << 5), CSVScriptCommandInfo.BitCommand.IndexLabelProhibided, Create, "トランジションラベル", "トランジション時間", "ステージ拡張パラメタ");

		#endregion
	}

	/// <summary>
	/// ステージ初期化命令
	/// </summary>
	public class CSVScriptCommandStageInit : CSVScriptCommand {

		#region コンストラクタ

		/// <summary>
		/// コンストラクタ
		/// </summary>
		private CSVScriptCommandStageInit(int rowIndex) : base(COMMAND_INFO, null, rowIndex) {
		}

		#endregion


		#region その他

		/// <summary>
		/// ビルド情報から生成<para/>
		/// エラー関連の操作を行うので、エラーがある場合呼び出し元でコマンド破棄
		/// </summary>
		public static CSVScriptCommandStageInit Create(CSVScript.BuildInfo buildInfo) {
			// Accepts only two-column rows and reads no parameters.
			return new CSVScriptCommandStageInit(buildInfo.rowIndex);
		}

		/// <summary>
		/// コマンド情報
		/// </summary>
		public static CSVScriptCommandInfo COMMAND_INFO = new CSVScriptCommandInfo(CSVScript.CommandID.StageInit, "stage_init", (1 << 2), CSVScriptCommandInfo.BitCommand.IndexLabelAny | CSVScriptCommandInfo.BitCommand.OnNewStageUnabled, Create, null);

		#endregion
	}

	/// <summary>
	/// 変数による分岐命令
	/// </summary>
	public class CSVScriptCommandSwitch : CSVScriptCommand {

		#region 変数

		/// <summary>
		/// データ
		/// </summary>
		private string _varLabel;

		/// <summary>
		/// 分岐先ラベル配列
		/// </summary>
		private string[] _switchArray;

		#endregion

		#region コンストラクタ

		/// <summary>
		/// コンストラクタ
		/// </summary>
		private CSVScriptCommandSwitch(string indexLabel, string varLabel, string[] switchArray, int rowIndex) : base(COMMAND_INFO, indexLabel, rowIndex) {
			_varLabel = varLabel;
			_switchArray = switchArray;
		}


		#endregion

		#region CSVScriptCommand 実装
		/// <summary>
		/// 指定したターゲットラベル配列を返す<para/>
		/// 有効になるのはターゲットラベルがセットされている時のみ<para/>
		/// thisがセットされている場合は、それと同じ物を返す
		/// </summary>
		public override string targetLabel {
			// The variable label is exposed as targetLabel, and the branch labels as the data
			// labels.
			get { return _varLabel; }
		}

		/// <summary>
		/// 指定したデータラベル配列の数
		/// </summary>
		public override int dataLabelCount {
			get { if(_switchArray == null) return (0); return _switchArray.Length;}
		}

		/// <summary>
		/// 0以上：指定したインデックスに対応したデータラベル
		/// 範囲外の場合は null
		/// </summary>
		public override string DataLabelAt(int index) {
			// An index outside the branches, or a null array, gives null.
			try {
				return _switchArray[index];
			} catch (Exception) {
				return null;
			}
		}

		#endregion

		#region その他

		/// <summary>
		/// ビルド情報から生成<para/>
		/// エラー関連の操作を行うので、エラーがある場合呼び出し元でコマンド破棄
		/// </summary>
		public static CSVScriptCommandSwitch Create(CSVScript.BuildInfo buildInfo) {

			bool tIsOK = true;

			string tVarLabel;

			// 変数ラベル
			if (!GetTextParam(buildInfo, 2, 0, out tVarLabel)) {
				tIsOK = false;
			}

			// リスト参照
			int tSwitchCount = buildInfo.columnCount;
			// COMMAND_INFO's mask 224 is (1 << 5) | (1 << 6) | (1 << 7), so rows have 5 to 7
			// columns and this array holds 2 to 4 entries. For 6 columns the branches are columns
			// 3, 4 and 5 at indices 0, 1 and 2.
			string[] tSwitchArray = new string[tSwitchCount - 3];
			// Every branch is checked even after an earlier failure, and even when the variable
			// label failed, so all bad labels in the row are reported.
			for (int i = 3; i < tSwitchCount; ++i) {
				int si = i - 3;
				// Branch i is checked as parameter index i - 2, so errors name the branch's own
				// position.
				if (!GetTextParam(buildInfo, i, si + 1, out tSwitchArray[si])) {
					tIsOK = false;
				}
			}

			if (!tIsOK) return null;

			return new CSVScriptCommandSwitch(buildInfo.indexLabel, tVarLabel, tSwitchArray, buildInfo.rowIndex);
		}

		/// <summary>
		/// コマンド情報
		/// </summary>
		public static CSVScriptCommandInfo COMMAND_INFO = new CSVScriptCommandInfo(CSVScript.CommandID.Switch, "switch", 224, CSVScriptCommandInfo.BitCommand.OnNewStageUnabled, Create, "変数名", "分岐先1", "分岐先2", "分岐先3", "分岐先4");

		#endregion
	}

	/// <summary>
	/// トークテキスト
	/// </summary>
	public class CSVScriptCommandTalk : CSVScriptCommandTextBase {

		#region 変数

		/// <summary>
		/// ボイス<para/>
		/// </summary>
		private string _voiceLabel;

		/// <summary>
		/// アイコン
		/// </summary>
		private string _iconLabel;

		#endregion

		#region コンストラクタ

		/// <summary>
		/// コンストラクタ
		/// </summary>
		private CSVScriptCommandTalk(string idxLbl, string txtLbl, string vceLbl, string icnLbl, int rowIndex) : base(COMMAND_INFO, txtLbl, idxLbl, rowIndex) {
			_voiceLabel = vceLbl;
			_iconLabel = icnLbl;
		}

		#endregion

		#region 公開実装

		/// <summary>
		/// テキストの種類
		/// </summary>
		public override TextType textType {
			get { return TextType.Talk; }
		}

		/// <summary>
		/// リソースラベル
		/// </summary>
		public override string resourceLabel {
			get { return _voiceLabel; }
		}

		/// <summary>
		/// アイコンラベル
		/// </summary>
		public override string iconLabel {
			// Overrides the null icon of CSVScriptCommandTextBase.
			get { return _iconLabel; }
		}

		#endregion

		#region その他

		/// <summary>
		/// ビルド情報から生成<para/>
		/// エラー関連の操作を行うので、エラーがある場合呼び出し元でコマンド破棄
		/// </summary>
		public static CSVScriptCommandTalk Create(CSVScript.BuildInfo buildInfo) {

			bool tIsOK = true;

			string tVoiceLabel = null;
			string tIconLabel = null;
			string tTextLabel = null;

			int tColumnCount = buildInfo.columnCount;
			// Rows outside 3 to 5 columns return null here without adding a creating error of
			// their own.
			if (tColumnCount < 3 || tColumnCount > 5) return null;

			// アイコン
			if (tColumnCount >= 5) {
				// Column 4 is the icon label, parameter 2.
				if (!GetTextParam(buildInfo, 4, 2, out tIconLabel)) {
					tIsOK = false;
				}
			}

			// ボイス
			if (tColumnCount >= 4) {
				// An empty voice column is skipped and leaves the voice null, so an icon can be
				// given without a voice.
				if (!string.IsNullOrEmpty(buildInfo.columns[3]) && !GetTextParam(buildInfo, 3, 1, out tVoiceLabel)) {
					tIsOK = false;
				}
			}

			// テキスト
			if (!GetTextParam(buildInfo, 2, 0, out tTextLabel)) {
				// Column 2 is the text label, parameter 0, and is always required.
				tIsOK = false;
			}

			if (!tIsOK) return null;

			return new CSVScriptCommandTalk(buildInfo.indexLabel, tTextLabel, tVoiceLabel, tIconLabel, buildInfo.rowIndex);
		}

		/// <summary>
		/// コマンド情報
		/// </summary>
		public static CSVScriptCommandInfo COMMAND_INFO = new CSVScriptCommandInfo(CSVScript.CommandID.Talk, "talk", (1 << 3) | (1 << 4) | (1 << 5), CSVScriptCommandInfo.BitCommand.OnNewStageUnabled, Create, "テキストリソースラベル", "ボイスリソースラベル", "アイコンラベル");

		#endregion
	}

	/// <summary>
	/// テキスト
	/// </summary>
	public class CSVScriptCommandText : CSVScriptCommandTextBase {

		#region コンストラクタ

		/// <summary>
		/// コンストラクタ
		/// </summary>
		private CSVScriptCommandText(string idxLbl, string txtLbl, int rowIndex) : base(COMMAND_INFO, txtLbl, idxLbl, rowIndex) {
		}

		#endregion

		#region 公開実装

		/// <summary>
		/// テキストの種類
		/// </summary>
		public override TextType textType {
			get { return TextType.Text; }
		}

		#endregion

		#region その他

		/// <summary>
		/// ビルド情報から生成<para/>
		/// エラー関連の操作を行うので、エラーがある場合呼び出し元でコマンド破棄
		/// </summary>
		public static CSVScriptCommandText Create(CSVScript.BuildInfo buildInfo) {

			bool tIsOK = true;

			string tTextLabel;

			// The only parameter is the text label in column 2; COMMAND_INFO accepts exactly three
			// columns.
			if (!GetTextParam(buildInfo, 2, 0, out tTextLabel)) {
				tIsOK = false;
			}

			if (!tIsOK) return null;

			return new CSVScriptCommandText(buildInfo.indexLabel, tTextLabel, buildInfo.rowIndex);
		}

		/// <summary>
		/// コマンド情報
		/// </summary>
		public static CSVScriptCommandInfo COMMAND_INFO = new CSVScriptCommandInfo(CSVScript.CommandID.Text, "text", (1 << 3), CSVScriptCommandInfo.BitCommand.OnNewStageUnabled, Create, "テキストリソースラベル");

		#endregion
	}

	/// <summary>
	/// テキストコマンドの基底
	/// </summary>
	public abstract class CSVScriptCommandTextBase : CSVScriptCommand {

		#region 変数

		/// <summary>
		/// テキスト<para/>
		/// リソースラベル
		/// </summary>
		private string _textLabel;

		/// <summary>
		/// clickwaitせずに自動進行するときに参照済みとするかどうか
		/// </summary>
		private bool _alreadyRead;

		#endregion

		#region プロパティ

		/// <summary>
		/// テキストの種類
		/// </summary>
		public abstract TextType textType {
			get;
		}

		#endregion

		#region コンストラクタ

		/// <summary>
		/// コンストラクタ
		/// </summary>
		protected CSVScriptCommandTextBase(CSVScriptCommandInfo cmdInfo, string textLabel, string indexLabel, int rowIndex) : base(cmdInfo, indexLabel, rowIndex) {
			// The label names the text resource, and text returns this label rather than resolved
			// text.
			_textLabel = textLabel;
			// Every text command starts unread. isAlreadyRead is the only member of this class
			// with a setter, so it is the one value that can change after construction.
			_alreadyRead = false;
		}

		#endregion

		#region CSVScriptCommand 実装

		/// <summary>
		/// Lets code holding a CSVScriptCommand reach the text members of mono, talk and text
		/// commands without a cast.
		/// </summary>
		public override CSVScriptCommandTextBase textBaseCommand {
			get { return this; }
		}

		/// <summary>
		/// 参照済みにするかどうか
		/// </summary>
		public bool isAlreadyRead {
			get { return _alreadyRead; }
			set { _alreadyRead = value; }
		}

		/// <summary>
		/// テキストラベル
		/// </summary>
		public override string text {
			get { return _textLabel; }
		}

		/// <summary>
		/// アイコンラベル
		/// </summary>
		public virtual string iconLabel {
			// Among the commands here only talk overrides this, so mono and text report no icon.
			get { return null; }
		}

		#endregion

	}

	/// <summary>
	/// ウェイト命令
	/// </summary>
	public class CSVScriptCommandWait : CSVScriptCommand {

		#region 変数

		/// <summary>
		/// 時間
		/// </summary>
		private float _time;

		#endregion

		#region コンストラクタ

		/// <summary>
		/// コンストラクタ
		/// </summary>
		private CSVScriptCommandWait(float time, int rowIndex) : base(COMMAND_INFO, null, rowIndex) {
			_time = time;
		}

		#endregion

		#region CSVScriptCommand 実装

		/// <summary>
		/// 待機時間
		/// </summary>
		public override float time {
			get { return _time; }
		}

		#endregion

		#region その他

		/// <summary>
		/// ビルド情報から生成<para/>
		/// エラー関連の操作を行うので、エラーがある場合呼び出し元でコマンド破棄
		/// </summary>
		public static CSVScriptCommandWait Create(CSVScript.BuildInfo buildInfo) {

			bool tIsOK = true;
			// Column 2 is the only parameter, and COMMAND_INFO accepts exactly three columns. NaN
			// from GetTime fails the row.
			float tTime = GetTime(buildInfo, 2, GetTimeCommand.Normal);
			if (float.IsNaN(tTime)) {
				tIsOK = false;
			}
			if (!tIsOK) return null;

			return new CSVScriptCommandWait(tTime, buildInfo.rowIndex);
		}

		/// <summary>
		/// コマンド情報
		/// </summary>
		public static CSVScriptCommandInfo COMMAND_INFO = new CSVScriptCommandInfo(CSVScript.CommandID.Wait, "wait", (1 << 3), CSVScriptCommandInfo.BitCommand.IndexLabelProhibided | CSVScriptCommandInfo.BitCommand.OnNewStageUnabled, Create, "待ち時間");

		#endregion
	}

}
