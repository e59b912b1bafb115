/*
 * A variant of the zoom animater whose vertical target comes from the character data's upYOffset,
 * with x and scale optional.
 */
using UnityEngine;


namespace ADV.Chr
{
	/// <summary>キャラクタの立ち絵を上に移動するアニメータのマネージャ。</summary>
	public class CharacterUpAnimaterManager : CharacterZoomAnimaterManager
	{
		public CharacterUpAnimaterManager(string id): base(id)
		{
		}

		public override Anim.Animater CreateAnimater()
		{
			return new CharacterUpAnimater(id, category);
		}
	}


	/// <summary>キャラクタの立ち絵を上に移動するアニメータ。</summary>
	public class CharacterUpAnimater : CharacterZoomAnimater
	{
		public CharacterUpAnimater(string id, CharacterAnimater.Category category): base(id, category)
		{
		}

		protected override bool GetExtendParams(out Anim.ZoomAnimaterTool.ExtendParams extPrms)
		{
			var	prms = animationParams;

			float	x;
			// A missing x or scale falls back to 0 or 1, so this override always returns true.
			if(!prms.ExtractFloatParamFor("x", out x))
				x = 0;
			extPrms.x = x;

			extPrms.y = character.chrData.upYOffset;

			float	scale;
			if(!prms.ExtractFloatParamFor("scale", out scale))
				scale = 1;
			extPrms.scale = scale;

			return true;
		}
	}
}
