/*
 * Flashes a colored RawImage on the back or front effect layer. StartAnimation builds the image
 * and computes what share of each cycle stays lit, and ReflectAnimation shows either the color or
 * clear on each frame.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ADV.Stage {
public class StageFlashAnimater : StageAnimater {
	Target _target;
	RawImage _rawImage;
	float _flashingRatio;
	Color _flashColor = Color.white;

	// コンストラクタ
	public StageFlashAnimater(string id):base(id){}

	public override Category category{
		get{return Category.Flash;}
	}

	/// <summary>
	/// 指定したパラメータからアニメーションの準備をする
	/// </summary>
	/// <param name="prms">パラメータ</param>
	public override bool Setup(SceneStage stage, Anim.AnimationParams prms)
	{
		if (!base.Setup(stage, prms))
			return false;
		return ExtractTarget(out _target);
	}

	public override void StartAnimation()
	{
		base.StartAnimation();
		_rawImage = null;
		_flashingRatio = -1;

		Anim.AnimationParams prms = animationParams;

		// 点滅割合情報(width/time = ratio)取得
		float flashingTime = prms.time;
		// The lit share is width divided by time; for example, width 0.2 and time 1.0 give 0.2. A
		// time of zero uses 1 instead, so the image stays lit whenever progress is at most 1.
		if (flashingTime == 0.0f)
			flashingTime = 1f;
		else
			flashingTime = prms.width / flashingTime;

		// 使用する画像オブジェクトを生成
		_flashingRatio = flashingTime;
		GameObject res = Resources.Load<GameObject>("Anim/RawImageStageAnim");
		if (res == null){
			Debug.Log("リソースが読み込めない");
			return;
		}
		res = UnityEngine.Object.Instantiate(res);
		_rawImage = res.GetComponent<RawImage>();
		string key = prms.ExtractParamFor("image");
		if (key != null)
			_rawImage.texture = Adventure.adventure.currentScene.resources.TextureWithKey(key);
		Color color;
		if (!prms.ExtractWebColorParamFor("color", out color))
			color = Color.white;
		_flashColor = color;

		SceneStage snStage = stage;
		Transform parent = _target == Target.back ? snStage.GetBackEffectParentTransform() : snStage.GetFrontEffectParentTransform();
		res.transform.SetParent(parent, false);
	}

	protected override void ReflectAnimation(float progress)
	{
		// The image is lit while progress is at or below the ratio and clear after it. The alpha
		// of the chosen color is used as it is.
		_rawImage.color = progress <= _flashingRatio ? _flashColor : Color.clear;
	}

	public override void FinishAnimation(bool stopped)
	{
		_rawImage.transform.SetParent(null, false);
		UnityEngine.Object.Destroy(_rawImage.gameObject);
	}
}}
