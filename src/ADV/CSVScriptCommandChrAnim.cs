/*
 * Builds the chr_anim script command: Create takes a character label from column 2 and looks up an
 * animator manager by the animation label in column 3, through the build info's character
 * animation manager. It then picks animation parameters from the optional column 4. The command
 * never carries an index label, matching the IndexLabelProhibided flag, and exposes the label,
 * manager and parameters through the base overrides.
 */
using UnityEngine;
using ADV.Anim;

namespace ADV
{
namespace Script
{
/// <summary>
/// キャラアニメーションのコマンド
/// </summary>
public class CSVScriptCommandChrAnim : CSVScriptCommand
{

string _targetLabel;
AnimaterManager _anmtMang;
AnimationParams _animPrms;

private CSVScriptCommandChrAnim(string targetLabel, AnimaterManager anmtMang, AnimationParams animPrms, int rowIndex)
		: base(COMMAND_INFO, null, rowIndex)
{
	_targetLabel = targetLabel;
	_anmtMang = anmtMang;
	_animPrms = animPrms;
}

/// <summary>
/// ラベル
/// </summary>
public override string targetLabel {
	get { return _targetLabel; }
}

/// <summary>
/// アニメーションラベル
/// </summary>
public override Anim.AnimaterManager animaterManager {
	get { return _anmtMang; }
}

/// <summary>
/// アニメーションパラメタ
/// </summary>
public override Anim.AnimationParams animationParams {
	get { return _animPrms; }
}

/// <summary>
/// 作成
/// </summary>
/// <param name="buildInfo">ビルド情報</param>
/// <returns>キャラコマンド</returns>
public static CSVScriptCommandChrAnim Create(CSVScript.BuildInfo buildInfo)
{
	bool result = true;
	string targetLabel;
	if(!GetTextParam(buildInfo, 2, 0, out targetLabel)) {
		result = false;
	}
	string animLabel;
	AnimaterManager anmtMang = null;
	if(!GetTextParam(buildInfo, 3, 1, out animLabel)) {
		result = false;
	} else {
		var animMang = buildInfo.characterAnimationManager;
		// With no character animation manager on the build info, the lookup is skipped without an
		// error, leaving the manager and the parameters null.
		if(animMang != null) {
			anmtMang = animMang.AnimaterManagerWithId(animLabel);
			if(anmtMang == null) {
				result = false;
				AddCreatingError(string.Format("キャラクタアニメーション {0} は存在しない", animLabel),
						buildInfo, 3);
			}
		}
	}
	AnimationParams animParams = null;
	if(anmtMang != null) {
		// Four columns, or a fifth column that is empty or "default" in any case, give the
		// manager's default parameters. The text "stop" gives null parameters. Any other text goes
		// to CreateAnimationParams, and a null result there is an error.
		switch(buildInfo.columnCount) {
		case 4:
			animParams = anmtMang.PrepareDefaultAnimationParams();
			break;
		case 5:
			if(IsDefault(buildInfo, 4)) {
				animParams = anmtMang.PrepareDefaultAnimationParams();
			} else {
				animLabel = buildInfo.columns[4];
				if("stop" == animLabel) {
					animParams = null;
				} else {
					animParams = anmtMang.CreateAnimationParams(animLabel);
					if(animParams == null) {
						result = false;
						AddCreatingError("キャラアニメーションパラメタが不当", buildInfo);
					}
				}
			}
			break;
		}
	}
	if(!result) return null;
	return new CSVScriptCommandChrAnim(targetLabel, anmtMang, animParams, buildInfo.rowIndex);
}

public static CSVScriptCommandInfo COMMAND_INFO = new CSVScriptCommandInfo(
		CSVScript.CommandID.ChrAnim, "chr_anim",
		0x0030, CSVScriptCommandInfo.BitCommand.IndexLabelProhibided,
		Create,
		"キャララベル", "アニメーションラベル", "アニメーションパラメタ");

} // class CSVScriptCommandChrAnim

} // namespace Script
} // namespace ADV
