/*
 * Runs a two-phase rule wipe on the shared material of a RuleStageTransitionDef. First the current
 * image carries the material while progress falls from 0 to -1. Then the current image is hidden
 * and the next image takes the material while progress rises from 0 to 1. At the finish the
 * texture is unbound and progress is reset to 0.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ADV.Stage
{
[System.Obsolete("アウトイントランジションは廃止", true)]
public class OutInRuleStageTransition : OutInStageTransition
{
	RuleStageTransitionDef _def;

	protected OutInRuleStageTransition()
	{
	}

	protected override void Init(StageTransitionDef def, bool disappear)
	{
		base.Init(def, disappear);
		// The cast requires the definition to be a RuleStageTransitionDef, or it throws
		// InvalidCastException.
		_def = (RuleStageTransitionDef)def;
	}

	public override void StartTransition(ScreenStageController stageCtrl)
	{
		base.StartTransition(stageCtrl);

		_def.SetRuleTexture(true);

		currentStageImage.material = _def.material;
		nextStageImage.enabled = false;
	}

	protected override void ReflectBeforeTransition(float progress)
	{
		_def.SetProgress(-progress);
	}

	protected override void StartAfterTransition()
	{
		currentStageImage.enabled = false;
		var img = nextStageImage;
		img.material = _def.material;
		img.enabled = true;
	}

	protected override void ReflectAfterTransition(float progress)
	{
		_def.SetProgress(progress);
	}

	public override void FinishTransition()
	{
		base.FinishTransition();
		_def.SetRuleTexture(false);
		_def.SetProgress(0f);
	}
}
}
