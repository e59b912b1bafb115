/*
 * Base of the stage change transitions. Create checks that the definition allows the requested
 * direction, instantiates the definition's transition type and calls Init. StartTransition then
 * stores the screen controller that the image properties read, ReflectTransition takes progress
 * from 0 to 1, and FinishTransition re-enables both stage images and clears their materials.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

namespace ADV.Stage
{
/// <summary>
/// ステージ変更のトランジションの抽象基底クラス
/// </summary>
public abstract class StageTransition
{

StageTransitionDef _def;
bool _disappear;
ScreenStageController _stageCtrl;

protected StageTransition()
{
}

// このメソッドは、必ず呼ばれる
protected virtual void Init(StageTransitionDef def, bool disappear)
{
	_def = def;
	_disappear = disappear;
}

public StageTransitionDef transitionDef {
	get { return _def; }
}

public bool isDisappear {
	get { return _disappear; }
}

public ScreenStageController stageController {
	get { return _stageCtrl; }
}

public RawImage currentStageImage {
	// Reads the stored controller, so StartTransition must have run first.
	get { return GetImage(_stageCtrl.currentStageController); }
}

public RawImage nextStageImage {
	get { return GetImage(_stageCtrl.nextStageController); }
}

RawImage GetImage(StageController stageCtrl)
{
	if(stageCtrl == null) return null;
	return stageCtrl.image;
}

/*!
 * 何故か、遷移完了時に次のステージは、次のステージになってない
 * 次ステージは、かならず、遷移完了後に、次のステージになる模様
 */
public virtual bool alwaysControlNextStage {
	get { return false; }
}

public virtual void StartTransition(ScreenStageController stageCtrl)
{
	_stageCtrl = stageCtrl;
}

// 0-1
public virtual void ReflectTransition(float progress)
{
}

public virtual void FinishTransition()
{
	FinishImage(currentStageImage);
	FinishImage(nextStageImage);
}

void FinishImage(RawImage image)
{
	if(image == null) return;
	image.enabled = true;
	image.material = null;
}

public static StageTransition Create(StageTransitionDef def, bool isDisappear)
{
	if(def == null) {
		Debug.LogError("defがnull");
		return null;
	}
	// Same needs no check, so it passes both directions.
	switch(def.changableStyle) {
	case StageTransitionDef.ChangableStyle.AppearOnly:
		if(isDisappear) {
			Debug.LogErrorFormat("ステージトランジション {0} は、出現のみしかできないのに消滅させようとした", def.name);
			return null;
		}
		break;
	case StageTransitionDef.ChangableStyle.DisappearOnly:
		if(!isDisappear) {
			Debug.LogErrorFormat("ステージトランジション {0} は、消滅のみしかできないのに出現させようとした", def.name);
			return null;
		}
		break;
	}
	// Activator.CreateInstance needs a public parameterless constructor on the definition's type,
	// and that type must derive from StageTransition for the cast to succeed.
	var trans = (StageTransition)Activator.CreateInstance(def.transitionClassType);
	trans.Init(def, isDisappear);
	return trans;
}

} // class StageTransition

} // namespace ADV
