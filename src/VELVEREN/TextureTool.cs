/*
 * Turns PNG file bytes into a Texture2D, reading width and height from the IHDR chunk before
 * decoding. It gives null for input under 24 bytes, either size outside 0 to 2048, or a failed
 * decode.
 */
using System;

using UnityEngine;

namespace VELVEREN {
public class TextureTool
{
	/* 先頭8byteが正常な値でなければpngではないので、動作保証しない。
	 * pngヘッダは8byte
	 * その後、IHDRチャンク
	 * +8	DWORD	 レングス
	 * +12	BYTE[4]	 "IHDR"文字列
	 * +16	DWORD	 画像の横幅
	 * +20	DWORD	 画像の高さ
	 */

	public static Texture2D PNGBytesToTexture2D(byte[] bytes)
	{
		// 24Byte未満はpngだと保証できない・・・
		if (bytes == null || bytes.Length < 24) {
			return null;
		}

		// 画像の横幅。大丈夫か？
		const int MAX_SIZE = 2048;
		int width = GetInt(bytes, 16);
		if (width < 0 || width > MAX_SIZE) {
			return null;
		}
		
		// 画像の高さ。大丈夫か？
		int height = GetInt(bytes, 20);
		if (height < 0 || height > MAX_SIZE) {
			return null;
		}

		var tex = new Texture2D (width, height);
		if (!tex.LoadImage(bytes)) {
			tex = null;
		}
		return tex;
	}

	private static int GetInt(byte[] bytes, int index)
	{
		const int size = 4; // Int32
		int ret = 0;
		// Reads 4 bytes big-endian: bytes 00 00 01 00 at offset 16 give width 256. A leading byte
		// of 0x80 or more gives a negative value, which the caller rejects.
		for(int n = index + size; index < n; ++index) {
			ret = ret * 0x100 + bytes[index];
		}
		return ret;
	}
}
}
