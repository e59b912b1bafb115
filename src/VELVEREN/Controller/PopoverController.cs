/*
 * Base class for popovers that animate a subclass-supplied IPopoverView's scale and alpha,
 * together with the alpha of a background Image. StartOpen or StartClose runs one coroutine at a
 * time, sampling the chosen TransitionCurves every frame. Subclasses hook in through
 * AnimationWillStart and AnimationDidFinish. When a close finishes, the GameObject is deactivated
 * if persistance is set and destroyed otherwise.
 */
using System.Collections;
using VELVEREN.Anim;
using VELVEREN.View;
using UnityEngine.UI;
using UnityEngine;

namespace VELVEREN.Controller {

[global::System.Serializable]
public abstract class PopoverController : MonoBehaviour {

	public delegate float TransitionCurve(float ratio,bool isClose);

	private const float DEFAULT_OPEN_TIME = 0.25f;
	private const float DEFAULT_CLOSE_TIME = 0.30f;

	[SerializeField]	private float	_backgroundMaxAlpha = 0.5f;
	[SerializeField]	private	bool	_persistance = false;
	[SerializeField]	private	Image	_bgImage = null;
	private 			IEnumerator		_anim = null;

	public abstract IPopoverView popoverView {
		get;
	}

	/// <summary>
	/// Opening passes progress through unchanged; closing reverses it, so the value falls from 1 to
	/// 0.
	/// </summary>
	private static float TransitionCurveFullCommon(float ratio,bool isClose) {
		if (isClose == false) {
			return ratio;
		}
		return 1.0f - ratio;
	}

	/// <summary>
	/// Maps progress onto the upper half: opening runs from 0.5 to 1 and closing from 1 to 0.5. For
	/// example, 0.4 gives 0.7 when opening and 0.8 when closing.
	/// </summary>
	private static float TransitionCurveHalfCommon(float ratio,bool isClose) {
		ratio *= 0.5f;
		if (isClose == false) {
			return ratio + 0.5f;
		}
		return 1.0f - ratio;
	}

	public static float TransitionCurveLinear(float ratio,bool isClose) {
		return TransitionCurveFullCommon(BuiltinCurve.Linear(ratio),isClose);
	}

	public static float TransitionCurveLinearHalf(float ratio,bool isClose) {
		return TransitionCurveHalfCommon(BuiltinCurve.Linear(ratio),isClose);
	}

	public static float TransitionCurveEaseIn(float ratio,bool isClose) {
		return TransitionCurveFullCommon(BuiltinCurve.EaseIn(ratio),isClose);
	}

	public static float TransitionCurveEaseInHalf(float ratio,bool isClose) {
		return TransitionCurveHalfCommon(BuiltinCurve.EaseIn(ratio),isClose);
	}

	public static float TransitionCurveEaseOut(float ratio,bool isClose) {
		return TransitionCurveFullCommon(BuiltinCurve.EaseOut(ratio),isClose);
	}

	public static float TransitionCurveEaseOutHalf(float ratio,bool isClose) {
		return TransitionCurveHalfCommon(BuiltinCurve.EaseOut(ratio),isClose);
	}

	public static float TransitionCurveEaseInEaseOut(float ratio,bool isClose) {
		return TransitionCurveFullCommon(BuiltinCurve.EaseInEaseOut(ratio),isClose);
	}

	public static float TransitionCurveEaseInEaseOutHalf(float ratio,bool isClose) {
		return TransitionCurveHalfCommon(BuiltinCurve.EaseInEaseOut(ratio),isClose);
	}

	/// <summary>
	/// Opening peaks at 1.2 at 75% progress and settles at 1. Closing feeds reversed progress into
	/// the same curve, so the overshoot plays backwards.
	/// </summary>
	public static float TransitionCurvePopup(float ratio,bool isClose) {
		if (isClose) {
			ratio = 1.0f - ratio;
		}
		return BuiltinCurve.Popup(ratio,1.2f,0.75f);
	}

	public static float TransitionCurvePopupHalf(float ratio,bool isClose) {
		if (isClose) {
			ratio = 1.0f - ratio;
		}
		// The curve peaks at 1.4 at 87.5% progress. Halving it and adding 0.5 makes it start at
		// 0.5, peak at 1.2 and end at 1.
		return BuiltinCurve.Popup(ratio,1.4f,0.875f) * 0.5f + 0.5f;
	}

	public bool persistance {
		get {
			return _persistance;
		}
		set {
			_persistance = value;
		}
	}

	public Image bgImage {
		get {
			return _bgImage;
		}
	}

	public float backgroundMaxAlpha {
		get {
			return _backgroundMaxAlpha;
		}
		set {
			_backgroundMaxAlpha = value;
		}
	}

	public bool isAnimating {
		get {
			return _anim != null;
		}
	}

	protected void StartOpen(float time,TransitionCurve scaleCurve,TransitionCurve alphaCurve) {
		// The object is activated first because Unity cannot start a coroutine on an inactive
		// GameObject.
		gameObject.SetActive(true);
		if (time <= 0.0f) {
			time = DEFAULT_OPEN_TIME;
		}
		StartAnimation(time,scaleCurve,alphaCurve,false);
	}

	protected void StartClose(float time,TransitionCurve scaleCurve,TransitionCurve alphaCurve) {
		if (time <= 0.0f) {
			time = DEFAULT_CLOSE_TIME;
		}
		StartAnimation(time,scaleCurve,alphaCurve,true);
	}

	private void StartAnimation(float time,TransitionCurve scaleCurve,TransitionCurve alphaCurve,bool isClose) {
		// A request made while an animation runs, or when there is no view, is ignored rather than
		// queued.
		if (popoverView == null || time <= 0.0f || _anim != null) {
			return;
		}
		AnimationWillStart(isClose);

		_anim = DoAnimation(time,scaleCurve,alphaCurve,isClose);
		StartCoroutine(_anim);
	}

	/// <summary>
	/// Requires _bgImage to be assigned.
	/// </summary>
	protected void SetBackgroundAlpha(float alpha) {
		Color col = _bgImage.color;
		col.a = alpha;
		_bgImage.color = col;
	}

	private IEnumerator DoAnimation(float totalTime,TransitionCurve scaleCurve,TransitionCurve alphaCurve,bool isClose) {
		// Time starts at one frame's delta, so the first frame already shows some progress.
		float time = Time.deltaTime;
		while (time < totalTime) {
			float ratio = time / totalTime;
			if (scaleCurve != null) {
				popoverView.scale = scaleCurve(ratio,isClose);
			}
			if (alphaCurve != null) {
				popoverView.alpha = alphaCurve(ratio,isClose);
			}
			// Background alpha rises from 0 to _backgroundMaxAlpha when opening and falls back to
			// 0 when closing.
			if (isClose) {
				ratio = 1.0f - ratio;
			}
			SetBackgroundAlpha(ratio * _backgroundMaxAlpha);
			yield return null;
			time += Time.deltaTime;
		}

		// The loop stops before progress reaches 1, so the final values are set exactly here.
		IPopoverView pv = popoverView;
		if (isClose) {
			pv.scale = 0.0f;
			pv.alpha = 0.0f;
			SetBackgroundAlpha(0.0f);
			GameObject go = gameObject;
			if (_persistance) {
				go.SetActive(false);
			} else {
				Destroy(go);
			}
		} else {
			pv.scale = 1.0f;
			pv.alpha = 1.0f;
			SetBackgroundAlpha(_backgroundMaxAlpha);
		}
		// _anim is cleared before the hook so that AnimationDidFinish can start another animation.
		// Unity's Destroy takes effect at the end of the frame, so the hook still runs after a
		// close that destroys the object.
		_anim = null;
		AnimationDidFinish(isClose);
	}

	protected virtual void AnimationWillStart(bool isClose) {
		// nothing
	}

	protected virtual void AnimationDidFinish(bool isClose) {
		// nothing
	}
}

}
