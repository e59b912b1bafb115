/*
 * Counts a Stack's elements as an extension method, with a null stack counting as zero, so callers
 * need no null check.
 */
namespace VELVEREN.System.Collections.Generic {
	using global::System.Collections.Generic;

	/// <summary>
	/// Stack型便利メソッド
	/// </summary>
	public static class StackTool {

		public static int GetCount<T>(this Stack<T> stack){
			if(stack == null){
				return 0;
			}
			return stack.Count;
		}
	}
}
