/*
 * Represents one named picture group read from JSON: a key, an icon string and an ordered array of
 * PictureInfoList entries. Create builds the whole group or returns null. The queries below fan
 * out over the lists, for example to count pictures, to test whether any picture has been seen in
 * a PictureInfoPool, or to find the list whose header prefixes a picture key.
 */
using VELVEREN.Data;
using VELVEREN.System;
using System.Collections;
using System.Collections.Generic;

namespace ADV.Data
{
	public class PictureInfoGroup : IEnumerable
	{
		private const string JSON_KEY_KEY    = "key";
		private const string JSON_KEY_ICONS  = "icons";
		private const string JSON_KEY_LISTS  = "lists";

		/// <summary>
		/// Enumerates the PictureInfoList items in array order; PictureInfoPool uses this to
		/// collect every picture key.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			return _listArray.GetEnumerator();
		}

		//-----------------------------------------

		private string              _key;
		private string              _icons;
		private PictureInfoList[]   _listArray;

		//-----------------------------------------

		private PictureInfoGroup(string key, string icons, PictureInfoList[] listArray)
		{
			_key       = key;
			_icons     = icons;
			_listArray = listArray;
		}

		public string                       key          {get{return _key;}}
		public string                       icons        {get{return _icons;}}
		public int                          listCount    {get{return _listArray.GetCount();}}
		public PictureInfoList              ListAt(int index){return _listArray.GetAt(index);}

		public bool IsSeenIncluded(PictureInfoPool picInfoPool)
		{
			foreach( var l in _listArray )
			{
				if( l.IsSeenIncluded(picInfoPool) ){ return true; }
			}
			return false;
		}

		/// <summary>
		/// Sums the key counts of all lists; for example, lists of 3 and 5 pictures give 8.
		/// </summary>
		public int CalclatePictureCount()
		{
			int  count = 0;
			if( _listArray != null )
			{
				foreach( var listInfo in _listArray )
				{
					count += listInfo.count;
				}
			}
			return count;
		}

		/// <summary>
		/// Returns the first list, in array order, whose header is a prefix of pictKey. Returns
		/// null when none matches or pictKey is null.
		/// </summary>
		public PictureInfoList SearchMatchedPictureInfoListWithPictureKey(string pictKey)
		{
			if( pictKey != null )
			{
				foreach( var listInfo in _listArray )
				{
					if( listInfo.IsPictureKeyMatch(pictKey) ) return listInfo;
				}
			}
			return null;
		}

		public static PictureInfoGroup Create(ObjectTreeAccessor acc)
		{
			if( acc == null )	return null;
			var     key = acc.StringForKey(JSON_KEY_KEY);
			if( key == null ){	return null;	}
			var   icons = acc.StringForKey(JSON_KEY_ICONS);
			// key, icons and a lists array are all required.
			if( icons == null || !acc.PushArrayForKey(JSON_KEY_LISTS) ){	return null;	}
			bool      success = true;
			int         count = acc.count;
			var  pictInfoList = new PictureInfoList[count];
			for( int i = 0; i < count; i++ )
			{
				// A non-dictionary entry or a list that fails to parse aborts the group. The Pop
				// after the loop still closes the lists array in both cases.
				if( !acc.PushDictionaryAtIndex(i) )
				{
					success = false;
					break;
				}
				var      pictInfo = PictureInfoList.Create(acc);
				pictInfoList[i]   = pictInfo;
				acc.Pop();
				if( pictInfo == null )
				{
					success = false;
					break;
				}
			}
			acc.Pop();

			if( !success ) return null;

			return new PictureInfoGroup(key,icons, pictInfoList);
		}
	}
}
