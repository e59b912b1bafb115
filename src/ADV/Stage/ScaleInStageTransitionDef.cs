/*
 * Defines the scale_in stage transition: Create rejects an empty name or a non-positive or
 * non-finite time by returning null, and otherwise binds the name to ScaleInStageTransition for
 * appearing only.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ADV.Stage
{
/// <summary>
/// ステージ変更エフェクトのトランジション定義クラス
/// ScaleInStageTransitionクラスのみに対応
/// </summary>
public class ScaleInStageTransitionDef : StageTransitionDef
{

protected ScaleInStageTransitionDef(string name, float defaultTime) : base(name,
		defaultTime, typeof(ScaleInStageTransition), ChangableStyle.AppearOnly)
{
}

public static ScaleInStageTransitionDef Create(string name, float defaultTime)
{
	if(!CheckCreatingParameter(name, defaultTime)) return null;
	return new ScaleInStageTransitionDef(name, defaultTime);
}

} // class ScaleInStageTransitionDef

} // namespace ADV
