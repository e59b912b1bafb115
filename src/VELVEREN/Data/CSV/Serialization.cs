/*
 * Parses CSV text into a list of rows, each a list of field strings. Two regexes, built on first
 * use and cached, split the text first into physical lines and then into fields. Lines are joined
 * while their quote count stays odd, so a quoted field can span line breaks. Each field is
 * trimmed, unwrapped from its outer quotes and has doubled quotes collapsed. Equal field strings
 * within one call share a single instance through a dictionary.
 */
using System.Collections.Generic;

namespace VELVEREN.Data.CSV
{
	using System = global::System;

	//============================================================
	//	CSVシリアライザ
	//============================================================
	/// <summary>
	/// CSVシリアライザ
	/// </summary>
    //============================================================
    public static class Serialization
	{
		// 行を処理する正規表現
		private static System.Text.RegularExpressions.Regex	_regLine;
		// 行に含まれるレコードを処理する正規表現
		private static System.Text.RegularExpressions.Regex	_regRow;
		// 削除する改行文字
		private static char[]	_trimChars;
		
		//========================================================
		/// <summary>
		/// 指定文字が何文字あるかを数える
		/// </summary>
		/// <param name="str">文字列</param>
		/// <param name="chr">文字</param>
		/// <returns>文字が出現した数</returns>
		//========================================================
		private static int CountCharacter(this string str, char chr)
		{
			// IndexOf restarts one past each hit, so the text "ab","c" gives 4.
			int		count = 0;
			for( int i = str.IndexOf(chr); i >= 0; i = str.IndexOf(chr, i + 1) )
			{
				count++;
			}
			return count;
		}
		
		//========================================================
		/// <summary>
		/// 文字列をCSVデータに解析
		/// </summary>
		/// <param name="text">CSVデータを表す文字列</param>
		/// <returns>CSVの行に含まれるレコードのリストを返す</returns>
		//========================================================
		public static List<List<string>>
		CreateListWithCSVString(string text)
		{
			// Null input gives null, while an empty string gives an empty list, so callers can
			// tell the two apart.
			if( text == null )
			{
				return null;
			}
			
			if( text.Length == 0 )
			{
				return new List<List<string>>();
			}
			
			// All three statics are created together, so checking _regLine alone is enough.
			if( _regLine == null )
			{
				// 行を処理する正規表現
				_regLine = new System.Text.RegularExpressions.Regex(
					"^.*(?:\n|$)",
					System.Text.RegularExpressions.RegexOptions.Multiline);
				// 行に含まれるレコードを処理する正規表現
				_regRow = new System.Text.RegularExpressions.Regex(
					"\\s*(\"(?:[^\"]|\"\")*\"|[^,]*)\\s*,");
				_trimChars = new char[]{ '\r', '\n' };
			}
			
			// ヘッダーやフッターを削除しておく
			text = text.Trim(_trimChars);

			// 文字列から行毎のリストを作る
			var	list = new List<List<string>>(10);
			
			// 文字列テーブル
			var	dict = new Dictionary<string, string>(128);
			
			// 行毎の
			for( var m1 = _regLine.Match(text);
				m1.Success;
				m1 = m1.NextMatch() )
			{
				// 1行
				var	val = m1.Value;
				
				// 行内にダブルクオーテションの最終出現位置が含まれていない時は
				// ダブルクオーテション単位で行で無い場合がある
				// 最終位置を見つける必要がある
				int	count = CountCharacter(val, '"');
				// An odd count means a quoted field runs onto the next line. For example, the line
				// a,"x has 1 quote; joining y",b brings the total to 2, which ends the loop. If no
				// line is left, the unbalanced text is parsed as it stands.
				while( (count & 1) == 1 )
				{
					m1 = m1.NextMatch();
					if( !m1.Success )
						break;

					var	nval = m1.Value;
					val += nval;
					count += CountCharacter(nval, '"');
				}
				
				// 不要な改行や空白を削除して
				val = val.TrimEnd(_trimChars) + ",";	// 行の最後にカンマがあると分割された文字列に最後に空白が入る
				
				// 行データ
				var	cols = new List<string>(10);
				
				// 行内のレコード毎のポインタ
				for( var m2 = _regRow.Match(val);
					m2.Success;
					m2 = m2.NextMatch() )
				{
					// \s*の有無でクオーテーションと空白とレコードの区切りがわからない
					// ダブルクオーテションと空白は無視する
					var		colVal = m2.Groups[1].Value;
					// The unquoted alternative [^,]* also takes the trailing spaces, so they are
					// removed here. For example, "a ""b""" loses its outer quotes and then becomes
					// a "b".
					colVal = colVal.Trim();
					if( colVal.Length >= 2 && colVal.StartsWith("\"") && colVal.EndsWith("\"") )
					{
						// A one-character field of a single quote fails the length check
						// and is kept as it is.
						colVal = colVal.Substring(1, colVal.Length - 2);
					}
					// エスケープされたダブルクオーテションを戻す
					colVal = colVal.Replace("\"\"", "\"");
					
					// 文字列テーブルを参照して
					string	cached;
					// The table lives only for this call. A value that repeats across rows, such
					// as "0", is stored once and shared.
					if( !dict.TryGetValue(colVal, out cached) )
					{
						// 無かったら登録する
						cached = colVal;
						dict[colVal] = cached;
					}
					
					// 行に記録する
					cols.Add(cached);
				}
				
				// Each list starts with capacity 10, so the spare capacity is released once the
				// row is complete.
				cols.TrimExcess();
				list.Add(cols);
			}
			
			list.TrimExcess();
			return list;
		}
	}
}
