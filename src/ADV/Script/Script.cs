namespace ADV.Script {
	/// <summary>
	/// スクリプト
	/// </summary>
	public abstract class Script {
		/// <summary>
		/// テキスト種別
		/// </summary>
		public enum TextType : byte {
			Text,
			Talk,
			Mono
		}

		/// <summary>
		/// SEの種類
		/// </summary>
		public enum SEStyle : byte {
			/// <summary>
			/// Order matters: the resource requester treats every style from Stop upward as silent.
			/// </summary>
			Once,
			Loop,
			Stop
		}
		
		/// <summary>
		/// スクリプトの種類
		/// </summary>
		public enum Style : byte {
			CSV //CSV
		}

		/// <summary>
		/// スクリプトを使用するシーンを特定するキーを取得
		/// </summary>
		public abstract string scriptName {
			get;
		}
		/// <summary>
		/// 種類取得
		/// </summary>
		public abstract Style style {
			get;
		}

		/// <summary>
		/// CSVのデータを取得
		/// </summary>
		public virtual CSVScript csvScript {
			// Null for scripts that are not CSV; CSV scripts override this.
			get {
				return null;
			}
		}
	}

	/// <summary>
	/// スクリプトの実行者
	/// </summary>
	public abstract class ScriptRunner {
		/// <summary>
		/// スクリプトを取得
		/// </summary>
		public abstract Script script {
			get;
		}

		/// <summary>
		/// 次のコマンドを実行せずにNext()を実行した後t、true
		/// </summary>
		public abstract bool isNextCommandExecuteNeeded {
			// Reading true means the current command should run again on the next Next; setting
			// always clears the flag.
			get;
			set;
		}


		/// <summary>
		/// 選択肢に設定するキーを抽出
		/// </summary>
		public abstract string[] ExtractChoiceKeys( string textLabel = null );

		/// <summary>
		/// 開始
		/// </summary>
		/// <param name="textlabel">どのテキストから開始するか、指定するとスクリプトの都合で適切では無い位置になった場合は自動的に調整を行う</param>
		/// <param name="finished">実行完了時に呼び出したい関数</param>
		public abstract System.Collections.IEnumerator Beginning( string textLabel, System.Action< ScriptRunner, bool > finished );

		/// <summary>
		/// 次へ進める
		/// </summary>
		public abstract bool Next();

		/// <summary>
		/// スクリプトを終了させる
		/// </summary>
		public abstract void Stop();

		/// <summary>
		/// 選択肢をセットする
		/// </summary>
		/// <param name="choiceIndex">選択肢のインデックス</param>
		/// <return>選択肢の設定が成功したならtrue</return>
		public abstract bool SetChoice( int choiceIndex );

		/// <summary>
		/// 今アニメーション待ちをしているか取得
		/// </summary>
		public abstract bool inAnimationWaiting {
			get;
		}
		
		/// <summary>
		/// スクリプト終了したか取得
		/// </summary>
		public abstract bool isScriptFinished {
			get;
		}
	}
}
