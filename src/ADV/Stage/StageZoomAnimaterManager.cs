using Anim = ADV.Anim;

namespace ADV.Stage {

/// <summary>
/// ステージをズームさせるためのStageZoomAnimaterの管理者
/// </summary>
public class StageZoomAnimaterManager : StageAnimaterManager {

	/// <summary>
	/// コンストラクタ
	/// </summary>
	/// <param name="id">Animater生成のキー</param>
	public StageZoomAnimaterManager(string id):base(id){}

	/// <summary>
	/// 動作部を生成する
	/// </summary>
	/// <returns>動作部</returns>
	public override Anim.Animater CreateAnimater()
	{
		return new StageZoomAnimater(id);
	}

	/// <summary>
	/// アニメーション設定のデフォルト値を生成する
	/// </summary>
	/// <returns>アニメーション設定のデフォルト値</returns>
	protected override Anim.AnimationParams _CreateDefaultAnimationParams()
	{
		return new Anim.TimeAnimationParams(1.0f);
	}

	/// <summary>
	/// アニメーションパラメタを解釈して設定を生成する
	/// </summary>
	/// <param name="prmText">アニメーションパラメタ文字列</param>
	/// <returns>アニメーション設定</returns>
	public override Anim.AnimationParams CreateAnimationParams(string prmText)
	{
		Anim.AnimationParams prm = CreateTimeAnimationParams(prmText);
		if (prm == null)
			return null;
		Anim.ZoomAnimaterTool.ExtendParams exp;//拡張情報
		// The zoom-specific parameters are parsed here only to validate them; if they fail to
		// parse, the whole setting is rejected with null.
		if (!Anim.ZoomAnimaterTool.GetExtendParams(prm, out exp))
			return null;
		return prm;
	}
}}
