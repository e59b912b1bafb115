/*
 * Overlays a tinted RawImage on the back or front effect layer and can pulse its alpha. The
 * manager exposes the image parameter as a resource key. The animater reads target in Setup,
 * builds the image from a prefab and a texture key in StartAnimation, sets alpha on each frame in
 * ReflectAnimation, and destroys the object in FinishAnimation.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace ADV.Stage {
/// <summary>
/// StageAnimaterManager の StageCoverAnimater 用の管理者
/// </summary>
/// <remarks>
/// 画像を元に画面を何かで埋める動きをするための部品。
/// </remarks>
public class StageCoverAnimaterManager : StageAnimaterManager {

	/// <summary>
	/// コンストラクタ
	/// </summary>
	/// <param name="id">Animater生成のキー</param>
	public StageCoverAnimaterManager(string id):base(id){}

	/// <summary>
	/// 動作部を生成する
	/// </summary>
	/// <returns>動作部</returns>
	public override Anim.Animater CreateAnimater()
	{
		return new StageCoverAnimater(id);
	}

	/// <summary>
	/// アニメーション設定のデフォルト値を生成する
	/// </summary>
	/// <returns>アニメーション設定のデフォルト値</returns>
	protected override Anim.AnimationParams _CreateDefaultAnimationParams()
	{
		return new Anim.AnimationParams();
	}

	/// <summary>
	/// 動作に必要な情報で、リソースが利用する情報を生成する
	/// </summary>
	/// <remarks>
	/// リソースから取り出しにくい情報の取り出しに利用する。
	/// 取得に失敗した場合は、null を返す。
	/// </remarks>
	/// <returns>動作に必要な情報で、リソースが利用する情報</returns>
	public override string CreateResourceKey(Anim.AnimationParams prms)
	{
		return prms.ExtractParamFor("image");
	}
}

/// <summary>
/// StageAnimater の StageCover の処理を行うもの。
/// </summary>
/// <remarks>
/// RawImage の画像を元に画面を何かで埋める動きをする。
/// </remarks>
public class StageCoverAnimater : StageAnimater {
	/// <summary>
	/// Filled by ExtractTarget in Setup. Any value other than back, including none, places the
	/// image on the front layer.
	/// </summary>
	Target _target;
	RawImage _rawImage;
	float _alphaCenter;
	float _alphaWidth;
	bool _alphaEnabled;

	// コンストラクタ
	public StageCoverAnimater(string id):base(id){}

	/// <summary>
	/// Animater を継承した各 Animater の分類を取得する
	/// </summary>
	public override Category category{
		get{return Category.Effect;}
	}

	/// <summary>
	/// 指定したパラメータからアニメーションの準備をする
	/// </summary>
	/// <param name="prms">パラメータ</param>
	public override bool Setup(SceneStage stage, Anim.AnimationParams prms)
	{
		if (!base.Setup(stage, prms))
			return false;
		// The result then depends on parsing the target parameter.
		return ExtractTarget(out _target);
	}

	public override void StartAnimation()
	{
		base.StartAnimation();

		Anim.AnimationParams prms = animationParams;

		// 使用する画像オブジェクトを生成
		string key = prms.ExtractParamFor("image");
		GameObject res = Resources.Load<GameObject>("Anim/RawImageStageAnim");
		if (res == null){
			Debug.LogError("リソース Anim/RawImageStageAnim が読み込めない");
			return;
		}
		res = UnityEngine.Object.Instantiate(res);
		_rawImage = res.GetComponent<RawImage>();
		// Without an image parameter the prefab's own texture is kept. The color defaults to white
		// when the color parameter is absent or cannot be parsed.
		if (key != null)
			_rawImage.texture = Adventure.adventure.currentScene.resources.TextureWithKey(key);
		Color color;
		if (!prms.ExtractWebColorParamFor("color", out color))
			color = Color.white;
		_rawImage.color = color;

		SceneStage snStage = stage;
		Transform parent = _target == Target.back ? snStage.GetBackEffectParentTransform() : snStage.GetFrontEffectParentTransform();
		res.transform.SetParent(parent, false);

		// Pulsing is enabled only when both alphas parse, both lie in 0–1, and endAlpha exceeds
		// startAlpha. Otherwise the alpha taken from color stays unchanged.
		_alphaEnabled = false;
		float startAlpha, endAlpha;
		if (prms.ExtractFloatParamFor("startAlpha", out startAlpha) &&
			prms.ExtractFloatParamFor("endAlpha", out endAlpha) &&
			0f <= startAlpha && startAlpha <= 1f && 0f <= endAlpha && endAlpha <= 1f &&
			endAlpha > startAlpha)
		{
			_alphaEnabled = true;
			// These are half the range and its midpoint. For example, start 0.2 and end 0.8 give
			// width 0.3 and center 0.5.
			_alphaWidth = (endAlpha - startAlpha) / 2f;
			_alphaCenter = startAlpha + _alphaWidth;
		}
	}

	protected override void ReflectAnimation(float progress)
	{
		if (!_alphaEnabled)
			return;
		// One sine cycle per progress unit. With center 0.5 and width 0.3, progress 0.25 gives 0.8
		// and progress 0.75 gives 0.2.
		float alpha = Mathf.Sin(progress * 2f * Mathf.PI) * _alphaWidth + _alphaCenter;
		float time = animationParams.time;
		// While elapsed time is below the parameter time, alpha is scaled linearly up from zero,
		// fading the pulse in.
		if (this.time < time)
			alpha *= this.time / time;
		Color c = _rawImage.color;
		c.a = alpha;
		_rawImage.color = c;
	}

	public override void FinishAnimation(bool stopped)
	{
		// The image is detached before Destroy, which takes effect later in the frame, so the
		// layer no longer holds it in the meantime.
		_rawImage.transform.SetParent(null, false);
		UnityEngine.Object.Destroy(_rawImage.gameObject);
	}
}}
