/*
 * Defines the base class for running parsed CSV script commands, with one virtual handler per
 * command kind. Each handler takes the runner and the command and returns whether that command is
 * finished. The base handlers do nothing and return true, so a runner using this class unchanged
 * moves on at once. PrepareStage is a helper for subclasses that builds the stage to pass into a
 * stage change.
 */
using UnityEngine;
using ADV.Stage;

namespace ADV.Script {
/// <summary>
/// CSVスクリプトを実際に実行するクラス
/// </summary>
public abstract class CSVScriptExecuter {

	// 外部への参照用プロパティ
	public abstract string scriptLabel { get; }

	/// <summary>
	/// スクリプトのラベルを設定する
	/// </summary>
	/// <param name="label">スクリプトのラベル</param>
	public virtual void SetScriptLabel(string label) {
		// The base version only logs an error and keeps no label, so a subclass must override this
		// and scriptLabel together for the label to be stored.
		Debug.LogError("継承クラスで未実装");
	}

	/// <summary>
	/// 既読開始位置のインデックス
	/// </summary>
	public virtual int alreadyReadStartIndex { get { return -1; } }

	// スクリプトコマンドに応じてそれぞれ適切と思われる処理を実行するメソッド
	// 返り値は、「コマンドが完了したか」を表す。
	// 例えば、スレッドの管理クラスが、コマンドのクラス毎の処理を局所化する際に使用することを想定している、
	// 現時点では、CSVSerialScriptExecuter でしか処理を実装していない
	public virtual bool AnimWait			(CSVScriptRunner runner, CSVScriptCommand command) { return true; }
	/// <summary>
	/// Every default handler here ignores its arguments and returns true, so any command a subclass
	/// does not override counts as finished immediately.
	/// </summary>
	public virtual bool BG					(CSVScriptRunner runner, CSVScriptCommand command) { return true; }
	public virtual bool BGM					(CSVScriptRunner runner, CSVScriptCommand command) { return true; }
	public virtual bool Choice				(CSVScriptRunner runner, CSVScriptCommand command) { return true; }
	public virtual bool Chr					(CSVScriptRunner runner, CSVScriptCommand command) { return true; }
	public virtual bool ChrAnim				(CSVScriptRunner runner, CSVScriptCommand command) { return true; }
	public virtual bool ChrDelete			(CSVScriptRunner runner, CSVScriptCommand command) { return true; }
	public virtual bool ChrMode				(CSVScriptRunner runner, CSVScriptCommand command) { return true; }
	public virtual bool ChrPat				(CSVScriptRunner runner, CSVScriptCommand command) { return true; }
	public virtual bool ChrPos				(CSVScriptRunner runner, CSVScriptCommand command) { return true; }
	public virtual bool GoTo				(CSVScriptRunner runner, CSVScriptCommand command) { return true; }
	public virtual bool Label				(CSVScriptRunner runner, CSVScriptCommand command) { return true; }
	public virtual bool Name				(CSVScriptRunner runner, CSVScriptCommand command) { return true; }
	public virtual bool Script				(CSVScriptRunner runner, CSVScriptCommand command) { return true; }
	public virtual bool SE					(CSVScriptRunner runner, CSVScriptCommand command) { return true; }
	public virtual bool StageAnim			(CSVScriptRunner runner, CSVScriptCommand command) { return true; }
	public virtual bool StageChange			(CSVScriptRunner runner, CSVScriptCommand command) { return true; }
	public virtual bool StageInit			(CSVScriptRunner runner, CSVScriptCommand command) { return true; }
	public virtual bool Switch				(CSVScriptRunner runner, CSVScriptCommand command) { return true; }
	public virtual bool Talk				(CSVScriptRunner runner, CSVScriptCommand command) { return true; }
	public virtual bool Mono				(CSVScriptRunner runner, CSVScriptCommand command) { return true; }
	public virtual bool Text				(CSVScriptRunner runner, CSVScriptCommand command) { return true; }
	public virtual bool Wait				(CSVScriptRunner runner, CSVScriptCommand command) { return true; }

	/// <summary>
	/// Called with the index of the option the player picked. The default ignores the index and
	/// reports completion.
	/// </summary>
	public virtual bool SetChoice(CSVScriptRunner runner, int choiceIndex) { return true; }

	/// <summary>
	/// ステージの準備
	/// </summary>
	/// <param name="adv">adventureのインスタンス</param>
	/// <param name="extDef">ステージエクステンション情報</param>
	/// <returns>ステージ</returns>
	protected Stage.Stage PrepareStage(Adventure adv, StageExtensionDef extDef) {
		// When adv has no next stage to hand over, null is returned and no extension is created.
		Stage.Stage result = adv.GetRemoveNextStage();
		if(result == null) return null;

		// A fresh extension built from extDef is attached to the stage before it is returned,
		// replacing whatever extension the stage held.
		result.stageExtension = StageExtension.Create(extDef);

		return result;
	}
}
}
