/*
 * Holds every picture group of a gallery and a seen flag for each picture key. Create reads the
 * groups array, keeps the group keys in file order along with a lookup by key, and registers every
 * picture key as unseen. ReflectJSON and AddSeenedJSON read and write the seen keys under the same
 * picSeened key. SetSeen marks the pool modified, so a caller can save it and then call
 * ClearModified.
 */
using VELVEREN.Data;
using VELVEREN.System;
using System.Collections.Generic;

namespace ADV.Data
{
	public class PictureInfoPool
	{
		private const string JSON_KEY_GROUPS = "groups";
		private const string JSON_KEY_SEENED = "picSeened";

		//---------

		private string[]               _keyArray;
		private Dictionary<string,PictureInfoGroup> _groupDict;
		private Dictionary<string,bool>  _seenedDict;
		private bool                      _modified;

		//---------

		private PictureInfoPool(string[] keyArray, Dictionary<string,PictureInfoGroup> groupDict,
			Dictionary<string,bool> seenedDict)
		{
			_keyArray   = keyArray;
			_groupDict  = groupDict;
			_seenedDict = seenedDict;
			_modified   = false;
		}

		public bool isModified {get{return _modified;}}

		public void ClearModified()
		{
			_modified = false;
		}

		public int keyCount                              {get{return _keyArray.GetCount();}}
		public string KeyAt(int index)                   {return _keyArray.GetAt(index);}
		
		public IEnumerable<PictureInfoGroup> groupEnumerable{get{return _groupDict.Values;}}

		/// <summary>
		/// Index order follows the groups array. If two groups share a key, both indices resolve to
		/// the later group, because it replaced the earlier one in the dictionary.
		/// </summary>
		public PictureInfoGroup GroupAt(int index)
		{
			string  key = _keyArray.GetAt(index);
			if( key == null ){ return null;  }
			return _groupDict[key];
		}

		public PictureInfoGroup GroupWithKey(string key)
		{
			if( key == null ){ return null;}
			PictureInfoGroup value;
			_groupDict.TryGetValue(key, out value);
			return value;
		}

		public bool IsSeen(string key)
		{
			if( key == null ){ return false;}
			bool  value;
			_seenedDict.TryGetValue(key, out value);
			return value;
		}
		
		/// <summary>
		/// Only keys known from the groups can be marked; unknown or null keys are ignored.
		/// _modified changes only when a flag goes from false to true, so repeated calls do not
		/// mark the pool again.
		/// </summary>
		public void SetSeen(string key)
		{
			bool  value;
			if( key == null || !_seenedDict.TryGetValue(key, out value) ){	return;  }
			if( value ){	return;		}
			_seenedDict[key] = true;
			_modified = true;
		}

		public bool IsSeenIncluded()
		{
			foreach( var g in _groupDict.Values )
			{
				if( g.IsSeenIncluded(this) ){ return true; }
			}
			return false;
		}

		/// <summary>
		/// Returns the first group and list whose header prefixes pictKey, in the dictionary's
		/// enumeration order of the groups. Both outputs are null when nothing matches.
		/// </summary>
		public bool SearchMatchedPictureInfoWithPictureKey(string pictKey,
			out PictureInfoGroup pictInfoGroup, out PictureInfoList pictInfoList)
		{
			if( pictKey != null )
			{
				foreach( var pg in _groupDict.Values )
				{
					var  pl = pg.SearchMatchedPictureInfoListWithPictureKey(pictKey);
					if( pl != null )
					{
						pictInfoGroup = pg;
						pictInfoList  = pl;
						return true;
					}
				}
			}
			pictInfoGroup = null;
			pictInfoList  = null;
			return false;
		}

		/// <summary>
		/// Restores seen flags from saved JSON. Keys not present in the groups are skipped, and the
		/// pool is not marked modified.
		/// </summary>
		public void ReflectJSON(ObjectTreeAccessor acc)
		{
			if( acc == null || !acc.PushArrayForKeyIfExists(JSON_KEY_SEENED) ){	return;	}

			int  count = acc.count;
			for( int i = 0; i < count; i++ )
			{
				var  key = acc.StringAtIndex(i);
				if( key == null || !_seenedDict.ContainsKey(key) )
				{
					continue; 
				}
				_seenedDict[key] = true;
			}

			acc.Pop();
		}

		/// <summary>
		/// Writes only the keys whose flag is true, as a string array under the same key
		/// ReflectJSON reads.
		/// </summary>
		public void AddSeenedJSON(JSONBuilder bldr)
		{
			if( bldr == null ){	return;	}

			if( !bldr.PushArray(JSON_KEY_SEENED) ){	return;	}

			foreach( var pair in _seenedDict )
			{
				if( pair.Value )
				{
					bldr.AddStringValue(pair.Key);
				}
			}
			bldr.Pop();
		}

		public static PictureInfoPool Create(ObjectTreeAccessor acc)
		{
			if( acc == null     ) return null;
			if( !acc.PushArrayForKeyIfExists(JSON_KEY_GROUPS) )	{	return null;	}
			bool  success = true;
			int   count   = acc.count;
			var   keyArray  = new string[count];
			var   groupDict = new Dictionary<string,PictureInfoGroup>(count);
			int   pictCount = 0;
			for( int i = 0; i < count; i++ )
			{
				if( !acc.PushDictionaryAtIndex(i) )
				{
					success = false;
					break;
				}
				var  pictGroup = PictureInfoGroup.Create(acc);
				acc.Pop();
				if( pictGroup == null )
				{
					success = false;
					break;
				}
				var  key = pictGroup.key;
				keyArray[i] = key;
				groupDict[key] = pictGroup;
			}
			acc.Pop();
			if( !success )
			{
				return null;
			}
			// Every picture key starts unseen; a key that appears in several lists shares one
			// flag.
			var  seenedDict = new Dictionary<string,bool>(pictCount);

			foreach( var group in groupDict.Values )
			{
				foreach( PictureInfoList infoList in group )
				{
					foreach( var pic in infoList.keyEnumerable )
					{
						seenedDict[pic] = false;
					}
				}
			}

			return new PictureInfoPool(keyArray, groupDict, seenedDict);
		}

		public static PictureInfoPool Create(UnityEngine.TextAsset textAsset)
		{
			if( textAsset == null ) return null;
			string  jsonStr = textAsset.text;
			if( jsonStr == null )   return null;
			var  acc = new JSONAccessor();
			if( !acc.Init(jsonStr) )
			{
				return null;
			}
			acc.verbose = true;
		
			return Create(acc);
		}
	}
}
