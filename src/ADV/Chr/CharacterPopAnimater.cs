/*
 * Pop effect in the Offset category: each cycle lifts the character's instant offset by one sine
 * bump.
 */
using UnityEngine;
using ADV.Anim;


namespace ADV.Chr
{
	/// <summary>キャラクタのポップアニメを管理するクラス。</summary>
	public class CharacterPopAnimaterManager : CharacterAnimaterManager
	{
		public CharacterPopAnimaterManager(string id): base(id, CharacterAnimater.Category.Offset)
		{
		}

		public override Animater CreateAnimater()
		{
			return new CharacterPopAnimater(id, category);
		}

		/// <summary>デフォルトのアニメーション・パラメータを作る。</summary>
		protected override AnimationParams _CreateDefaultAnimationParams()
		{
			return new BasicAnimationParams(0, 0.5f, 24);
		}
	}


	/// <summary>キャラクタのポップアニメ。</summary>
	public class CharacterPopAnimater : CharacterAnimater
	{
		public CharacterPopAnimater(string id, CharacterAnimater.Category category): base(id, category)
		{
		}


		protected override void ReflectAnimation(float progress)
		{
			SetPosition(progress);
		}

		/// <summary>表示位置を設定する。</summary>
		private void SetPosition(float progress)
		{
			Character	chr = character;
			Vector2	offset = chr.instantOffset;
			// sin(progress·π) is 0 at the start and end of a cycle and 1 midway, so at progress
			// 0.5 the lift equals animationParams.width.
			offset.y += Mathf.Sin(progress * Mathf.PI) * animationParams.width;
			chr.instantOffset = offset;
		}
	}
}
