/*
 * Maps lookup keys to display strings. The base class is an identity mapping that claims every
 * key. DictLocalizedStrings answers from a dictionary and falls back to the key itself.
 * LocalizedStringsList stacks several named instances, asks them from the most recently added
 * down, and wraps a key none of them knows in square brackets. CreateWithStringEnumerable builds a
 * dictionary-backed instance from a flat key/value sequence.
 */
namespace VELVEREN.System {
	using global::System;
	using global::System.Collections;
	using global::System.Collections.Generic;
	using Debug=global::UnityEngine.Debug;

	/// <summary>
	/// ローカライズ文字列
	/// セグメント毎に文字列をまとめるが、各操作時には文字列を別文字列と連結可能
	/// </summary>
	public class LocalizedStrings {
        private static LocalizedStrings _empty;

        /// <summary>
        /// KeyをValueとして返す文字列
        /// </summary>
        /// <value>The empty mode strings.</value>
        public static LocalizedStrings empty {
            get {
                // The instance is created on first access and then shared by every caller.
                if(_empty == null){
                    _empty = new LocalizedStrings();
                }
                return _empty;
            }
        }

	    protected LocalizedStrings(){
		}
		
		public virtual string StringWithKey(string key){
			return key;
		}

        public virtual bool ContainsKey(string key){
            // Answers true for any key, so an instance of this base class inside a
            // LocalizedStringsList hides every instance added before it.
            return true;
        }

        /// <summary>
        /// 文字列が交互に格納されたIEnumerableから LocalizedStringsを作成取得する
        /// ローカライズ文字列 EN, JP, EN, JP, EN, JP とパックされている文字列など
        /// stringの数は2で割り切れる、また count / 2 でキーの数のヒントとなる数値を得る
        /// </summary>
        /// <returns>The with string enumerable.</returns>
        /// <param name="count">Count.</param>
        /// <param name="strEnm">String enm.</param>
		public static LocalizedStrings CreateWithStringEnumerable(int count, IEnumerable<String> strEnm){
            Dictionary<string, string> dict = null;
            if(count >= 0){
                // A negative count skips the capacity hint; otherwise count / 2 is the expected
                // number of pairs.
                dict = new Dictionary<string, string>(count / 2);
            } else {
                dict = new Dictionary<string, string>();
            }

            count = 0;
            string key = null;
            foreach (string word in strEnm) {
                
                // Even positions are keys and odd positions are values. For
                // "k1","v1","k2","v2","k3" the result is k1→v1 and k2→v2, and the unpaired "k3" is
                // dropped. A repeated key keeps its last value.
                if((count & 1) == 0){
                    key = word;
                } else {
                    dict[key] = word;
                }
                ++count;
            }

            // The dictionary is never null here, so the result is never null.
            return DictLocalizedStrings.Create(dict);
		}
	}
	
	/// <summary>
	/// KeyをValueに変換するローカライズ文字列
	/// </summary>
	public class DictLocalizedStrings : LocalizedStrings {
        private Dictionary<string, string> _dict;

		protected DictLocalizedStrings(Dictionary<string, string> dict){
            // The dictionary is kept by reference, so later changes made by the caller show up in
            // lookups.
            _dict = dict;
		}
		
		public override string StringWithKey (string key){
            string t;
            // Null, empty or unknown keys come back unchanged.
            if(string.IsNullOrEmpty(key) || !_dict.TryGetValue(key, out t)){
                t = key;
            }
            return t;
		}

        public override bool ContainsKey(string key){
            if(string.IsNullOrEmpty(key)){
                return false;
            }
            return _dict.ContainsKey(key);
        }

		public static DictLocalizedStrings Create(Dictionary<string, string> dict){
			// Logs an error and returns null instead of throwing.
			if(dict == null){
				Debug.LogError("dictがnull");
				return null;
			}
			return new DictLocalizedStrings(dict);
		}
	}
	
	
	/// <summary>
	/// 複数のローカライズ文字列を集合で管理するためのクラス
	/// 重複登録するとキー構造型は残らない
	/// </summary>
	public class LocalizedStringsList : LocalizedStrings {
		private List<LocalizedStrings> _list;
		/// <summary>
		/// _list keeps insertion order for lookups, and _dict maps each registration key to its
		/// instance for retrieval and removal.
		/// </summary>
		private Dictionary<string, LocalizedStrings> _dict;

		public LocalizedStringsList():base(){
			_list = new List<LocalizedStrings>(4);
			_dict = new Dictionary<string, LocalizedStrings>(4);
		}
		
		/// <summary>
		/// キーに対応するローカライズ文字列を取得する
		/// </summary>
		/// <param name="key">Key.</param>
		public LocalizedStrings LocalizedStringsWithKey(string key){
			try {
				// A missing or null key is caught and returned as null.
				return _dict[key];
			} catch(Exception){
				return null;
			}
		}
	
		/// <summary>
		/// ローカライズ文字列を追加する
		/// </summary>
		/// <param name="key">キー.</param>
		/// <param name="strs">追加するローカライズ文字列.</param>
		public void AddLocalizedStrings(string key, LocalizedStrings strs){
			bool f = true;
			
			// All checks run before returning, so every problem with the arguments is logged at
			// once.
			if(string.IsNullOrEmpty(key)){
				f = false;
				Debug.LogError("keyが空");
			}
			if(strs ==  null){
				f = false;
				Debug.LogError("strsがnull");
			}
			if(!f){
				return;
			}
			
			// Each key and each instance may be registered only once.
			if(_dict.ContainsKey(key)){
				f = false;
				Debug.LogErrorFormat("キー({0})を持つLocalizedStringsが既に追加されている", key);
			}
			if(_list.Contains(strs)){
				f = false;
				Debug.LogError("同じstrsを複数回Pushしようとした");
			}
			if(!f){
				return;
			}
			
			_list.Add(strs);
			_dict[key] = strs;
		}

		/// <summary>
		/// キーで指定したローカライズを文字列集合から削除する
		/// </summary>
		/// <param name="key">Key.</param>
		public void RemoveLocalizedStrings(string key){
			LocalizedStrings strs;
			try {
				// A null key makes TryGetValue throw, and that case is treated like an unknown
				// key.
				_dict.TryGetValue(key, out strs);
			} catch(Exception){
				strs = null;
			}
			
			if(strs == null){
				Debug.LogErrorFormat("key({0})で参照できるローカライズ文字列が存在しない", key);
				return;
			}
			
			_list.Remove(strs);
			_dict.Remove(key);
		}
		
		/// <summary>
		/// 集合しているローカライズ文字列から探索を行うが、もしもすべてのローカライズ文字列から見つけられない場合は借用句のキー名を返す
		/// </summary>
		/// <returns>The with key.</returns>
		/// <param name="key">Key.</param>
		public override string StringWithKey(string key){
			// The search runs from the newest entry back, so later additions override earlier ones
			// for the same key.
			for(int i=_list.Count-1;i>=0;--i){
				LocalizedStrings strs = _list[i];
				if(strs.ContainsKey(key)){
					return strs.StringWithKey(key);
				}
			}
			return "["+key+"]";
		}
		
		public override bool ContainsKey (string key){
			for(int i=_list.Count-1;i>=0;--i){
				LocalizedStrings strs = _list[i];
				if(strs.ContainsKey(key)){
					return true;
				}
			}
			return false;
		}
	}
}
