/*
 * Holds one list of picture keys with an icon and an optional header, built from JSON. It answers
 * whether a picture key belongs to the list, by header prefix, and whether any of its pictures has
 * been seen.
 */
using VELVEREN.Data;
using VELVEREN.System;
using System.Collections.Generic;

namespace ADV.Data
{
	public class PictureInfoList
	{
		private static string JSON_KEY_ICON   = "icon";
		private static string JSON_KEY_HEADER = "header";
		private static string JSON_KEY_PICS   = "pics";

		private string    _icon;
		private string    _header;
		private string[]  _keyArray;

		private PictureInfoList(string icon, string header, string[] keyArray)
		{
			_icon     = icon;
			_header   = header;
			_keyArray = keyArray;
		}

		public string icon                                     {get{return _icon;}}
		public IEnumerable<string> keyEnumerable               {get{return ArrayTool.GetEnumerable(_keyArray);}}
		public int count                                       {get{return _keyArray.Length;}}
		public string KeyAt(int index)                         {return ArrayTool.GetAt(_keyArray, index);}

		public bool IsSeenIncluded(PictureInfoPool picInfoPool)
		{
			foreach( var key in _keyArray )
			{
				if( picInfoPool.IsSeen(key) ){ return true; }
			}
			return false;
		}

		/// <summary>
		/// Matches by prefix only; for example, a header "ev01_" matches "ev01_03". A list without
		/// a header never matches.
		/// </summary>
		public bool IsPictureKeyMatch(string pictKey)
		{
			if( pictKey == null || _header == null ) return false;
			return pictKey.StartsWith(_header);
		}

		public static PictureInfoList Create(ObjectTreeAccessor acc)
		{
			var       icon = acc.StringForKey(JSON_KEY_ICON);
			if( icon == null ){	return null;	}
			string    header = null;
			// header is optional. icon and a pics array without null entries are required;
			// otherwise Create returns null.
			if( acc.IsExistsObjectForKey(JSON_KEY_HEADER) )
			{
				header = acc.StringForKey(JSON_KEY_HEADER);
			}
			var       keyArray = acc.CreateStringArrayForKey(JSON_KEY_PICS);
			if( keyArray == null || ArrayTool.IndexOf(keyArray, null) >= 0 )
			{
				return null;
			}
			return new PictureInfoList(icon, header, keyArray);
		}
	}
}
