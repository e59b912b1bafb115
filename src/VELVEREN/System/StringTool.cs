/*
 * String helpers that accept null. The length of null is 0, null-or-empty detection works on
 * string arrays, and Join concatenates a sequence with null elements treated as empty text. Value2
 * is a plain two-field pair.
 */
namespace VELVEREN.System {
	using global::System;
	using global::System.Collections;
	using global::System.Collections.Generic;
	using VELVEREN.System.Collections.Generic;

	public static class StringTool {
		public static int GetLength(this string text){
			if(text == null){
				return 0;
			}
			return text.Length;
		}

		/// <summary>
		/// nullでない文字列が連続する場合、もしnullを見つけたら、そのインデックを返す
		/// nullを見つけなかった場合は -1 を返す, 配列がnullの場合は -2 を返す
		/// </summary>
		/// <returns>The first null or empty index.</returns>
		/// <param name="array">Array.</param>
		public static int FindFirstNullOrEmptyIndex(this string[] array){
			if(array == null){
				// Returning -2 for a null array keeps it apart from -1 (none found). For example
				// ["a","","b"] gives 1.
				return -2;
			}
			foreach (IndexValuePair<string> ivp in array.GetIndexValueEnumerable()) {
				if(string.IsNullOrEmpty(ivp.value)){
					return ivp.index;
				}
			}
			
			return -1;
		}
		
		/// <summary>
		/// 配列に nullか空 が含まれているかをチェックする
		/// </summary>
		/// <returns><c>true</c> if this array is include null or empty; otherwise, <c>false</c>.</returns>
		/// <param name="array">配列.</param>
		public static bool IsIncludeNullOrEmpty(this string[] array){
			// A null array gives -2 and so reports false.
			return array.FindFirstNullOrEmptyIndex() >= 0;
		}
		
		public static string Join(string separator, IEnumerable<string> values) {
			if(values == null){
				return null;
			}
			
			// text stays null when the sequence is empty, so Join returns null rather than "" in
			// that case.
			string text = null;
			bool isFirst = true;
			foreach(string str in values){
				string addText = str;
				if(addText == null){
					addText = "";
				}
				
				if(isFirst){
					isFirst = false;
					text = addText;
				} else if(separator != null){
					text = text + separator + addText;
				} else {
					text = text + addText;
				}
			}
			
			return text;
		}
		
		public static string Join(this IEnumerable<string> enumerable, string separator){
			return StringTool.Join(separator, enumerable);
		}
	}
	
	public struct Value2<T0, T1> {
		public T0 value0;
		public T1 value1;
		public Value2(T0 v0, T1 v1){
			value0 = v0;
			value1 = v1;
		}
	}
}
