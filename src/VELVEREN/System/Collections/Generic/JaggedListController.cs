namespace VELVEREN.System.Collections.Generic {
	using global::System;

	/// <summary>
	/// ジャグ配列を作る
	/// </summary>
	public static class JaggedListController<T> {

		/// <summary>
		/// elementsを先頭から順にcounts[i]個ずつ分けて行iにする。
		/// A row that reaches past the end of elements gets only what is left, so later rows can
		/// be empty; a null counts gives no rows.
		/// </summary>
		public static T[][] CreateJaggedArray(int[] counts, T[] elements){
			int rowCount = ArrayTool.GetCount(counts);
			int elementCount = ArrayTool.GetCount(elements);
			T[][] rows = new T[rowCount][];
			int start = 0;
			for(int i=0;i<rowCount;++i){
				int count = Math.Max(0, Math.Min(counts[i], elementCount - start));
				rows[i] = new T[count];
				if(count != 0){
					Array.Copy(elements, start, rows[i], 0, count);
				}
				start += count;
			}
			return rows;
		}
	}
}
