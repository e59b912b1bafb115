/*
 * Moves the scene stage's position and scale from their values at start toward a zoom target taken
 * from the extended animation parameters, eased in and out over one non-looping run.
 */
namespace ADV.Stage {
using UnityEngine;

using ADV.Anim;

public class StageZoomAnimater : StageAnimater
{
	public StageZoomAnimater(string id) : base(id) {}

	public override StageAnimater.Category	category { get { return Category.StagePosition; } }
	protected override bool isLoopProgress { get { return false; } }

	public override bool Setup(SceneStage stage, ADV.Anim.AnimationParams prms)
	{
		if (!base.Setup(stage, prms))
		{
			return false;
		}

		// Setup fails when the zoom parameters cannot be extracted, so StartAnimation can rely on
		// _extPrms.
		if (!ADV.Anim.ZoomAnimaterTool.GetExtendParams(animationParams, out _extPrms))
		{
			return false;
		}

		return true;
	}

	public override void StartAnimation()
	{
		base.StartAnimation();

		Adventure ad = Adventure.adventure;
		SceneStage st = this.stage;

		_startPos = st.stagePosition;

		Settings se = ad.settings;
		// The target is minus half the window size, scaled by the zoom x and y, and _length is its
		// offset from the start. For example, a 1920 by 1080 window with x and y of 0.5 and a
		// start of (0,0) gives a target and _length of (-480,-270).
		_length = -(new Vector2(se.windowWidth * _extPrms.x * 0.5f, se.windowHeight * _extPrms.y * 0.5f)) - _startPos;

		_startScale = st.stageScale;
	}

	protected override void ReflectAnimation(float progress)
	{
		float prg = VELVEREN.Anim.BuiltinCurve.EaseInEaseOut(progress);
		
		SceneStage st = this.stage;

		st.SetStagePosition(new Vector2(_length.x * prg, _length.y * prg) + _startPos);
		st.SetStageScale((_extPrms.scale - _startScale) * prg + _startScale);
	}

	public override void FinishAnimation(bool stopped)
	{
		// Jumps to the end position and scale whether the run finished or was stopped.
		ReflectAnimation(1.0f);
	}

	private Vector2	_startPos;
	private Vector2	_length;
	private float   _startScale;
	private ADV.Anim.ZoomAnimaterTool.ExtendParams _extPrms;
}

} // namespace ADV.Stage
