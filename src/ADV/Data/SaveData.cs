/*
 * Holds one playthrough's adventure state: the current scene and text keys, the ordered list of
 * scene keys visited, the choices made as scene/text key pairs, string variables and a SaveInfo.
 * Changes go through SetModified, which raises a dirty flag and invokes the modified delegate;
 * ClearModified lowers the flag again. Static Create methods pass construction to
 * MyGame.MySaveData.Create, either fresh from the current SaveInfoScheme or from a parsed JSON
 * accessor plus a SaveInfo read separately. CreateJSON writes back the same keys that Create
 * reads, and Move rewinds the history to a scene visited earlier.
 */
using VELVEREN.Data;
using VELVEREN.IO;
using VELVEREN.System;
using VELVEREN.System.Collections.Generic;
using UnityEngine;
using System.Collections.Generic;
using System;

using Debug = UnityEngine.Debug;

namespace ADV.Data
{
	/// <summary>
	/// セーブデータ
	/// </summary>
	public abstract class SaveData
	{
		/// <summary>
		/// シーンのキーとテキストのキーを保持するための構造体
		/// </summary>
		public struct Choice
		{
			/// <summary>
			/// シーンのキー
			/// </summary>
			public string sceneKey;
			
			/// <summary>
			/// テキストのキー
			/// </summary>
			public string textKey;
			
			/// <summary>
			/// constructor
			/// </summary>
			/// <param name="sceneKey">シーンのキー</param>
			/// <param name="textKey">テキストのキー</param>
			public Choice(string sceneKey, string textKey)
			{
				this.sceneKey = sceneKey;
				this.textKey = textKey;
			}
		}

		/// <summary>
		/// セーブデータのモード
		/// </summary>
		public enum Mode : byte
		{
			/// <summary>
			/// Only Normal allows saving and loading, per dontSave; Omake also lets Move jump to
			/// any scene without checking the history.
			/// </summary>
			Normal,
			Debug,
			Omake,
		}

		#region プロパティ値
		/// <summary>
		/// セーブ情報
		/// </summary>
		private SaveInfo _saveInfo;
		
		/// <summary>
		/// シーンのキー
		/// </summary>
		private string _sceneKey;
		
		/// <summary>
		/// テキストのキー
		/// </summary>
		private string _textKey;
		
		/// <summary>
		/// シーンのキーのリスト
		/// </summary>
		private List<string> _sceneKeyList;
		
		/// <summary>
		/// 選択肢のリスト
		/// </summary>
		private List<Choice> _choiceList;
		
		/// <summary>
		/// 変数の辞書
		/// </summary>
		private Dictionary<string,string> _variables;
		
		/// <summary>
		/// データが変更されたときに呼ばれるデリゲート
		/// </summary>
		public SaveDataModified modified;
		
		/// <summary>
		/// モード
		/// </summary>
		private Mode _mode;
		
		/// <summary>
		/// データが変更されたか
		/// </summary>
		private bool _modified;
		#endregion
		
		#region JSONキー定数
		/// <summary>
		/// These keys are shared by Create(JSONAccessor, SaveInfo) and CreateJSON, so changing one
		/// changes the file format and stops existing saves from loading that field.
		/// </summary>
		private const string JSON_KEY_SCENE_KEY = "sceneKey";
		private const string JSON_KEY_TEXT_KEY = "textKey";
		private const string JSON_KEY_SCENE_KEY_LIST = "sceneKeyList";
		private const string JSON_KEY_CHOICE_LIST = "choiceList";
		private const string JSON_KEY_VARIABLES = "variables";
		#endregion
		
		/// <summary>
		/// セーブデータが変更されたときに呼ばれるデリゲート
		/// </summary>
		/// <param name="saveData">セーブデータ</param>
		/// <param name="changed">データが変更されたか</param>
		public delegate void SaveDataModified(SaveData saveData, bool changed);
		
		#region new
		/// <summary>
		/// SaveDataを新規に生成する
		/// </summary>
		/// <param name="scheme">セーブスキーム</param>
		/// <param name="mode">モード</param>
		protected SaveData(SaveInfoScheme scheme, Mode mode)
		{
			_saveInfo = new SaveInfo(scheme, true);
			_sceneKey = "";
			_textKey = "";
			_sceneKeyList = new List<string>();
			_choiceList = new List<Choice>();
			_variables = new Dictionary<string, string>();
			_mode = mode;
		}
		
		/// <summary>
		/// SaveDataを新規に生成する(セーブ情報を指定して)
		/// </summary>
		/// <param name="saveInfo">セーブ情報</param>
		/// <param name="sceneKey">シーンのキー</param>
		/// <param name="textKey">テキストのキー</param>
		/// <param name="sceneKeyList">シーンのキーのリスト</param>
		/// <param name="choiceList">選択肢のリスト</param>
		/// <param name="variables">変数の辞書</param>
		protected SaveData(SaveInfo saveInfo, string sceneKey, string textKey, List<string> sceneKeyList, List<Choice> choiceList, Dictionary<string,string> variables, Mode mode)
		{
			// The collections are stored as passed, not copied, so the caller's instances become
			// this object's state.
			_saveInfo = saveInfo;
			_sceneKey = sceneKey;
			_textKey = textKey;
			_sceneKeyList = sceneKeyList;
			_choiceList = choiceList;
			_variables = variables;
			_mode = mode;
		}
		
		/// <summary>
		/// SaveDataを新規に生成する(複製)
		/// </summary>
		/// <param name="dst">SaveData</param>
		protected SaveData(SaveData dst)
		{
			// SaveInfo is duplicated and the collections are copied into new containers, so
			// editing the copy's lists or variables leaves the source unchanged.
			_saveInfo = dst.saveInfo.Duplicate();
			_sceneKey = dst.sceneKey;
			_textKey = dst._textKey;
			_sceneKeyList = new List<string>(dst._sceneKeyList);
			_choiceList = new List<Choice>(dst._choiceList);
			_variables = new Dictionary<string, string>(dst._variables);
			_mode = dst._mode;
			_modified = dst._modified;
		}
		#endregion
		
		#region プロパティ
		/// <summary>
		/// モード
		/// </summary>
		public Mode mode
		{
			get{ return _mode; }
		}
		
		/// <summary>
		/// 変更されたか
		/// </summary>
		public bool isModified
		{
			get{ return _modified; }
		}
		
		/// <summary>
		/// 変更されたことを記録する
		/// </summary>
		private void SetModified()
		{
			// The delegate's changed argument is true only on the clean-to-dirty transition. For
			// example, two edits in a row report true and then false.
			bool before = _modified;
			_modified = true;
			if(null != modified){
				modified(this, (_modified != before));
			}
		}
		
		/// <summary>
		/// 変更されていないように見せる
		/// </summary>
		public void ClearModified()
		{
			// The delegate fires only when the data was dirty, and then always with changed true.
			bool before = _modified;
			_modified = false;
			if(before && null != modified){
				modified(this, (_modified != before));
			}
		}
		
		/// <summary>
		/// セーブデータがセーブやロードされないようにするか。
		/// <para>通常モード以外で設定される。</para>
		/// </summary>
		public bool dontSave
		{
			get{ return Mode.Normal != _mode; }
		}
		
		/// <summary>
		/// セーブ情報
		/// </summary>
		public SaveInfo saveInfo
		{
			get{ return _saveInfo; }
		}
		
		/// <summary>
		/// シーンのキー
		/// </summary>
		public string sceneKey
		{
			get{ return _sceneKey; }
			set{
				// Assigning the same key is a no-op, so neither the SceneKeySetted hook nor the
				// delegate runs.
				if(value == _sceneKey){
					return;
				}
				_sceneKey = value;
				SceneKeySetted();
				SetModified();
			}
		}
		
		/// <summary>
		/// シーンのキーが変更されたときに呼ばれる
		/// </summary>
		protected virtual void SceneKeySetted()
		{
		}
		
		/// <summary>
		/// テキストのキー
		/// </summary>
		public string textKey
		{
			get{ return _textKey; }
		}
		
		/// <summary>
		/// テキストを設定する
		/// </summary>
		/// <param name="textKey">テキストのキー</param>
		/// <param name="text">テキスト</param>
		public void SetText(string textKey, string text)
		{
			if(IsTextSame(textKey, text)){
				return;
			}
			DoSetText(textKey, text);
			SetModified();
		}
		
		/// <summary>
		/// テキストが同じか
		/// </summary>
		/// <param name="textKey">テキストのキー</param>
		/// <param name="text">テキスト</param>
		/// <returns>同じか</returns>
		protected virtual bool IsTextSame(string textKey, string text)
		{
			// The base comparison looks only at the key and ignores text; an override of this and
			// DoSetText can take text into account.
			return ( textKey == _textKey );
		}
		
		/// <summary>
		/// テキストを設定する
		/// </summary>
		/// <param name="textKey">テキストのキー</param>
		/// <param name="text">テキスト</param>
		protected virtual void DoSetText(string textKey, string text)
		{
			_textKey = textKey;
		}
		
		/// <summary>
		/// シーンのキー列の数
		/// </summary>
		public int sceneKeyCount
		{
			get{ return ListTool.GetCount(_sceneKeyList); }
		}
		
		/// <summary>
		/// 過去シーンでの選択肢の数
		/// </summary>
		public int choiceCount
		{
			get{ return ListTool.GetCount(_choiceList); }
		}
		
		/// <summary>
		/// 末尾の選択肢を削除する
		/// </summary>
		public void RemoveLastChoice()
		{
			ListTool.RemoveLast(this._choiceList);
		}
		#endregion

		#region methods
		/// <summary>
		/// セーブデータを初期化する。
		/// </summary>
		public virtual void InitEmpty()
		{
			// Uses the global current scheme rather than the one the object was built with. The
			// mode is kept, and the delegate is not notified even if the data was dirty.
			_saveInfo = new SaveInfo(SaveInfoScheme.currentSaveInfoScheme, true);
			// Unlike the constructor, the keys become null here rather than empty.
			_textKey = _sceneKey = null;
			_sceneKeyList = new List<string>();
			_choiceList = new List<Choice>();
			_variables = new Dictionary<string, string>();
			_modified = false;
		}
		
		#region シーンのキーの列に関するメソッド
		/// <summary>
		/// シーンのキーの列から指定されたインデクスにあるシーンのキーを返す
		/// </summary>
		/// <param name="index">インデクス</param>
		/// <returns>シーンのキー</returns>
		public string SceneKeyAt(int index)
		{
			return ListTool.GetAt(_sceneKeyList, index);
		}
		
		/// <summary>
		/// シーンのキーの列の中から指定されたシーンのキーのインデクスを返す
		/// </summary>
		/// <param name="sceneKey">シーンのキー</param>
		/// <returns>インデクス</returns>
		public int IndexSceneKeyOf(string sceneKey)
		{
			// A null key returns -1 without searching the list.
			return (null != sceneKey) ? _sceneKeyList.IndexOf(sceneKey) : -1;
		}
		
		/// <summary>
		/// シーンのキーを追加する
		/// </summary>
		/// <param name="key">シーンのキー</param>
		public void AddSceneKey(string key)
		{
			if(key == null){
				Debug.LogError("keyがnull");
				return;
			}
			// A key already in the list is ignored, so the list stays free of duplicates and keeps
			// its first-visit order.
			if(null != _sceneKeyList){
				if( 0 <= _sceneKeyList.IndexOf(key) ){
					return;
				}
			}else{
				_sceneKeyList = new List<string>(10);
			}
			_sceneKeyList.Add(key);
			SetModified();
		}
		
		/// <summary>
		/// シーンのキーの列
		/// </summary>
		/// <returns>シーンのキーの列</returns>
		public IEnumerable<string> GetSceneKeyIndexEnumerable()
		{
			return _sceneKeyList;
		}
		#endregion
		
		#region choiceに関するメソッド
		/// <summary>
		/// 末尾の選択肢を返す
		/// </summary>
		/// <value>Choice</value>
		public Choice lastChoice
		{
			get{
				int count = _choiceList.Count;
				// On an empty list this returns a Choice whose keys are both null instead of
				// throwing.
				return ( 0 < count ) ? _choiceList[count - 1] : new Choice(null, null);
			}
		}
		
		/// <summary>
		/// 過去シーンで行った選択を追加する
		/// </summary>
		/// <param name="sceneKey">シーンのキー</param>
		/// <param name="textKey">テキストのキー</param>
		public void AddChoice(string sceneKey, string textKey)
		{
			// Both keys must be non-empty. Failing input is logged and dropped, leaving the list
			// and the dirty flag unchanged.
			if(string.IsNullOrEmpty(sceneKey) || string.IsNullOrEmpty(textKey)){
				Debug.LogError("sceneKeyまたはtextKeyが空");
				return;
			}
			_choiceList.Add(new Choice(sceneKey, textKey));
			SetModified();
		}
		#endregion
		
		/// <summary>
		/// シーンを移動する
		/// </summary>
		/// <remarks>
		/// モードが<code>Mode.Omake</code>か、現在のシーンと同じなら<code>sceneKey</code>と<code>textKey</code>をセットするだけ。
		/// <para>そうではないなら、シーンのキーが列の中にあるならそこに移動する。</para>
		/// <para>無ければ失敗する。</para>
		/// <para>移動する場合、移動先より後のシーンの選択肢と、移動先以降のシーンのキーを列から取り除く。</para>
		/// </remarks>
		/// <param name="sceneKey">シーンのキー</param>
		/// <param name="textKey">テキストのキー</param>
		/// <returns>設定の成功</returns>
		public bool Move(string sceneKey, string textKey)
		{
			if(string.IsNullOrEmpty(sceneKey)){
				return false;
			}
			// In Omake mode, or when re-entering the current scene, the history is left untouched
			// and only the keys are set below.
			if(Mode.Omake == _mode || _sceneKey == sceneKey){
			}else{
				// A scene that was never added to the list cannot be moved to, and false is
				// returned with nothing changed.
				int index = _sceneKeyList.IndexOf(sceneKey);
				if(index < 0){
					return false;
				}else{
					int iLast = _sceneKeyList.Count;
					// Walks the scenes after the target from newest to oldest and pops trailing
					// choices belonging to each one. For example, with scenes [A,B,C,D] and
					// choices [(A,a),(B,b),(C,c1),(C,c2),(D,d)], Move("B") pops (D,d) and then
					// (C,c2) and (C,c1). It then removes B, C and D from the list, leaving scenes
					// [A] and choices [(A,a),(B,b)].
					for(int i = iLast - 1; index < i; --i){
						if(0 == _choiceList.Count){
							break;
						}
						string sceneKeyNext = _sceneKeyList[i];
						while(ListTool.GetLast(_choiceList).sceneKey == sceneKeyNext){
							ListTool.RemoveLast(_choiceList);
						}
					}
					// The target scene itself is removed too, from index to the end. For example,
					// a list of 4 with index 1 removes 3 entries.
					_sceneKeyList.RemoveRange(index, iLast - index);
				}
			}
			// The setter, SetText and the explicit call can each invoke the delegate, so one Move
			// may notify several times; after the first, changed is false.
			this.sceneKey = sceneKey;
			SetText(textKey, null);
			SetModified();
			return true;
		}
		
		#region 変数に関するメソッド
		/// <summary>
		/// キーから変数を返す
		/// </summary>
		/// <param name="key">キー</param>
		/// <returns>変数</returns>
		public string VariableWithKey(string key)
		{
			// The Dictionary indexer throws KeyNotFoundException for a key that was never set.
			return _variables[key];
		}

		/// <summary>
		/// 変数のキーに対する値をセットする
		/// </summary>
		/// <param name="key">キー</param>
		/// <param name="var">値</param>
		public void SetVariable(string key, string var)
		{
			if(null == key){
				return;
			}
			// Writing the value already stored is ignored. A new key is always stored, even with a
			// null value, and marks the data modified.
			if(_variables.ContainsKey(key) && var == _variables[key]){
				return;
			}
			_variables[key] = var;
			SetModified();
		}
		#endregion
		
		/// <summary>
		/// 複製を新規に生成して返す
		/// </summary>
		/// <returns>SaveData</returns>
		public virtual SaveData Duplicate()
		{
			return MyGame.MySaveData.Create(this);
		}
		#endregion
		
		#region new
		/// <summary>
		/// SaveDataを新規に生成して返す
		/// </summary>
		/// <returns>SaveData</returns>
		public static SaveData Create()
		{
			return _Create(Mode.Normal);
		}
		
		/// <summary>
		/// デバッグ用のSaveDataを新規に生成して返す
		/// </summary>
		/// <returns>SaveData</returns>
		public static SaveData CreateForDebug()
		{
			return _Create(Mode.Debug);
		}
		
		/// <summary>
		/// おまけモード用のSaveDataを新規に生成して返す
		/// </summary>
		/// <returns>SaveData</returns>
		public static SaveData CreateForOmake()
		{
			return _Create(Mode.Omake);
		}
		
		/// <summary>
		/// 内部処理
		/// </summary>
		/// <param name="mode">モード</param>
		/// <returns>SaveData</returns>
		private static SaveData _Create(Mode mode)
		{
			SaveInfoScheme scheme = SaveInfoScheme.CurrentSaveInfoSchemeSettingErrorIfNeeded();
			// Returns null when no current scheme has been set; the lookup has already logged the
			// error.
			return (null != scheme) ? MyGame.MySaveData.Create(scheme, mode) : null;
		}
		
		/// <summary>
		/// 読み込んだJSONを解析してデータを初期化して返す
		/// </summary>
		/// <param name="acc">JSONのアクセサ</param>
		/// <returns>SaveData</returns>
		public static SaveData Create(JSONAccessor acc, SaveInfo saveInfo)
		{
			if(null == acc || null == saveInfo){
				return null;
			}
			// A missing sceneKey or textKey loads as an empty string, and a missing list or
			// dictionary loads as an empty collection.
			string sceneKey = acc.StringForKey(JSON_KEY_SCENE_KEY, "");
			string textKey = acc.StringForKey(JSON_KEY_TEXT_KEY, "");
			List<string> sceneKeyList;
			if(acc.PushArrayForKeyIfExists(JSON_KEY_SCENE_KEY_LIST)){
				int count = acc.count;
				sceneKeyList = new List<string>(count);
				for(int i = 0; i < count; ++i){
					// Non-string or null entries are skipped, so the loaded list can be shorter
					// than the JSON array.
					string s = acc.StringAtIndex(i, null);
					if(null != s){
						sceneKeyList.Add(s);
					}
				}
				acc.Pop();
			}else{
				sceneKeyList = new List<string>();
			}
			List<Choice> choiceList;
			if(acc.PushArrayForKeyIfExists(JSON_KEY_CHOICE_LIST)){
				int count = acc.count;
				// Choices are stored flat as alternating scene key and text key. For example,
				// ["s1","t1","s2","t2"] gives 2 choices, and a pair with an empty half is skipped.
				choiceList = new List<Choice>(count / 2);
				for(int i = 0; i < count; i += 2){
					string s1 = acc.StringAtIndex(i, null);
					string s2 = acc.StringAtIndex(i + 1, null);
					if(string.IsNullOrEmpty(s1) || string.IsNullOrEmpty(s2)){
						continue;
					}
					choiceList.Add(new Choice(s1, s2));
				}
				acc.Pop();
			}else{
				choiceList = new List<Choice>();
			}
			Dictionary<string, string> variables;
			if(acc.PushDictionaryForKeyIfExists(JSON_KEY_VARIABLES)){
				variables = new Dictionary<string, string>(acc.count);
				foreach(string key in acc.keys){
					string value = acc.StringForKey(key, null);
					// Variables whose value is not a string are dropped rather than stored as
					// null.
					if(null != value){
						variables[key] = value;
					}
				}
				acc.Pop();
			}else{
				variables = new Dictionary<string, string>();
			}
			// Loaded data always gets Normal mode, whatever mode it was saved from.
			return MyGame.MySaveData.Create(saveInfo, sceneKey, textKey, sceneKeyList, choiceList, variables, Mode.Normal);
		}
		#endregion
		
		/// <summary>
		/// JSONビルダにinsertする
		/// </summary>
		/// <param name="jb">JSONビルダ。<see langword="null"/>なら生成して返す</param>
		/// <returns>JSONビルダ。エラーなら<see langword="null"/></returns>
		public JSONBuilder CreateJSON(JSONBuilder jb = null)
		{
			bool isNew = (null == jb);
			// With no builder given, this creates one with its own root dictionary and closes it
			// at the end. A supplied builder must be positioned in a dictionary and is left open,
			// so the caller can add more keys.
			if(isNew){
				jb = new JSONBuilder();
				jb.verbose = true;
				jb.PushDictionary();
			}else if(!jb.isCurrentDictionary){
				Debug.LogError("カレントが辞書ではない");
				return null;
			}
			jb.AddStringValue(JSON_KEY_SCENE_KEY, _sceneKey);
			jb.AddStringValue(JSON_KEY_TEXT_KEY, _textKey);
			// Empty collections are omitted; the loader treats a missing key as empty, so the
			// round trip keeps the same state. The SaveInfo is not written here.
			if(0 < _sceneKeyList.Count){
				jb.PushArray(JSON_KEY_SCENE_KEY_LIST);
				foreach(string s in _sceneKeyList){
					jb.AddStringValue(s);
				}
				jb.Pop();
			}
			if(0 < _choiceList.Count){
				jb.PushArray(JSON_KEY_CHOICE_LIST);
				// Each choice is written as two consecutive strings, matching the pairwise reading
				// in Create.
				foreach(Choice choice in _choiceList){
					jb.AddStringValue(choice.sceneKey);
					jb.AddStringValue(choice.textKey);
				}
				jb.Pop();
			}
			if(0 < _variables.Count){
				jb.PushDictionary(JSON_KEY_VARIABLES);
				foreach(KeyValuePair<string, string> pair in _variables){
					jb.AddStringValue(pair.Key, pair.Value);
				}
				jb.Pop();
			}
			if(isNew){
				jb.Pop();
			}
			return jb;
		}
	}
}
