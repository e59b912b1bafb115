/*
 * Lazily created singleton that keeps a stack of stage names, with the last entry as the front
 * stage. Push, pop and change update the stack first. MoveStage then either asks the running
 * Adventure to start the stage or, with no Adventure, loads a Unity scene of that name. Moving to
 * "ADV" is refused unless an Adventure exists.
 */
using UnityEngine;
using System.Collections.Generic;
using VELVEREN.System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace ADV.Stage
{
	public class StageManager
	{
		#region シングルトン
		static StageManager _stageManager;
		#endregion

		#region スタック
		List<string> _stack;
		StageManager()
		{
			_stack = new List<string>();
		}

		public static StageManager stageManager
		{
			get
			{
				if(_stageManager == null)
				{
					_stageManager = new StageManager();
				}

				return _stageManager;
			}
		}

		public string frontStageName
		{
			get
			{
				var count = _stack.Count;
				if(count >= 1) { return _stack[count-1]; }

				return null;
			}
		}

		public string previousStageName
		{
			get
			{
				var count = _stack.Count;
				if(count >= 2) { return _stack[count-2]; }

				return null;
			}
		}

		public bool Contains(string stage)
		{
			return _stack.Contains(stage);
		}

		/// <summary>
		/// Blocks only the name "ADV", and only when no Adventure is running; all other names pass.
		/// </summary>
		bool CheckMoveADV(string stage)
		{
			if(stage == "ADV" && Adventure.adventure == null)
			{
				Debug.LogWarning("ADVから起動していない場合、ゲームに遷移することはできない");
				return false;
			}

			return true;
		}

		public bool PushStageName(string stage)
		{
			if(string.IsNullOrEmpty(stage))
			{
				Debug.LogError("空のstageをPushすることはできない");
				return false;
			}

			if(!CheckMoveADV(stage)) { return false; }

			_stack.Add(stage);
			return true;
		}

		/// <summary>
		/// Replaces the top entry by removing the last item and adding the new name, without
		/// moving.
		/// </summary>
		public bool ChangeStageName(string stage)
		{
			if(string.IsNullOrEmpty(stage))
			{
				Debug.LogError("空のstageに移動することはできない");
				return false;
			}

			if(!CheckMoveADV(stage)) { return false; }

			_stack.RemoveLast();
			_stack.Add(stage);
			return true;
		}
		#endregion

		#region 操作
		public void PushStage(string stage)
		{
			if(!PushStageName(stage)) { return; }

			MoveStage(stage);
		}

		#region デバッグ
		/// <summary>
		/// The stack names joined by single spaces, from the bottom up.
		/// </summary>
		string stagesText
		{
			get
			{
				string text = "";
				var ct = _stack.Count;
				for(var i=0; i<ct; i++)
				{
					if(i != 0)
					{
						text+= " ";
					}
					text += _stack[i];
				}

				return text;
			}
		}
		#endregion

		/// <summary>
		/// An empty name pops one entry and moves to the new top; with one entry or none, nothing
		/// happens. A named stage pops everything above its first occurrence: [A, B, C, D] with "B"
		/// removes two entries and leaves [A, B]. A name that is absent or already on top causes no
		/// move.
		/// </summary>
		public void PopStage(string stage)
		{
			var count = _stack.Count;
			if(string.IsNullOrEmpty(stage))
			{
				if(count <= 1) { return; }

				_stack.RemoveAt(count-1);
				stage = _stack[count-2];
			}
			else
			{
				if(!CheckMoveADV(stage)) { return; }

				var index = _stack.IndexOf(stage);
				if(index < 0)
				{
					Debug.LogErrorFormat("ターゲットステージ{0}が存在しない", stage);
					return;
				}

				if(index == count-1) { return; }

				_stack.RemoveRange(index+1, count-index-1);
			}

			MoveStage(stage);
		}

		public void ChangeStage(string stage)
		{
			if(string.IsNullOrEmpty(stage)) { return; }
			if(!CheckMoveADV(stage)) { return; }

			var count = _stack.Count;
			// On an empty stack nothing is recorded, but the move still happens.
			if(count != 0) { _stack[count-1] = stage; }

			MoveStage(stage);
		}

		void MoveStage(string stage)
		{
			var adventure = Adventure.adventure;
			if(adventure == null)
			{
				// ADVからの遷移でなければ、直接シーン遷移を行う
				SceneManager.LoadScene(stage);
			}
			else
			{
				adventure.StartStage(stage);
			}
		}
		#endregion
	}
}
