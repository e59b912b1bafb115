/*
 * Shakes the main text window up and down with a sine offset; the manager creates the animater and
 * supplies its default parameters.
 */
namespace ADV.Stage {
using UnityEngine;

using ADV.Anim;

public class TextWindowVSwingAnimaterManager : StageAnimaterManager
{
	public TextWindowVSwingAnimaterManager(string id) : base(id) {}

	public override ADV.Anim.Animater CreateAnimater() { return new TextWindowVSwingAnimater(id); }

	protected override ADV.Anim.AnimationParams _CreateDefaultAnimationParams() 
	{ 
		return new ADV.Anim.BasicAnimationParams(
			width:		2.0f, 
			time:		0.15f, 
			count:		3.0f
		); 
	}
}

public class TextWindowVSwingAnimater : StageAnimater
{
	public TextWindowVSwingAnimater(string id) : base(id) {}

	public override StageAnimater.Category	category { get { return Category.TextScale; } }

	protected override void ReflectAnimation(float progress)
	{
		// Covers one full sine period over progress 0 to 1. The offset is 0 at 0, +width at 0.25
		// and -width at 0.75, so the default width of 2 gives a range of plus or minus 2.
		Adventure.adventure.mainStageController.textWindow.SetPosOffset(new Vector2(0.0f, Mathf.Sin((2.0f * Mathf.PI) * progress) * animationParams.width));
	}

	public override void FinishAnimation(bool stopped)
	{
		// Progress 0 gives an offset of 0, putting the window back at rest before the base finish
		// runs.
		ReflectAnimation(0.0f);
		base.FinishAnimation(stopped);
	}
}

} // namespace ADV.Stage
