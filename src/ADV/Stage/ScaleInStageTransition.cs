/*
 * Grows the next stage image from scale 0 to full size, in step with progress. Before that it
 * clears the current image's material and sets the next image's color to white.
 * alwaysControlNextStage is overridden to return true.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ADV.Stage
{
public class ScaleInStageTransition : StageTransition
{
	public override bool alwaysControlNextStage {
		get { return true; }
	}

	void SetScale(float scale)
	{
		nextStageImage.transform.localScale = new Vector3(scale, scale, 1f);
	}

	public override void StartTransition(ScreenStageController stageCtrl)
	{
		base.StartTransition(stageCtrl);
		currentStageImage.material = null;
		nextStageImage.color = Color.white;
		SetScale(0f);
	}

	public override void ReflectTransition(float progress)
	{
		base.ReflectTransition(progress);
		SetScale(progress);
	}

	public override void FinishTransition()
	{
		base.FinishTransition();
		SetScale(1f);
	}
}
}
