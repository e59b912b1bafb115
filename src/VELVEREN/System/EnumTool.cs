namespace VELVEREN.System {
	using global::System;
	using global::System.Collections;
	using global::System.Collections.Generic;
	using VELVEREN.System.Collections.Generic;
	
	/// <summary>
	/// 列挙値絡みの便利メソッド
	/// </summary>
	public static class EnumTool {
		/// <summary>
		/// 定義されているメンバの数を取得
		/// </summary>
		/// <returns>The member count.</returns>
		public static int GetCount<T>() where T : struct {
			// Counts names, so aliases that share a value are each counted.
			return Enum.GetNames(typeof(T)).Length;
		}
		
		/// <summary>
		/// 定義されている値を列挙するIEnumrable取得
		/// </summary>
		/// <returns>The value enumerable.</returns>
		public static IEnumerable<T> GetEnumerable<T>() where T : struct {
			IEnumerable objects = Enum.GetValues(typeof(T));
			foreach (T o in objects) {
				yield return o;
			}
		}
		
		/// <summary>
		/// EnumTypeで指定した列挙値から値をパースする
		/// </summary>
		/// <returns><c>true</c>, if parse was able ed, <c>false</c> otherwise.</returns>
		/// <param name="value">Value.</param>
		/// <param name="enumValue">Enum value.</param>
		/// <param name="enumType">Enum type.</param>
		public static bool TryParse<T>(this Type enumType, string value, out T enumValue){
			try {
				// Enum.Parse also accepts numeric strings, including undefined values. A cast to
				// the wrong T throws and yields false.
				enumValue = (T)Enum.Parse(enumType, value);
			} catch(Exception){
				enumValue = default(T);
				return false;
			}
			return true;
		}
		
		
		/// <summary>
		/// インデックスと値のセットを列挙するIEnumerable
		/// </summary>
		/// <returns>The enum index value enumerable.</returns>
		public static IEnumerable<IndexValuePair<T>> GetIndexValueEnumerable<T>() where T : struct {
			IndexValuePair<T> ivp = new IndexValuePair<T>();
			ivp.index = 0;
			IEnumerable objects = Enum.GetValues(typeof(T));
			foreach (T o in objects) {
				ivp.value = (T)o;
				yield return ivp;
				// The index is the position in GetValues order, not the enum's underlying value.
				++ivp.index;
			}
		}
		
		/// <summary>
		/// Both ends are inclusive, and any integer in the range is converted even if no member is
		/// defined for it.
		/// </summary>
		public static IEnumerable<T> GetEnumerable<T>(int start, int end) where T : struct {
			for(int i=start;i<=end;++i){
				yield return (T)Enum.ToObject(typeof(T), i);
			}
		}

		/// <summary>
		/// 列挙型の文字列配列を取得 
		/// </summary>
		/// <returns>The enum string values.</returns>
		/// <param name="type">Type.</param>
		public static string[] GetEnumStringValues(this Type type){
			if(type == null || !type.IsEnum){
				return null;
			}
			Array vals = Enum.GetValues(type);
			int count = vals.Length;
			string[] strs = new string[count];
			for (int i = 0; i < count; ++i) {
				// Aliases that share a value can print the same name more than once.
				strs[i] = vals.GetValue(i).ToString();
			}
			return strs;
		}

		/// <summary>
		/// 列挙型の文字列配列を取得 
		/// </summary>
		/// <returns>The enum string values</returns>
		/// <typeparam name="T">列挙型, ジェネリック</typeparam>
		public static string[] GetEnumStringValues<T>(){
			return typeof(T).GetEnumStringValues();
		}

		public static string[] GetEnumStringValues(this Type type, int start, int end){
			if(type == null || !type.IsEnum){
				return null;
			}
			string[] strs = null;
			// When end < start the loop never runs and null is returned instead of an empty array.
			for(int i=start;i<=end;++i){
				if(strs == null){
					// 配列の作成, インデックスオフセットレンジ
					strs = new string[end - start + 1];
				}
				// An undefined value formats as its number.
				strs[i - start] = Enum.ToObject(type, i).ToString();
			}
			return strs;
		}

		public static string[] GetEnumStringValues<T>(int start, int end){
			return typeof(T).GetEnumStringValues(start, end);
		}
	}
}
