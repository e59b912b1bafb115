/*
 * A scenario character that owns its on-screen position, its scale, its image displays and a
 * lazily created animation controller. The drawn position is the sum of three parts: a base
 * position, a permanent offset kept by zoom-like animations and an instant offset rebuilt by
 * per-frame effects. The result is lowered by half the window height. SetPattern swaps images
 * either at once or through fadein, fadeout and crossFade animaters from the character animation
 * manager, and uses a sub display for cross fades. SetPosition places the character on a stand
 * position and clears animation-driven placement.
 */
using System.Globalization;
using ADV.Anim;
using ADV.Data;
using ADV.Stage;
using UnityEngine;


namespace ADV.Chr
{
	/// <summary>
	/// キャラクタ。
	/// </summary>
	public class Character : MonoBehaviour
	{
		private string						_identifier;				/// 識別子。
		private ChrData						_chrData;					/// キャラクタデータ。
		/// <summary>
		/// NaN compares unequal to every value, so the first position assignment always passes the
		/// setter's change check.
		/// </summary>
		private Vector2					_position = new Vector2(float.NaN, float.NaN);	/// 位置のXY座標。
		private Vector2					_permanentOffset;			/// 恒常的な座標補正。
		private Vector2					_instantOffset;				/// 瞬間的な座標補正。
		private CharacterDisplay		_display;					/// キャラクタ表示。
		private CharacterDisplay		_subDisplay;				/// サブのキャラクタ表示。
		/// <summary>
		/// Created on the first StartAnimation, so every method that uses it checks it for null
		/// first.
		/// </summary>
		private ADV.Anim.CharacterAnimaterController	_animCtrl;	/// アニメ制御。


		/// <summary>破棄されたとき。</summary>
		public void OnDestroy()
		{
			// The coroutine runs on Adventure.adventure, not on this object, so it would keep
			// ticking after destruction unless stopped here.
			if(_animCtrl != null)
				_animCtrl.StopCoroutine();
		}


		/// <summary>
		/// 識別子を取得する。
		/// ステージの演出時に指定する名前になる。
		/// </summary>
		public string identifier { get { return _identifier; }}

		/// <summary>キャラクタデータを取得する。</summary>
		public ChrData chrData { get { return _chrData; }}

		/// <summary>
		/// 位置のXY座標。
		/// </summary>
		public Vector2 position
		{
			get
			{
				return _position;
			}
			set
			{
				if(value.x == _position.x && value.y == _position.y)	// Vector2インスタンスを比較すると決まった値が出てこないらしい(10進指数の誤差のせいっぽいけど)。なのでXYを直接比較するようにした。
					return;

				_position = value;
				SetLocalPosition();
			}
		}

		/// <summary>ローカル座標位置を設定する。</summary>
		private void SetLocalPosition()
		{
			Transform	trans = transform;
			Vector3	localPosition = trans.localPosition;
			// Example: position (100, 0), permanent offset (0, 20), instant offset (0, 5) and a
			// window height of 720 give a local position of (100, -335).
			Vector2	pos = _position + _permanentOffset + _instantOffset;
			localPosition.x = pos.x;
			localPosition.y = pos.y - Settings.settings.windowHeight / 2;
			trans.localPosition = localPosition;
		}

		/// <summary>
		/// 固定の位置変更分を取得/設定する。
		/// </summary>
		public Vector2 permanentOffset
		{
			get
			{
				return _permanentOffset;
			}
			set
			{
				if(value.x == _permanentOffset.x && value.y == _permanentOffset.y)
					return;

				_permanentOffset = value;
				SetLocalPosition();
			}
		}

		/// <summary>
		/// 瞬間的な位置変更分を取得/設定する。
		/// </summary>
		public Vector2 instantOffset
		{
			get
			{
				return _instantOffset;
			}
			set
			{
				// Uses Vector2 equality rather than the exact component checks of the other two
				// setters.
				if(value == _instantOffset)
					return;

				_instantOffset = value;
				SetLocalPosition();
			}
		}

		/// <summary>キャラクタのスケールを取得/設定する。</summary>
		public float scale
		{
			get
			{
				return transform.localScale.x;	// X軸を基準にする
			}

			set
			{
				Transform	trans = transform;
				Vector3		scale = trans.localScale;
				// X and Y share the value, and Z is left as it was.
				scale.y = scale.x = value;
				trans.localScale = scale;
			}
		}

		/// <summary>キャラクタの幅を取得する。</summary>
		public float width
		{
			get
			{
				return _display != null ? _display.width : 0;
			}
		}

		/// <summary>キャラクタの表示矩形を取得する。</summary>
		public Rect displayRect
		{
			get
			{
				return _display != null ? _display.displayRect : Rect.zero;
			}
		}

		/// <summary>アニメーション中か？</summary>
		public bool isAnimating
		{
			get
			{
				if(_animCtrl == null)
					return false;

				return _animCtrl.isAnimating;
			}
		}


		/// <summary>キャラクタ表示を取得する。</summary>
		public CharacterDisplay display { get { return _display; }}

		/// <summary>サブのキャラクタ表示を取得する。</summary>
		public CharacterDisplay subDisplay { get { return _subDisplay; }}


		/// <summary>セットアップを行う。</summary>
		public void Setup(string id, string chrId)
		{
			// Null ids leave the character unchanged and log nothing.
			if(id == null || chrId == null)
				return;

			ChrData	chrData = ADV.Data.ChrDataList.chrDataList.ChrDataWithID(chrId);
			if(chrData == null)
			{
				Debug.LogErrorFormat("キャラID({0})は無効", chrId);
				return;
			}

			// Running animations are stopped before the identity changes.
			if(_animCtrl != null)
				_animCtrl.StopAllAnimations();

			_identifier = id;
			_chrData = chrData;
			// Only the permanent offset is reset here; the position and the instant offset keep
			// their values.
			_permanentOffset = Vector2.zero;
			name = id;
		}

		/// <summary>指定の識別子のアニメータを取得する。</summary>
		public Animater GetAnimaterWithId(string id)
		{
			if(_animCtrl == null)
				return null;

			return _animCtrl.GetAnimaterWithId(id);
		}

		/// <summary>アニメを開始する。</summary>
		public void StartAnimation(Animater animater, AnimationParams prms, bool finished)
		{
			if(_animCtrl == null)
				_animCtrl = ADV.Anim.CharacterAnimaterController.Create(this);

			_animCtrl.StartAnimation(animater, prms, finished);
		}

		/// <summary>アニメを停止する。</summary>
		public void StopAnimation(string id)
		{
			if(_animCtrl != null)
				_animCtrl.StopAnimation(id);
		}

		/// <summary>アニメを全て終了させる。</summary>
		public void StopAllAnimations()
		{
			if(_animCtrl != null)
				_animCtrl.StopAllAnimations();
		}


		/// <summary>フェードアウトアニメーションを開始する。</summary>
		private bool StartAppearDisappearAnimation(string id, AnimationParams prms, bool finished)
		{
			AnimaterManager	mgr = Adventure.adventure.characterAnimationManager.AnimaterManagerWithId(id);
			if(mgr == null)
				return false;

			// A false result tells the caller to apply the change immediately instead.
			if(!Settings.settings.IsEffectEnabled(mgr, prms))
				return false;

			StartAnimation(mgr.CreateAnimater(), prms, finished);
			return true;
		}

		/// <summary>パターンを設定する。</summary>
		public string SetPattern(string patKey, string rsrcKey, AnimationParams prms)
		{
			StopAllAnimations();

			// With null parameters, every branch below takes its immediate path.
			if(Adventure.adventure.isSkipNeeded)	// スキップ中ならアニメなし化
				prms = null;

			// The literal key "null" clears the pattern.
			if(patKey == "null")
			{
				// 解除
				if(_display == null)
					return null;

				// Once the fadeout animater has started, the resource is not cleared here.
				if(prms != null && StartAppearDisappearAnimation("fadeout", prms, false))
					return null;

				_display.SetResource(null, null);	// パターンのみ変える
				return null;
			}

			// Returns an error text. Every other path returns null.
			if(string.IsNullOrEmpty(rsrcKey))
				return "rsrcKeyが空";

			if(_display == null)
			{
				_display = SimpleImageCharacterDisplay.Create();
				_display.Setup(this);
			}

			var	oldRsrcKey = _display.resourceKey;
			// A display without a resource is treated as a fresh appearance.
			if(oldRsrcKey == null)
			{
				// 新寄り
				_display.SetResource(patKey, rsrcKey);
				bool	succeeded = false;
				if(prms != null)
					succeeded = StartAppearDisappearAnimation("fadein", prms, false);

				if(!succeeded)
				{
					// Without a fade-in, the new image is shown fully opaque at once.
					_display.alpha = 1.0f;
					ClearSubDisplay();
				}
			}
			else
			{
				// Returns before SetResource, so a new patKey that comes with the same image key
				// changes nothing.
				if(string.Equals(rsrcKey, oldRsrcKey))
					return null;	// 変化無し
				
				if(prms == null)
				{
					// 一気替え
					_display.SetResource(patKey, rsrcKey);
					_display.alpha = 1.0f;
					ClearSubDisplay();
				}
				else
				{
					// 差分替え
					// サブディスプレイ生成
					if(_subDisplay == null)
					{
						_subDisplay = SimpleImageCharacterDisplay.Create();
						_subDisplay.Setup(this);
					}
					// The incoming image goes on the sub display, so the cross fade has both the
					// old and the new image.
					_subDisplay.SetResource(patKey, rsrcKey);

					// Without the animation, the sub display is made opaque and becomes the main
					// display, and the old image is cleared.
					if(!StartAppearDisappearAnimation("crossFade", prms, false))
					{
						_subDisplay.alpha = 1.0f;
						SwapDisplay();
						ClearSubDisplay();
					}
				}
			}

			return null;
		}

		/// <summary>サブのリソースをクリアする。</summary>
		private void ClearSubDisplay()
		{
			if(_subDisplay != null)
			{
				_subDisplay.SetResource(null, null);
				_subDisplay.alpha = 0;
			}
		}

		/// <summary>立ち位置を設定する。</summary>
		/// <param name="posLabel">立ち位置ラベル(キー)。</param>
		public void SetPosition(string posLabel)
		{
			// Position and offset animations are stopped first, so they cannot overwrite the new
			// placement.
			if(_animCtrl != null)
				_animCtrl.StopAnimations(CharacterAnimater.Category.Position | CharacterAnimater.Category.Offset);

			float	x;
			var	data = Settings.settings.standPositionData;
			// Without stand position data, the label is parsed as a number; for example, "-200"
			// gives -200.
			if(data != null)
				x = data.StandPositionWithKey(posLabel, this);
			else if(!float.TryParse(posLabel, NumberStyles.Float, CultureInfo.InvariantCulture, out x))
				x = float.NaN;

			if(float.IsNaN(x))
			{
				Debug.LogErrorFormat("立ち位置({0})は無効", posLabel);
				x = 0;
			}

			// Writes the field directly and then calls SetLocalPosition, so the transform is
			// updated even when the value is unchanged. The instant offset is kept.
			scale = 1.0f;
			_permanentOffset = Vector2.zero;
			_position = new Vector2(x, 0);
			SetLocalPosition();
		}

		/// <summary>表示/サブ表示を入れ替える。</summary>
		public void SwapDisplay()
		{
			if(_display == null || _subDisplay == null)
				return;

			// The sibling indices are set before the references swap, so the incoming display ends
			// at index 0 and the outgoing one at index 1.
			_subDisplay.transform.SetSiblingIndex(0);
			_display.transform.SetSiblingIndex(1);

			var	tmp = _display;
			_display = _subDisplay;
			_subDisplay = tmp;
		}
	}
}
