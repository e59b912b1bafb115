/*
 * Base for stage-level animaters. Each animater is bound to a SceneStage during Setup, reports a
 * Category, and can use ExtractTarget to choose between the back and front effect layers. The
 * stage property stays null until Setup succeeds.
 */
using Anim = ADV.Anim;
using UnityEngine;

namespace ADV.Stage {
/// <summary>
/// Stage用表現機構の基底クラス
/// </summary>
public abstract class StageAnimater : Anim.Animater {
	public enum Category:byte{
		StagePosition,
		Effect,
		Flash,
		FontScale,
		FrontEnd,
		TextScale,
	}

	private SceneStage _stage;

	public StageAnimater(string id):base(id){}

	public abstract Category category{get;}

	/// <summary>
	/// CharacterAnimater
	/// </summary>
	public override Chr.CharacterAnimater characterAnimater{
		get{return null;}
	}

	/// <summary>
	/// StageAnimater
	/// </summary>
	public override StageAnimater stageAnimater{
		get{
			return this;
		}
	}

	/// <summary>
	/// 作動対象となるSceneStage
	/// </summary>
	public SceneStage stage{
		get{return _stage;}
	}

	/// <summary>
	/// 指定したパラメータからアニメーションの準備をする
	/// </summary>
	/// <param name="prms">パラメータ</param>
	public override bool Setup(SceneStage stage, Anim.AnimationParams prms)
	{
		if (!base.Setup(stage, prms))
			return false;
		// This check runs after base Setup so that base validation comes first, and the stage is
		// stored only when both pass.
		if (stage == null)
		{
			Debug.LogError("stageがnull");
			return false;
		}
		_stage = stage;
		return true;
	}

	public bool ExtractTarget(out Target target)
	{
		// A missing target parameter is not an error and yields none with true. A name that does
		// not match a Target member case-insensitively is logged, yields none and returns false.
		string targetStr = animationParams.ExtractParamFor("target");
		if (targetStr == null)
			target = Target.none;
		else if (!System.Enum.TryParse(targetStr, true, out target))
		{
			Debug.LogErrorFormat("StageAnimater.Target {0} は正しくない", targetStr);
			target = Target.none;
			return false;
		}
		return true;
	}

	public enum Target:int{
		none,		// 効果無し
		back,		// バックグランドエフェクトに対して適用
		front,		// フロントエフェクトに対して適用
	}
}}
