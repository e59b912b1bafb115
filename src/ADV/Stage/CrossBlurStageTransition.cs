/*
 * Declares a stage transition type that adds nothing to StageTransition.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ADV.Stage
{
public class CrossBlurStageTransition : StageTransition
{
}
}
