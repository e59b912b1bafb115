/*
 * Fades the current stage image out over the first half of progress and the next image in over the
 * second half, using the out-in phase hooks. setAlpha picks the image by id: 0 is the current
 * image and 1 is the next. The obsolete attribute has error set to true, so any use of the type
 * fails to compile.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ADV.Stage
{
[System.Obsolete("アウトイントランジションは廃止", true)]
public class FadeOutInStageTransition : OutInStageTransition
{
	private void setAlpha(int id, float alpha)
	{
		((id == 0) ? currentStageImage : nextStageImage).color = new Color(1f, 1f, 1f, alpha);
	}

	public override void StartTransition(ScreenStageController stageCtrl)
	{
		base.StartTransition(stageCtrl);
		currentStageImage.material = null;
		setAlpha(1, 0f);
		
	}

	protected override void ReflectBeforeTransition(float progress)
	{
		base.ReflectBeforeTransition(progress);
		setAlpha(0, 1f - progress);
		
	}

	protected override void StartAfterTransition()
	{
		base.StartAfterTransition();
		setAlpha(0, 0f);
	}

	protected override void ReflectAfterTransition(float progress)
	{
		base.ReflectAfterTransition(progress);
		setAlpha(1, progress);
	}

	public override void FinishTransition()
	{
		base.FinishTransition();
		setAlpha(1, 1f);
	}
}
}
