/*
 * Tracks which BGM ids have been heard. Create reads the id set once from the "bgms" string array,
 * plus an optional alias map from "bgmListenedFlagAliases". Each id starts unheard. Setting one
 * heard raises the modified flag, which the owner reads through isModified and resets with
 * ClearModified. ReflectJSON restores heard ids from a saved "listened" array, and AddJSON writes
 * them back, so the saved form is only the list of heard ids.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using VELVEREN.Data;
using VELVEREN.System.Collections.Generic;
using VELVEREN.System;

namespace ADV.Data
{
	/// <summary>
	/// bgm.jsonで定義されるbgmidの情報
	/// </summary>
	public class BGMInfoList
	{
		private const string JSON_KEY_LIST = "bgms";
		private const string JSON_KEY_LISTENED_FLAG_ALIASES = "bgmListenedFlagAliases";
		private const string JSON_KEY_LISTENED_LIST = "listened";

		/// <summary>
		/// Keeps the order of the definition file for index lookups, while _dict holds one heard
		/// flag per distinct id, so a repeated id is counted twice here but shares one flag.
		/// </summary>
		private string[] _idArray;
		private Dictionary<string, bool> _dict;
		/// <summary>
		/// Maps an id to the id whose flag answers IsListenedWithID; null when the definition has
		/// no alias section.
		/// </summary>
		private Dictionary<string, string> _listenedFlagAliasDict;
		private bool _isChanged;

		private BGMInfoList(string[] idArray, Dictionary<string, string> listenedFlagAliasDict)
		{
			_idArray = idArray;
			_listenedFlagAliasDict = listenedFlagAliasDict;
			if(_idArray != null)
			{
				_dict = new Dictionary<string, bool>(idArray.Length);
				foreach(string id in idArray)
				{
					_dict[id] = false;
				}
			}
			else
			{
				// A null array becomes empty so count and index lookups still work.
				_idArray = new string[0];
				_dict = new Dictionary<string, bool>();
			}
			_isChanged = false;
		}

		/// <summary>
		/// キャッシュがアップデートされたことをトップレベルシステムファイル(cfg/システム.ks)に知らせる
		/// </summary>
		public bool isModified { get{return _isChanged;} }
		public void ClearModified()
		{
			_isChanged = false;
		}

		/// <summary>
		/// bgmの個数
		/// </summary>
		public int count { get{return _idArray.GetCount();} }

		/// <summary>
		/// index番目のbgmのid(タイトルのこと)を返す
		/// </summary>
		public string TitleIdAt(int index)
		{
			return _idArray.GetAt(index);
		}

		/// <summary>
		/// index番目のbgmが聞かれたことがあるかを問い合わせます
		/// </summary>
		public bool IsListenedAt(int index)
		{
			string id = _idArray.GetAt(index);
			if(id == null)
				return false;
			return IsListenedWithID(id);
		}

		/// <summary>
		/// index番目のbgmを聞かれたことにする
		/// </summary>
		public void SetListenedAt(int index)
		{
			string id = _idArray.GetAt(index);
			if(id == null)
				return;
			SetListenedWithID(id);
		}

		/// <summary>
		/// id(タイトルのこと)によってbgmが聞かれたことがあるかを問い合わせます
		/// </summary>
		public bool IsListenedWithID(string id)
		{
			if(id == null)
				return false;
			string id2;
			// Only this query follows the alias: with "x" mapped to "y", IsListenedWithID("x")
			// returns whether "y" was heard.
			if(_listenedFlagAliasDict != null && _listenedFlagAliasDict.TryGetValue(id, out id2))
				id = id2;
			bool listened;
			if(_dict.TryGetValue(id, out listened))
				return listened;
			return false;
		}

		/// <summary>
		/// id(タイトルのこと)によってbgmを聞かれたことにする
		/// </summary>
		public void SetListenedWithID(string id)
		{
			bool listened;
			// Unknown ids and ids already heard are left alone, so the modified flag rises only on
			// a real false-to-true change.
			if(!_dict.TryGetValue(id, out listened) || listened)
				return;
			_isChanged = true;
			_dict[id] = true;
		}

		/// <summary>
		/// "listened"項目を使ってビットフィールドを復元する
		/// </summary>
		public void ReflectJSON(ObjectTreeAccessor acc)
		{
			if(acc == null || !acc.PushArrayForKeyIfExists(JSON_KEY_LISTENED_LIST))
				return;
			if(acc.isCurrentArray)
			{
				var count = acc.count;
				for(var i = 0; i < count; i++)
				{
					var id = acc.StringAtIndex(i);
					// Ids not in the definition are ignored, and entries are only ever set to
					// true, so flags already true stay true.
					if(id != null && _dict.ContainsKey(id))
						_dict[id] = true;
				}
				// The flags now match what was loaded, so nothing is pending to save.
				_isChanged = false;
			}
			acc.Pop();
		}

		/// <summary>
		/// ビットフィールドから"listened"項目を追加する
		/// </summary>
		public void AddJSON(JSONBuilder bldr)
		{
			if(bldr == null || !bldr.PushArray(JSON_KEY_LISTENED_LIST))
				return;
			foreach(var pr in _dict)
			{
				if(pr.Value)
					bldr.AddStringValue(pr.Key);
			}
			bldr.Pop();
		}

		/// <summary>
		/// BGMInfoListを生成する
		/// </summary>
		public static BGMInfoList Create(ObjectTreeAccessor acc)
		{
			if(acc == null)
				return null;
			var idArray = acc.CreateStringArrayForKey(JSON_KEY_LIST);
			// A null entry anywhere in the id list rejects the whole definition.
			if(idArray == null || idArray.IndexOf(null) >= 0)
			{
				Debug.LogError("bgm用データが得られない");
				return null;
			}
			Dictionary<string, string> dict = null;
			if(acc.PushDictionaryForKeyIfExists(JSON_KEY_LISTENED_FLAG_ALIASES))
			{
				dict = new Dictionary<string, string>(acc.count);
				foreach(var key in acc.keys)
				{
					dict[key] = acc.StringForKey(key);
				}
				acc.Pop();
			}
			return new BGMInfoList(idArray, dict);
		}
	}
}
