/*
 * Base for managers of stage animaters, plus a static factory that maps the built-in id constants
 * to concrete manager types. The new manager is registered under registingId, which falls back to
 * builtinId when null, so one built-in kind can be registered under several names.
 */
using Anim = ADV.Anim;
using UnityEngine;

namespace ADV.Stage {
/// <summary>
/// Stage用表現機構の管理者基底
/// </summary>
public abstract class StageAnimaterManager : Anim.AnimaterManager {
	/// <summary>
	/// These strings are the keys accepted by CreateBuiltinStageAnimaterManager, and each switch
	/// case below matches one of them.
	/// </summary>
	public const string ID_CINEMA_SCOPE = "cinemaScope";
	public const string ID_COVER = "cover";
	public const string ID_FONT_SCALE = "fontScale";
	public const string ID_FLASH = "flash";
	public const string ID_TEXT_WINDOW_VSWING = "textWindowVSwing";
	public const string ID_VSWING = "vswing";
	public const string ID_SWING = "swing";
	public const string ID_ZOOM = "zoom";

	/// <summary>
	/// コンストラクタ
	/// </summary>
	/// <param name="id">表現機構を生成するキー</param>
	protected StageAnimaterManager(string id):base(id){}

	/// <summary>
	/// StageAnimaterManager
	/// </summary>
	public override StageAnimaterManager stageAnimaterManager{
		get{return this;}
	}

	/// <summary>
	/// ビルトインAnimaterManagerを生成する
	/// </summary>
	/// <param name="builtinId">生成するAnimaterManagerの生成キー</param>
	/// <param name="registingId">生成したAnimaterManagerを登録するキー(nullだとbuiltinId)</param>
	/// <param name="manager">生成に成功したらビルトインAnimaterManagerを、見つからなければnullを代入。</param>
	/// <returns>生成に成功時は true を、失敗時は false を返す</returns>
	public static bool CreateBuiltinStageAnimaterManager(string builtinId, string registingId, out Anim.AnimaterManager manager)
	{
		manager = null;
		// A null builtinId logs an error and leaves manager null, so the method returns false.
		if (builtinId == null)
			Debug.LogError("builtinIdがnull");
		else{
			if (registingId == null)
				registingId = builtinId;
			// Each match constructs a new manager. For example, "zoom" with a null registingId
			// creates a StageZoomAnimaterManager whose id is "zoom".
			switch(builtinId){
			case ID_CINEMA_SCOPE: manager = new StageCinemaScopeAnimaterManager(registingId); break;
			case ID_COVER: manager = new StageCoverAnimaterManager(registingId); break;
			case ID_FLASH: manager = new StageFlashAnimaterManager(registingId); break;
			case ID_FONT_SCALE: manager = new FontScaleAnimaterManager(registingId); break;
			case ID_TEXT_WINDOW_VSWING: manager = new TextWindowVSwingAnimaterManager(registingId); break;
			case ID_VSWING: manager = new StageVSwingAnimaterManager(registingId); break;
			case ID_SWING: manager = new StageSwingAnimaterManager(registingId); break;
			case ID_ZOOM: manager = new StageZoomAnimaterManager(registingId); break;
			default:
				return true;
			}
		}
		return manager != null;
	}
}}
