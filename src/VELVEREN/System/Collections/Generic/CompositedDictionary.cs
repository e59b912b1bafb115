/*
 * Holds a dictionary as two parallel arrays, with keys and values at matching indices.
 * ReadDictionary snapshots a dictionary into new arrays, and the Move methods hand an array out
 * and clear the field. CreateDictionary rebuilds a dictionary from whatever arrays remain. Once
 * either array is null (default struct, SetInvalid, a Move call or a null input), CreateDictionary
 * returns null. Struct copies have their own fields but share the same arrays.
 */
namespace VELVEREN.System.Collections.Generic {
	using global::System.Collections;
	using global::System.Collections.Generic;
	using global::System;

	public struct CompositedDictionary<KEY, VALUE> {
		private KEY[] _keyArray;
		private VALUE[] _valueArray;

		private CompositedDictionary(KEY[] keyArray, VALUE[] valueArray){
			_keyArray = keyArray;
			_valueArray = valueArray;
		}
		
		public void SetInvalid(){
			_keyArray = null;
			_valueArray = null;
		}
		
		public KEY[] MoveKeyArray(){
			KEY[] array = _keyArray;
			_keyArray = null;
			return array;
		}
		public VALUE[] MoveValueArray(){
			VALUE[] array = _valueArray;
			_valueArray = null;
			return array;
		}
		
		public void ReadDictionary(Dictionary<KEY, VALUE> dict){
			if(dict == null){
				SetInvalid();
				return;
			}
			
			int count = dict.Count;
			KEY[] keyArray = new KEY[count];
			VALUE[] valueArray = new VALUE[count];
			int ite = 0;
			// Both arrays follow the dictionary's enumeration order, so index i of each array
			// belongs to the same entry.
			foreach (KeyValuePair<KEY, VALUE> pair in dict) {
				keyArray[ite] = pair.Key;
				valueArray[ite] = pair.Value;
				++ite;
			}
			
			_keyArray = keyArray;
			_valueArray = valueArray;
		}
		
		public Dictionary<KEY, VALUE> CreateDictionary(){
			if(_keyArray == null || _valueArray == null){
				return null;
			}
			int kct = _keyArray.Length;
			int vct = _valueArray.Length;
			// Only the shorter length is used: 3 keys and 2 values give a 2-entry dictionary.
			int count = kct < vct ? kct : vct;
			
			Dictionary<KEY, VALUE> dict = new Dictionary<KEY, VALUE>(count);
			for(int i=0;i<count;++i){
				// Indexer assignment lets a repeated key overwrite its earlier value instead of
				// throwing.
				dict[ _keyArray[i] ] = _valueArray[i];
			}
			
			return dict;
		}
		
		public static CompositedDictionary<KEY, VALUE> Create(KEY[] keyArray, VALUE[] valueArray){
			return new CompositedDictionary<KEY, VALUE>(keyArray, valueArray);
		}
		
		public static CompositedDictionary<KEY, VALUE> Create(Dictionary<KEY, VALUE> dict){
			CompositedDictionary<KEY, VALUE> cdt = new CompositedDictionary<KEY, VALUE>();
			cdt.ReadDictionary(dict);
			return cdt;
		}
	}
}
