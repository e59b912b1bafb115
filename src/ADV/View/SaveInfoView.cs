/*
 * Displays one save slot with its thumbnail, title, caption and lock and autoload toggles, and
 * reports presses and toggle changes to its owner. Awake caches the button's normal and pressed
 * sprites and hooks both toggles to ToggleValueChanged with fixed indices. Setup, or a change to
 * saveInfo or forSave, redraws the slot through ReflectSaveInfo, which blanks everything when the
 * info is missing or invalid. selected swaps the background sprite so a chosen slot keeps the
 * pressed look.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace ADV.View
{
	/// <summary>
	/// セーブ・ロード用情報ビュー。
	/// </summary>
	[Serializable]
	[DisallowMultipleComponent]
	public class SaveInfoView : MonoBehaviour
	{
		/// <summary>
		/// 押下された時に呼び出される。
		/// </summary>
		/// <param name="infoView">情報ビュー。</param>
		public delegate void SaveInfoViewPushed(SaveInfoView infoView);

		/// <summary>
		/// トグルの値が変更された時に呼び出される。
		/// </summary>
		/// <param name="infoView">情報ビュー。</param>
		/// <param name="toggleIndex">トグルのインデックス。</param>
		/// <param name="value">値。</param>
		public delegate void ToggleChanged(SaveInfoView infoView, int toggleIndex, bool value);
		
		
		/// <summary>
		/// ロックトグルのインデックス。
		/// </summary>
		public const int TOGGLE_INDEX_LOCK = 0;
		
		/// <summary>
		/// 自動ロードトグルのインデックス。
		/// </summary>
		public const int TOGGLE_INDEX_AUTOLOAD = 1;
		
		
		
		// Editorで参照を設定するインスタンスフィールド
#pragma warning disable CS0649

		[SerializeField] RawImage	_thumbnail;
		[SerializeField] Text		_title;
		[SerializeField] Text		_message;
		[SerializeField] GameObject	_toggleGroup;
		[SerializeField] Toggle		_lockToggle;
		[SerializeField] Toggle		_autoloadToggle;

#pragma warning restore CS0649
		
		
		/// <summary>
		/// 押下された時に呼び出される。
		/// </summary>
		public SaveInfoViewPushed	pushed;

		/// <summary>
		/// トグルの値が変更された時に呼び出される。
		/// </summary>
		public ToggleChanged		toggleChanged;



		//* <<Accessor>> *

		
		/// <summary>
		/// セーブ用かどうか。ロード用はfalse。
		/// セーブ・ロードを切り替えない場合は必要ない。
		/// </summary>
		public bool forSave
		{
			get
			{
				return _forSave;
			}
			set
			{
				// An equal value returns early without a redraw.
				if (value == _forSave)
				{
					return;
				}

				_forSave = value;

				ReflectSaveInfo();
			}
		}



		/// <summary>
		/// 選択状態。
		/// </summary>
		public bool selected
		{
			get
			{
				return _selected;
			}
			set
			{
				if (value == _selected)
				{
					return;
				}
				
				_selected = value;
				
				// The pressed sprite comes from the Button's sprite state, captured in Awake, so
				// selected depends on Awake having run.
				Sprite sprite = _selected ? _pressedBtnSprite : _normalBtnSprite;
				_myImage.sprite = sprite;
			}
		}

		

		/// <summary>
		/// 情報インスタンス。
		/// </summary>
		public ADV.Data.SaveInfo saveInfo
		{
			get
			{
				return _saveInfo;
			}
			set
			{
				// Compared by reference; reassigning the same instance after its contents changed
				// does not redraw, while Setup always does.
				if (value == _saveInfo)
				{
					return;
				}

				_saveInfo = value;
				
				ReflectSaveInfo();
			}
		}



		/// <summary>
		/// 初期化。
		/// </summary>
		/// <param name="saveInfo">情報インスタンス。nullならばデータ無しと見なす。</param>
		/// <param name="forSave">セーブ用ならtrue。falseならロード用。</param>
		/// <param name="lockExists">ロック機能が存在するか。</param>
		/// <param name="autoloadValue">自動ロードトグルの値。</param>
		public void Setup(ADV.Data.SaveInfo saveInfo, bool forSave, bool lockExists, bool autoloadValue)
		{
			// Fields are assigned directly, skipping their setters, so ReflectSaveInfo below runs
			// exactly once even when the values are unchanged.
			_saveInfo = saveInfo;
			_forSave = forSave;
			
			_lockToggle.gameObject.SetActive(lockExists);
		
			// Setting isOn can raise toggleChanged through the Awake listener; SaveInfoListView
			// mutes this during its Setup.
			_autoloadToggle.isOn = autoloadValue;

			selected = false;
			
			ReflectSaveInfo();
		}
		
		
		
		// 情報の状態に応じてビューを更新。
		protected void ReflectSaveInfo()
		{
			Texture2D thumb;
			string title;
			string message;
			bool lockEnabled;
			
			var isValid = (_saveInfo != null && _saveInfo.isValid);
			if (isValid)
			{
				// A new thumbnail texture is created on every redraw.
				thumb = _saveInfo.CreateThumbnail();
				title = _saveInfo.title;
				message = _saveInfo.caption;
				lockEnabled = _saveInfo.isLocked;
			}
			else
			{
				thumb = null;
				title = null;
				message = null;
				lockEnabled = false;
			}

			// The view owns the texture it shows. The previous one is destroyed before the new one
			// is assigned, so a texture shown here must not be used anywhere else.
			Texture t = _thumbnail.texture;
			if (t != null)
			{
				Destroy(t);
			}
			_thumbnail.texture = thumb;
			
			// _title alone is null-checked; the other Inspector references have to be set.
			if (_title != null)
			{
				_title.text = ConvertTitleText(title);
			}

			_message.text = message;
			// Toggles are hidden for empty slots and the lock is forced off.
			_toggleGroup.gameObject.SetActive(isValid);
			_lockToggle.isOn = lockEnabled;
		}

		
		/// <summary>
		/// タイトルテキスト変換。
		/// </summary>
		/// <param name="title">テキスト。</param>
		/// <returns>変換後テキスト。</returns>
		protected virtual string ConvertTitleText(string title)
		{
			// Subclasses can override this to format the title; the base returns it unchanged,
			// null included.
			return title;
		}
		
		
		/// <summary>
		/// 指定したインデックスのトグルの値を設定する。
		/// </summary>
		/// <param name="toggleIndex">トグルのインデックス。</param>
		/// <param name="value">値。</param>
		public void SetToggleValue(int toggleIndex, bool value)
		{
			Toggle toggle;
			// Indices other than the two constants are ignored.
			switch (toggleIndex)
			{
			case TOGGLE_INDEX_LOCK:
				toggle = _lockToggle;
				break;
			
			case TOGGLE_INDEX_AUTOLOAD:
				toggle = _autoloadToggle;
				break;
			
			default:
				return;
			}

			toggle.isOn = value;
		}
		


		// Awakeイベント

		protected virtual void Awake()
		{
			_myImage = gameObject.GetComponent<Image>();
			_myButton = gameObject.GetComponent<Button>();
			
			_normalBtnSprite = _myImage.sprite;
			_pressedBtnSprite = _myButton.spriteState.pressedSprite;

			SetToggleListener(_lockToggle, TOGGLE_INDEX_LOCK);
			SetToggleListener(_autoloadToggle, TOGGLE_INDEX_AUTOLOAD);	// 非表示でも設定。
		}

		private void SetToggleListener(Toggle toggle, int index)
		{
			// The index is captured per toggle so one handler method can tell lock from autoload.
			toggle.onValueChanged.AddListener((value) => ToggleValueChanged(index, value));
		}

		

		// ビューが押下イベント
		
		private void Pushed()
		{
			if (pushed != null)
			{
				pushed(this);
			}
		}



		private void ToggleValueChanged(int index, bool value)
		{
			if (toggleChanged != null)
			{
				toggleChanged(this, index, value);
			}
		}
		
		
		
		
		Image			_myImage;				// このオブジェクトにアタッチされているコンポーネントを主として利用。
		Button			_myButton;
		
		Sprite			_normalBtnSprite;		// 押していない時のビューの見た目。
		Sprite			_pressedBtnSprite;		// 押している時のビューの見た目。

		ADV.Data.SaveInfo	_saveInfo;				// 情報インスタンス。
		
		bool			_forSave;				// セーブのリストビューか。ロードならfalse。内部情報として必要。初期化コストは大したことないのでセーブ/ロードのリストビューを兼用。
		bool			_selected;				// 選択状態。
	}
}
