/*
 * Gathers the six save sections behind one object, builds a single JSON object with one
 * sub-dictionary per section, and hands it to FileTool for encrypted file reads and writes. The
 * constructor creates the save-page, choice and already-read sections. Setup must supply the
 * scene, BGM and picture pools before isModified, ClearModified or CreateJSON is used; BGM and
 * picture may be null and are then skipped. Load and a successful Save both end with
 * ClearModified, so isModified reports only changes made since the file was last in sync.
 */
using UnityEngine;
using System.Collections.Generic;	// List<>
using VELVEREN.Data;

namespace ADV.Data {
	// すべてのセーブデータを管理するクラス
	public class AnyInfos {
		private const string JSON_KEY_SAVE_ANY_INFO = "anyInfo";
		private const string JSON_KEY_SAVE_PAGE = "savePage";
		private const string JSON_KEY_SCENE_INFO_LIST = "sceneInfoList";
		private const string JSON_KEY_CHOICE_INFO = "choiceInfo";
		private const string JSON_KEY_BGM_INFO = "bgmInfo";
		private const string JSON_KEY_PIC_INFO = "picInfo";
		private const string JSON_KEY_ALREADY_READ_DATA = "alreadyReadData";
		private SavePageInfo _savePageInfo;		// セーブページ情報
		private SceneInfoPool _sceneInfoPool;	// シーン情報
		private ChoiceInfo _choiceInfo;			// 選択肢
		private BGMInfoList _bgmInfoList;		// BGM情報
		private PictureInfoPool _picInfoPool;	// CG情報
		private AlreadyReadData _alreadyReadData;// 既読データ

		//----------<初期化>----------

		public AnyInfos()
		{
			//セーブページ情報クラスの生成準備を行う
			_savePageInfo = new SavePageInfo();

			//選択肢クラスの生成準備を行う
			_choiceInfo = new ChoiceInfo();

			// 既読データ
			_alreadyReadData = new AlreadyReadData();
		}
		// シーン情報、BGM情報、CG情報を設定
		public void Setup(SceneInfoPool sceneInfoPool, BGMInfoList bgmInfoList,
						  PictureInfoPool picInfoPool)
		{
			_sceneInfoPool = sceneInfoPool;		// 設定を反映
			_bgmInfoList = bgmInfoList;			// 設定を反映
			_picInfoPool = picInfoPool;			// 設定を反映
		}

		//----------<プロパティー>----------
		// セーブページ情報
		public SavePageInfo savePageInfo { get { return _savePageInfo; } }
		// シーン情報
		public SceneInfoPool sceneInfoPool { get { return _sceneInfoPool; } }
		// 選択肢
		public ChoiceInfo choiceInfo { get { return _choiceInfo; } }
		// BGM情報
		public BGMInfoList bgmInfoList { get { return _bgmInfoList; } }
		// CG情報
		public PictureInfoPool pictureInfoPool { get { return _picInfoPool; } }
		// 既読情報
		public AlreadyReadData alreadyReadData { get { return _alreadyReadData; } }
		// セーブデータが更新されているかどうか trueの時はセーブ処理を行う
		public bool isModified { get {
			// Setup must run first; sceneInfoPool, bgmInfoList and picInfoPool are null until
			// then, and this line reads sceneInfoPool without a null check.
			return _savePageInfo.isModified || _sceneInfoPool.isModified || _choiceInfo.isModified
				|| (_bgmInfoList != null && _bgmInfoList.isModified)
				|| (_picInfoPool != null && _picInfoPool.isModified) || _alreadyReadData.isModified;
		} }

		//----------<メンバー関数>

		// 変更フラグをクリア
		public void ClearModified()
		{
			_savePageInfo.ClearModified();
			_sceneInfoPool.ClearModified();
			_choiceInfo.ClearModified();
			if(_bgmInfoList != null) _bgmInfoList.ClearModified();
			if(_picInfoPool != null) _picInfoPool.ClearModified();
			_alreadyReadData.ClearModified();
		}

		// User ファイルを開いて情報を反映させます
		// ロードしたときには変更フラグはクリアされる
		// true:成功 false:失敗
		public bool Load(string filePath, string baseKey)
		{
			// Returns false when FileTool gives back no text (for example, when the file does not
			// exist) or the text is not valid JSON; nothing is reflected in those cases.
			var text = IO.FileTool.ReadString(filePath, baseKey);
			if(text == null) return false;
			var acc = new JSONAccessor();
			if(!acc.Init(text)) return false;
			ReflectFromJSON(acc);
			// Cleared after reflecting, so freshly loaded values do not count as unsaved changes.
			ClearModified();
			return true;
		}

		// User ファイルにセーブする
		public bool Save(string tempFilePath, string filePath, string baseKey, JSONBuilder bldr = null)
		{
			bool result = IO.FileTool.WriteString(tempFilePath, filePath, baseKey, CreateJSON(bldr));
			// The flags stay set when the write fails, so isModified still reports the data as
			// unsaved.
			if(result) ClearModified();
			return result;
		}

		// JSON 文字列を作成（bldr を渡した場合はそれを再利用する）
		public string CreateJSON(JSONBuilder bldr = null)
		{
			// A reused builder is cleared first, so its earlier content never ends up in this
			// document.
			if(bldr == null) bldr = new JSONBuilder();
			else bldr.Clear();
			bldr.verbose = true;
			bldr.PushDictionary();

			// セーブページ情報
			bldr.PushDictionary(JSON_KEY_SAVE_PAGE);
			_savePageInfo.AddJSON(bldr);
			bldr.Pop();

			// シーン情報
			bldr.PushDictionary(JSON_KEY_SCENE_INFO_LIST);
			_sceneInfoPool.AddJSON(bldr);
			bldr.Pop();

			// 選択肢
			bldr.PushDictionary(JSON_KEY_CHOICE_INFO);
			_choiceInfo.AddJSON(bldr);
			bldr.Pop();

			// BGM情報
			if(_bgmInfoList != null) {
				bldr.PushDictionary(JSON_KEY_BGM_INFO);
				_bgmInfoList.AddJSON(bldr);
				bldr.Pop();
			}

			// CG情報
			if(_picInfoPool != null) {
				bldr.PushDictionary(JSON_KEY_PIC_INFO);
				// Pictures are written with AddSeenedJSON but read back with ReflectJSON.
				_picInfoPool.AddSeenedJSON(bldr);
				bldr.Pop();
			}
			// 既読データ
			bldr.PushDictionary(JSON_KEY_ALREADY_READ_DATA);
			_alreadyReadData.AddJSON(bldr);
			bldr.Pop();

			// Closes the root dictionary opened at the start; every Push above needs its Pop
			// before ToString.
			bldr.Pop();

			return bldr.ToString();
		}

		// JSON から State を作性
		public void ReflectFromJSON(JSONAccessor acc)
		{
			// A section whose key is missing keeps its current in-memory state; only sections
			// whose keys are present are reflected.
			if(acc == null) return;
			acc.verbose = true;
			// セーブページ情報クラスの設定
			if(acc.PushDictionaryForKeyIfExists(JSON_KEY_SAVE_PAGE)) {
				_savePageInfo.ReflectFromJSON(acc);
				acc.Pop();
			}

			//シーン情報クラスの設定
			if(acc.PushDictionaryForKeyIfExists(JSON_KEY_SCENE_INFO_LIST)) {
				_sceneInfoPool.ReflectJSON(acc);
				acc.Pop();
			}

			// 選択肢クラスの設定
			if(acc.PushDictionaryForKeyIfExists(JSON_KEY_CHOICE_INFO)) {
				_choiceInfo.ReflectJSON(acc);
				acc.Pop();
			}

			// BGMクラスの設定
			if(acc.PushDictionaryForKeyIfExists(JSON_KEY_BGM_INFO)) {
				// Pop still runs when the list is null, which keeps the accessor's pushes and pops
				// balanced.
				if(_bgmInfoList != null) _bgmInfoList.ReflectJSON(acc);
				acc.Pop();
			}

			//CGクラスの設定
			if(acc.PushDictionaryForKeyIfExists(JSON_KEY_PIC_INFO)) {
				if(_picInfoPool != null) _picInfoPool.ReflectJSON(acc);
				acc.Pop();
			}
			// 既読データ
			if(acc.PushDictionaryForKeyIfExists(JSON_KEY_ALREADY_READ_DATA)) {
				_alreadyReadData.ReflectJSON(acc);
				acc.Pop();
			}
		}
	}
}
