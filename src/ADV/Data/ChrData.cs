/*
 * Holds one character definition read from a JSON dictionary: id, display name, three vertical
 * offsets, a preferences flag, and links to other characters. Reflect reads and checks every field
 * into locals against chrDataDict, the characters already loaded. Only when all checks pass does
 * it assign them together, so a failed call leaves the object unchanged. A character either has
 * preferences of its own (the "hasPrefs" flag), names one that does through "pref", or reaches one
 * through its "alias" chain. prefChrId reports that character's id.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using VELVEREN.Data;

namespace ADV.Data
{
	/// <summary>
	/// キャラクターのデフォルトデータ
	/// </summary>
	public class ChrData
	{
		#region シリアライズされるメンバー変数
		// JSONの形式
		private const string KEY_ID = "id";
		private const string KEY_NAME = "name";
		private const string KEY_Y_OFFSET = "yoffset";
		private const string KEY_ICON_Y_OFFSET = "iconYOffset";
		private const string KEY_UP_Y_OFFSET = "upYOffset";
		private const string KEY_FLAGS = "flags";
		private const string KEY_ALIAS = "alias";
		private const string KEY_PREF = "pref";
		
		private string _id;
		private string _name;
		private float _yoffset;
		private float _iconYOffset;
		private float _upYOffset;
		private Flags _flags;
		#endregion

		/// <summary>
		/// キャラのID
		/// </summary>
		public string id { get {return _id;} }
		/// <summary>
		/// キャラの表示名
		/// </summary>
		public string name { get {return _name;} }
		/// <summary>
		/// キャラクターのゲーム画面上でのy軸オフセット
		/// </summary>
		public float yoffset { get {return _yoffset;} }
		/// <summary>
		/// キャラクターのアイコンのゲーム画面上でのy軸オフセット
		/// </summary>
		public float iconYOffset { get {return _iconYOffset;} }
		/// <summary>
		/// キャラクターのアップ画像ゲーム画面上でのy軸オフセット
		/// </summary>
		/// <remarks>
		/// アップ画像は縦に2分割されており、上半分を表示したい時このオフセットを使う
		/// </remarks>
		public float upYOffset { get {return _upYOffset;} }
		/// <summary>
		/// Preferencesを持つキャラか否か
		/// </summary>
		public bool hasPreferences
		{
			get{return (_flags & Flags.HasPrefs) != 0;}
		}

		/// <summary>
		/// The character named by "alias"; null when there is none.
		/// </summary>
		ChrData _masterData;
		public bool hasMaster { get{return _masterData != null;} }
		/// <summary>
		/// Id of the character whose preferences apply, resolved by Reflect from "pref" or from the
		/// alias chain.
		/// </summary>
		string _prefChrId;
		public string prefChrId
		{
			get{
				// Falls back to the alias target's id when no id was resolved.
				if(_prefChrId != null)
					return _prefChrId;
				if(_masterData != null)
					return _masterData.id;
				return null;
			}
		}

		/// <summary>
		/// ObjectTreeAccessorを使ってメンバー変数をreflectする(JSONを処理するので)
		/// </summary>
		public virtual bool Reflect(ObjectTreeAccessor acc, Dictionary<string, ChrData> chrDataDict)
		{
			if(acc == null)
				return false;
			var id = acc.StringForKey(KEY_ID);
			var name = acc.StringForKey(KEY_NAME);
			var success = true;
			if(string.IsNullOrEmpty(id))
			{
				success = false;
				Debug.LogError("idが空");
			}
			if(!success)
				return false;
			// A missing name falls back to the id, so name is set after any successful Reflect.
			if(name == null)
			{
				Debug.LogWarningFormat("キャラ(id:{0})の名前が未定義なのでIDにする", id);
				name = id;
			}
			// y
			var yoffset = 0.0f;
			// Each offset stays 0 when its key is absent.
			if(acc.IsExistsObjectForKey(KEY_Y_OFFSET))
				yoffset = (float)acc.RealForKey(KEY_Y_OFFSET);
			// icon
			var iconYOffset = 0.0f;
			if(acc.IsExistsObjectForKey(KEY_ICON_Y_OFFSET))
				iconYOffset = (float)acc.RealForKey(KEY_ICON_Y_OFFSET);
			// up
			var upYOffset = 0.0f;
			if(acc.IsExistsObjectForKey(KEY_UP_Y_OFFSET))
				upYOffset = (float)acc.RealForKey(KEY_UP_Y_OFFSET);
			// pref
			string pref = null;
			if(acc.IsExistsObjectForKey(KEY_PREF))
			{
				pref = acc.StringForKey(KEY_PREF);
				ChrData chrData;
				// chrDataDict holds only characters reflected earlier, so "pref" can name only a
				// character defined before this one, and that character must carry the hasPrefs
				// flag.
				if(chrDataDict.TryGetValue(pref, out chrData))
				{
					if(!chrData.hasPreferences)
					{
						success = false;
						Debug.LogErrorFormat("キャラクタ {0} のprefで定義されたキャラクタデータ {1} は設定を持っていない", id, pref);
					}
				}
				else
				{
					success = false;
					Debug.LogErrorFormat("キャラクタ {0} のprefで定義されたキャラクタデータ {1} が存在しない", id, pref);
				}
			}
			// flags
			var flags = (Flags)0;
			if(acc.PushArrayForKeyIfExists(KEY_FLAGS))
			{
				var count = acc.count;
				for(var i = 0; i < count; i++)
				{
					var flagstr = acc.StringAtIndex(i);
					if(flagstr == null)
					{
						success = false;
						Debug.LogErrorFormat("キャラ(id:{0})のフラグは不当", _id);
					}
					else if(flagstr == "hasPrefs")
					{
						// "hasPrefs" is the only accepted flag string; any other string fails the
						// whole Reflect.
						flags |= Flags.HasPrefs;
					}
					else
					{
						Debug.LogErrorFormat("キャラ(id:{0})のフラグ{1}は無効", _id, flagstr);
						success = false;
					}
				}
				acc.Pop();
			}
			// alias
			ChrData master = null;
			if(acc.IsExistsObjectForKey(KEY_ALIAS))
			{
				var alias = acc.StringForKey(KEY_ALIAS);
				if(alias != null)
				{
					if(!chrDataDict.TryGetValue(alias, out master))
					{
						success = false;
						Debug.LogErrorFormat("キャラ(id:{0})の{1}({2})は無効", id, KEY_ALIAS, alias);
					}
					else if(pref == null)
					{
						// Walks the alias chain to the first character with preferences of its
						// own, or to one that already resolved a preferences id. Example: A has
						// hasPrefs, B aliases A, C aliases B; for C the walk starts at B, which
						// has no flag but resolved "A" earlier, so C's pref becomes "A".
						for(var chr = master; chr != null; chr = chr._masterData)
						{
							if(chr.hasPreferences)
							{
								pref = chr.id;
								break;
							}
							else
							{
								pref = chr.prefChrId;
								if(pref != null)
									break;
							}
						}
						if(pref == null)
						{
							success = false;
							Debug.LogErrorFormat("キャラ(id:{0})のエイリアスは、設定を持っているキャラクタまでだどれない", id, alias);
						}
					}
				}
			}
			if(!success)
				return false;
			// 同時に代入するのでエラーあり得ない
			_id = id;
			_name = name;
			_yoffset = yoffset;
			_iconYOffset = iconYOffset;
			_upYOffset = upYOffset;
			_flags = flags;
			_masterData = master;
			_prefChrId = pref;
			return true;
		}

		[Flags]
		private enum Flags
		{
			HasPrefs = 0x00000001,
		}
	}
}
