/*
 * Animates the text window's font scale from its value at start toward the parameter width,
 * clamped to 0.3–1.5. StartAnimation records the base and the delta, ReflectAnimation interpolates
 * between them, and FinishAnimation applies the end value.
 */
namespace ADV.Stage {
/// <summary>
/// FontScaleの変更を行うアニメーター(目標値は0.3〜1.5の範囲で設定)
/// </summary>
public class FontScaleAnimater : StageAnimater {
	float _add;
	float _baseScale = 1.0f;

	// コンストラクタ
	public FontScaleAnimater(string id):base(id){}

	/// <summary>
	/// Animater を継承した各 Animater の分類を取得する
	/// </summary>
	public override Category category{
		get{
			return Category.FontScale;
		}
	}

	protected override bool isLoopProgress {
		get {
			return false;
		}
	}

	/// <summary>
	/// アニメーションをスタート
	/// </summary>
	public override void StartAnimation()
	{
		Adventure adv = Adventure.adventure;
		if (adv == null)
			_baseScale = 1f;
		else
			_baseScale = adv.mainStageController.textWindow.fontScale;
		_add = animationParams.width;
		if (_add > 1.5f)
			_add = 1.5f;
		else if (_add < 0.3f)
			_add = 0.3f;
		// Kept as a delta so that scale = base + delta × progress. For example, base 1.0 and width
		// 2.0 clamp to 1.5, giving delta 0.5, and progress 0.5 then gives 1.25.
		_add -= _baseScale;
	}

	protected override void ReflectAnimation(float progress)
	{
		Adventure adv = Adventure.adventure;
		if (adv != null)
			adv.mainStageController.textWindow.fontScale = _add * progress + _baseScale;
	}

	public override void FinishAnimation(bool stopped)
	{
		ReflectAnimation(1f);
	}
}}
