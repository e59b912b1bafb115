namespace VELVEREN.System.Collections.Generic {
	using global::System;
	using global::System.Collections;
	using global::System.Collections.Generic;

	/// <summary>
	/// Listを操作するメソッド、ArrayToolと同じくnullのリストも受け付ける
	/// </summary>
	public static class ListTool {

		public static int GetCount<T>(this List<T> list){
			if(list == null){
				return 0;
			}
			return list.Count;
		}

		/// <summary>
		/// 添字が範囲外の場合は default(T) を返す
		/// </summary>
		public static T GetAt<T>(this List<T> list, int index){
			T val;
			try {
				// Both a null list and an out-of-range index fall back to default(T) through the
				// caught exception.
				val = list[index];
			} catch(Exception){
				val = default(T);
			}
			return val;
		}

		/// <summary>
		/// Out-of-range indexes and null lists are silently ignored; the list never grows.
		/// </summary>
		public static void SetAt<T>(this List<T> list, int index, T value){
			try
			{
				list[index] = value;
			}
			catch(Exception){}
		}

		/// <summary>
		/// 取り除いた要素を返す、添字が範囲外の場合は何もせず default(T) を返す
		/// </summary>
		public static T RemoveAt<T>(this List<T> list, int index){
			T val;
			try {
				val = list[index];
				list.RemoveAt(index);
			} catch(Exception){
				val = default(T);
			}
			return val;
		}

		public static T RemoveLast<T>(this List<T> list){
			return RemoveAt(list, GetCount(list) - 1);
		}

		public static T GetLast<T>(this List<T> list){
			return GetAt(list, GetCount(list) - 1);
		}

		public static IEnumerable<T> GetEnumerable<T>(this List<T> list){
			if(list != null){
				foreach (T obj in list) {
					yield return obj;
				}
			}
		}

		public static IEnumerable<IndexValuePair<T>> GetIndexValueEnumerable<T>(this List<T> list){
			if(list != null){
				int count = list.Count;
				for(int i=0;i<count;++i){
					yield return new IndexValuePair<T>(i, list[i]);
				}
			}
		}

		/// <summary>
		/// 要素を文字列として列挙する、文字列でない要素は null になる
		/// </summary>
		public static IEnumerable<string> GetStringEnumerable(this List<object> list){
			if(list != null){
				foreach (object obj in list) {
					yield return obj as string;
				}
			}
		}
	}
}
