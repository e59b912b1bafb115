/*
 * Shakes the stage horizontally. The manager creates a StageSwingAnimater, which offsets the stage
 * by a sine of progress scaled by the parameter width and restores the stage position when
 * finished.
 */
using UnityEngine;

namespace ADV.Stage {
/// <summary>
/// 水平に画面を振動させるためのStageSwingAnimaterの管理者
/// </summary>
public class StageSwingAnimaterManager : StageAnimaterManager {

	/// <summary>
	/// コンストラクタ
	/// </summary>
	/// <param name="id">Animater生成のキー</param>
	public StageSwingAnimaterManager(string id):base(id){}

	/// <summary>
	/// 動作部を生成する
	/// </summary>
	/// <returns>動作部</returns>
	public override Anim.Animater CreateAnimater()
	{
		return new StageSwingAnimater(id);
	}

	/// <summary>
	/// アニメーション設定のデフォルト値を生成する
	/// </summary>
	/// <returns>アニメーション設定のデフォルト値</returns>
	protected override Anim.AnimationParams _CreateDefaultAnimationParams()
	{
		return new Anim.BasicAnimationParams(0f, 0.2f, 2.0f);
	}
}

/// <summary>
/// 水平に画面を振動させる
/// </summary>
public class StageSwingAnimater : StageAnimater {

	// コンストラクタ
	public StageSwingAnimater(string id):base(id){}

	public override Category category{
		get{return Category.StagePosition;}
	}

	protected override void ReflectAnimation(float progress)
	{
		// 6.2831855 is 2π, so progress from 0 to 1 is one full swing. With width 10, progress 0.25
		// offsets x by 10.
		stage.SetStagePosition(new Vector2(Mathf.Sin(6.2831855f*progress) * animationParams.width, 0f));
	}

	public override void FinishAnimation(bool stopped)
	{
		// The position is reset before the base handling, so a stopped swing does not leave the
		// stage offset.
		stage.ResetStagePosition();
		base.FinishAnimation(stopped);
	}
}}
