/*
 * Keeps, per scene key, an ordered list of index labels marked as read, and writes or reads that
 * map as save JSON under a "list" dictionary. The add and remove methods share one dictionary and
 * set the modified flag only when they actually change it; the owner checks isModified and calls
 * ClearModified. Reading JSON replaces the whole map without touching the flag.
 */
using System.Collections.Generic;
using UnityEngine;
using VELVEREN.Data;

namespace ADV.Data {
	// 既読データ
	public class AlreadyReadData {
		private const string JSON_KEY_LIST = "list";		// セーブデータ用のJSONキー

		// 全シーンの既読キーをまとめた Dictionary（Key: シーンキー、Value: 既読キーのリスト）
		private Dictionary<string, List<string>> _alreadyReadKeyDict;
		private bool _modified;	// 保存したときに変更があったかどうか

		//----------<初期化>----------

		// コンストラクタ
		public AlreadyReadData()
		{
			_alreadyReadKeyDict = new Dictionary<string, List<string>>();
		}

		//----------<プロパティー>----------

		// 変更されているかどうか
		public bool isModified { get { return _modified; } }

		private void SetModified()
		{
			_modified = true;
		}
		// 変更フラグをクリア
		public void ClearModified() { _modified = false; }

		//----------<メンバー関数>----------

		// シーンキー、indexLabelに対し値を返す
		private int IndexOfAlreadyReadKey(string sceneKey, string indexLabel)
		{
			if(string.IsNullOrEmpty(sceneKey) || string.IsNullOrEmpty(indexLabel)) {
				Debug.LogError("sceneKeyまたはindexLabelが空");
				return -2;
			}
			List<string> list;
			if(!_alreadyReadKeyDict.TryGetValue(sceneKey, out list)) return -1;
			return list.IndexOf(indexLabel);
		}

		// シーンキー、indexLabelの結果を返す
		public bool IsExistsAlreadyReadKey(string sceneKey, string indexLabel)
		{
			return IndexOfAlreadyReadKey(sceneKey, indexLabel) >= 0;
		}

		// 既読キーを登録
		public void AddAlreadyReadKey(string sceneKey, string indexLabel)
		{
			// Only -1 lets the add go ahead: a label already present gives 0 or more and an empty
			// argument gives -2, so no label is stored twice in one scene.
			if(IndexOfAlreadyReadKey(sceneKey, indexLabel) != -1) return;	// 登録済み、またはキーが不正な場合は処理を終わる
			List<string> list;
			if(!_alreadyReadKeyDict.TryGetValue(sceneKey, out list)) {
				list = new List<string>();
				_alreadyReadKeyDict[sceneKey] = list;
			}
			list.Add(indexLabel);
			SetModified();
		}
		// 指定SceneKeyのすべての既読キーを消す
		public void RemoveAlreadyReadKeyAtScene(string sceneKey)
		{
			if(string.IsNullOrEmpty(sceneKey)) {
				Debug.LogError("sceneKeyがnull");
				return;
			}
			if(!_alreadyReadKeyDict.Remove(sceneKey)) return;
			SetModified();
		}

		// 指定SceneKeyの既読キーを消す
		public void RemoveAlreadyReadKey(string sceneKey, string indexLabel)
		{
			if(string.IsNullOrEmpty(sceneKey) || string.IsNullOrEmpty(indexLabel)) {
				Debug.LogError("sceneKeyまたはindexLabelがnull");
				return;
			}
			List<string> list;
			if(!_alreadyReadKeyDict.TryGetValue(sceneKey, out list)) return;
			// Removing a scene's last label leaves an empty list behind, so the array method then
			// returns an empty array and the dictionary method returns null.
			if(!list.Remove(indexLabel)) return;
			SetModified();
		}

		// シーンキーから indexLabel の配列を作成する
		public string[] CreateAlreadyReadKeyArrayWithSceneKey(string sceneKey)
		{
			List<string> list;
			if(!_alreadyReadKeyDict.TryGetValue(sceneKey, out list)) return null;
			if(list == null) return null;
			return list.ToArray();
		}

		// シーンキーから indexLabel の辞書を作成する
		public Dictionary<string, int> CreateAlreadyReadKeyDictionaryWithSceneKey(
														string sceneKey, int defaultValue)
		{
			List<string> list;
			if(!_alreadyReadKeyDict.TryGetValue(sceneKey, out list)) return null;
			var num = list.Count;
			if(num == 0) return null;
			var dict = new Dictionary<string, int>(num);
			foreach(var s in list) dict[s] = defaultValue;
			return dict;
		}

		// 既読キーを JSON に出力
		public void AddJSON(JSONBuilder jb)
		{
			// Writes {"list": {sceneKey: [label, ...], ...}}; each Push is matched by a Pop, and a
			// scene with an empty list still writes an empty array.
			jb.PushDictionary(JSON_KEY_LIST);
			foreach(var entry in _alreadyReadKeyDict) {
				jb.PushArray(entry.Key);
				foreach(var elem in entry.Value) {
					jb.AddStringValue(elem);
				}
				jb.Pop();
			}
			jb.Pop();
		}

		// JSON から既読キーを作成
		public void ReflectJSON(JSONAccessor acc)
		{
			if(acc.PushDictionaryForKeyIfExists(JSON_KEY_LIST)) {
				var kc = acc.keys;
				var newDict = new Dictionary<string, List<string>>(kc.Count);
				foreach(var key in kc) {
					acc.PushArrayForKey(key);
					var c = acc.count;
					var newList = new List<string>(c);
					for(int i = 0; i < c; ++i) newList.Add(acc.StringAtIndex(i, null));
					newDict[key] = newList;
					acc.Pop();
				}
				acc.Pop();
				// The new map is built in full before it is swapped in; a missing "list" key
				// empties the current map instead.
				_alreadyReadKeyDict = newDict;
			}else _alreadyReadKeyDict.Clear();
		}
	}
}
