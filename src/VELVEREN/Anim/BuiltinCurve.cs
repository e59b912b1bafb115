/*
 * Maps a progress value through easing shapes. Calc picks a curve by CurveStyle, and each public
 * curve clamps its input to 0..1 before calling an unclamped private version; ease-in-out and
 * popup are built by rescaling those pieces.
 */
using UnityEngine;

namespace VELVEREN.Anim {

public static class BuiltinCurve {

	private	const	float	QUATER_RADIAN = Mathf.PI * 0.5f;

	/// <summary>
	/// Any style without a case here returns ratio unchanged and unclamped. Only Popup uses param0
	/// (the peak value) and param1 (the progress at which that peak is reached).
	/// </summary>
	public static float Calc(CurveStyle style,float ratio,float param0,float param1) {
		switch (style) {
		case CurveStyle.EaseIn:
			ratio = EaseIn(ratio);
			break;
		case CurveStyle.EaseOut:
			ratio = EaseOut(ratio);
			break;
		case CurveStyle.EaseInEaseOut:
			ratio = EaseInEaseOut(ratio);
			break;
		case CurveStyle.Popup:
			ratio = Popup(ratio,param0,param1);
			break;
		default:
			// do nothing. use ratio directly
			break;
		}
		return ratio;
	}

	public static float Linear(float ratio) {
		return Mathf.Clamp(ratio,0.0f,1.0f);
	}

	public static float EaseIn(float ratio) {
		return _EaseIn(Mathf.Clamp(ratio,0.0f,1.0f));
	}

	private static float _EaseIn(float ratio) {
		return 1.0f - Mathf.Cos(ratio * QUATER_RADIAN);
	}

	public static float EaseOut(float ratio) {
		return _EaseOut(Mathf.Clamp(ratio,0.0f,1.0f));
	}

	private static float _EaseOut(float ratio) {
		return Mathf.Sin(ratio * QUATER_RADIAN);
	}

	public static float EaseInEaseOut(float ratio) {
		return _EaseInEaseOut(Mathf.Clamp(ratio,0.0f,1.0f));
	}

	/// <summary>
	/// Runs ease-in over the first half scaled to 0..0.5, then ease-out over the second half scaled
	/// to 0.5..1. For example, 0.25 gives (1 - cos(π/4)) * 0.5 ≈ 0.146.
	/// </summary>
	private static float _EaseInEaseOut(float ratio) {
		const float halfRatio = 0.5f;
		if (ratio < halfRatio) {
			return _EaseIn(ratio * 2.0f) * halfRatio;
		}
		return _EaseOut((ratio - halfRatio) * 2.0f) * halfRatio + halfRatio;
	}

	public static float Popup(float ratio,float maxRatio,float maxRatioRatio) {
		return _Popup(Mathf.Clamp(ratio,0.0f,1.0f),maxRatio,maxRatioRatio);
	}

	/// <summary>
	/// Eases from 0 up to maxRatio by progress maxRatioRatio, then from maxRatio to 1. With 1.2 and
	/// 0.75, progress 0.75 yields 1.2 and progress 1 yields 1, which gives an overshoot. A
	/// maxRatioRatio of 1 or more uses only the first segment.
	/// </summary>
	private static float _Popup(float ratio,float maxRatio,float maxRatioRatio) {
		if (ratio < maxRatioRatio || maxRatioRatio >= 1.0f) {
			return _EaseInEaseOut(ratio / maxRatioRatio) * maxRatio;
		}
		return _EaseInEaseOut((ratio - maxRatioRatio) / (1.0f - maxRatioRatio)) * (1.0f - maxRatio) + maxRatio;
	}
}

}
