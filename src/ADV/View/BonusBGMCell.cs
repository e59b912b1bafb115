/*
 * A button cell that shows a title and an icon, reports presses to its BonusBGMController by
 * index, and switches its button look between the controller's normal and toggled sprites. Init
 * must run before Setup or SetToggle, since it fetches the Button that both use. Setup then fills
 * in the cell and applies the toggle state.
 */
using UnityEngine;
using UnityEngine.UI;
using ADV.Controller;

namespace ADV.View
{
	[System.Serializable]
	public class BonusBGMCell : MonoBehaviour
    {
		[SerializeField] Image _iconImage;
		[SerializeField] Text _text;
        Button _button;
        BonusBGMController _ctrl;
        int _index;

        Sprite _normalSprite;
		Sprite _toggledNormalSprite;

        //
        // プロパティ
        //
        public int index
        {
            get { return _index; }
        }

        //
		// 有効
        //
		public bool isEnabled
        {
            // Reading always gives false. Only the setter has an effect, and it does nothing until
            // Init has found the button.
            get { return false; }
            set {
                if (_button == null) {
                    return;
                }
                _button.interactable = value;
            }
        }

        //
		// view 表示
        //
        public bool isHidden
        {
            get { return !gameObject.activeSelf; }
            set { gameObject.SetActive(!value); }
        }

        //
        // Button 通常時
        //
        public Sprite normalSprite
        {
            get {
                // Both getters query components on each call and return the current state, which
                // SetToggle may already have replaced.
                return GetComponent<Image>().sprite;
            }
        }

        //
        // Button 通常時の SpriteState
        //
        public SpriteState normalSpriteState
        {
            get {
                return GetComponent<Button>().spriteState;
            }
        }

        //
        // 初期化
        //
        public void Init(BonusBGMController ctrl)
        {
            _ctrl = ctrl;

            _button = GetComponent<Button>();
            _normalSprite = _button.image.sprite;
            _toggledNormalSprite = _button.spriteState.disabledSprite;
        }

        //
        // セットアップ
        //
        public void Setup(int index, string title, Sprite iconSprite, bool toggleIndex)
        {
            _index = index;
            _iconImage.sprite = iconSprite;
            _text.text = title;
            // The GameObject is renamed to the title as well.
            name = title;

            SetToggle(toggleIndex);
        }

		//
		// Image と SpriteState の toggled/normal を切り替える
		//   ボーナスシーンキューに入っているかどうかを toggled に反映させる
		//
		public void SetToggle(bool toggled)
		{
			// The image and the sprite state both come from the controller, so all cells show the
			// controller's shared sprites.
			_button.image.sprite = toggled ? _ctrl.toggledCellNormalSprite : _ctrl.cellNormalSprite;
			_button.spriteState = toggled ? _ctrl.toggledCellSpriteState : _ctrl.cellSpriteState;
		}

        //
        // ボタンが押された
        //
        public void PushButton()
        {
            // A press reports the index given in Setup, not the cell's position in the list.
            _ctrl.PushCell(_index);
        }
	}
}
