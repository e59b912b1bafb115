/*
 * Walks every command of a script once, in order, and asks the resource supply to prepare the
 * asset holders the script will use: backgrounds, event backgrounds, BGM, sound effects,
 * animations, character patterns and text icons. With create true the holders are made or fetched
 * through the GetCreate calls; with false, only keys that have no holder yet are passed to the
 * asset bundle lookup. Character patterns depend on an earlier Chr command that bound the target
 * label to a character key.
 */
namespace ADV.Script {
	/// <summary>
	/// CSVリソースルラベルの解析
	/// </summary>
	public static class CSVScriptResourceRequester {
		private static void PrepareResourceHolderWithKey( ADV.Resource.ResourceSupply rsrcSply, string rsrcKey, ADV.Resource.ResourceType rsrcType, bool create ) {
			if( create ) {
				rsrcSply.GetCreateResourceHolderWithKey( rsrcKey, rsrcType );
			} else if( rsrcSply.ResourceHolderWithKey( rsrcKey ) == null ) {
				rsrcSply.AssetBundleHolderWithResourceKey( rsrcKey, rsrcType );
			}
		}
		
		/// <summary>
		/// Same rule as above, but a character holder is built from the character key and pattern
		/// key as well as the resource key.
		/// </summary>
		private static void PrepareChrResourceHolderWithKey( ADV.Resource.ResourceSupply rsrcSply, string chrKey, string patKey, string rsrcKey, bool create ) {
			if( create ) {
				rsrcSply.GetCreateChrResourceHolder( chrKey, patKey, rsrcKey );
			} else if( rsrcSply.ResourceHolderWithKey( rsrcKey ) == null ) {
				rsrcSply.AssetBundleHolderWithResourceKey( rsrcKey, ADV.Resource.ResourceType.Character );
			}
		}
		
		/// <summary>
		/// スクリプトが使うアセットバンドルの取得を要求
		/// </summary>
		/// <param name="rsrcSply">リソースサプライ</param>
		/// <param name="script">スクリプト</param>
		/// <param name="create">アセットバンドルを生成するか</param>
		public static void RequestResource( ADV.Resource.ResourceSupply rsrcSply, CSVScript script, bool create ) {
			ADV.Resource.ResourceType cmdRsrcType;
			string rsrcKey;

			System.Collections.Generic.Dictionary<string,string> chrDict = null;

			Settings settings = Settings.settings;

			System.Collections.Generic.Dictionary<string,bool> iconDict = null;

			foreach( CSVScriptCommand cmd in script ) {
				// Each command starts with no type and its own resource label; cases that set a
				// type leave the request to the shared call at the end.
				cmdRsrcType = ADV.Resource.ResourceType.Nil;
				rsrcKey = cmd.resourceLabel;
				switch( cmd.commandID ) {
					case CSVScript.CommandID.StageAnim:
					case CSVScript.CommandID.ChrAnim: {
						ADV.Anim.AnimationParams aniParams = cmd.animationParams;
						if( aniParams == null ) { break; }

						string rsrcFullKey = cmd.animaterManager.CreateResourceKey( aniParams );
						if( rsrcFullKey == null ) { break; }
						
						// The type follows the command: character or stage animation.
						PrepareResourceHolderWithKey( rsrcSply, rsrcFullKey, ( cmd.commandID == CSVScript.CommandID.ChrAnim )? ADV.Resource.ResourceType.ChrAnimation: ADV.Resource.ResourceType.StageAnimation, create );
						}
						break;
						
					case CSVScript.CommandID.BG: {
						ADV.Resource.BGResourceInfo rsrcInfo = cmd.bgCommand.bgResourceInfo;
						// Only image backgrounds request a resource.
						if( rsrcInfo.bgType != ADV.Resource.BGResourceInfo.BGType.Image ) { break; }
						
						cmdRsrcType = ADV.Resource.ResourceType.Background;
						rsrcKey = rsrcInfo.resourceLabel;
						}
						break;
						
					case CSVScript.CommandID.BGM:
						cmdRsrcType = ADV.Resource.ResourceType.BGM;
						break;
						
					case CSVScript.CommandID.Chr:
						if( chrDict == null ) {
							chrDict = new System.Collections.Generic.Dictionary<string, string>( 4 );
						}
						// A later Chr for the same label replaces the binding used by following
						// ChrPat commands.
						chrDict[ cmd.targetLabel ] = cmd.resourceLabel;
						break;
						
					case CSVScript.CommandID.ChrPat: {
						if( cmd.isDataNull ) { break; }

						string chrKey;
						// A ChrPat whose label had no earlier Chr logs an error and requests
						// nothing.
						if( ( chrDict == null ) || !chrDict.TryGetValue( cmd.targetLabel, out chrKey ) ) {
							UnityEngine.Debug.LogErrorFormat( "chrでターゲットラベル{0}に対応したキャラを設定していない", cmd.targetLabel );
							break;
						}

						PrepareChrResourceHolderWithKey( rsrcSply, chrKey, cmd.dataLabel, cmd.resourceLabel, create );
						}
						break;

					case CSVScript.CommandID.EventBG:
						cmdRsrcType = ADV.Resource.ResourceType.EventBG;
						rsrcKey = cmd.bgCommand.bgResourceInfo.resourceLabel;
						break;
						
					case CSVScript.CommandID.SE: {
						Script.SEStyle seStyle = cmd.seCommand.style;
						// Stop and any later style request nothing; Once and Loop load the sound.
						if( seStyle >= Script.SEStyle.Stop ) { break; }

						cmdRsrcType = ADV.Resource.ResourceType.SE;
						rsrcKey = cmd.resourceLabel;
						}
						break;
						
					case CSVScript.CommandID.Mono:
					case CSVScript.CommandID.Text:
					case CSVScript.CommandID.Talk: {
						rsrcKey = cmd.textBaseCommand.iconLabel;
						// Each icon label is handled once per call, and it is recorded even when
						// no character key comes out of it, so it is not tried again.
						if( ( rsrcKey != null ) && ( ( iconDict == null ) || !iconDict.ContainsKey( rsrcKey ) ) ) {
							string patKey;
							string chrKey = settings.CreateChrPatKeyFromResourceKey( rsrcKey, out patKey );
							if( chrKey != null ) {
								PrepareChrResourceHolderWithKey( rsrcSply, chrKey, patKey, rsrcKey, create );
							}
							
							if( iconDict == null ) {
								iconDict = new System.Collections.Generic.Dictionary<string,bool>();
							}
							iconDict[ rsrcKey ] = true;
						}
						}
						break;
				}
				
				// Shared request for every case that set a type and still has a key.
				if( ( cmdRsrcType != ADV.Resource.ResourceType.Nil ) && ( rsrcKey != null ) ) {
					PrepareResourceHolderWithKey( rsrcSply, rsrcKey, cmdRsrcType, create );
				}
			}
		}
	}
}
