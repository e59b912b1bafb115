/*
 * Splits one transition progress value into two phases for subclasses. Below 0.5 the value is
 * doubled and sent to the before phase. The first call at or above 0.5 fires StartAfterTransition
 * once, and _inAfter keeps later calls in the after phase.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ADV.Stage
{
/// <summary>
/// 画像生成途中で、黒などに一度落とす遷移
/// </summary>
[System.Obsolete("アウトイントランジションは廃止", true)]
public abstract class OutInStageTransition : StageTransition
{
	private bool _inAfter;

	public override void StartTransition(ScreenStageController stageCtrl)
	{
		base.StartTransition(stageCtrl);
		_inAfter = false;
	}

	public override void ReflectTransition(float progress)
	{
		base.ReflectTransition(progress);

		if (_inAfter) {
			ReflectAfterTransition((progress - 0.5f) * 2f);
		} else {
			if (progress < 0.5f) {
				ReflectBeforeTransition(progress * 2f);
			} else {
				_inAfter = true;
				StartAfterTransition();
				// Progress 0.75 maps to 0.5 in the after phase, and 0.5 maps to 0.
				ReflectAfterTransition((progress - 0.5f) * 2f);
			}
		}
	}

	protected virtual void ReflectBeforeTransition(float progress)
	{}
	protected virtual void StartAfterTransition()
	{}
	protected virtual void ReflectAfterTransition(float progress)
	{}
}
}
