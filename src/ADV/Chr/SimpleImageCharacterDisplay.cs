/*
 * A character layer drawn with a RawImage, instantiated from a prefab registered through Init.
 * ChangePattern loads the texture for a resource key from the current scene resources. It sizes
 * the rect to the texture and places it at the character data's vertical offset. The pivot set in
 * Awake anchors the image at its bottom centre.
 */
using UnityEngine;
using UnityEngine.UI;


namespace ADV.Chr
{
	/// <summary>キャラクタ表示(画像版)。</summary>
	public class SimpleImageCharacterDisplay : CharacterDisplay
	{
		private RawImage	_rawImage;			/// RawImage。
		/// <summary>
		/// Shared by all instances; Create returns null until Init has set it.
		/// </summary>
		private static GameObject	_assetPrefab;	/// アセット化したキャラクタ表示のプレハブ。


		/// <summary>生成時。</summary>
		public void	Awake()
		{
			_rawImage = GetComponent<RawImage>();

			var	rectTransform = GetComponent<RectTransform>();
			rectTransform.pivot = new Vector2(0.5f, 0);
		}


		/// <summary>表示幅。</summary>
		public override float	width
		{
			get
			{
				if(_rawImage == null)
					return 0;

				var	tex = _rawImage.texture;
				if(tex == null)
					return 0;

				return tex.width;
			}
		}

		/// <summary>表示矩形。</summary>
		public override Rect	displayRect
		{
			get
			{
				if(_rawImage != null)
				{
					var	tex = _rawImage.texture;
					if(tex != null)
					{
						int	width = tex.width;
						Vector3	pos = transform.localPosition;

						// Example: a 400-wide texture at local x 0 gives a rect starting at x
						// -200, with its bottom at the local y.
						return new Rect(pos.x - width / 2f, pos.y, width, tex.height);
					}
				}

				return Rect.zero;
			}
		}

		/// <summary>実装ごとの不透明度の差を吸収する。</summary>
		protected override float	_alpha
		{
			get { return _rawImage.color.a; }
			set
			{
				if(_rawImage == null)
					return;

				var	col = _rawImage.color;
				col.a = value;
				_rawImage.color = col;
			}
		}

		/// <summary>実装ごとのパターン変更を行う。</summary>
		protected override void	ChangePattern(string rsrcKey)
		{
			Texture	tex;
			if(rsrcKey == null)
				tex = null;
			else
			{
				tex = Adventure.adventure.currentSceneResources.TextureWithKey(rsrcKey);
			}

			_rawImage.texture = tex;
			name = rsrcKey;

			// A cleared texture leaves the previous position and size unchanged.
			if(tex == null)
				return;

			var	trans = GetComponent<RectTransform>();
			trans.localPosition = new Vector2(0, character.chrData.yoffset);
			trans.sizeDelta = new Vector2(tex.width, tex.height);
		}


		/// <summary>アセット化したプレハブを設定する。</summary>
		public static void Init(GameObject assetPrefab)
		{
			_assetPrefab = assetPrefab;
		}

		/// <summary>インスタンス生成。</summary>
		public static SimpleImageCharacterDisplay	Create()
		{
			if(_assetPrefab == null)
				return null;

			var	go = Instantiate(_assetPrefab);
			return go.GetComponent<SimpleImageCharacterDisplay>();
		}
	}
}
