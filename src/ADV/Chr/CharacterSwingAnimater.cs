/*
 * Horizontal swing in the Offset category that adds one full sine wave per cycle to the
 * character's instant X offset.
 */
using UnityEngine;
using ADV.Anim;


namespace ADV.Chr
{
	/// <summary>キャラクタの左右揺れアニメを管理するクラス。</summary>
	public class CharacterSwingAnimaterManager : CharacterAnimaterManager
	{
		public CharacterSwingAnimaterManager(string id): base(id, CharacterAnimater.Category.Offset)
		{
		}

		public override Animater CreateAnimater()
		{
			return new CharacterSwingAnimater(id, category);
		}

		/// <summary>デフォルトのアニメーション・パラメータを作る。</summary>
		protected override AnimationParams _CreateDefaultAnimationParams()
		{
			return new BasicAnimationParams(0, 1.0f, 50);
		}
	}


	/// <summary>キャラクタの左右に揺れるアニメ。</summary>
	public class CharacterSwingAnimater : CharacterAnimater
	{
		public CharacterSwingAnimater(string id, CharacterAnimater.Category category): base(id, category)
		{
		}


		protected override void ReflectAnimation(float progress)
		{
			Character	chr = character;
			Vector2	offset = chr.instantOffset;
			// Dividing by 0.5 doubles the width: progress 0.25 adds 2·width, and progress 0.75
			// subtracts it.
			offset.x += Mathf.Sin(progress * Mathf.PI * 2) * animationParams.width / 0.5f;
			chr.instantOffset = offset;
		}
	}
}
