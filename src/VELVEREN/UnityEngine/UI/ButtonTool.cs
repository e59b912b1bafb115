/*
 * Sets a Button's visible text by writing to the first Text component among its direct children.
 * Null buttons and buttons without such a child are left unchanged.
 */
namespace VELVEREN.UnityEngine.UI {
	using global::UnityEngine;
	using global::System.Collections;
	using BtnText=global::UnityEngine.UI.Text;

	/// <summary>
	/// ボタン絡みのツールメソッド定義
	/// </summary>
	public static class ButtonTool {
		
		/// <summary>
		/// ボタン表示文字を設定する
		/// </summary>
		/// <param name="button">Button.</param><param name="text">Text.</param>
		public static void SetButtonText(this global::UnityEngine.UI.Button button, string text){
			if(button == null){
				return;
			}
			Transform trs = button.transform;
			int count = trs.childCount;
			for(int i=0;i<count;++i){
				BtnText label = trs.GetChild(i).GetComponent<BtnText>();
				if(label != null){
					label.text = text;
					// Only the first matching label is changed.
					return;
				}
			}
		}
	}
}
