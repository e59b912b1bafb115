/*
 * Null-tolerant Dictionary extensions. Lookups and counts return false, default or 0 instead of
 * throwing on a null dictionary, null key or missing key. The copy and array helpers return null
 * for a null dictionary. The string-keyed overloads forward to the generic lookups.
 */
namespace VELVEREN.System.Collections.Generic {
	using global::System;
	using global::System.Collections;
	using global::System.Collections.Generic;

	/// <summary>
	/// Dictionary型便利メソッド
	/// </summary>
	public static class DictionaryTool {

		public static int GetCount<TKey, TValue>(this Dictionary<TKey, TValue> dict){
			if(dict == null){
				return 0;
			}
			return dict.Count;
		}
		
		/// <summary>
		/// キーが存在する？
		/// </summary>
		/// <returns>The is exists with key.</returns>
		/// <param name="dict">Dict.</param>
		/// <param name="key">Key.</param>
		public static bool IsExistsWithKey<TKey, TValue>(this Dictionary<TKey, TValue> dict, TKey key){
			try {
				// The exception for a null dictionary or null key is caught and reported as false.
				return dict.ContainsKey(key);
			} catch(Exception){
				return false;
			}
		}
		
		/// <summary>
		/// キーで値取得
		/// </summary>
		/// <returns>The with key.</returns>
		/// <param name="dict">Dict.</param>
		/// <param name="key">Key.</param>
		public static TValue GetWithKey<TKey, TValue>(this Dictionary<TKey, TValue> dict, TKey key){
			TValue val;
			try {
				// A missing key, null key or null dictionary gives default(TValue), so a stored
				// default value cannot be told apart from absence; IsExistsWithKey answers that.
				val = (TValue)dict[key];
			} catch(Exception){
				val = default(TValue);
			}
			return val;
		}

		public static void Add<TKey, TValue>(this Dictionary<TKey, TValue> dict, params KeyValuePair<TKey, TValue>[] kvps){
			// Uses Dictionary.Add, so a duplicate key or null dictionary throws part-way through,
			// leaving the earlier pairs added.
			foreach (KeyValuePair<TKey, TValue> kvp in kvps) {
				dict.Add(kvp.Key, kvp.Value);
			}
		}

		/// <summary>
		/// キーと値の組みを複製する、ただし、値は参照のみ
		/// </summary>
		/// <returns>The copy.</returns>
		/// <param name="dict">Dict.</param>
		public static Dictionary<TKey, TValue> Copy<TKey, TValue>(this Dictionary<TKey, TValue> dict){
			if(dict == null){
				return null;
			}
			// The copy constructor builds a new table with the default key comparer, and the
			// values still refer to the same objects.
			return new Dictionary<TKey, TValue>(dict);
		}
		
		public static bool IsExistsWithKey<TValue>(this Dictionary<string, TValue> dict, string key){
			return IsExistsWithKey<string, TValue>(dict, key);
		}
		public static TValue GetWithKey<TValue>(this Dictionary<string, TValue> dict, string key){
			return GetWithKey<string, TValue>(dict, key);
		}

        public static IEnumerable<KeyValuePair<KValue,TValue>> GetKeyValuePairs<KValue,TValue>(this Dictionary<KValue, TValue> dict){
            if(dict != null){
                foreach (KeyValuePair<KValue,TValue> kvp in dict) {
                    yield return kvp;
                }
            }
        }

        /// <summary>
        /// 辞書に保存されているキーを取得
        /// </summary>
        /// <param name="dict">Dict.</param>
        public static TKey[] CreateKeyArray<TKey, TValue>(this Dictionary<TKey, TValue> dict){
            if(dict == null){
                return null;
            }
            TKey[] array = new TKey[dict.Count];
            // Keys and Values enumerate in the same order, so this array lines up index by index
            // with CreateValueArray as long as the dictionary is not changed between the calls.
            dict.Keys.CopyTo(array, 0);
            return array;
        }

        /// <summary>
        /// 辞書に保存されている値を取得
        /// </summary>
        /// <param name="dict">Dict.</param>
		public static TValue[] CreateValueArray<TKey, TValue>(this Dictionary<TKey, TValue> dict){
			if(dict == null){
				return null;
			}
            TValue[] array = new TValue[dict.Count];
			dict.Values.CopyTo(array, 0);
			return array;
		}
	}
}
