/*
 * Defines the character animations of the ADV layer as pairs of a manager and an animater. Each
 * manager stores an id and a category, builds default or text-parsed parameters, and creates a
 * fresh animater of its kind on request. Each animater receives a character and parameters in
 * Setup, changes that character's displays, offset or an attached mark as progress advances, and
 * sets final values in FinishAnimation before the base clears the character reference. The cross
 * fade, fade in and fade out managers share one lazily created time parameter object, and their
 * animaters report that they must be waited for.
 */
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using ADV;
using ADV.Anim;
using ADV.Controller;
using ADV.Resource;
using ADV.Stage;
using VELVEREN.System;

namespace ADV
{
	namespace Chr
	{
		/// <summary>
		/// CharacterAnimaterの作成は、担当のこいつに任せる
		/// </summary>
		public abstract class CharacterAppearDisappearAnimaterManager : CharacterAnimaterManager
		{
			/// <summary>
			/// Duration handed to the shared default TimeAnimationParams; a cross fade, fade in or
			/// fade out without explicit parameters is built with this 0.5 value.
			/// </summary>
			protected const float DEFAULT_APPEAR_TIME = 0.5f;
			/// <summary>
			/// Created on first request and then returned to every caller, so all managers in this
			/// family share one default object; changing its fields would change the defaults for
			/// all of them.
			/// </summary>
			private static ADV.Anim.TimeAnimationParams _defaultParams = null;

			/// <summary>
			/// Fixes the category to Pattern for the whole appear and disappear family, so
			/// subclasses only choose the id.
			/// </summary>
			protected CharacterAppearDisappearAnimaterManager(string id) : base(id, CharacterAnimater.Category.Pattern)
			{
				
			}

			/// <summary>
			/// For `_CreateDefaultAnimationParams`.
			/// </summary>
			/// <returns>The default animation parameters.</returns>
			protected override ADV.Anim.AnimationParams _CreateDefaultAnimationParams()
			{
				return CharacterAppearDisappearAnimaterManager.PrepareDefaultAppearDisappearAnimationParams();
			}

			/// <summary>
			/// Builds the shared default on the first call; every later call returns that same
			/// instance instead of a new one.
			/// </summary>
			public static ADV.Anim.AnimationParams PrepareDefaultAppearDisappearAnimationParams()
			{
				if (_defaultParams == null) {
					_defaultParams = new TimeAnimationParams(DEFAULT_APPEAR_TIME);
				}
				return _defaultParams;
			}

			public override ADV.Anim.AnimationParams CreateAnimationParams(string prmText)
			{
				ADV.Anim.TimeAnimationParams prms = new ADV.Anim.TimeAnimationParams();
				// Starts from an empty TimeAnimationParams and lets the text fill it; when
				// ModifyParamsWithText reports failure, null is returned instead of a half-filled
				// object.
				if (!prms.ModifyParamsWithText(prmText)) return null;
				return prms;
			}
		}

		#region アニメーション基底クラス
		/// <summary>
		/// 現在実装されている［ 出現する・消える ］系統は、どう足掻いても Wait せざるを得ないので、
		/// そう料理しやすくするための派生クラス
		/// </summary>
		public abstract class CharacterAppearDisappearAnimater : CharacterAnimater
		{
			public CharacterAppearDisappearAnimater(string id, CharacterAnimater.Category category) : base(id, category)
			{}

			/// <summary>
			/// True for every appear or disappear animater, paired with isLoopProgress being false,
			/// so progress is not treated as looping.
			/// </summary>
			public override bool isForWaiting {
				get { return true; }
			}

			protected override bool isLoopProgress {
				get { return false; }
			}
		}
		#endregion

		// 使ってない
		public class CharacterAnimationParams : ADV.Anim.AnimationParams
		{}

		/// <summary>
		/// Character cross fade animater manager.
		/// </summary>
		public class CharacterCrossFadeAnimaterManager : CharacterAppearDisappearAnimaterManager
		{
			public CharacterCrossFadeAnimaterManager(string id) : base(id)
			{
				
			}

			public override Animater CreateAnimater()
			{
				return new CharacterCrossFadeAnimater(this.id, this.category);
			}
		}

		/// <summary>
		/// Character cross fade animater.
		/// </summary>
		public class CharacterCrossFadeAnimater : CharacterAppearDisappearAnimater
		{
			public CharacterCrossFadeAnimater(string id, CharacterAnimater.Category category) : base(id, category)
			{
			}

			/// <summary>
			/// Prepares both displays before any frame: the current display fully opaque and the
			/// sub display shown but transparent, so ReflectAnimation can blend them from progress
			/// 0.
			/// </summary>
			public override void StartAnimation ()
			{
				base.StartAnimation();
				Character chr = this.character;
				chr.display.alpha = 1;
				var subDsp = chr.subDisplay;
				subDsp.hidden = false;
				subDsp.alpha = 0;
			}

			/// <summary>
			/// The two alphas always sum to 1; at progress 0.25 the main display is 0.75 and the
			/// sub display 0.25.
			/// </summary>
			protected override void ReflectAnimation (float progress)
			{
				this.character.display.alpha = 1 - progress;
				this.character.subDisplay.alpha = progress;
			}

			/// <summary>
			/// Forces the end state even when stopped early: the sub display becomes opaque, and
			/// the old display is emptied, made transparent and hidden before SwapDisplay is
			/// called. base.FinishAnimation comes last because it clears the character reference
			/// used here.
			/// </summary>
			public override void FinishAnimation (bool stopped)
			{
				Character chr = this.character;
				chr.subDisplay.alpha = 1;
				var dsp = chr.display;
				dsp.SetResource(null, null); // 一応
				dsp.alpha = 0;
				dsp.hidden = true;
				chr.SwapDisplay();
				base.FinishAnimation (stopped);
			}
		}

		/// <summary>
		/// Character fadein animater manager.
		/// </summary>
		public class CharacterFadeinAnimaterManager : CharacterAppearDisappearAnimaterManager
		{
			public CharacterFadeinAnimaterManager(string id) : base(id)
			{
			}

			public override Animater CreateAnimater()
			{
				return new CharacterFadeinAnimater(this.id, this.category);
			}
		}

		/// <summary>
		/// Character fadein animater.
		/// </summary>
		public class CharacterFadeinAnimater : CharacterAppearDisappearAnimater
		{
			public CharacterFadeinAnimater(string id, CharacterAnimater.Category category) : base(id, category)
			{
			}

			/// <summary>
			/// Starts from alpha 0 so that progress maps straight onto alpha in ReflectAnimation.
			/// </summary>
			public override void StartAnimation()
			{
				base.StartAnimation();
				this.character.display.alpha = 0;
			}

			protected override void ReflectAnimation(float progress)
			{
				this.character.display.alpha = progress;
			}

			/// <summary>
			/// Sets alpha to exactly 1 whether or not the animation was stopped, so an interrupted
			/// fade in still leaves the character fully visible; the base call comes after because
			/// it clears the character.
			/// </summary>
			public override void FinishAnimation(bool stopped)
			{
				this.character.display.alpha = 1;
				base.FinishAnimation(stopped);
			}
		}

		/// <summary>
		/// Character fadeout animater manager.
		/// </summary>
		public class CharacterFadeoutAnimaterManager : CharacterAppearDisappearAnimaterManager
		{
			public CharacterFadeoutAnimaterManager(string id) : base(id)
			{
			}

			public override Animater CreateAnimater()
			{
				return new CharacterFadeoutAnimater(this.id, this.category);
			}
		}

		/// <summary>
		/// Character fadeout animater.
		/// </summary>
		public class CharacterFadeoutAnimater : CharacterAppearDisappearAnimater
		{
			public CharacterFadeoutAnimater(string id, CharacterAnimater.Category category) : base(id, category)
			{
			}

			/// <summary>
			/// Starts from alpha 1 so that 1 - progress in ReflectAnimation fades from fully
			/// visible.
			/// </summary>
			public override void StartAnimation()
			{
				base.StartAnimation();
				this.character.display.alpha = 1;
			}

			protected override void ReflectAnimation(float progress)
			{
				this.character.display.alpha = 1 - progress;
			}

			/// <summary>
			/// Clears the display's resource and leaves alpha at 0 before the base call drops the
			/// character reference.
			/// </summary>
			public override void FinishAnimation(bool stopped)
			{
				CharacterDisplay dsp = this.character.display;
				dsp.SetResource(null, null);
				dsp.alpha = 0;
				base.FinishAnimation(stopped);
			}
		}

		/// <summary>
		/// マネージャ
		/// </summary>
		public class CharacterHoverAnimaterManager : CharacterAnimaterManager
		{
			/// <summary>
			/// Uses the Offset category because its animater writes to the character's
			/// instantOffset.
			/// </summary>
			public CharacterHoverAnimaterManager(string id) : base(id, CharacterAnimater.Category.Offset)
			{
			}

			public override Animater CreateAnimater()
			{
				return new CharacterHoverAnimater(this.id, this.category);
			}

			protected override AnimationParams _CreateDefaultAnimationParams()
			{
				return new ADV.Anim.BasicAnimationParams(0, 1, 20);
			}
		}

		/// <summary>
		/// [ ふわふわ ]
		/// </summary>
		public class CharacterHoverAnimater : CharacterAnimater
		{
			public CharacterHoverAnimater(string id, CharacterAnimater.Category category) : base(id, category)
			{
			}

			protected override bool isLoopProgress {
				get { return true; }
			}

			/// <summary>
			/// Adds a sine wave to the current instantOffset.y: progress 0.25 adds width/2 and
			/// progress 0.75 subtracts width/2, so the peak-to-peak swing equals
			/// animationParams.width.
			/// </summary>
			protected override void ReflectAnimation (float progress)
			{
				Character chr = this.character;
				Vector2 o = chr.instantOffset;
				o.y += Mathf.Sin(progress * Mathf.PI * 2) * animationParams.width / 2;
				chr.instantOffset = o;
			}
		}

		/// <summary>
		/// [ 跳ねるマーク ]
		/// </summary>
		public class CharacterMarkAnimaterManager : CharacterAnimaterManager
		{
			/// <summary>
			/// Uses the Mark category because its animater drives a separate mark object attached
			/// to the character.
			/// </summary>
			public CharacterMarkAnimaterManager(string id) : base(id, CharacterAnimater.Category.Mark)
			{
			}

			public override Animater CreateAnimater()
			{
				return new CharacterMarkAnimater(this.id, this.category);
			}
			
			protected override AnimationParams _CreateDefaultAnimationParams()
			{
				// TextAnimaterの起動時間と合わせた
				return new ADV.Anim.BasicAnimationParams(5f, 0.3f, 5);
			}

			/// <summary>
			/// For `CreateAnimationParams`.
			/// </summary>
			/// <returns>The animation parameters.</returns>
			/// <param name="prmText">Parameters text.</param>
			public override ADV.Anim.AnimationParams CreateAnimationParams(string prmText)
			{
				// Starts from the same values as the defaults, so the text only needs to name what
				// differs, such as image or scale; null is returned when the text cannot be
				// applied.
				ADV.Anim.BasicAnimationParams prms = new ADV.Anim.BasicAnimationParams(5f, 0.3f, 5);
				if (!prms.ModifyParamsWithText(prmText)) return null;
				return prms;
			}

			/// <summary>
			/// The resource key is the 'image' parameter, the same value Setup later loads as the
			/// mark texture.
			/// </summary>
			public override string CreateResourceKey(ADV.Anim.AnimationParams prms)
			{
				return prms.ExtractParamFor("image");
			}
		}

		/// <summary>
		/// [ 跳ねるマーク ]
		/// </summary>
		public class CharacterMarkAnimater : CharacterAnimater
		{
			/// <summary>
			/// Instantiated copy of the mark prefab, owned by this animater from Setup until
			/// FinishAnimation destroys it.
			/// </summary>
			private RawImage _markImage;
			/// <summary>
			/// Resting local y of the mark, around which TickAnimation bobs it.
			/// </summary>
			private float _baseY;
			/// <summary>
			/// Peak scale from the 'scale' parameter, 1 when it is missing or not positive.
			/// </summary>
			private float _scale;

			public CharacterMarkAnimater(string id, CharacterAnimater.Category category) : base(id, category)
			{
			}

			/// <summary>
			/// Setup the specified prms.
			/// </summary>
			public override bool Setup (Character chr, ADV.Anim.AnimationParams prms)
			{
				if (!base.Setup (chr, prms)) return false;
				string rsrcKey = prms.ExtractParamFor("image");
				// Fails without a mark image, since the texture both fills the mark and sets its
				// size.
				if (string.IsNullOrEmpty(rsrcKey)) {
					Debug.LogErrorFormat("アニメーション {0} はリソースが空", this.id);
					return false;
				}
				// A missing scale, or one of 0 or below, falls back to 1; for example scale -2
				// gives 1.
				if (prms.ExtractFloatParamFor("scale", out _scale)) {
					if (_scale <= 0) {
						_scale = 1f;
					}
				} else {
					_scale = 1f;
				}
				GameObject template = Resources.Load<GameObject>("Anim/CharacterMark");
				if (template == null) {
					Debug.LogError("リソース Anim/CharacterMark が読み込めない");
					return false;
				}
				// Instantiates a copy of the prefab so each mark animater owns and later destroys
				// its own object.
				template = GameObject.Instantiate<GameObject>(template);
				_markImage = template.GetComponent<RawImage>();
				Texture2D tex = Adventure.adventure.currentScene.resources.TextureWithKey(rsrcKey);
				_markImage.texture = tex;
				((RectTransform)_markImage.transform).sizeDelta = new Vector2(tex.width, tex.height);
				Rect dsplR = this.character.displayRect;
				Transform markT = template.transform;
				markT.SetParent(this.character.transform, false);
				// _baseY is stored in the same assignment so TickAnimation bobs around this
				// resting height.
				markT.localPosition = new Vector3(dsplR.center.x + 160, _baseY = (dsplR.y + 1355), 0);
				// Starts at zero scale so the mark stays invisible until the first tick sets it.
				markT.localScale = Vector3.zero;
				return true;
			}

			public override bool TickAnimation ()
			{
				float scale;
				ADV.Anim.AnimationParams prms = this.animationParams;
				// With time 0.3 and totalTime 5: t 0.15 gives Popup(0.5) times _scale, t 2 gives
				// full _scale, and t 4.85 gives dt 0.15 and EaseOut(0.5) times _scale. A negative
				// t keeps scale 0 and makes the method return false.
				float t = this.CalclateTime();
				bool ret = (t >= 0);
				if (!ret) {
					scale = 0;
				} else {
					float st = prms.time;
					if (t < st) {
						scale = VELVEREN.Anim.BuiltinCurve.Popup(t / st, 1.2f, 0.9f) * _scale;
					} else {
						float dt = t - (this.totalTime - st);
						if (dt > 0) {
							scale = VELVEREN.Anim.BuiltinCurve.EaseOut(1 - dt / st) * _scale;
						} else {
							scale = _scale;
						}
					}
				}
				// Mathf.Repeat(t, 1) makes one full bob per unit of t, with amplitude prms.width
				// around _baseY.
				Transform markT = _markImage.transform;
				markT.localScale = new Vector3(scale, scale, 1);
				Vector3 pos = markT.localPosition;
				pos.y = _baseY + Mathf.Sin(2 * Mathf.PI * Mathf.Repeat(t, 1)) * prms.width; // 上下に跳ねる
				markT.localPosition = pos;
				return ret;
			}

			/// <summary>
			/// Detaches and destroys the instantiated mark; afterwards the animater holds no mark
			/// object.
			/// </summary>
			public override void FinishAnimation (bool stopped)
			{
				_markImage.transform.SetParent(null, false);
				GameObject.Destroy(_markImage.gameObject);
				_markImage = null;
			}
		}
		
		/// <summary>
		/// Manager for CharacterMove.
		/// </summary>
		public class ChrMoveAnimaterManager : CharacterAnimaterManager
		{
			/// <summary>
			/// Uses the Position category for moving the character's stand position.
			/// </summary>
			public ChrMoveAnimaterManager(string id) : base(id, CharacterAnimater.Category.Position)
			{
				
			}

			public override Animater CreateAnimater()
			{
				return new ChrMoveAnimater(this.id, this.category);
			}

			/// <summary>
			/// For `CreateDefaultAnimaterParams`.
			/// </summary>
			/// <returns>The default animation parameters.</returns>
			protected override ADV.Anim.AnimationParams _CreateDefaultAnimationParams()
			{
				// Default duration is 1 when no parameters are given.
				return new ADV.Anim.TimeAnimationParams(1);
			}

			/// <summary>
			/// For `CreateAnimationParams`.
			/// </summary>
			/// <returns>The animation parameters.</returns>
			/// <param name="prmText">Parameters text.</param>
			public override ADV.Anim.AnimationParams CreateAnimationParams(string prmText)
			{
				// Parses time parameters through the base, then rejects them when 'pos' is
				// missing; the check passes a null character, so a named position is resolved
				// without one here.
				ADV.Anim.AnimationParams prms = base.CreateTimeAnimationParams(prmText);
				if (prms == null) return null;
				if (float.IsNaN(ChrMoveAnimaterManager.GetStandPosition(prms, null))) return null;
				return prms;
			}

			/// <summary>
			/// アニメーションパラメータの「pos」の値解析
			/// </summary>
			public static float GetStandPosition(ADV.Anim.AnimationParams prms, Character chr)
			{
				// Returns NaN only when 'pos' is absent, which CreateAnimationParams treats as
				// invalid, and 0 when no Adventure is running. A number such as "-320.5" is parsed
				// with the invariant culture, so "1,5" is not read as a number and is looked up as
				// a named stand position for chr instead.
				string s = prms.ExtractParamFor("pos");
				if (s == null) {
					Debug.LogError("位置の指定がない");
					return float.NaN;
				}
				Adventure adv = Adventure.adventure;
				if (adv == null)
					return 0;
				float v;
				if (float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out v)) {
					return v;
				} else {
					return adv.settings.standPositionData.StandPositionWithKey(s, chr);
				}
			}

			/// <summary>
			/// これ使用者見当たらねぇな
			/// </summary>
			private static float CreateOverStandPosition(Settings settings, Character chr, bool isLeft)
			{
				// A null character gives 0. With windowWidth 1920 and display width 400, p is
				// 1160, or -1160 for the left side.
				if (chr == null) {
					return 0F;
				}
				float p = (settings.windowWidth + chr.display.width) / 2;
				if (isLeft) {
					p = - p;
				}
				return p;
			}
		}
	}
}
