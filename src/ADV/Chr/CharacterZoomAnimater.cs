/*
 * A zoom that moves the character's permanent offset and scale once, from their start values to a
 * target, on flat progress eased in and out. Setup reads the x, y and scale targets.
 * StartAnimation derives the travel from the display rectangle and applies the start state, and
 * finishing snaps to the target. Because the result lives in the permanent offset, it outlasts the
 * animation, unlike the instant-offset effects.
 */
using UnityEngine;
using ADV.Anim;
using VELVEREN.Anim;


namespace ADV.Chr
{
	/// <summary>キャラクタを一定の大きさにズームするアニメータを管理するクラス。</summary>
	public class CharacterZoomAnimaterManager : CharacterAnimaterManager
	{
		public CharacterZoomAnimaterManager(string id): base(id, CharacterAnimater.Category.Offset)
		{
		}

		public override Animater CreateAnimater()
		{
			return new CharacterZoomAnimater(id, category);
		}

		/// <summary>デフォルトのアニメーション・パラメータを作る。</summary>
		protected override AnimationParams _CreateDefaultAnimationParams()
		{
			return new BasicAnimationParams(0.0f, 1.0f, 50);
		}
	}


	/// <summary>キャラクタを一定の大きさにズームするアニメータ。</summary>
	public class CharacterZoomAnimater : CharacterAnimater
	{
		private Vector2	_length;											/// 移動する長さ。
		private Vector2	_startPermanentOffset;			/// 開始時点のpermanentOffset。
		private float	_startScale;									/// 開始時点のスケール。

		private ZoomAnimaterTool.ExtendParams	_extPrms;	/// 拡張パラメータ。


		public CharacterZoomAnimater(string id, CharacterAnimater.Category category): base(id, category)
		{
		}

		protected override bool isLoopProgress { get { return false; }}

		public override bool Setup(Character chr, AnimationParams prms)
		{
			if(!base.Setup(chr, prms))
				return false;

			if(!GetExtendParams(out _extPrms))
				return false;

			return true;
		}

		/// <summary>拡張パラメータの取得。</summary>
		protected virtual bool GetExtendParams(out ZoomAnimaterTool.ExtendParams extPrms)
		{
			return ZoomAnimaterTool.GetExtendParams(animationParams, out extPrms);
		}

		public override void StartAnimation()
		{
			base.StartAnimation();

			var	chr = character;
			var	disp = chr.display;
			var	rect = disp.displayRect;

			_startPermanentOffset = chr.permanentOffset;
			var	scale = disp.scale;
			_length = rect.size;
			_length.x *= scale * _extPrms.x / 2;
			_length.y *= scale  * _extPrms.y;
			// Example: a 400×800 rect, display scale 1, x 1, y 0.5 and a start offset of (0, 0)
			// give a length of (200, 400). Subtracting the start offset makes the start offset
			// plus the length land on the target.
			_length -= _startPermanentOffset;
			_startScale = chr.scale;

			// With a cycle time of zero, the end state is applied at once.
			ReflectAnimation(animationParams.time != 0 ? 0 : 1);
		}

		protected override void ReflectAnimation(float progress)
		{
			progress = VELVEREN.Anim.BuiltinCurve.EaseInEaseOut(progress);
			var chr = character;
			chr.permanentOffset = _length * progress + _startPermanentOffset;
			chr.scale = (_extPrms.scale - _startScale) * progress + _startScale;
		}

		public override void FinishAnimation(bool stopped)
		{
			ReflectAnimation(1.0f);
		}
	}
}
