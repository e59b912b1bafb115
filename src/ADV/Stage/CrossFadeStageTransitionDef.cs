/*
 * Binds a name and default time to CrossFadeStageTransition with the Same changeable style. Create
 * returns null when CheckCreatingParameter rejects them.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ADV.Stage
{
public class CrossFadeStageTransitionDef : StageTransitionDef
{
	protected CrossFadeStageTransitionDef(string name, float defaultTime) : base(name, defaultTime, typeof(CrossFadeStageTransition), ChangableStyle.Same)
	{
	}

	public static CrossFadeStageTransitionDef Create(string name, float defaultTime)
	{
		if (!CheckCreatingParameter(name, defaultTime)) {
			return null;
		}
		return new CrossFadeStageTransitionDef(name, defaultTime);
	}
}
}
