using UnityEngine;

namespace ADV.Stage {
/// <summary>
/// 画面をフラッシュさせるためのStageFlashAnimaterの管理者
/// </summary>
public class StageFlashAnimaterManager : StageAnimaterManager {

	/// <summary>
	/// コンストラクタ
	/// </summary>
	/// <param name="id">Animater生成のキー</param>
	public StageFlashAnimaterManager(string id):base(id){}

	/// <summary>
	/// 動作部を生成する
	/// </summary>
	/// <returns>動作部</returns>
	public override Anim.Animater CreateAnimater()
	{
		return new StageFlashAnimater(id);
	}

	/// <summary>
	/// アニメーション設定のデフォルト値を生成する
	/// </summary>
	/// <returns>アニメーション設定のデフォルト値</returns>
	protected override Anim.AnimationParams _CreateDefaultAnimationParams()
	{
		return new Anim.BasicAnimationParams(1.0f, 0.2f, 1.0f);
	}

	/// <summary>
	/// 動作に必要な情報で、リソースが利用する情報を生成する
	/// </summary>
	/// <remarks>
	/// リソースから取り出しにくい情報の取り出しに利用する。
	/// 取得に失敗した場合は、null を返す。
	/// </remarks>
	/// <returns>動作に必要な情報で、リソースが利用する情報</returns>
	public override string CreateResourceKey(Anim.AnimationParams prms)
	{
		// The image key is passed as the resource key so the texture can be prepared ahead of
		// time.
		return prms.ExtractParamFor("image");
	}
}}
