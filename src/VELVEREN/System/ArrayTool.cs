/*
 * Null-tolerant extension helpers for arrays. Most of them return a neutral value (0, default, -1,
 * null or an empty sequence) instead of throwing when the array is null or an index is out of
 * range. Copy, UpdateCount and ToListWithCapacity allocate new storage, while Fill and SetAt write
 * into the caller's array. GetIndexValueEnumerable is the index-aware walker that
 * ToListWithCapacity builds on.
 */
namespace VELVEREN.System {
	using global::System;
	using global::System.Collections;
	using global::System.Collections.Generic;
	using VELVEREN.System.Collections.Generic;
    
	/// <summary>
	/// 配列を操作するメソッド
	/// </summary>
	public static class ArrayTool {
		
		/// <summary>
		/// Both null and zero-length arrays count as empty.
		/// </summary>
		public static bool IsNullOrEmpty<T>(this T[] array){
			return array == null || array.Length == 0;
		}

        public static int GetCount(this Array array){
            if(array == null){
                return 0;
            }
			return array.Length;
        }

		public static int GetCount<T>(this T[] array){
			if(array == null){
				return 0;
			}
			return array.Length;
		}
		
		/// <summary>
		/// 添字が範囲外の場合は default(T) を返す
		/// </summary>
		/// <returns>The at.</returns><param name="array">Array.</param><param name="index">Index.</param>
		public static T GetAt<T>(this T[] array, int index){
			// Any exception from the read, such as a null array or index 5 on a 3-element array,
			// yields default(T) instead.
			T val;
			try {
				val = array[index];
			} catch(Exception){
				val = default(T);
			}
			return val;
		}
		
		/// <summary>
		/// Writes are dropped silently when the array is null or the index is out of range.
		/// </summary>
		public static void SetAt<T>(this T[] array, int index, T value){
			try
			{
				array[index] = value;
			}
			catch(Exception){}
		}
		
		/// <summary>
		/// A failure at either level (null outer array, null row, or either index out of range)
		/// returns null, since T is constrained to reference types.
		/// </summary>
		public static T GetAt<T>(this T[][] array, int index0, int index1) where T : class {
			T val;
			try {
				val = array[index0][index1];
			} catch(Exception){
				val = default(T);
			}
			return val;
		}

		public static int IndexOf<T>(this T[] array, T item){
			try {
				// Array.IndexOf throws on a null array, and that case becomes -1, the same value
				// as "not found".
				return Array.IndexOf(array, item);
			} catch(Exception){
				return -1;
			}
		}
		
		/// <summary>
		/// 配列複製
		/// </summary>
		/// <returns>The copy.</returns>
		/// <param name="array">Array.</param>
		public static T[] Copy<T>(this T[] array){
			if(array == null){
				return null;
			}
			int len = array.Length;
			T[] copiedArray = new T[len];
			// This is a shallow copy: reference-type elements are shared with the source.
			Array.Copy(array, copiedArray, len);
			return copiedArray;
		}

		public static T[] Copy<T>(this T[] array, int start, int size){
			// Negative values and ranges past the end are rejected. For a 5-element array, start 3
			// with size 2 copies the last two elements, size 3 returns null, and size 0 gives an
			// empty array.
			if(array == null || start < 0 || size < 0 || array.Length < start + size){
				return null;
			}
			T[] copiedArray = new T[size];
			Array.Copy(array, start, copiedArray, 0, size);
			return copiedArray;
		}
		
		public static T[] UpdateCount<T>(this T[] array, int count, T pad = default(T)){
			int arrayCount = GetCount(array);
			// A negative or unchanged count returns the same array instance, not a copy, so a null
			// array with count 0 stays null.
			if(count < 0 || count == arrayCount){
				return array;
			}
			
			T[] newArray = new T[count];
			// Copies min(count, old length) elements and pads the rest. For [a,b,c], count 5 gives
			// [a,b,c,pad,pad] and count 2 gives [a,b].
			int reCount = count < arrayCount ? count : arrayCount;
			if(reCount != 0){
				Array.Copy(array, newArray, reCount);
			}
			while(reCount < count){
				newArray[reCount] = pad;
				++reCount;
			}
			
			return newArray;
		}

		/// <summary>
		/// 全要素を指定値で埋める
		/// </summary>
		/// <param name="array">Array.</param>
		/// <param name="val">Value.</param>
		public static void Fill<T>(this T[] array, T val){
            int count;
			if(array == null || (count = array.Length) == 0){
				return;
			}
			for(int i=0;i<count;++i){
				array[i] = val;
			}
		}

        public static IEnumerable<T> GetEnumerable<T>(this T[] array){
            if(array != null){
                foreach (T obj in array) {
                    yield return obj;
                }
            }
        }

        public static IEnumerable<IndexValuePair<T>> GetIndexValueEnumerable<T>(this T[] array){
            if(array != null){
                // One struct instance is reused, but each yield hands out a copy, so a pair the
                // caller keeps is not changed by later steps.
                IndexValuePair<T> ivp = new IndexValuePair<T>();

                int count = array.Length;
                for(int i=0;i<count;++i){
                    ivp.index = i;
                    // Elements are read lazily, so writes to the array during enumeration are
                    // visible to later steps.
                    ivp.value = array[i];

                    yield return ivp;
                }
            }
        }

        /// <summary>
        /// 指定容量のリストにする
        /// </summary>
        /// <param name="array">Array.</param>
        /// <param name="capacity">Capacity.</param>
        public static List<T> ToListWithCapacity<T>(this T[] array, int capacity){
            if(array == null){
                return null;
            }
            int count = array.Length;
            // Capacity is raised to at least the array length, so the adds below never trigger a
            // resize.
            if(capacity < count){
                capacity = count;
            }
            List<T> hash = new List<T>(capacity);
            foreach (IndexValuePair<T> ivp in array.GetIndexValueEnumerable()) {
                hash.Add(ivp.value);
            }
            return hash;
        }
	}
}
