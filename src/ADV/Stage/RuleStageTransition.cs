/*
 * Drives a rule-texture wipe on one stage image through the material of its
 * RuleStageTransitionDef. A disappearing transition uses the current image with negated progress;
 * otherwise it uses the next image. Each update also writes an alpha range that narrows near the
 * start.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ADV.Stage
{
public class RuleStageTransition : StageTransition
{
	RuleStageTransitionDef _def;
	bool _reverse;

	public RuleStageTransition()
	{
	}

	protected override void Init(StageTransitionDef def, bool disappear)
	{
		base.Init(def, disappear);
		_def = (RuleStageTransitionDef)def;
	}

	void SetProgress(float progress)
	{
		var alphaRange = _def.alphaRange;

		// With alphaRange 0.2, progress 0.05 writes a range of 0.05, and progress 0 or below
		// writes 0.01, whose reciprocal is 100.
		if (progress < alphaRange) {
			// 逆回転対策
			if (progress <= 0f) {
				alphaRange = 0.01f;
			} else if (progress < alphaRange) {
				alphaRange = progress;
			}
		}

		if (_reverse) {
			progress = -progress;
		}

		_def.SetProgress(progress);
		_def.SetAlphaRange(alphaRange);
	}

	public override void StartTransition(ScreenStageController stageCtrl)
	{
		base.StartTransition(stageCtrl);
		_def = (RuleStageTransitionDef)transitionDef;
		RawImage ctrlImage;
		if (isDisappear) {
			ctrlImage = currentStageImage;
			_reverse = true;
		} else {
			ctrlImage = nextStageImage;
			_reverse = false;
		}
		ctrlImage.material = _def.material;
		_def.SetRuleTexture(true);
	}

	public override void ReflectTransition(float progress)
	{
		SetProgress(progress);
	}

	public override void FinishTransition()
	{
		_def.SetRuleTexture(false);
		SetProgress(0);
	}
}
}
