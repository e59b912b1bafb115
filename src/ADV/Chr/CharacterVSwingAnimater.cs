/*
 * Vertical swing in the Offset category that adds one full sine wave per cycle to the character's
 * instant Y offset.
 */
using UnityEngine;
using ADV.Anim;


namespace ADV.Chr
{
	/// <summary>キャラクタの上下揺れアニメを管理するクラス。</summary>
	public class CharacterVSwingAnimaterManager : CharacterAnimaterManager
	{
		public CharacterVSwingAnimaterManager(string id): base(id, CharacterAnimater.Category.Offset)
		{
		}

		public override Animater CreateAnimater()
		{
			return new CharacterVSwingAnimater(id, category);
		}

		/// <summary>デフォルトのアニメーション・パラメータを作る。</summary>
		protected override AnimationParams _CreateDefaultAnimationParams()
		{
			return new BasicAnimationParams(1.0f, 1.0f, 20);
		}
	}


	/// <summary>キャラクタの上下に揺れるアニメ。</summary>
	public class CharacterVSwingAnimater : CharacterAnimater
	{
		public CharacterVSwingAnimater(string id, CharacterAnimater.Category category): base(id, category)
		{
		}


		protected override void ReflectAnimation(float progress)
		{
			Character	chr = character;
			Vector2	offset = chr.instantOffset;
			// The amplitude is half the width: progress 0.25 adds width/2, and progress 0.75
			// subtracts it.
			offset.y += Mathf.Sin(progress * Mathf.PI * 2) * animationParams.width / 2;
			chr.instantOffset = offset;
		}
	}
}
