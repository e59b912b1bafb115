/*
 * Cross-fades stages by driving the alpha of one stage image from the progress callbacks: it
 * starts at progress 0 and ends at 1.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ADV.Stage
{
public class CrossFadeStageTransition : StageTransition
{
	RawImage _controlImage;
	bool _alphaReverse;

	private void SetAlpha(float alpha)
	{
		// Reversal makes a disappearing current image fade out, so progress 0.25 gives alpha 0.75.
		if (_alphaReverse) {
			alpha = 1f - alpha;
		}
		_controlImage.color = new Color(1f, 1f, 1f, alpha);
	}

	public override void StartTransition(ScreenStageController stageCtrl)
	{
		base.StartTransition(stageCtrl);

		if (isDisappear) {
			_controlImage = currentStageImage;
			_alphaReverse = true;
		} else {
			_controlImage = nextStageImage;
			_alphaReverse = false;
		}
		_controlImage.material = null;
		SetAlpha(0f);
	}

	public override void ReflectTransition(float progress)
	{
		base.ReflectTransition(progress);
		SetAlpha(progress);
	}

	public override void FinishTransition()
	{
		base.FinishTransition();
		SetAlpha(1f);
	}
}
}
