/*
 * Loads the adventure's start-up data from a JSON text asset: character data, stand positions, BGM
 * information, and the defaults and inheritances of the character and stage animation managers.
 * All sections are parsed first. The fields are assigned together only when every section
 * succeeded, so a failed Init leaves earlier values in place.
 */
using UnityEngine;
using VELVEREN.Data;
using ADV.Anim;

namespace ADV.Data
{
	public class InitData
	{
		private ChrDataList       _chrDataList;
		private StandPositionData _standPosData;
		private BGMInfoList       _bgmInfoList;

		public ChrDataList       chrDataList      {get{return _chrDataList;}}
		public StandPositionData standPositionData{get{return _standPosData;}}
		public BGMInfoList       bgmInfoList      {get{return _bgmInfoList;}}

		//---------------------------------------------------------------
		protected virtual ChrData CreateChrData(){return new ChrData();}
		//---------------------------------------------------------------

		public bool Init(TextAsset initJson, AnimationManager chrAnimMngr, AnimationManager stgAnimMngr)
		{
			if( initJson == null )
			{
				return false;
			}
			var  acc = new JSONAccessor();
			if( !acc.Init(initJson.text) )
			{
				return false;
			}

			return Init(acc, chrAnimMngr, stgAnimMngr);
		}

		/// <summary>
		/// Every section is attempted even after one fails, and each push is matched by a Pop. A
		/// section whose key is absent stays null without counting as a failure; a section that is
		/// present but fails to parse does count.
		/// </summary>
		protected virtual bool Init(ObjectTreeAccessor acc, AnimationManager chrAnimMngr, AnimationManager stgAnimMngr)
		{
			ChrDataList        chrDataList = null;
			StandPositionData  stdPosData  = null;
			bool               success     = true;

			//---

			if( acc.PushDictionaryForKeyIfExists("chrDatas") )
			{
				chrDataList = ChrDataList.Create(acc, CreateChrData);
				if( chrDataList == null ){ success = false; }
				acc.Pop();
			}

			if( acc.PushDictionaryForKeyIfExists("standPositions") )
			{
				stdPosData = StandPositionData.Create(acc);
				if( stdPosData == null ){ success = false; }
				acc.Pop();
			}
			if( !SetupAnimationManager(acc,
					chrAnimMngr, "characterAnimaterDefaults", "inheritanceCharacterAnimater") )
			{
				success = false;
			}
			if( !SetupAnimationManager(acc,
					stgAnimMngr, "stageAnimaterDefaults", "inheritanceStageAnimater") )
			{
				success = false;
			}

			//------

			BGMInfoList        bgmInfoList = BGMInfoList.Create(acc);
			if( bgmInfoList == null ){ success = false; }

			if( !success )
			{
				return false;
			}
			_chrDataList       = chrDataList;
			_standPosData      = stdPosData;
			_bgmInfoList       = bgmInfoList;

			return true;
		}

		/// <summary>
		/// A null manager or a missing key counts as success. Only a failed SetDefaults or
		/// CreateInheritances makes this return false.
		/// </summary>
		private static bool SetupAnimationManager(ObjectTreeAccessor acc,
				AnimationManager animMngr, string defaultsKey, string inheritanceKey)
		{
			if( animMngr == null ){	return true; 	}
			bool  success = true;
			if( defaultsKey != null && acc.PushDictionaryForKeyIfExists(defaultsKey) )
			{
				if( !animMngr.SetDefaults(acc) ){	success = false; }
				acc.Pop();
			}
			if( inheritanceKey != null && acc.PushArrayForKeyIfExists(inheritanceKey) )
			{
				if( !animMngr.CreateInheritances(acc) ){	success = false; }
				acc.Pop();
			}

			return success;
		}
	}
}
