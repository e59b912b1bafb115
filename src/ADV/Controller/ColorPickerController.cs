/*
 * Wraps a colour picker that is shown by activating this object. StartColorPick shows it with the
 * cached colour, and FinishColorPick hands the outcome to the stored callback, closing the picker
 * unless the callback returns true.
 */
using UnityEngine;
using VELVEREN.UnityEngine.UI;
using VELVEREN.Display;

namespace ADV.Controller {
	[System.Serializable]
	public class ColorPickerController : MonoBehaviour, IHidden {
		[SerializeField]
		private ColorPicker _picker;

		private Color _color;
		// カラー変更完了後に呼ばれる

		private FinishColorPicker _finish;

		public delegate bool FinishColorPicker(ColorPickerController ctrl, bool decide);

		/// <summary>
		/// Hidden means the GameObject is inactive; the setter acts only when the requested state
		/// differs from the current one.
		/// </summary>
		public bool isHidden {
			get {
				return !gameObject.activeSelf;
			}
			set {
				var go = this.gameObject;
				if (go.activeSelf != value) {
					return;
				}
				go.SetActive(value == false);
			}
		}

		public Color color {
			get {
				// While shown, the picker's live colour is read and cached; while hidden, the
				// cached value is returned.
				if (isHidden) {
					return this._color;
				}
				else {
					return this._color = this._picker.CurrentColor;
				}
			}
			set {
				this._color = value;
				if (!isHidden) {
					this._picker.CurrentColor = value;
				}
			}
		}

		public uint argb32 {
			get {
				return ColorTool.ConvertColorToARGB32(this.color);
			}
			set {
				this.color = ColorTool.ConvertARGB32ToColor(value);
			}
		}

		public void StartColorPick(FinishColorPicker finish) {
			this._finish = finish;
			isHidden = false;
			this._picker.CurrentColor = this._color;
		}

		public void FinishColorPick(bool decide) {
			if (this._finish != null) {
				// A callback that returns true keeps the picker open and stays registered.
				if (!this._finish.Invoke(this, decide)) {
					this._finish = null;
					isHidden = true;
				}
			}
		}
	}
}
