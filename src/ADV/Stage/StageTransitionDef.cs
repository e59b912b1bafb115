/*
 * Describes one kind of stage transition by name, default time, the StageTransition subclass to
 * create and the directions it allows. Subclasses such as ScaleInStageTransitionDef fill these in
 * through the protected constructor after validating them with CheckCreatingParameter.
 */
using System;

using Debug = UnityEngine.Debug;

namespace ADV.Stage
{
/// <summary>
/// ステージ遷移定義クラス
/// </summary>
public class StageTransitionDef
{

public enum ChangableStyle {
	AppearOnly, DisappearOnly, Same,
}

string _name;
float _defaultTime;
Type _transitionClassType;
ChangableStyle _changableStyle;

protected StageTransitionDef(string name, float defaultTime, Type transitionClassType, ChangableStyle changableStyle)
{
	_name = name;
	_defaultTime = defaultTime;
	_transitionClassType = transitionClassType;
	_changableStyle = changableStyle;
}

public string name {
	get { return _name; }
}

public Type transitionClassType {
	get { return _transitionClassType; }
}

public virtual ChangableStyle changableStyle {
	get { return _changableStyle; }
}

public float defaultTime {
	get { return _defaultTime; }
}

public static bool CheckCreatingParameter(string name, float defaultTime)
{
	if(string.IsNullOrEmpty(name)) {
		Debug.LogError("nameが空");
		return false;
	}
	// NaN needs its own test because NaN <= 0 is false; positive infinity also passes the first
	// test and is caught by IsInfinity.
	if(defaultTime <= 0 || float.IsNaN(defaultTime) || float.IsInfinity(defaultTime)) {
		Debug.LogError("defaultTimeが不当");
		return false;
	}
	return true;
}
} // StageTransitionDef

} // namespace ADV
