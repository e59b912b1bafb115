/*
 * Binds a name and default time to ScaleOutStageTransition with the DisappearOnly changeable
 * style. Create returns null when CheckCreatingParameter rejects them.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ADV.Stage
{
public class ScaleOutStageTransitionDef : StageTransitionDef
{
	protected ScaleOutStageTransitionDef(string name, float defaultTime)
		: base(name, defaultTime, typeof(ScaleOutStageTransition), ChangableStyle.DisappearOnly)
	{
	}

	public static ScaleOutStageTransitionDef Create(string name, float defaultTime)
	{
		if (!CheckCreatingParameter(name, defaultTime)) {
			return null;
		}
		return new ScaleOutStageTransitionDef(name, defaultTime);
	}
}
}
