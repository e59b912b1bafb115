using VELVEREN.Data;
using VELVEREN.IO;

using System;
using System.Collections.Generic;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace ADV.Data
{
	/// <summary>
	/// セーブ情報スキーム
	/// </summary>
	public class SaveInfoScheme
	{
		#region constant
		/// <summary>
		/// 有効フラグのビットマスク。
		/// <para>値を足し合わせて使う。</para>
		/// <para>何も指定しないと無効。</para>
		/// </summary>
		[FlagsAttribute]
		public enum Flags : byte
		{
			/// <summary>
			/// なにもなし
			/// </summary>
			Nil = 0,
			
			/// <summary>
			/// タイトル有効
			/// </summary>
			TitleEnabled = 0x01,
			
			/// <summary>
			/// キャプション有効
			/// </summary>
			CaptionEnabled = 0x02,
			
			/// <summary>
			/// 日付有効
			/// </summary>
			DateTimeEnabled = 0x04,
			
			/// <summary>
			/// ロック有効
			/// </summary>
			LockEnabled = 0x08,
			
			/// <summary>
			/// サムネイル有効
			/// </summary>
			ThumbnailEnabled = 0x10,
			
			/// <summary>
			/// クイックセーブ有効
			/// </summary>
			QuicksaveEnabled = 0x20,
			
			/// <summary>
			/// オートロード有効
			/// </summary>
			AutoloadEnabled = 0x40,
		}
		#endregion
		
		#region plops
		/// <summary>
		/// バージョン
		/// </summary>
		private int _revision;
		
		/// <summary>
		/// 有効フラグのビットマスク
		/// </summary>
		private Flags _flags;

		/// <summary>
		/// セーブ情報のチャンク名
		/// </summary>
		private uint _saveInfoChunkId;

		/// <summary>
		/// サムネイルのチャンク名
		/// </summary>
		private uint _thumbnailChunkId;
		
		/// <summary>
		/// セーブデータの数
		/// </summary>
		private int _saveDataCount;

		/// <summary>
		/// セーブ1ページのセーブの数
		/// </summary>
		private int _savePageCount;

		/// <summary>
		/// サムネイルの幅
		/// </summary>
		private int _thumbnailWidth;
		
		/// <summary>
		/// サムネイルの高さ
		/// </summary>
		private int _thumbnailHeight;
		#endregion
		
		/// <summary>
		/// リビジョンごとのスキームが入った辞書
		/// </summary>
		private static Dictionary<int,SaveInfoScheme> _dict;
		
		/// <summary>
		/// カレントのスキーム
		/// </summary>
		private static SaveInfoScheme _current;
		
		#region new
		/// <summary>
		/// constructor
		/// </summary>
		private SaveInfoScheme(int revision, Flags flags, uint saveInfoChunkId, uint thumbnailChunkId, int saveDataCount, int savePageCount, int thumbnailWidth, int thumbnailHeight)
		{
			_revision = revision;
			// The thumbnail flag is derived only from the sizes. A caller's flag is ignored, and a
			// non-positive size turns both sizes into -1.
			flags &= ~(Flags.ThumbnailEnabled); // 以下の処理で調整する
			// thumbnailWidthとthumbnailHeightおよびフラグで相互に値が相関するのを避けるため
			if(0 < thumbnailWidth && 0 < thumbnailHeight){
				flags |= Flags.ThumbnailEnabled;
			}else{
				thumbnailHeight = thumbnailWidth = -1;
			}
			_saveDataCount = saveDataCount;
			_savePageCount = savePageCount;
			_saveInfoChunkId = saveInfoChunkId;
			_thumbnailChunkId = thumbnailChunkId;
			_flags = flags;
			_thumbnailWidth = thumbnailWidth;
			_thumbnailHeight = thumbnailHeight;
		}
		#endregion
		
		#region properties
		/// <summary>
		/// リビジョン
		/// </summary>
		public int revision
		{
			get{ return _revision; }
		}
		
		/// <summary>
		/// フラグ
		/// </summary>
		public Flags flags
		{
			get{ return _flags; }
		}
		
		/// <summary>
		/// タイトルが使われるか
		/// </summary>
		public bool isTitleEnabled
		{
			get{ return 0 != (_flags & Flags.TitleEnabled); }
		}
		
		/// <summary>
		/// キャプションが使われるか
		/// </summary>
		public bool isCaptionEnabled
		{
			get{ return 0 != (_flags & Flags.CaptionEnabled); }
		}
		
		/// <summary>
		/// 日時が使われるか
		/// </summary>
		public bool isDateTimeEnabled
		{
			get{ return 0 != (_flags & Flags.DateTimeEnabled); }
		}
		
		/// <summary>
		/// ロックが使われるか
		/// </summary>
		public bool isLockEnabled
		{
			get{ return 0 != (_flags & Flags.LockEnabled); }
		}
		
		/// <summary>
		/// サムネイルが使われるか
		/// </summary>
		public bool isThumbnailEnabled
		{
			get{ return 0 != (_flags & Flags.ThumbnailEnabled); }
		}
		
		/// <summary>
		/// クイックセーブが使われるか
		/// </summary>
		public bool isQuicksaveEnabled
		{
			get{ return 0 != (_flags & Flags.QuicksaveEnabled); }
		}
		
		/// <summary>
		/// オートロードが使われるか
		/// </summary>
		public bool isAutoloadEnabled
		{
			get{ return 0 != (_flags & Flags.AutoloadEnabled); }
		}
		
		/// <summary>
		/// セーブ情報のチャンク名
		/// </summary>
		public uint saveInfoChunkId
		{
			get{ return _saveInfoChunkId; }
		}
		
		/// <summary>
		/// サムネイルのチャンクID
		/// </summary>
		public uint thumbnailChunkId
		{
			get{ return _thumbnailChunkId; }
		}
		
		/// <summary>
		/// セーブデータの数
		/// </summary>
		public int saveDataCount
		{
			get{ return _saveDataCount; }
		}
		
		/// <summary>
		/// セーブ1ページの中のセーブの数
		/// </summary>
		public int savePageCount
		{
			get{ return _savePageCount; }
		}
		
		/// <summary>
		/// サムネイルの幅
		/// </summary>
		public int thumbnailWidth
		{
			get{ return _thumbnailWidth; }
		}
		
		/// <summary>
		/// サムネイルの高さ
		/// </summary>
		public int thumbnailHeight
		{
			get{ return _thumbnailHeight; }
		}
		#endregion
		
		/// <summary>
		/// リビジョンに対応したセーブ情報スキームを返す。
		/// <para>リビジョンに対応するスキームが無いならエラーメッセージをログに記録して<c>null</c>を返す。</para>
		/// </summary>
		/// <param name="revision">リビジョン</param>
		/// <returns>セーブ情報スキーム</returns>
		public static SaveInfoScheme SaveInfoSchemeForRevision(int revision)
		{
			SaveInfoScheme ret;
			try{
				// A missing revision makes the indexer throw, so the exception is turned into a
				// null result and a log entry. A null dictionary ends up the same way, since
				// nothing was ever registered.
				ret = _dict[revision];
			}catch(Exception){
				ret = null;
				Debug.LogErrorFormat("リビジョン({0})のスキームは登録されていない", revision);
			}
			return ret;
		}
		
		/// <summary>
		/// セーブ情報スキームの辞書に登録する
		/// </summary>
		/// <param name="scheme">セーブ情報スキーム</param>
		public static void AddSaveInfoScheme(SaveInfoScheme scheme)
		{
			if(null == scheme){
				return;
			}
			int revision = scheme.revision;
			if(null == _dict){
				_dict = new Dictionary<int, SaveInfoScheme>();
			}else if( _dict.ContainsKey(revision) ){
				Debug.LogErrorFormat("リビジョン({0})が重複", revision);
				return;
			}
			_dict[revision] = scheme;
		}
		
		/// <summary>
		/// セーブ情報スキームの列の辞書に登録する
		/// </summary>
		/// <param name="schemes">セーブ情報スキーム列</param>
		public static void AddSaveInfoScheme(params SaveInfoScheme[] schemes)
		{
			if(null == schemes){
				return;
			}
			foreach(SaveInfoScheme scheme in schemes){
				AddSaveInfoScheme(scheme);
			}
		}
		
		/// <summary>
		/// タイトル、キャプション
		/// などの機能の有効/無効を司る<code>SaveInfoScheme</code>を通してセーブデータが<br/>
		/// そういった情報を扱えるので、<c>SaveInfo</c>を継承したクラスはカレントのSaveInfoSchemeを持つ
		/// </summary>
		/// <value>カレントのSaveInfoScheme</value>
		/// <remarks>
		///	<para>複数回のセットはエラー</para>
		///	<para><code>null</code>のセットはエラー</para>
		/// </remarks>
		public static SaveInfoScheme currentSaveInfoScheme
		{
			get{
				return _current;
			}
			set{
				bool b = true;
				// The current scheme can be set only once and never to null; a bad set is logged
				// and leaves the old value in place.
				if(null != _current){
					b = false;
					Debug.LogError("カレントセーブ情報スキームを多重登録することはできない");
				}
				if(null == value){
					b = false;
					Debug.LogError("カレントセーブ情報スキームをnullにセットすることはできない");
				}
				if(!b){
					return;
				}
				_current = value;
			}
		}

		/// <summary>
		/// カレントのセーブスキームを安全に返す。
		/// <para>未設定ならエラーメッセージをログに記録して<c>null</c>を返す。</para>
		/// </summary>
		/// <returns><see cref="SaveInfoScheme"/>。エラーなら<c>null</c></returns>
		public static SaveInfoScheme CurrentSaveInfoSchemeSettingErrorIfNeeded()
		{
			if(null == _current){
				Debug.LogError("カレントセーブ情報スキームが設定されていない");
			}
			return _current;
		}
		
		/// <summary>
		/// セーブ情報スキームを作る
		/// </summary>
		/// <param name="revision">リビジョン</param>
		/// <param name="flags">フラグ</param>
		/// <param name="saveInfoChunkId">セーブ情報のチャンク名</param>
		/// <param name="thumbnailChunkId">サムネイルのチャンク名</param>
		/// <param name="saveDataCount">セーブデータの数</param>
		/// <param name="savePageCount">セーブ1ページの中のセーブデータの数</param>
		/// <param name="thumbnailWidth">サムネイルの幅</param>
		/// <param name="thumbnailHeight">サムネイルの高さ</param>
		/// <returns>セーブ情報スキーム</returns>
		public static SaveInfoScheme Create(int revision, Flags flags, uint saveInfoChunkId, uint thumbnailChunkId, int saveDataCount, int savePageCount, int thumbnailWidth, int thumbnailHeight)
		{
			bool b = true;
			// Every check runs before returning, so all problems are logged in one pass and not
			// just the first.
			if(0 >= revision){
				b = false;
				Debug.LogError("revisionが正の値ではない");
			}
			if(0 == saveInfoChunkId){
				b = false;
				Debug.LogError("saveInfoChunkIdが0");
			}
			flags &= ~(Flags.ThumbnailEnabled); // 以下の処理で調整する
			// thumbnailWidthとthumbnailHeightおよびフラグで相互に値が相関するのを避けるため
			if(0 < thumbnailWidth && 0 < thumbnailHeight){
				flags |= Flags.ThumbnailEnabled;
				// A thumbnail needs its own chunk id, because a chunk id of 0 is treated as
				// invalid.
				if(0 == thumbnailChunkId){
					b = false;
					Debug.LogError("thumbnailChunkIdが0");
				}
			}else{
				// With no thumbnail, the chunk id is forced to 0 and the sizes to -1, so a zero
				// width together with a nonzero height can never leave a half-enabled scheme.
				thumbnailChunkId = 0;
				thumbnailHeight = thumbnailWidth = -1;
			}
			if(0 >= saveDataCount){
				b = false;
				Debug.LogError("saveDataCountが正の数ではない");
			}
			if(0 >= savePageCount){
				b = false;
				Debug.LogError("savePageCountが正の数ではない");
			}
			if(!b){
				return null;
			}
			return new SaveInfoScheme(revision, flags, saveInfoChunkId, thumbnailChunkId, saveDataCount, savePageCount, thumbnailWidth, thumbnailHeight);
		}
	}
}
