/*
 * Wraps file access in a stream stack of AES-128-CBC with PKCS7 padding over Deflate over a
 * FileStream, with the key derived from a passphrase through PBKDF2 and a 16-byte salt. Each file
 * starts with the salt and IV as plain bytes, followed by the compressed ciphertext. ReadString
 * and WriteString pass one length-prefixed string through that stream, while the chunk helpers
 * wrap the same stream in a ChunkReader or ChunkWriter and hand chunks to a delegate. Both write
 * paths can write to one path first and then move the result over the final path.
 */
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Security.Cryptography;
using UnityEngine;
using VELVEREN.IO;

namespace ADV.IO {
	// 暗号化・デフレートファイルなどを扱うツール
	public static class FileTool {
		// チャンク読込み用のデリゲーター
		public delegate bool ReadChunkDelegate(BinaryChunk chunk);
		// チャンク書込み用のデリゲーター
		public delegate bool WriteChunkDelegate(ChunkWriter writer);

		// 暗号化クラスを作成
		private static Aes CreateAes()
		{
			AesManaged aes = new AesManaged();
			aes.BlockSize = 128;
			aes.KeySize = 128;
			aes.Mode = CipherMode.CBC;
			aes.Padding = PaddingMode.PKCS7;
			return aes;
		}

		// ストリームを作成
		public static Stream CreateStream(bool forWriting, string filePath, string baseKey)
		{
			if(string.IsNullOrEmpty(filePath) || string.IsNullOrEmpty(baseKey)) {
				Debug.LogError("filePathまたはbaseKeyが空");
				return null;
			}
			var aes = CreateAes();
			FileStream fs = null;
			DeflateStream defs = null;
			CryptoStream crs = null;
			try {
				if(forWriting) {
					fs = new FileStream(filePath, FileMode.Create, FileAccess.Write);
					defs = new DeflateStream(fs, CompressionMode.Compress);
					// A new random 16-byte salt is made for each write, so the derived key differs
					// for every saved file even when baseKey is the same.
					var dvr = new Rfc2898DeriveBytes(baseKey, 16);
					var salt = dvr.Salt;
					aes.Key = dvr.GetBytes(16);
					aes.GenerateIV();
					// The salt and IV go straight to the FileStream before anything passes through
					// the compressor; the read branch reads them back in the same order, 16 bytes
					// each.
					fs.Write(salt, 0, 16);
					fs.Write(aes.IV, 0, 16);
					// The encryptor writes into the DeflateStream, so the data is encrypted first
					// and the ciphertext is then compressed.
					crs = new CryptoStream(defs, aes.CreateEncryptor(aes.Key, aes.IV),
										   CryptoStreamMode.Write);
				}else {
					if(!File.Exists(filePath)) {
						return null;
					}
					fs = new FileStream(filePath, FileMode.Open, FileAccess.Read);
					defs = new DeflateStream(fs, CompressionMode.Decompress);
					var saltBytes = new byte[16];
					fs.Read(saltBytes, 0, 16);
					// The key is rebuilt from the stored salt, and the same array is then reused
					// to read the IV.
					aes.Key = new Rfc2898DeriveBytes(baseKey, saltBytes).GetBytes(16);
					fs.Read(saltBytes, 0, 16);
					aes.IV = saltBytes;
					crs = new CryptoStream(defs, aes.CreateDecryptor(aes.Key, aes.IV),
										   CryptoStreamMode.Read);
				}
			}catch(System.Exception e) {
				Debug.LogError(e);
				if(crs != null) {
					// Closing an outer stream also closes the streams it wraps, so the inner
					// references are set to null to avoid closing them twice.
					try { crs.Close();	defs = null;	fs = null; }
					catch {}
					crs = null;
				}
				if(defs != null) {
					try { defs.Close();	fs = null; }
					catch {}
					defs = null;
				}
				if(fs != null) {
					try {fs.Close(); }
					catch { }
					fs = null;
				}
				return null;
			}
			return crs;
		}

		// 文字列読込み
		public static string ReadString(string filePath, string baseKey)
		{
			string result = null;
			using(var strm = CreateStream(false, filePath, baseKey)) {
				if(strm != null) {
					using(var reader = new BinaryReader(strm)) {
						// BinaryReader.ReadString reads the length prefix written by
						// BinaryWriter.Write(string) in WriteString.
						result = reader.ReadString();
					}
				}
			}
			return result;
		}

		// 文字列書込み
		public static bool WriteString(string tempFilePath, string filePath, string baseKey, string text)
		{
			if(text == null) return false;
			bool result = false;
			bool useTemp = tempFilePath != null;
			using(var strm = CreateStream(true, useTemp ? tempFilePath : filePath, baseKey)) {
				using(var writer = new BinaryWriter(strm)) {
					writer.Write(text);
					result = true;
				}
			}
			// The file is replaced only after the using blocks have fully written and closed the
			// temp file.
			if(result && useTemp) {
				if(File.Exists(filePath)) File.Delete(filePath);
				File.Move(tempFilePath, filePath);
			}
			return result;
		}

		// チャンク読込み
		public static ChunkReader CreateChunkReader(string filePath, string baseKey)
		{
			if(string.IsNullOrEmpty(filePath) || string.IsNullOrEmpty(baseKey)) {
				Debug.LogError("filePathまたはbaseKeyが空");
				return null;
			}
			var strm = CreateStream(false, filePath, baseKey);
			if(strm == null) return null;
			return ChunkReader.CreateChunkReader(strm);
		}

		// チャンク書込み
		public static ChunkWriter CreateChunkWriter(string filePath, string baseKey)
		{
			if(string.IsNullOrEmpty(filePath) || string.IsNullOrEmpty(baseKey)) {
				Debug.LogError("filePathまたはbaseKeyが空");
				return null;
			}
			var strm = CreateStream(true, filePath, baseKey);
			if(strm == null) return null;
			return ChunkWriter.CreateChunkWriter(strm);
		}

		// リーダーからチャンクを読込み
		public static bool ReadChunks(ChunkReader reader, ReadChunkDelegate dlg)
		{
			if(reader == null) return false;
			if(dlg == null) return false;
			bool result = true;
			BinaryChunk chunk;
			do {
				chunk = reader.GetNextBinary();
				// Reading stops after the last chunk, or with a false result when the delegate
				// returns false.
				if(!chunk.isValid) break;
				if(!dlg(chunk)) result = false;
			}while(result);
			return result;
		}

		// パスを指定してチャンクを読込み
		public static bool ReadChunks(string path, string baseKey, ReadChunkDelegate dlg)
		{
			using(var reader = CreateChunkReader(path, baseKey)) return ReadChunks(reader, dlg);
		}

		// チャンクを書込み
		public static bool WriteChunks(string filePath, string baseKey, string movePath,
									   WriteChunkDelegate dlg)
		{
			if(dlg == null) return false;
			bool move = !string.IsNullOrEmpty(movePath);
			if(move) {
				var drct = Path.GetDirectoryName(movePath);
				// The destination directory is checked before writing, so a bad movePath returns
				// false without creating the file.
				if(!Directory.Exists(drct)) return false;
			}
			using(var writer = CreateChunkWriter(filePath, baseKey)) {
				if(!dlg(writer)) return false;
			}
			if(move) {
				if(File.Exists(movePath)) File.Delete(movePath);
				File.Move(filePath, movePath);
			}
			return true;
		}
	}
}
