/*
 * Holds one history entry: the scene and text keys, character id, text type, text and voice id,
 * all fixed at creation through Create. Only the text and the cached cell height can change
 * afterwards.
 */
using ADV.Script;
using UnityEngine;

namespace ADV.Data {
	// ********** ヒストリーアイテムデータ **********
	public class HistoryItemData {
		private string _sceneKey;
		private string _textKey;
		private string _chrId;
		private Script.Script.TextType _textType;
		private string _text;
		private string _voiceId;
		/// <summary>
		/// -1 marks the height as not measured; isCellHeightEnabled is true for 0 and above, and
		/// SetCellHeightDisabled resets it to -1.
		/// </summary>
		public float cellHeight;

		// 初期化
		private HistoryItemData(string sceneKey, string textKey, string chrId,
								Script.Script.TextType textType, string text, string voiceId)
		{
			_sceneKey = sceneKey;
			_textKey = textKey;
			_chrId = chrId;
			_textType = textType;
			_text = text;
			_voiceId = voiceId;
			cellHeight = -1;
		}

		//----------<プロパティー>----------
		public string sceneKey { get { return _sceneKey; } }		// シーン ID
		public string textKey { get { return _textKey; } }			// テキストの一つ一つにつけられる一意の名前
		public string chrId { get { return _chrId; } }				// キャラを表す一意の名前
		public Script.Script.TextType textType { get { return _textType; } }// ナレーション・モノローグ・セリフ
		public string text { get { return _text; } set { _text = value; } }// テキスト
		public string voiceId { get { return _voiceId; } }			// ボイスの一意の名前
		public bool isCellHeightEnabled { get { return cellHeight >= 0; } }
		public void SetCellHeightDisabled() { cellHeight = -1;}

		// 生成
		public static HistoryItemData Create(string sceneKey, string textKey, string chrId,
											 Script.Script.TextType textType, string text, string voiceId)
		{
			// The constructor is private, so this is the only way to build an entry from outside
			// the class.
			return new HistoryItemData(sceneKey, textKey, chrId, textType, text, voiceId);
		}
	}
}
