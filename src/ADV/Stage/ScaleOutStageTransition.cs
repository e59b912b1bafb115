/*
 * Shrinks the current stage image from full size to zero. It scales by BuiltinCurve.EaseIn of the
 * remaining progress (1 minus progress) and forces scale 0 at the finish.
 */
using UnityEngine;
using UnityEngine.UI;
using VELVEREN.Anim;

namespace ADV.Stage
{
public class ScaleOutStageTransition : StageTransition
{
	void SetScale(float scale)
	{
		Debug.Log(scale);
		currentStageImage.transform.localScale = new Vector3(scale, scale, 1f);
	}

	public override void StartTransition(ScreenStageController stageCtrl)
	{
		base.StartTransition(stageCtrl);
		currentStageImage.material = null;
		SetScale(1f);
	}

	public override void ReflectTransition(float progress)
	{
		base.ReflectTransition(progress);
		SetScale(BuiltinCurve.EaseIn(1f - progress));
	}

	public override void FinishTransition()
	{
		base.FinishTransition();
		SetScale(0f);
	}
}
}
