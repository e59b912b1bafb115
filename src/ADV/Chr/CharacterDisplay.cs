/*
 * Base for one image layer of a character. It parents itself under the Character, keeps the
 * current resource key and a scale taken from the pattern key, and exposes opacity as a clamped
 * wrapper over the subclass's own alpha storage. SetResource reloads the image only when the key
 * changes, and the object's active state follows whether a key is set.
 */
using UnityEngine;


namespace ADV.Chr
{
	/// <summary>キャラクタ表示の抽象基底クラス。</summary>
	public abstract class CharacterDisplay : MonoBehaviour
	{
		private Character	_character;		/// 親キャラクタ。
		private string		_rsrcKey;		/// リソースキー。

		private float		_scale = 1.0f;	/// 立ち絵の基底スケール。


		/// <summary>親のキャラクタを取得する。</summary>
		public Character	character { get { return _character; }}

		/// <summary>立ち絵全体の幅。</summary>
		/// 表示矩形の幅でなく、立ち絵の画像サイズを返すことに注意。
		public abstract float	width { get; }

		/// <summary>立ち絵の表示矩形。</summary>
		public abstract Rect	displayRect { get; }


		/// <summary>非表示フラグを取得/設定する。</summary>
		public bool		hidden
		{
			get { return !gameObject.activeSelf; }
			set { gameObject.SetActive(!value); }
		}

		/// <summary>不透明度を取得/設定する(範囲外だと丸められる)。</summary>
		public float	alpha
		{
			get
			{
				return _alpha;
			}
			set
			{
				// Example: 1.5 becomes 1, and -0.2 becomes 0.
				_alpha = Mathf.Clamp(value, 0, 1);
			}
		}

		/// <summary>実際に表示されているか？</summary>
		public bool		isDisplayed
		{
			get
			{
				if(hidden)
					return false;

				return alpha != 0;
			}
		}

		/// <summary>現在のリソースキー。</summary>
		public string	resourceKey { get { return _rsrcKey; }}

		/// <summary>スケールを取得する。</summary>
		public float	scale { get { return _scale; }}


		/// <summary>実装ごとの不透明度の差を吸収する。</summary>
		protected abstract float	_alpha { get; set; }

		/// <summary>実装ごとのパターン変更を行う。</summary>
		protected abstract void	ChangePattern(string rsrcKey);


		/// <summary>リソースを設定する。</summary>
		public void SetResource(string patKey, string rsrcKey)
		{
			// A null pattern key keeps the current scale.
			if(patKey != null)
			{
				// パターン設定
				_scale = Settings.settings.CreateCharacterDisplayScaleWithPatternKey(patKey);
				transform.localScale = new Vector3(_scale, _scale, _scale);
			}

			// Equal keys, including two nulls, skip both the reload and the activation change.
			if(!string.Equals(rsrcKey, _rsrcKey))
			{
				ChangePattern(rsrcKey);

				// 非表示フラグをリソースの有無で設定
				gameObject.SetActive(rsrcKey != null);

				_rsrcKey = rsrcKey;
			}
		}


		/// <summary>セットアップを行う。</summary>
		public virtual void Setup(Character chr)
		{
			_character = chr;
			// Passing false keeps the local values, so the layer sits relative to the character.
			transform.SetParent(_character.transform, false);
		}


		/// <summary>初動。</summary>
		private void	Awake()
		{
			enabled = false;
		}
	}
}
