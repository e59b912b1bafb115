/*
 * Builds and holds the set of character definitions keyed by id, plus the default character.
 * Create walks the "list" array and makes each ChrData through the supplied factory. It reflects
 * each one against the entries added so far, then checks "defaultCharacterId" against them. A
 * duplicate id or a bad default makes Create return null. The static chrDataList property holds a
 * shared instance that other code assigns and reads.
 */
using System.Collections.Generic;
using UnityEngine;
using VELVEREN.Data;
using VELVEREN.System;
using VELVEREN.System.Collections.Generic;

namespace ADV.Data
{
	/// <summary>
	/// キャラクター情報リスト
	/// </summary>
	/// <remarks>
	/// ゲーム内に出現するキャラクター名と表示画像の指示/定義を集めたリスト
	/// キャラごとに画像の位置を微調整方法などを格納しています
	/// </remarks>
	public class ChrDataList : System.Collections.IEnumerable
	{
		public static ChrDataList _chrDataList;
		/// <summary>
		/// Enumerates the ChrData values, not the ids.
		/// </summary>
		public System.Collections.IEnumerator GetEnumerator()
		{
			return _idDict.Values.GetEnumerator();
		}
		public static ChrDataList chrDataList
		{
			get{return _chrDataList;}
			set{_chrDataList = value;}
		}

		#region シリアライズされるメンバー
		private Dictionary<string, ChrData> _idDict;
		#endregion

		ChrData _dfltChr;

		private ChrDataList(Dictionary<string, ChrData> idDict, ChrData dfltChr)
		{
			_idDict = idDict;
			_dfltChr = dfltChr;
		}

		/// <summary>
		/// リストに含まれるキャラクター情報の個数
		/// </summary>
		public int count
		{
			get{return _idDict.Count;}
		}

		/// <summary>
		/// リストに含まれるキャラ情報のIDの列挙
		/// </summary>
		public IEnumerable<string> ids
		{
			get{
				foreach(var id in _idDict.Keys)
					yield return id;
			}
		}

		/// <summary>
		/// リストに含まれるキャラ情報かの照会
		/// </summary>
		public bool IsIDEnabled(string id)
		{
			return _idDict.IsExistsWithKey(id);
		}

		/// <summary>
		/// キャラ情報の取得
		/// </summary>
		public ChrData ChrDataWithID(string id)
		{
			return _idDict.GetWithKey(id);
		}

		/// <summary>
		/// 表示名を得る
		/// </summary>
		public string ChrNameWithID(string id)
		{
			var data = ChrDataWithID(id);
			if(data == null)
				return null;
			return data.name;
		}

		/// <summary>
		/// デフォルトのキャラクターデータ
		/// </summary>
		public ChrData defaultCharacterData
		{
			get{return _dfltChr;}
		}

		/// <summary>
		/// 定義文ファイルを読んで生成
		/// </summary>
		/// <remarks>
		/// JSONファイルを読んでChrDataListインスタンスを作る
		/// </remarks>
		public static ChrDataList Create(ObjectTreeAccessor acc, ChrDataCreater creater)
		{
			if(acc == null || creater == null)
				return null;
			var success = true;
			Dictionary<string, ChrData> idDict;
			ChrData dfltChr;
			if(acc.PushArrayForKey("list"))
			{
				var count = acc.count;
				idDict = new Dictionary<string, ChrData>(count);
				for(var i = 0; i < count; i++)
				{
					// Elements that are not dictionaries are skipped without error.
					if(acc.PushDictionaryAtIndex(i))
					{
						var data = creater();
						// An entry that fails Reflect is left out; Reflect has already logged why,
						// and this alone does not fail the list.
						if(data.Reflect(acc, idDict))
						{
							var id = data.id;
							if(idDict.ContainsKey(id))
							{
								// A duplicate keeps the first entry and fails Create, but the
								// remaining entries are still checked and logged.
								success = false;
								Debug.LogErrorFormat("キャラデータ(id:{0})が重複", id);
							}
							else
							{
								idDict[id] = data;
							}
						}
						acc.Pop();
					}
				}
				acc.Pop();
				// デフォルトのチャラを取得しておく
				dfltChr = null;
				// Read after popping the array, so this key sits beside "list" in the same
				// dictionary.
				var dfltChrId = acc.StringForKey(KEY_DEFAULT_CHARACTER_ID);
				if(dfltChrId == null)
				{
					success = false;
					Debug.LogError(KEY_DEFAULT_CHARACTER_ID + "が設定されていない");
				}
				else if(!idDict.TryGetValue(dfltChrId, out dfltChr))
				{
					success = false;
					Debug.LogErrorFormat("デフォルトキャラ{0}は無効", dfltChrId);
				}
			}
			else
			{
				// Without a "list" key, no dictionary or default is built, yet an instance is
				// still returned.
				idDict = null;
				dfltChr = null;
			}
			if(!success)
				return null;
			return new ChrDataList(idDict, dfltChr);
		}

		/// <summary>
		/// 不変配列からインスタンス生成（主にArrayChrDataList互換のため）
		/// </summary>
		public static ChrDataList Create<T>(T[] array, bool nameEnabled) where T : ChrData
		{
			var count = array.GetCount();
			var datas = new Dictionary<string, ChrData>(count);
			// A later element with the same id overwrites the earlier one.
			for(var i = 0; i < count; i++)
				datas[array[i].id] = array[i];
			// An array names no default character.
			return new ChrDataList(datas, null);
		}

		private static string KEY_DEFAULT_CHARACTER_ID = "defaultCharacterId";

		/// <summary>
		/// ChrDataList生成時にキャラ情報を作るデリゲート
		/// </summary>
		public delegate ChrData ChrDataCreater();
	}
}
