/*
 * Draws letterbox bars. The manager creates a StageCinemaScopeAnimater, which on start finds or
 * creates two black images under the stage's front effect parent and on each frame slides them
 * vertically by the parameter width. A negative width runs the motion in reverse and destroys the
 * bars when the animation finishes.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace ADV.Stage {
/// <summary>
/// StageAnimaterManager の StageCinemaScopeAnimater 用
/// </summary>
public class StageCinemaScopeAnimaterManager : StageAnimaterManager {

	/// <summary>
	/// コンストラクタ
	/// </summary>
	/// <param name="id">Animater生成のキー</param>
	public StageCinemaScopeAnimaterManager(string id):base(id){}

	/// <summary>
	/// 表現機構を生成する
	/// </summary>
	/// <returns>表現機構</returns>
	public override Anim.Animater CreateAnimater()
	{
		return new StageCinemaScopeAnimater(id);
	}

	/// <summary>
	/// アニメーション設定のデフォルト値を生成する
	/// </summary>
	/// <returns>アニメーション設定のデフォルト値</returns>
	protected override Anim.AnimationParams _CreateDefaultAnimationParams()
	{
		return new Anim.BasicAnimationParams(1.0f, 1.0f, 70.0f);
	}

	/// <summary>
	/// アニメーションパラメタを解釈して設定を生成する
	/// </summary>
	/// <param name="prmText">アニメーションパラメタ文字列</param>
	/// <returns>アニメーション設定</returns>
	public override Anim.AnimationParams CreateAnimationParams(string prmText)
	{
		return CreateBasicAnimationParams(prmText);
	}
}

public class StageCinemaScopeAnimater : StageAnimater {
	Image _topImage, _bottomImage;
	bool _disappear;
	float _width;

	// コンストラクタ
	public StageCinemaScopeAnimater(string id):base(id){}

	public override Category category{
		get{return Category.FrontEnd;}
	}

	protected override bool isLoopProgress{
		get{return false;}
	}

	// Image の準備
	void PrepareImage(ref Image image, ref GameObject baseImageObj, string name, Transform parent)
	{
		// An existing child with the given name is reused, so restarting the effect keeps the same
		// bars. The prefab is loaded at most once per StartAnimation because baseImageObj is
		// shared by reference between both calls.
		if (image == null){
			// まずは対応する子オブジェクトを探す。
			var topChild = parent.Find(name);
			if (topChild != null)
				image = topChild.GetComponent<Image>();
			if (image == null){
				if (baseImageObj == null)
					baseImageObj = Resources.Load<GameObject>("Anim/Image");
				var obj = UnityEngine.Object.Instantiate(baseImageObj);
				obj.name = name;
				image = obj.GetComponent<Image>();
				image.color = Color.black;
				image.transform.SetParent(parent, false);
			}
		}
		// This also runs for reused images, so every start resizes both bars to the window width
		// and the current bar width.
		image.rectTransform.sizeDelta = new Vector2(Settings.settings.windowWidth, _width);
	}

	/// <summary>
	/// アニメーションをスタート
	/// </summary>
	public override void StartAnimation()
	{
		_width = animationParams.width;
		_disappear = _width < 0f;
		if (_disappear)
			_width = -_width;
		GameObject imageBase = null;
		Transform parent = stage.GetFrontEffectParentTransform();
		PrepareImage(ref _topImage, ref imageBase, "CinemaScopeTop", parent);
		PrepareImage(ref _bottomImage, ref imageBase, "CinemaScopeBottom", parent);
	}

	// アニメーション
	protected override void ReflectAnimation(float progress)
	{
		// Height is read on every frame, so the bar positions follow changes to the parent's size.
		float height = ((RectTransform)stage.GetFrontEffectParentTransform()).rect.height;
		if (_disappear)
			progress = 1f - progress;
		// With height 600 and width 100, progress 0 gives add 50 and top y 350, while progress 1
		// gives add −50 and top y 250, so each bar moves inward by the full width.
		float add = _width / 2f - _width * progress;
		_topImage.transform.localPosition = new Vector3(0f, height / 2f + add, 0f);
		_bottomImage.transform.localPosition = new Vector3(0f, -height / 2f - add, 0f);
	}

	public override void FinishAnimation(bool stopped)
	{
		if (_disappear){
			UnityEngine.Object.Destroy(_topImage.gameObject);
			UnityEngine.Object.Destroy(_bottomImage.gameObject);
		}else
			ReflectAnimation(1f);
	}
}}
