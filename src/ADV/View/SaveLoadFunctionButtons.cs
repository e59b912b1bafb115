/*
 * Reports clicks on the execute, copy and delete buttons through one callback that carries a
 * ButtonType. Clicks are only reported after Init has registered a listener on each button. The
 * three setters only switch each button's interactable state.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace ADV.View
{
	/// <summary>
	/// セーブ・ロードの「実行」「コピー」「削除」ボタン群。
	/// </summary>
	[Serializable]
	public class SaveLoadFunctionButtons : MonoBehaviour
	{
		/// <summary>
		/// ボタンが押された時に呼ばれるメソッドのデリゲート。
		/// </summary>
		/// <param name="buttons">セーブ・ロードボタン群のインスタンス。</param>
		/// <param name="type">押されたボタンのタイプ。</param>
		public delegate void ButtonPushedHandler(SaveLoadFunctionButtons buttons, ButtonType type);
		
		/// <summary>
		/// ボタンの種類。
		/// </summary>
		public enum ButtonType : byte
		{
			Execute = 0,
			Copy,
			Delete,
		}



		// Editorで参照を設定するインスタンスフィールド
#pragma warning disable CS0649
			
		/// <summary>
		/// 「実行」ボタンのインスタンス。
		/// </summary>
		[SerializeField] private Button _executeButton;
		
		/// <summary>
		/// 「コピー」ボタンのインスタンス。
		/// </summary>
		[SerializeField] private Button _copyButton;
		
		/// <summary>
		/// 「削除」ボタンのインスタンス。
		/// </summary>
		[SerializeField] private Button _deleteButton;
		
#pragma warning restore CS0649
		
		
		
		/// <summary>
		/// ボタンが押された時に呼ばれるメソッド。
		/// </summary>
		public ButtonPushedHandler	buttonPushed;
		



		/// <summary>
		/// 機能ボタンを実行可能状態にするか。デフォルトはfalse。
		/// </summary>
		public void SetExecutable(bool executable)
		{
			_executeButton.interactable = executable;
		}
		

		
		/// <summary>
		/// 機能ボタンを「コピー」実行可能状態にするか。デフォルトはfalse。
		/// </summary>
		public void SetCopyable(bool copyable)
		{
			_copyButton.interactable = copyable;
		}
		

		
		/// <summary>
		/// 機能ボタンを「削除」実行可能状態にするか。デフォルトはfalse。
		/// </summary>
		public void SetDeletable(bool deletable)
		{
			_deleteButton.interactable = deletable;
		}
		
		
		
		/// <summary>
		/// ボタン押し動作。
		/// </summary>
		/// <param name="type">押された機能。</param>
		private void ButtonPushed(ButtonType type)
		{
			if (buttonPushed != null)
			{
				buttonPushed(this, type);
			}
		}



		// 安全な実行のために初期化。

		private Button[] _buttons;

		public void Init()
		{
			// Repeat calls return here, so the listeners are added only once.
			if (_buttons != null)
			{
				return;
			}

			// The array order has to match ButtonType: through the cast below, Execute, Copy and
			// Delete map to 0, 1 and 2.
			_buttons = new Button[] { _executeButton, _copyButton, _deleteButton };

			foreach (var i in VELVEREN.System.ArrayTool.GetIndexValueEnumerable(_buttons))
			{
				// A separate local in each iteration gives each click lambda its own button type.
				var index = (ButtonType)unchecked((byte)i.index);

				i.value.onClick.AddListener(() =>
				{
					ButtonPushed(index);
				});
			}
		}
	}
}
