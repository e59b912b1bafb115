/*
 * Moves a character horizontally from its current X to a stand position. It uses an ease-in on
 * flat progress, and the duration grows with the distance.
 */
using UnityEngine;
using ADV.Anim;


namespace ADV.Chr
{
	/// <summary>キャラクタの移動アニメータ。</summary>
	public class ChrMoveAnimater : CharacterAnimater
	{
		private float _startX;			/// 開始時のX座標。
		private float _length;			/// X軸方向の移動量。


		/// <summary>デフォルトコンストラクタ。</summary>
		public ChrMoveAnimater(string id, CharacterAnimater.Category category): base(id, category)
		{
		}


		protected override bool isLoopProgress { get { return false; }}

		/// <summary>設定を行う。</summary>
		public override bool Setup(Character chr, AnimationParams prms)
		{
			_startX = chr.position.x;

			float x = ChrMoveAnimaterManager.GetStandPosition(prms, chr);
			if(float.IsNaN(x))
				x = 0;
			// Must be set before base.Setup, which calls CalclateTotalTime, and that reads
			// _length.
			_length = x - _startX;

			return base.Setup(chr, prms);
		}

		protected override float CalclateTotalTime()
		{
			float time = animationParams.time;
			if(time <= 0)
				return 0;

			float	speed = Settings.settings.windowWidth / time;
			if(speed <= 0)
				return 0;

			// Example: a window width of 1280 and a time of 1 give 1280 per second, so a move of
			// 640 lasts 0.5 seconds.
			return Mathf.Abs(_length) / speed;
		}

		protected override void ReflectAnimation(float progress)
		{
			Character	chr = character;
			Vector2	offset = chr.position;
			offset.x = VELVEREN.Anim.BuiltinCurve.EaseIn(progress) * _length + _startX;
			chr.position = offset;
		}

		public override void FinishAnimation(bool stopped)
		{
			ReflectAnimation(1.0f);
		}
	}
}
