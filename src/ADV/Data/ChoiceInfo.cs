/*
 * Records, per choice id, which option indexes have been picked, as bits of an int: index 0 is bit
 * value 1 and index 3 is bit value 8. SetChoiceWithId adds bits and raises the modified flag, and
 * ChoiceBitsWithId reads them. AddJSON and ReflectJSON save and restore the map under "choices".
 */
using System.Collections.Generic;
using VELVEREN.Data;

namespace ADV.Data
{
	/// <summary>
	/// 選択肢情報
	/// </summary>
	public class ChoiceInfo
	{
		private const string JSON_KEY_CHOICES = "choices";

		private Dictionary<string, int> _choiceDict;
		private bool _modified;


		/// <summary>
		/// 構築子
		/// </summary>
		public ChoiceInfo()
		{
			_choiceDict = new Dictionary<string, int>();
		}

		/// <summary>
		/// キャッシュがアップデートされたことをトップレベルシステムファイル(cfg/システム.ks)に知らせる
		/// </summary>
		public bool isModified { get {return _modified;} }
		public void ClearModified()
		{
			_modified = false;
		}

		/// <summary>
		/// 選択肢idから選択肢に関するビットフィールドを取得する
		/// </summary>
		public int ChoiceBitsWithId(string id)
		{
			if(id == null)
				return 0;
			int choices;
			// A missing id leaves choices at 0, meaning no option picked.
			_choiceDict.TryGetValue(id, out choices);
			return choices;
		}

		/// <summary>
		/// 選択肢idとインデックスから選択肢が選択されたことにする
		/// </summary>
		public void SetChoiceWithId(string id, int value)
		{
			// Only indexes 0 to 31 fit in the int's bits.
			if(id == null || value < 0 || value >= 32)
				return;
			var bit = 1 << value;
			int choices;
			if(_choiceDict.TryGetValue(id, out choices))
			{
				if((choices & bit) != 0)
					return;
				// Example: stored 1 with value 3 gives bit 8, merged to 9; if bit 8 were already
				// set, nothing changes and the modified flag stays as it was.
				bit |= choices;
			}
			_choiceDict[id] = bit;
			_modified = true;
		}

		/// <summary>
		/// JSONにアイテムを追加する
		/// </summary>
		public void AddJSON(JSONBuilder bldr)
		{
			bldr.PushDictionary(JSON_KEY_CHOICES);
			{
				foreach(var pair in _choiceDict)
				{
					bldr.AddIntValue(pair.Key, pair.Value);
				}
			}
			bldr.Pop();
		}

		/// <summary>
		/// JSONアクセスでreflectする
		/// </summary>
		public void ReflectJSON(JSONAccessor acc)
		{
			if(!acc.PushDictionaryForKey(JSON_KEY_CHOICES))
				return;
			if(!acc.isCurrentDictionary)
			{
				// JSONの定義が間違っている
				acc.Pop();
				return;
			}
			var count = acc.count;
			var choiceDict = new Dictionary<string, int>();
			foreach(var key in acc.keys)
			{
				const long MAX_INT = 0x7fffffff;
				// Values the accessor returns as the -1 default, or anything above int.MaxValue,
				// are dropped.
				var value = acc.IntForKey(key, -1);
				if(value >= 0 && value <= MAX_INT)
					choiceDict[key] = (int)value;
			}
			acc.Pop();
			// The loaded map replaces the current one rather than merging with it.
			_choiceDict = choiceDict;
		}
	}
}
