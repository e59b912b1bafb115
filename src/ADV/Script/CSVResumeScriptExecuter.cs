/*
 * Rebuilds the screen that a saved position needs by replaying the script from its start without
 * showing anything. The runner swaps this executer in and steps each row through it. Each handler
 * only records the latest state its command implies (background, BGM, name, current text,
 * characters per target label, stage animations, stage extension) and returns true. Text handlers
 * also rebuild the history log, and Switch still branches on saved variables, so the replay
 * follows the same path. StartResume then applies everything recorded to the adventure in one
 * stage change, and ResumeChrData entries are recycled through a stock list across StageInit
 * commands.
 */
namespace ADV.Script {
	using VELVEREN.System.Collections.Generic;

	/// <summary>
	/// CSV実行用のスクリプト実行者類
	/// </summary>
	public class CSVResumeScriptExecuter : CSVScriptExecuter {
		/// <summary>
		/// Label from the last Script command; the runner passes it on to the normal executer after
		/// the replay.
		/// </summary>
		private string _scriptLabel;
		/// <summary>
		/// Read from the adventure overlay in the constructor, so the adventure must exist before
		/// this executer is created.
		/// </summary>
		private ADV.Controller.HistoryController _hstrCtrl;
		private ADV.Resource.BGResourceInfo _bgRsrcInfo;
		private string _bgm;
		private string _name;
		/// <summary>
		/// Last text command seen, or null; _textName holds the speaker name CommonText chose for
		/// it.
		/// </summary>
		private CSVScriptCommandTextBase _textCommand;
		private string _textName;
		private ADV.Stage.StageExtensionDef _stgExtDef;
		/// <summary>
		/// Characters currently on stage, keyed by target label; created on the first character
		/// command.
		/// </summary>
		private System.Collections.Generic.Dictionary<string, ResumeChrData> _chrDataDict;
		/// <summary>
		/// Entries released by StageInit, handed out again by ResumeChrDataWithTargetLabel instead
		/// of allocating new ones.
		/// </summary>
		private System.Collections.Generic.List<ResumeChrData> _chrDataStock;
		/// <summary>
		/// Stage animations still active at the current row, kept by AddAnimation.
		/// </summary>
		private System.Collections.Generic.List<CSVScriptCommand> _stageAnimCmdList;


		//========
		//生成と破棄
		//--------
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public CSVResumeScriptExecuter() {
			_hstrCtrl = ADV.Adventure.adventure.overlay.historyController;
		}


		//========
		//プロパティ
		//--------
		/// <summary>
		/// スクリプトのラベルを取得
		/// </summary>
		public override string scriptLabel {
			get {
				return _scriptLabel;
			}
		}


		//========
		//処理
		//--------
		/// <summary>
		/// 再開言＋その直前の表示内容を開始
		/// </summary>
		public void StartResume() {
			// Call only after the replay has reached the target row. BGM, name and text are
			// applied directly, while background, characters and stage animations are placed after
			// InitNextStage so the final StartChangeNextStage brings them in together with a
			// "fade_cross" transition.
			Adventure adv = Adventure.adventure;

			// With no BGM command in the replay, any music still playing is stopped.
			if( _bgm != null ) {
				adv.StartBGM( _bgm, 2.0f );
			} else {
				adv.StopBGM();
			}
			adv.SetName( _name );
			adv.InitNextStage();
			adv.SetBackground( _bgRsrcInfo );
			if( _textCommand != null ) {
				// The index label is passed only when the text command carries a resource label.
				adv.SetText(
					_textCommand.text,
					_textName,
					_textCommand.textType,
					( _textCommand.resourceLabel != null )? _textCommand.indexLabel: null,
					_textCommand.iconLabel,
					_textCommand.isAlreadyRead
				);
			} else {
				// No text command since the start leaves the text area empty.
				adv.ClearText();
			}

			if( _chrDataDict != null ) {
				foreach( System.Collections.Generic.KeyValuePair<string, ResumeChrData> item in _chrDataDict ) {
					string targetLabel = item.Key;
					ResumeChrData chrData = item.Value;
					// Each character is placed, given its pattern and position, then its surviving
					// animations are re-added in recorded order.
					adv.SetCharacter( targetLabel, chrData.chrKey );
					adv.SetCharacterPattern( targetLabel, chrData.dataLabel, chrData.resourceLabel, null );
					adv.SetCharacterPosition( targetLabel, chrData.position );

					foreach( CSVScriptCommand cmd in chrData.chrAnimCmdEnumerable ) {
						adv.AddCharacterAnimation( targetLabel, cmd.animaterManager, cmd.animationParams, true );
					}
				}
			}

			if( _stageAnimCmdList != null ) {
				foreach( CSVScriptCommand cmd in _stageAnimCmdList ) {
					adv.StartStageAnimation( cmd.animaterManager, cmd.animationParams, true );
				}
			}

			// PrepareStage comes from the base executer and receives the last StageChange
			// extension, or null if none ran.
			adv.StartChangeNextStage( PrepareStage( adv, _stgExtDef ), "fade_cross", - 1.0f );
		}


		//========
		//CSVのコマンド
		//--------
		/// <summary>
		/// Bg
		/// </summary>
		public override bool BG( CSVScriptRunner runner, CSVScriptCommand command ) {
			// Only the latest background is kept; StageInit resets it to null.
			_bgRsrcInfo = command.bgCommand.bgResourceInfo;
			return true;
		}

		/// <summary>
		/// Bgm
		/// </summary>
		public override bool BGM( CSVScriptRunner runner, CSVScriptCommand command ) {
			// StartResume treats a null label as no music.
			_bgm = command.resourceLabel;
			return true;
		}

		/// <summary>
		/// Choice
		/// </summary>
		public override bool Choice( CSVScriptRunner runner, CSVScriptCommand command ) {
			// Records nothing; the replay simply moves on.
			return true;
		}

		/// <summary>
		/// Returns the entry for a target label, creating the dictionary and entry on first use. A
		/// new entry is taken from the end of the stock and cleared when one is available,
		/// otherwise allocated. Clear leaves animations alone, which is fine because StageInit
		/// removed them before stocking.
		/// </summary>
		private ResumeChrData ResumeChrDataWithTargetLabel( string targetLabel ) {
			if( _chrDataDict == null ) {
				_chrDataDict = new System.Collections.Generic.Dictionary<string, ResumeChrData>();
			}
			ResumeChrData data;
			if( !_chrDataDict.TryGetValue( targetLabel, out data ) ) {
				data = ListTool.RemoveLast( _chrDataStock );
				if( data == null ) {
					data = new ResumeChrData();
				} else {
					data.Clear();
				}
				_chrDataDict[targetLabel] = data;
			}
			return data;
		}

		/// <summary>
		/// Chr
		/// </summary>
		public override bool Chr( CSVScriptRunner runner, CSVScriptCommand command ) {
			ResumeChrData data = ResumeChrDataWithTargetLabel( command.targetLabel );
			// A new Chr drops any previous pattern but keeps position and animations.
			data.SetPattern( null, null );
			data.chrKey = command.resourceLabel;
			return true;
		}

		/// <summary>
		/// ChrAnim
		/// </summary>
		public override bool ChrAnim( CSVScriptRunner runner, CSVScriptCommand command ) {
			ResumeChrDataWithTargetLabel( command.targetLabel ).SetAnimation( command );
			return true;
		}

		/// <summary>
		/// ChrDelete
		/// </summary>
		public override bool ChrDelete( CSVScriptRunner runner, CSVScriptCommand command ) {
			// A deleted character is not put back on the stage.
			if( _chrDataDict != null ) {
				_chrDataDict.Remove( command.targetLabel );
			}
			return true;
		}

		/// <summary>
		/// ChrPat
		/// </summary>
		public override bool ChrPat( CSVScriptRunner runner, CSVScriptCommand command ) {
			ResumeChrDataWithTargetLabel( command.targetLabel ).SetPattern( command.dataLabel, command.resourceLabel );
			return true;
		}

		/// <summary>
		/// ChrPos
		/// </summary>
		public override bool ChrPos( CSVScriptRunner runner, CSVScriptCommand command ) {
			// The position label comes from the command's data label.
			ResumeChrDataWithTargetLabel( command.targetLabel ).position = command.dataLabel;
			return true;
		}

		/// <summary>
		/// GoTo
		/// </summary>
		public override bool GoTo( CSVScriptRunner runner, CSVScriptCommand command ) {
			// No jump is made, so the replay continues with the next row.
			return true;
		}

		/// <summary>
		/// Name
		/// </summary>
		public override bool Name( CSVScriptRunner runner, CSVScriptCommand command ) {
			// Kept for CommonText, which uses it as the speaker name.
			_name = command.targetLabel;
			return true;
		}

		/// <summary>
		/// Script
		/// </summary>
		public override bool Script( CSVScriptRunner runner, CSVScriptCommand command ) {
			_scriptLabel = command.dataLabel;
			return true;
		}

		/// <summary>
		/// SE
		/// </summary>
		public override bool SE( CSVScriptRunner runner, CSVScriptCommand command ) {
			return true;
		}

		/// <summary>
		/// Maintains the list of animations still active for one target. Null commands or commands
		/// of another ID are ignored. A command with parameters is appended unless it is a
		/// wait-only one; a command without parameters removes every listed command with the same
		/// animater id. Example: list [a(x), b(y), c(x)] and a parameterless command for x leaves
		/// [b(y)]. The list is created through ref on the first append.
		/// </summary>
		public static void AddAnimation( ref System.Collections.Generic.List<CSVScriptCommand> cmdList, CSVScriptCommand cmd, CSVScript.CommandID targetCmdId ) {
			if( ( cmd == null ) || ( cmd.commandInfo.commandID != targetCmdId ) ) {
				return;
			}
			ADV.Anim.AnimationParams aniParams = cmd.animationParams;
			if( aniParams != null ) {
				if( aniParams.isForWaiting ) { return; }

				if( cmdList == null ) {
					cmdList = new System.Collections.Generic.List<CSVScriptCommand>();
				}
				cmdList.Add( cmd );
				return;
			}

			string animaterId = cmd.animaterManager.id;
			// Counting down keeps RemoveAt from shifting entries not yet visited.
			for( int i_ = ListTool.GetCount( cmdList ) - 1; i_ >= 0; -- i_ ) {
				if( cmdList[i_].animaterManager.id == animaterId ) {
					cmdList.RemoveAt( i_ );
				}
			}
		}

		/// <summary>
		/// StageAnim
		/// </summary>
		public override bool StageAnim( CSVScriptRunner runner, CSVScriptCommand command ) {
			AddAnimation( ref _stageAnimCmdList, command, CSVScript.CommandID.StageAnim );
			return true;
		}
		
		/// <summary>
		/// StageChange
		/// </summary>
		public override bool StageChange( CSVScriptRunner runner, CSVScriptCommand command ) {
			// Only the last StageChange is kept.
			_stgExtDef = command.stageChangeCommand.stageExtensionDef;
			return true;
		}
		
		/// <summary>
		/// StageInit
		/// </summary>
		public override bool StageInit( CSVScriptRunner runner, CSVScriptCommand command ) {
			// A stage init empties the stage: background cleared, every character moved to the
			// stock with its animations removed, stage animations cleared. BGM, name, text and
			// stage extension are kept.
			_bgRsrcInfo = null;

			int num = DictionaryTool.GetCount( _chrDataDict );
			if( num != 0 ) {
				if( _chrDataStock == null ) {
					_chrDataStock = new System.Collections.Generic.List<ResumeChrData>();
				}
				foreach( ResumeChrData data in _chrDataDict.Values ) {
					data.RemoveAllAnimations();
					_chrDataStock.Add( data );
				}
				_chrDataDict.Clear();
			}

			if( _stageAnimCmdList != null ) {
				_stageAnimCmdList.Clear();
			}

			return true;
		}

		/// <summary>
		/// Switch
		/// </summary>
		public override bool Switch( CSVScriptRunner runner, CSVScriptCommand command ) {
			//変数の値から分岐する
			string varKey = command.targetLabel;
			int indexFromVar;
			try {
				// A missing or non-numeric variable logs an error and returns true, so the replay
				// carries on with the next row instead of branching.
				indexFromVar = int.Parse( ADV.Adventure.adventure.currentSaveData.VariableWithKey( varKey ) );
			} catch( System.Exception ) {
				UnityEngine.Debug.LogErrorFormat( "変数{0}が存在しない", varKey );
				return true;
			}

			// The variable's value selects the data label, e.g. value 1 picks the second one; an
			// unknown label returns false.
			int index = runner.csvScript.IndexWithIndexLabel( command.DataLabelAt( indexFromVar ) );
			if( index < 0 ) { return false; }

			// JumpWithIndex leaves the row one before the target, so the runner's next step
			// executes it.
			runner.JumpWithIndex( index );
			return true;
		}

		/// <summary>
		/// Talk
		/// </summary>
		public override bool Talk( CSVScriptRunner runner, CSVScriptCommand command ) {
			return CommonText( command );
		}
	
		/// <summary>
		/// Text
		/// </summary>
		public override bool Text( CSVScriptRunner runner, CSVScriptCommand command ) {
			return CommonText( command );
		}

		/// <summary>
		/// Mono
		/// </summary>
		public override bool Mono( CSVScriptRunner runner, CSVScriptCommand command ) {
			return CommonText( command );
		}

		/// <summary>
		/// Shared by Talk, Text and Mono: keeps the command as the current text, logs a history
		/// entry with the current script label and name, and picks the name to show.
		/// </summary>
		private bool CommonText( CSVScriptCommand command ) {
			_textCommand = command.textBaseCommand;
			if( _textCommand != null ) {
				_hstrCtrl.AddHistoryItemData( ADV.Data.HistoryItemData.Create( _scriptLabel, _textCommand.indexLabel, _name, _textCommand.textType, _textCommand.text, _textCommand.resourceLabel ) );
			}
			// Without a text body there is no text to show, so the name is cleared as well.
			if( _textCommand == null ) {
				_textName = null;
				return true;
			}
			switch( _textCommand.textType ) {
				case ADV.Script.Script.TextType.Text:
					_textName = null;
					break;
				case ADV.Script.Script.TextType.Mono:
					// Mono shows the name only when the command has a resource label.
					_textName = ( command.resourceLabel != null )? _name: null;
					break;
				case ADV.Script.Script.TextType.Talk:
					_textName = _name;
					break;
				default:
					// Any other text type logs an error and shows no name.
					UnityEngine.Debug.LogError( "処理が未実装" );
					_textName = null;
					break;
			}
			return true;
		}


		//========
		//クラス
		//--------
		/// <summary>
		/// 再開実行に必要なキャラクターデータ保持類
		/// </summary>
		public class ResumeChrData {
			/// <summary>
			/// Character key from Chr, pattern labels from ChrPat, position from ChrPos and active
			/// animations from ChrAnim; null means not set.
			/// </summary>
			private string _chrKey;
			private string _dataLabel;
			private string _rsrcLabel;
			private string _position;
			private System.Collections.Generic.List<CSVScriptCommand> _animCmdList;


			//========
			//破棄
			//--------
			/// <summary>
			/// クリア
			/// </summary>
			public void Clear() {
				_chrKey = null;
				_dataLabel = null;
				_rsrcLabel = null;
				_position = null;
			}


			//========
			//プロパティ
			//--------
			/// <summary>
			/// キャラキーを指定／取得
			/// </summary>
			public string chrKey {
				get {
					return _chrKey;
				}
				set {
					_chrKey = value;
				}
			}
			/// <summary>
			/// キャラのデータラベルを取得
			/// </summary>
			public string dataLabel {
				get {
					return _dataLabel;
				}
			}
			/// <summary>
			/// キャラのリソースラベルを取得
			/// </summary>
			public string resourceLabel {
				get {
					return _rsrcLabel;
				}
			}
			/// <summary>
			/// データリソースのラベルを指定
			/// </summary>
			/// <param name="dataLabel">データラベル</param>
			/// <param name="rsrcLabel">リソーススルベル</param>
			public void SetPattern( string dataLabel, string rsrcLabel ) {
				_dataLabel = dataLabel;
				_rsrcLabel = rsrcLabel;
			}
			/// <summary>
			/// キャラの位置を指定／取得
			/// </summary>
			public string position {
				get {
					return _position;
				}
				set {
					_position = value;
				}
			}
			/// <summary>
			/// アニメーションを指定
			/// </summary>
			/// <param name="animCmd">アニメーションのコマンド情報</param>
			public void SetAnimation( CSVScriptCommand animCmd ) {
				// Passing ChrAnim as the required ID makes any other command a no-op here.
				CSVResumeScriptExecuter.AddAnimation( ref _animCmdList, animCmd, CSVScript.CommandID.ChrAnim );
			}
			/// <summary>
			/// キャラのアニメーションコマンドの列挙
			/// </summary>
			public System.Collections.Generic.IEnumerable<CSVScriptCommand> chrAnimCmdEnumerable {
				get {
					// StartResume replays these in list order.
					return ListTool.GetEnumerable( _animCmdList );
				}
			}
			
			/// <summary>
			/// アニメーションをすべて削除
			/// </summary>
			public void RemoveAllAnimations() {
				if( _animCmdList != null ) {
					_animCmdList.Clear();
				}
			}
		}
	}
}
