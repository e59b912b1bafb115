/*
 * Shakes the stage vertically. The manager creates a StageVSwingAnimater, which offsets the stage
 * by a sine of progress scaled by the parameter width and restores the stage position when
 * finished.
 */
using UnityEngine;

namespace ADV.Stage {
/// <summary>
/// 垂直に画面を振動させるためのStageVSwingAnimaterの管理者
/// </summary>
public class StageVSwingAnimaterManager : StageAnimaterManager {

	/// <summary>
	/// コンストラクタ
	/// </summary>
	/// <param name="id">Animater生成のキー</param>
	public StageVSwingAnimaterManager(string id):base(id){}

	/// <summary>
	/// 動作部を生成する
	/// </summary>
	/// <returns>動作部</returns>
	public override Anim.Animater CreateAnimater()
	{
		return new StageVSwingAnimater(id);
	}

	/// <summary>
	/// アニメーション設定のデフォルト値を生成する
	/// </summary>
	/// <returns>アニメーション設定のデフォルト値</returns>
	protected override Anim.AnimationParams _CreateDefaultAnimationParams()
	{
		return new Anim.BasicAnimationParams(0.5f, 0.4f, 4f);
	}
}

/// <summary>
/// 垂直に画面を振動させる
/// </summary>
public class StageVSwingAnimater : StageAnimater {

	// コンストラクタ
	public StageVSwingAnimater(string id):base(id){}

	public override Category category{
		get{return Category.StagePosition;}
	}

	protected override void ReflectAnimation(float progress)
	{
		// 6.2831855 is 2π, so progress from 0 to 1 is one full swing. With width 0.5, progress
		// 0.75 offsets y by −0.5.
		stage.SetStagePosition(new Vector2(0f, Mathf.Sin(6.2831855f*progress) * animationParams.width));
	}

	public override void FinishAnimation(bool stopped)
	{
		// The position is reset before the base handling, so a stopped swing does not leave the
		// stage offset.
		stage.ResetStagePosition();
		base.FinishAnimation(stopped);
	}
}}
