/*
 * Shudder effect in the Offset category: each frame it shifts the character's instant Y offset by
 * either minus the width or zero.
 */
using UnityEngine;
using ADV.Anim;


namespace ADV.Chr
{
	/// <summary>キャラクタの震えアニメを管理するクラス。</summary>
	public class CharacterShudderAnimaterManager : CharacterAnimaterManager
	{
		public CharacterShudderAnimaterManager(string id): base(id, CharacterAnimater.Category.Offset)
		{
		}

		public override Animater CreateAnimater()
		{
			return new CharacterShudderAnimater(id, category);
		}

		/// <summary>デフォルトのアニメーション・パラメータを作る。</summary>
		protected override AnimationParams _CreateDefaultAnimationParams()
		{
			return new BasicAnimationParams(0, 0.1f, 2);
		}
	}


	/// <summary>キャラクタの震えアニメ。</summary>
	public class CharacterShudderAnimater : CharacterAnimater
	{
		public CharacterShudderAnimater(string id, CharacterAnimater.Category category): base(id, category)
		{
		}


		protected override void ReflectAnimation(float time)
		{
			float	cycle = animationParams.time;
			// Example: a cycle of 0.1 and a value of 0.03 give 0.3, which maps to 0 and an offset
			// of -width. A value of 0.07 gives 0.7, which maps to 1 and an offset of 0.
			float	progress = Mathf.Repeat(time, cycle) / cycle;
			progress = (progress < 0.5f ? 0 : 1);
			SetPosition(progress);
		}

		/// <summary>座標を設定する。</summary>
		private void SetPosition(float progress)
		{
			Character	chr = character;
			Vector2	offset = chr.instantOffset;
			AnimationParams	prms = animationParams;
			offset.y += progress * prms.width - prms.width;
			chr.instantOffset = offset;
		}
	}
}
