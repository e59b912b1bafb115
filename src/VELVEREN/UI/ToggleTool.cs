/*
 * Finds a Toggle's label as the first Text component on its direct children and sets that label's
 * text. A null toggle, or one without such a child, is left alone.
 */
namespace VELVEREN.UI {
	using global::UnityEngine;
	using global::System.Collections;
	using UiToggle=global::UnityEngine.UI.Toggle;
	using ToggleText=global::UnityEngine.UI.Text;
	
	public static class ToggleTool {
		
		/// <summary>
		/// トグルのラベル
		/// </summary>
		/// <returns>The label.</returns>
		/// <param name="toggle">Toggle.</param>
		public static ToggleText GetLabel(this UiToggle toggle){
			if(toggle == null){
				return null;
			}
			Transform trs = toggle.transform;
			int count = trs.childCount;
			// Only direct children are searched, in sibling order; deeper descendants and the
			// toggle's own GameObject are not.
			for(int i=0;i<count;++i){
				ToggleText txt = trs.GetChild(i).GetComponent<ToggleText>();
				if(txt != null){
					return txt;
				}
			}
			return null;
		}
		
		/// <summary>
		/// トグルへの表示文字設定
		/// </summary>
		/// <param name="toggle">Toggle.</param>
		/// <param name="text">Text.</param>
		public static void SetText(this UiToggle toggle, string text){
			ToggleText txt = toggle.GetLabel();
			if(txt == null){
				return;
			}
			txt.text = text;
		}
	}
}
