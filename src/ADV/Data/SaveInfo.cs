using VELVEREN.Data;
using VELVEREN.IO;
using VELVEREN.System;

using System;
using UnityEngine;
using Debug=UnityEngine.Debug;

namespace ADV.Data
{
	/// <summary>
	/// セーブ情報
	/// </summary>
	public class SaveInfo
	{
		#region constant
		/// <summary>
		/// 情報が入っているビットの値。
		/// <para>値を足し合わせて使う。</para>
		/// <para>何も指定しないと何も設定されていない状態</para>
		/// </summary>
		[FlagsAttribute]
		private enum Flags : byte
		{
			/// <summary>
			/// なにもなし
			/// </summary>
			None = 0,
			
			/// <summary>
			/// バリッド
			/// </summary>
			Valid = 0x01,
			
			/// <summary>
			/// ロック
			/// </summary>
			Locked = 0x02,
		}
		
		#region JSONキー定数
		private const string JSON_KEY_TITLE = "title";
		private const string JSON_KEY_CAPTION = "caption";
		private const string JSON_KEY_DATE_TIME = "datetime";
		private const string JSON_KEY_FLAGS = "flags";
		#endregion
		#endregion
		
		/// <summary>
		/// セーブスキーム
		/// </summary>
		private SaveInfoScheme _scheme;
				
		#region プロパティ値
		/// <summary>
		/// タイトル
		/// </summary>
		private string _title = "";
		
		/// <summary>
		/// キャプション
		/// </summary>
		private string _caption = "";
		
		/// <summary>
		/// 日付
		/// </summary>
		private DateTime _dateTime;
		
		/// <summary>
		/// サムネイルのデータ。<c>null</c>ならデータが無い。
		/// </summary>
		private byte[] _thumbnailData;
		
		/// <summary>
		/// フラグ
		/// </summary>
		private Flags _flags;
		#endregion
		
		/// <summary>
		/// 受け取ったjsonの_flags以外のデータを除くためのビットマスク。
		/// <para><c>(Flags.Valid|Flags.Locked)</c></para>
		/// </summary>
		private long FLAGS_MASK = (long)Flags.Valid | (long)Flags.Locked;
		
		#region constructor
		/// <summary>
		/// SaveInfoを新規に生成する
		/// </summary>
		/// <param name="scheme">セーブ情報スキーム</param>
		/// <param name="valid">有効か</param>
		public SaveInfo(SaveInfoScheme scheme, bool valid)
		{
			_scheme = scheme;
			_flags = valid ? Flags.Valid : Flags.None;
		}
		
		/// <summary>
		/// SaveInfoを新規に生成する(複製)。
		/// </summary>
		/// <param name="dst">SaveInfo</param>
		protected SaveInfo(SaveInfo dst)
		{
			_scheme = dst.scheme;
			_title = dst.title;
			_caption = dst.caption;
			_dateTime = dst.dateTime;
			_flags = dst._flags;
			// The thumbnail bytes are copied so the duplicate does not share the buffer.
			_thumbnailData = ArrayTool.Copy(dst._thumbnailData);
		}
		#endregion
		
		#region properties
		/// <summary>
		/// 有効か
		/// </summary>
		public bool isValid
		{
			get{ return GetFlag(Flags.Valid); }
		}
		
		/// <summary>
		/// ビットが立っているか
		/// </summary>
		/// <param name="flag">調べるビット</param>
		/// <returns>立っているか</returns>
		private bool GetFlag(Flags flag)
		{
			return ( 0 != (_flags & flag) );
		}
		
		/// <summary>
		/// フラグを立てる。あるいは倒す
		/// </summary>
		/// <param name="flag">立てる/倒すフラグ</param>
		/// <param name="enabled">立てるなら<c>true</c>。倒すなら<c>false</c></param>
		private void SetFlag(Flags flag, bool enabled)
		{
			if(enabled){
				_flags |= flag;
			}else{
				// The flag is cast to byte and back, because ~ on the byte enum's value is
				// computed as an int.
				_flags &= (Flags)~((byte)flag);
			}
		}
		
		/// <summary>
		/// データがロックされているか
		/// </summary>
		public bool isLocked
		{
			get{ return GetFlag(Flags.Locked); }
			set{ SetFlag(Flags.Locked, value); }
		}
		
		/// <summary>
		/// セーブスキーム
		/// </summary>
		public SaveInfoScheme scheme
		{
			get{ return _scheme; }
		}
		
		/// <summary>
		/// タイトル
		/// </summary>
		public string title
		{
			get{ return _title; }
			set{ SetStringValue(ref _title, value); }
		}
		
		/// <summary>
		/// キャプション
		/// </summary>
		public string caption
		{
			get{ return _caption; }
			set{ SetStringValue(ref _caption, value); }
		}
		
		/// <summary>
		/// 文字列の値をセットする。
		/// <para>nullならば<code>String.Empty</code>を</para>
		/// <para>無駄なセットはしない</para>
		/// </summary>
		/// <param name="var">文字列のプロパティ値</param>
		/// <param name="str">文字列</param>
		private void SetStringValue(ref string var, string str)
		{
			if(null == str){
				str = string.Empty;
			}
			if(str == var){
				return;
			}
			var = str;
		}
		
		/// <summary>
		/// 日時
		/// </summary>
		public DateTime dateTime
		{
			get{ return _dateTime; }
			set{ _dateTime = value; }
		}
		
		/// <summary>
		/// エポックからの100ナノ秒数で日時をセットする
		/// </summary>
		/// <param name="ticks">エポックからの100ナノ秒数</param>
		public void SetDateTimeWithTicks(long ticks)
		{
			_dateTime = new DateTime(ticks);
		}

		/// <summary>
		/// サムネイルを生成して返す。
		/// <para>サムネイルが無いなら<c>null</c>を返す。</para>
		/// </summary>
		/// <returns>生成したサムネイル</returns>
		public Texture2D CreateThumbnail()
		{
			// A null or zero-length buffer both mean no thumbnail.
			if(0 == ArrayTool.GetCount(_thumbnailData)){
				return null;
			}
			var thumbnail = new Texture2D(_scheme.thumbnailWidth, _scheme.thumbnailHeight);
			// LoadImage resizes the texture to the decoded image, so the scheme's size is only a
			// starting value.
			thumbnail.LoadImage(_thumbnailData);
			return thumbnail;
		}
		
		/// <summary>
		/// サムネイルのデータを設定する
		/// </summary>
		/// <param name="thumbnail">サムネイルの元になるテクスチャ。<c>null</c>ならサムネイル無しに設定</param>
		public void SetThumbnailDataWithTexture(Texture2D thumbnail)
		{
			if(null == thumbnail){
				// A null texture stores an empty array, not null, so a thumbnail chunk can still
				// be written; an existing empty array is reused.
				if(null == _thumbnailData || 0 != _thumbnailData.Length){
					_thumbnailData = new byte[0];
				}
			}else{
				// Stored as JPEG at quality 50.
				_thumbnailData = thumbnail.EncodeToJPG(50);
			}
		}
		#endregion
		
		#region methods
		/// <summary>
		/// 複製を新規に生成して返す
		/// </summary>
		/// <returns>SaveInfo</returns>
		public virtual SaveInfo Duplicate()
		{
			return new SaveInfo(this);
		}
		
		/// <summary>
		/// JSONビルダにinsertする
		/// </summary>
		/// <param name="jb">JSONビルダ</param>
		public void AddJson(JSONBuilder jb)
		{
			if(null == jb){
				return;
			}
			if(_scheme.isTitleEnabled){
				jb.AddStringValue(JSON_KEY_TITLE, _title);
			}
			if(_scheme.isCaptionEnabled){
				jb.AddStringValue(JSON_KEY_CAPTION, _caption);
			}
			if(_scheme.isDateTimeEnabled){
				// The date and time are written as DateTime ticks.
				jb.AddIntValue(JSON_KEY_DATE_TIME, _dateTime.Ticks);
			}
			// Flags are written whatever the scheme allows, so the valid and locked state always
			// round-trips.
			jb.AddIntValue(JSON_KEY_FLAGS, (long)_flags);
		}
		
		/// <summary>
		/// セーブチャンクにチャンクを追記する
		/// </summary>
		/// <param name="writer">チャンクを追記するセーブチャンク</param>
		public void AddAppendingToChunk(ChunkWriter writer)
		{
			if(null == _scheme){
				return;
			}
			if(_scheme.isThumbnailEnabled){
				writer.SetBytes(_scheme.thumbnailChunkId, _thumbnailData);
			}
		}

		/// <summary>
		/// JSONアクセサの情報に基づいてフィールドをセットする
		/// </summary>
		/// <param name="acc">JSONアクセサ</param>
		/// <param name="scheme">SaveInfoScheme</param>
		public void ReflectJson(JSONAccessor acc, SaveInfoScheme scheme)
		{
			if(null == acc){
				return;
			}
			// Fields switched off in the scheme read as empty, even if the JSON holds them.
			string title = "";
			if(scheme.isTitleEnabled){
				title = acc.StringForKey(JSON_KEY_TITLE, "");
			}
			string caption = "";
			if(scheme.isCaptionEnabled){
				caption = acc.StringForKey(JSON_KEY_CAPTION, "");
			}
			var dateTime = DateTime.MinValue;
			if(scheme.isDateTimeEnabled){
				try{
					long ticks = acc.IntForKey(JSON_KEY_DATE_TIME, 0);
					// Ticks outside the DateTime range make the constructor throw; the date then
					// stays at DateTime.MinValue.
					dateTime = new DateTime(ticks);
				}catch(Exception){}
			}
			long flags = acc.IntForKey(JSON_KEY_FLAGS, 0);
			// Every value is read before any field is assigned, so the fields are replaced
			// together.
			_scheme = scheme;
			_title = title;
			_caption = caption;
			_dateTime = dateTime;
			_flags = (Flags)(flags & FLAGS_MASK);
		}

		/// <summary>
		/// セーブチャンクからチャンクを読み出してフィールドをセットする
		/// </summary>
		/// <param name="reader">セーブチャンク</param>
		public void ReadAppendingFromChunk(BufferedChunkReader reader)
		{
			if(null == _scheme){
				return;
			}
			var chunk = reader.chunk;
			// Only the thumbnail chunk is taken and released; any other chunk is left for other
			// readers.
			if(_scheme.thumbnailChunkId == chunk.id){
				_thumbnailData = chunk.bytes;
				reader.ReleaseChunk();
			}
		}
		#endregion
	}
}
