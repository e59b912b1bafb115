/*
 * Runs a CSV script row by row, dispatching each command through a table of handlers from an
 * executer. Next executes rows until a handler returns false, or exactly one row in step mode; the
 * row index is -1 before the first row and equals the command count once finished. Beginning
 * resumes at a text label by stepping through the script with a CSVResumeScriptExecuter, then
 * restores the normal executer and shows the rebuilt state. The runner also collects choice keys,
 * registers upcoming voices and keeps the already-read keys at one per block, the furthest row
 * read.
 */
namespace ADV.Script {
	/// <summary>
	/// CSVスクリプトランナーの実装
	/// </summary>
	public class CSVScriptRunner : ScriptRunner {
		private CSVScript _script;
		private CSVScriptExecuter _exec;
		/// <summary>
		/// Handlers indexed by command ID, rewritten whenever the executer changes.
		/// </summary>
		private Command[] _cmdArray;
		private int _rowIndex;
		private CSVScriptCommand _execCmd;
		/// <summary>
		/// When true, Next executes a single row; set only during the resume replay.
		/// </summary>
		private bool _stepMode;
		private bool _nextCommandExecuteNeeded;


		//========
		//デフォルトの実装
		//--------
		/// <summary>
		/// スクリプト
		/// </summary>
		public override Script script {
			get {
				return _script;
			}
		}
		/// <summary>
		/// CSVのスクリプト
		/// </summary>
		public CSVScript csvScript {
			get {
				return _script;
			}
		}
		/// <summary>
		/// 今実行中のコマンドを取得
		/// </summary>
		public CSVScriptCommand executingCommand {
			get {
				return _execCmd;
			}
		}

		/// <summary>
		/// 次のコマンドを実行せずにNext()を実行した後t、true
		/// </summary>
		public override bool isNextCommandExecuteNeeded {
			get {
				return _nextCommandExecuteNeeded;
			}
			set {
				_nextCommandExecuteNeeded = false;
			}
		}

		/// <summary>
		/// 準備
		/// </summary>
		public void Init( CSVScript script, CSVScriptExecuter exec ) {
			// Must run before any other call; a null argument logs and leaves the runner
			// unchanged.
			if( ( script == null ) || ( exec == null ) ) {
				UnityEngine.Debug.LogError( "scriptまたはexecがnull" );
				return;
			}

			_script = script;
			SetExecuter( exec );
		}

		private void SetExecuter( CSVScriptExecuter exec ) {
			_exec = exec;

			if( _cmdArray == null ) {
				// Fixed at 25 slots, so every CommandID value must be below 25.
				_cmdArray = new Command[ 25 ];
			}

			_cmdArray[ (int)CSVScript.CommandID.AnimWait ] = exec.AnimWait;
			_cmdArray[ (int)CSVScript.CommandID.BG ] = exec.BG;
			_cmdArray[ (int)CSVScript.CommandID.BGM ] = exec.BGM;
			_cmdArray[ (int)CSVScript.CommandID.Choice ] = exec.Choice;
			_cmdArray[ (int)CSVScript.CommandID.Chr ] = exec.Chr;
			_cmdArray[ (int)CSVScript.CommandID.ChrAnim ] = exec.ChrAnim;
			_cmdArray[ (int)CSVScript.CommandID.ChrDelete ] = exec.ChrDelete;
			_cmdArray[ (int)CSVScript.CommandID.ChrMode ] = exec.ChrMode;
			_cmdArray[ (int)CSVScript.CommandID.ChrPat ] = exec.ChrPat;
			_cmdArray[ (int)CSVScript.CommandID.ChrPos ] = exec.ChrPos;
			// EventBG shares the BG handler.
			_cmdArray[ (int)CSVScript.CommandID.EventBG ] = exec.BG;
			_cmdArray[ (int)CSVScript.CommandID.GoTo ] = exec.GoTo;
			_cmdArray[ (int)CSVScript.CommandID.Label ] = exec.Label;
			_cmdArray[ (int)CSVScript.CommandID.Mono ] = exec.Mono;
			_cmdArray[ (int)CSVScript.CommandID.Name ] = exec.Name;
			_cmdArray[ (int)CSVScript.CommandID.Script ] = exec.Script;
			_cmdArray[ (int)CSVScript.CommandID.SE ] = exec.SE;
			_cmdArray[ (int)CSVScript.CommandID.StageAnim ] = exec.StageAnim;
			_cmdArray[ (int)CSVScript.CommandID.StageChange ] = exec.StageChange;
			_cmdArray[ (int)CSVScript.CommandID.StageInit ] = exec.StageInit;
			_cmdArray[ (int)CSVScript.CommandID.Switch ] = exec.Switch;
			_cmdArray[ (int)CSVScript.CommandID.Talk ] = exec.Talk;
			_cmdArray[ (int)CSVScript.CommandID.Text ] = exec.Text;
			_cmdArray[ (int)CSVScript.CommandID.Wait ] = exec.Wait;
		}

		/// <summary>
		/// 選択肢に設定するキーを抽出
		/// </summary>
		public override string[] ExtractChoiceKeys( string textLabel = null ) {
			// Starts at row 0, or at the label's row; an unknown label or no keys found gives
			// null.
			int index;
			if( textLabel == null ) {
				index = 0;
			} else {
				index = _script.IndexWithIndexLabel( textLabel );
				if( index < 0 ) { return null; }
			}

			System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>();
			_ExtrectChoiceKeys( index, list );

			if( list.Count == 0 ) { return null; }

			return list.ToArray();
		}
		/// <summary>
		/// Collects Choice index labels from startIndex onward. GoTo and Switch recurse into each
		/// target in turn and then end this level; a repeated key or an unresolved target also ends
		/// the current level.
		/// </summary>
		private void _ExtrectChoiceKeys( int startIndex, System.Collections.Generic.List<string> list ) {
			int count = _script.commandCount;
			for( int i = startIndex; i < count; ++ i ) {
				CSVScriptCommand command = _script.CommandAt( i );
				switch( command.commandInfo.commandID ) {
					default:
						break;
						
					case CSVScript.CommandID.Choice: {
						string key = command.indexLabel;
						if( list.IndexOf( key ) >= 0 ) { return; }
						list.Add( key );
						}
						break;

					case CSVScript.CommandID.GoTo:
					case CSVScript.CommandID.Switch: {
						int num = command.dataLabelCount;
						for( int j = 0; j < num; ++ j ) {
							startIndex = _script.IndexWithIndexLabel( command.DataLabelAt( j ) );
							if( startIndex < 0 ) { return; }
							_ExtrectChoiceKeys( startIndex, list );
						}
						}
						return;
				}
			}
		}


		//========
		//処理
		//--------
		private void SetAlreadyReads( ADV.Data.SaveData saveData ) {
			// Keys stored for this scene; each one marks part of its block as read.
			string[] keyArray = ADV.Settings.settings.anyInfos.alreadyReadData.CreateAlreadyReadKeyArrayWithSceneKey( _script.scriptName );
			if( keyArray == null ) { return; }

			foreach( string key in keyArray ) {
				int index = _script.IndexWithIndexLabel( key );
				if( index < 0 ) { continue; }

				int blockIndex = _script.SearchBlockInfoIndexWithScriptIndex( index );
				if( blockIndex < 0 ) { continue; }

				int startIndex = _script.BlockInfoAtIndex( blockIndex ).startIndex;
				// Marks text from the block start up to and including the stored key row: a key
				// means that row and everything before it in its block was read.
				for( int i = startIndex; i <= index; ++ i ) {
					CSVScriptCommandTextBase command = _script.CommandAt( i ).textBaseCommand;
					if( command != null ) {
						command.isAlreadyRead = true;
					}
				}
			}
		}
		
		/// <summary>
		/// 開始
		/// </summary>
		/// <param name="textLabel">テキストラベル</param>
		/// <param name="finished">完了時の処理</param>
		public override System.Collections.IEnumerator Beginning( string textLabel, System.Action< ScriptRunner, bool > finished ) {
			//SaveDataから現在のシーン内の既読情報を反映する
			SetAlreadyReads( ADV.Adventure.adventure.currentSaveData );

			_rowIndex = - 1;
			_execCmd = null;
			int index;
			if( ( textLabel != null ) && ( index = _script.IndexWithIndexLabel( textLabel ) ) >= 0 ) {
				//再開
				CSVScriptExecuter originalExecuter = _exec;
				// The real executer is swapped out so the replay only records state.
				CSVResumeScriptExecuter resumeExecuter = new CSVResumeScriptExecuter();
				SetExecuter( resumeExecuter );
				_stepMode = true;
				int num = _script.commandCount;
				// Stops at the target row, or at the end if jumps pass over it.
				for( ; ( _rowIndex != index ) && ( _rowIndex < num ); ) {
					Next();
				}
				_stepMode = false;
				// The row is set to the target, so the next Next runs the row after it: target 10
				// makes the next call execute 11.
				_rowIndex = index;
				_execCmd = null;
				SetExecuter( originalExecuter );
				_exec.SetScriptLabel( resumeExecuter.scriptLabel );
				
				// For a Choice target the row is stepped back (10 becomes 9), so the next Next
				// executes the choice itself, and the flag tells the caller this is needed.
				if( _script.CommandAt( index ).commandInfo.commandID == CSVScript.CommandID.Choice ) {
					_nextCommandExecuteNeeded = true;
					-- _rowIndex;
				}
				ADV.Controller.VoiceController voiceCtrl = RegisterVoices();
				// Yields one frame at a time until the first voice has loaded.
				while( voiceCtrl.isFirstVoiceLoaing ) {
					yield return null;
				}
				resumeExecuter.StartResume();
				CallBeginningFinished( finished, true );
			} else {
				//最初から開始
				RegisterVoices();
				// Also reached when the label does not resolve; the script then starts from row 0
				// with no resume.
				CallBeginningFinished( finished, false );
			}
		}

		/// <summary>
		/// スクリプトの再開が試みられた後に呼ばれる関数
		/// </summary>
		/// <param name="finished">関数</param>
		/// <param name="resumed">再開できたならtrue</param>
		private void CallBeginningFinished( System.Action< ScriptRunner, bool > finished, bool resumed ) {
			if( finished != null ) {
				finished( this, resumed );
			}
		}

		/// <summary>
		/// ボイスを登録、そのコントローラを取得
		/// </summary>
		private ADV.Controller.VoiceController RegisterVoices() {
			//ボイスを読み込まなければならないようにロードを要求
			ADV.Controller.VoiceController voiceCtrl = ADV.Adventure.adventure.voiceController;
			voiceCtrl.Clear();
			// Voices are registered from the current row, or row 0 before the script has started.
			int startIndex = _rowIndex;
			if( startIndex < 0 ) { startIndex = 0; }
			int count = _script.commandCount;
			for( int i = startIndex; i < count; ++ i ) {
				CSVScriptCommand command = _script.CommandAt( i );
				switch( command.commandID ) {
					case CSVScript.CommandID.Mono:
					case CSVScript.CommandID.Talk: {
						string resourceKey = command.resourceLabel;
						if( resourceKey == null ) { break; }
						voiceCtrl.RegisterVoice( command.indexLabel, resourceKey );
						}
						break;
						
					case CSVScript.CommandID.Switch:
						i = count; //ボイスは次に再生するテキストのもの以外ありえない
						break;
				}
			}
			voiceCtrl.StartLoading();
			return voiceCtrl;
		}

		/// <summary>
		/// 今アニメーション待ちをしているか取得
		/// </summary>
		public override bool inAnimationWaiting {
			get {
				// True while the last executed command is an AnimWait.
				return ( _execCmd != null ) && ( _execCmd.commandID == CSVScript.CommandID.AnimWait );
			}
		}
		
		/// <summary>
		/// スクリプト終了したか取得
		/// </summary>
		public override bool isScriptFinished {
			get {
				// Set by Stop or by Next running past the last row.
				return ( _script != null ) && ( _rowIndex == _script.commandCount );
			}
		}

		/// <summary>
		/// スクリプトを終了させる
		/// </summary>
		public override void Stop() {
			if( _script != null ) {
				// Parking the row at the command count makes isScriptFinished true and Next return
				// false.
				_rowIndex = _script.commandCount;
			}
			ADV.Adventure.adventure.voiceController.Clear();
		}

		/// <summary>
		/// 進める
		/// </summary>
		/// <returns>正常に実行できたならtrue</returns>
		public override bool Next() {
			if( ( _script == null ) || ( _rowIndex >= _script.commandCount ) ) { return false; }

			CSVScriptCommand command;

			//ページを進める時点でボイスが再生されていたら、stopVoiceOnChangePageの挙動を行う
			if( _rowIndex >= 0 ) {
				command = _script.CommandAt( _rowIndex );
				// Only a Talk row with a voice, the one just shown, triggers this.
				if( ( command.commandID == CSVScript.CommandID.Talk ) && ( command.resourceLabel != null ) ) {
					ADV.Adventure adv = ADV.Adventure.adventure;
					if( adv.preferences.isStopVoiceOnChangePage ) {
						adv.voiceController.TellPlayFinished( command.indexLabel );
					}
				}
			}

			//次を実行する
			bool success;
			do {
				// Pre-increment from the current row; running off the end parks the row at the
				// count and clears the executing command.
				if( ++ _rowIndex >= _script.commandCount ) {
					_rowIndex = _script.commandCount;
					_execCmd = null;
					return false;
				}

				command = _execCmd = _script.CommandAt( _rowIndex );
				// The handler's result decides whether the loop goes on to the next row.
				success = _cmdArray[ (int)command.commandID ]( this, command );
			} while( !_stepMode && success );

			return true;
		}

		/// <summary>
		/// 選択肢をセットする
		/// </summary>
		public override bool SetChoice( int choiceIndex ) {
			// Choice handling belongs to the current executer.
			return _exec.SetChoice( this, choiceIndex );
		}

		/// <summary>
		/// インデックスを指定してジャンプ先を指定する
		/// </summary>
		public void JumpWithIndex( int index ) {
			if( ( index < 0 ) || ( index >= _script.commandCount ) ) {
				UnityEngine.Debug.LogErrorFormat( "インデックス{0}は不当", index );
				return;
			}
			// The row is set first so RegisterVoices starts at the target, then stepped back so
			// Next's pre-increment executes the target.
			_rowIndex = index;
			RegisterVoices();
			-- _rowIndex;
		}

		/// <summary>
		/// 採用された文章に付けられた、既読文章キーを追加
		/// </summary>
		/// <param name="seveData">セーブデータ</param>
		/// <param name="indexLabel">インデックスラベル</param>
		/// @note 呼ばれて追加されるのが、現在のSaveDataの内容が本文読了という条件に当てはまっているときのみ、と制限をかける
		public void AddAlreadyReadKey( ADV.Data.SaveData saveData, string indexLabel ) {
			// Keeps at most one key per block, the one furthest into it, and adds indexLabel only
			// if no stored key in its block lies further. Only normal-mode save data for this
			// script's scene is accepted; an unknown label or a row outside every block logs and
			// stops.
			if( ( saveData == null ) || string.IsNullOrEmpty( indexLabel ) ) {
				UnityEngine.Debug.LogWarning( "saveDataがnull、またはindexLabelが空" );
				return;
			}
			
			string scriptName = _script.scriptName;
			if( scriptName != saveData.sceneKey ) {
				UnityEngine.Debug.LogErrorFormat( "saveDataのシーンキー {0} は、スクリプト {1} を参照していない", saveData.sceneKey, scriptName );
				return;
			}
			if( saveData.mode != ADV.Data.SaveData.Mode.Normal ) { return; }
			
			int scriptIndex = _script.IndexWithIndexLabel( indexLabel );
			if( scriptIndex < 0 ) {
				UnityEngine.Debug.LogErrorFormat( "indexLabel {0} は、スクリプト {1} 中にない", indexLabel, scriptName );
				return;
			}

			int scriptBlockIndex = _script.SearchBlockInfoIndexWithScriptIndex( scriptIndex );
			if( scriptBlockIndex < 0 ) {
				UnityEngine.Debug.LogErrorFormat( "indexLabel {0} は、スクリプト {1} の実行可能範囲内にない", indexLabel, scriptName );
				return;
			}

			//既読情報を、全削除するキーのものか区別しない一連のリストに列挙
			ADV.Data.AlreadyReadData data = ADV.Settings.settings.anyInfos.alreadyReadData;
			string[] alreadyKeys = data.CreateAlreadyReadKeyArrayWithSceneKey( saveData.sceneKey );
			// The scene's first key is stored without comparison.
			if( VELVEREN.System.ArrayTool.GetCount( alreadyKeys ) == 0 ) {
				data.AddAlreadyReadKey( scriptName, indexLabel );
				return;
			}

			//リストを作る
			System.Collections.Generic.List<AlreadyReadData> list = new System.Collections.Generic.List<AlreadyReadData>( alreadyKeys.Length );
			foreach( string key in alreadyKeys ) {
				int index = _script.IndexWithIndexLabel( key );
				if( index < 0 ) { continue; }

				int blockIndex = _script.SearchBlockInfoIndexWithScriptIndex( index );
				if( blockIndex < 0 ) { continue; }

				if( key == indexLabel ) {
					// The key is already stored, so nothing new will be added.
					scriptIndex = - 1;
				}
				list.Add( new AlreadyReadData( key, index, blockIndex ) );
			}

			//リストを走査し、indexLabelのキーの内容に上書きされたものはマークを外す
			int count = list.Count;
			for( int i = 0; i < count; ++ i ) {
				AlreadyReadData aData = list[i];
				if( aData == null ) { continue; }
				
				int index = aData.scriptIndex;
				int blockIndex = aData.blockIndex;
				// Example: block 0 holds keys at rows 3 and 7 and the new key is at row 5. Row 3
				// is not past 5, so it is removed; row 7 is past 5, so the new key is dropped and
				// only row 7 remains.
				if( ( scriptIndex >= 0 ) && ( blockIndex == scriptBlockIndex ) ) {
					if( index > scriptIndex ) {
						scriptIndex = - 1;
					} else {
						data.RemoveAlreadyReadKey( scriptName, aData.indexLabel );
						list[i] = null;
						continue;
					}
				}

				// Among the remaining keys of the same block, the one at the earlier row is
				// removed, so the furthest one survives.
				for( int j = i + 1; j < count; ++ j ) {
					AlreadyReadData otherAData = list[j];
					if( ( otherAData == null ) || ( otherAData.blockIndex != blockIndex ) ) { continue; }

					if( otherAData.scriptIndex < index ) {
						data.RemoveAlreadyReadKey( scriptName, otherAData.indexLabel );
						list[j] = null;
					} else {
						data.RemoveAlreadyReadKey( scriptName, aData.indexLabel );
						list[i] = null;
						j = count;
					}
				}
			}

			// Still non-negative only when no stored key in the same block is further along.
			if( scriptIndex >= 0 ) {
				data.AddAlreadyReadKey( scriptName, indexLabel );
			}
		}


		/// <summary>
		/// One stored key resolved to its script row and block.
		/// </summary>
		private class AlreadyReadData {
			public string indexLabel;
			public int scriptIndex;
			public int blockIndex;

			public AlreadyReadData( string indexLabel, int scriptIndex, int blockIndex ) {
				this.indexLabel = indexLabel;
				this.scriptIndex = scriptIndex;
				this.blockIndex = blockIndex;
			}
		}

		/// <summary>
		/// Handler signature; returning true lets Next go on to the following row.
		/// </summary>
		private delegate bool Command( CSVScriptRunner runner, CSVScriptCommand command );
	}
}
