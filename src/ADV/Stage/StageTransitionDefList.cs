/*
 * Keeps stage transition definitions under unique names. The constructor registers fade_cross,
 * scale_in and scale_out, each with a 1-second default time. A lookup by an unknown name logs an
 * error and returns null.
 */
using System.Collections.Generic;

using VELVEREN.System.Collections.Generic;
using Debug = UnityEngine.Debug;

namespace ADV.Stage
{
/// <summary>
/// ステージ遷移定義リスト
/// </summary>
public class StageTransitionDefList
{

Dictionary<string, StageTransitionDef> _defDict;

public StageTransitionDefList()
{
	_defDict = new Dictionary<string, StageTransitionDef>(3);
	RegisterTransitionDef(CrossFadeStageTransitionDef.Create("fade_cross", 1.0f));
	RegisterTransitionDef(ScaleInStageTransitionDef.Create("scale_in", 1.0f));
	RegisterTransitionDef(ScaleOutStageTransitionDef.Create("scale_out", 1.0f));
}

public bool RegisterTransitionDef(StageTransitionDef def)
{
	// A creator that fails validation returns null, which arrives here and is only logged.
	if(def == null) {
		Debug.LogError("defがnull");
		return false;
	}
	string name = def.name;
	// The first definition registered under a name is kept.
	if(_defDict.ContainsKey(name)) {
		Debug.LogErrorFormat("トランジション名 {0} が重複", name);
		return false;
	}
	_defDict[name] = def;
	return true;
}

public bool IsExists(string name)
{
	return _defDict.IsExistsWithKey(name);
}

public StageTransitionDef StageTransitionDefWithName(string name)
{
	StageTransitionDef def;
	if(!_defDict.TryGetValue(name, out def)) {
		Debug.LogErrorFormat("トランジション {0} は存在しない", name);
	}
	return def;
}

} // StageTransitionDefList

} // namespace ADV
