/*
 * Turns a button click into an IGameSystem event. Awake parses the serialized method string into
 * ExecuterMethod and checks that the fields this method needs are filled. It registers Execute on
 * the Button only when the result is valid. Execute then looks up the game system and forwards the
 * method name with the target, with the key and value, or with nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace ADV.Util
{
	[System.Serializable]
	[DisallowMultipleComponent]
	public class Executer : GameEventComponent
	{
		public enum ExecuterMethod : byte
		{
			Nil = 0,
			PushScene,
			PopScene,
			ChangeScene,
			SetValue,
			Action,
			ExitGame,
		}

		private ExecuterMethod _execMethod;

		public ExecuterMethod executerMethod {
			get { return _execMethod; }
			set
			{
				if (value == _execMethod) {
					return;
				}
				_execMethod = value;

				// Keeps the serialized method string in step, so a later CreateExecuterMethod
				// parses the same value.
				method = _execMethod.ToString();
			}
		}

		public ExecuterMethod CreateExecuterMethod(bool errorEnabled)
		{
			object value = ConvertStringToEnum(typeof(ExecuterMethod), ValueKind.Method, errorEnabled);
			// An unset or unparsable method string yields Nil.
			_execMethod = (value != null) ? (ExecuterMethod)value : ExecuterMethod.Nil;

			return _execMethod;
		}

		/// Buttonなどから指示を受けてIGameSystem.SetGameSystemEvent()を呼び出す
		public void Execute()
		{
			IGameSystem gameSys = GetGameSystem(true);

			if (gameSys == null) {
				return;
			}

			string methodText = _execMethod.ToString();
			switch (_execMethod) {
				case ExecuterMethod.PushScene:
				case ExecuterMethod.PopScene:
				case ExecuterMethod.ChangeScene:
					gameSys.SetGameSystemEvent(methodText, target);
					break;
				case ExecuterMethod.SetValue:
				case ExecuterMethod.Action:
					gameSys.SetGameSystemEvent(methodText, key, value);
					break;
				case ExecuterMethod.ExitGame:
					gameSys.SetGameSystemEvent(methodText);
					break;
				default:
					Debug.LogErrorFormat("{0}の{1}は、Execute()では呼び出せない", GetComponentLocationText(), _execMethod);
					break;
			}
		}

		/// パラメータのチェック
		protected override void Awake()
		{
			base.Awake();

			bool hasErro;
			// An invalid setup ends as Nil, so no listener is added below; for example, method
			// "SetValue" with an empty value. Key and value are checked separately, so each
			// missing one is logged.
			switch (CreateExecuterMethod(true)) {
				case ExecuterMethod.Nil:
					hasErro = true;
					break;
				case ExecuterMethod.PushScene:
				case ExecuterMethod.ChangeScene:
					hasErro = IsEmptyError(ValueKind.Target);
					break;
				case ExecuterMethod.PopScene:
				case ExecuterMethod.Action:
					hasErro = false;
					break;
				case ExecuterMethod.SetValue:
					hasErro = IsEmptyError(ValueKind.Key);
					if (IsEmptyError(ValueKind.Value)) {
						hasErro = true;
					}
					break;
				case ExecuterMethod.ExitGame:
					hasErro = false;
					break;
				// Reached for a numeric method string that names no member, since Enum.Parse
				// accepts numbers.
				default:
					hasErro = true;
					Debug.LogError("処理が未実装");
					break;
			}

			if (hasErro) {
				_execMethod = ExecuterMethod.Nil;
			}

			//Buttonにイベントを登録する
			Button button = GetComponent<Button>();

			if (button == null) {
				Debug.LogWarningFormat("GameObject({0})には、Executerを呼び出すボタンが存在しない", gameObject.name);
				return;
			}

			Button.ButtonClickedEvent clickedEvent = button.onClick;

			// Earlier listeners are cleared so Execute is added at most once; with Nil the button
			// gets no listener from this component.
			clickedEvent.RemoveAllListeners();
			if (_execMethod != ExecuterMethod.Nil) {
				clickedEvent.AddListener(Execute);
			}
		}
	}
}
