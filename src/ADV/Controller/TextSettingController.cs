/*
 * Shows the normal and already-read text colors from game preferences as image swatches, and lets
 * the player edit one through a color picker. The key passed to StartChangeTextColor is kept until
 * the picker finishes. It doubles as the preference key written on confirmation.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using VELVEREN.Display;
using ADV.Data;
using ADV.Stage;

namespace ADV.Controller {
  [System.Serializable()]
  public class TextSettingController : UnityEngine.MonoBehaviour {
    [UnityEngine.SerializeField()]
    UnityEngine.UI.Image _normalTextColorImage;
    [UnityEngine.SerializeField()]
    UnityEngine.UI.Image _alreadyReadTextColorImage;
    [UnityEngine.SerializeField()]
    ColorPickerController _colorPickerController;

    SystemStage _sysStg = null;
    string _colorChangingKey = null;

    /// <summary>
    /// Must be called with the system stage before any color is confirmed, since confirmation
    /// notifies the stage.
    /// </summary>
    public void Init(SystemStage sysStg) {
      _sysStg = sysStg;
      Reset();
    }
    public void Reset() {
      GamePreferences pref = Settings.settings.gamePreferences;
      _normalTextColorImage.color = ColorTool.ConvertARGB32ToColor(pref.textColorNormal);
      _alreadyReadTextColorImage.color = ColorTool.ConvertARGB32ToColor(pref.textColorAlreadyRead);
    }

    /*==========================================*/
    public void StartChangeTextColor(string key) {
      Image img;
      switch (key) {
      case "TextColorNormal":
        img = _normalTextColorImage;
        break;
      case "TextColorAlreadyRead":
        img = _alreadyReadTextColorImage;
        break;
      default:
        return;
      }/*switch*/
      _colorChangingKey = key;
      _colorPickerController.color = img.color;
      _colorPickerController.StartColorPick(FinishChangeColor);
    }
    /// <summary>
    /// On confirmation, the color is stored and the stage is told only if the ARGB value differs
    /// from the stored one. After a cancel or a confirm the picker is hidden, except when the
    /// pending key is unknown.
    /// </summary>
    private bool FinishChangeColor(ColorPickerController ctrl, bool decide) {
      if (decide) {
        Image img;
        switch (_colorChangingKey) {
        case "TextColorNormal":
          img = _normalTextColorImage;
          break;
        case "TextColorAlreadyRead":
          img = _alreadyReadTextColorImage;
          break;
        default:
          return false;
        }/*switch*/
        GamePreferences pref = Settings.settings.gamePreferences;
        uint argb32 = ctrl.argb32;
        if (argb32 != pref.GetUIntValue(_colorChangingKey, 0)) {
          pref.SetUIntValue(_colorChangingKey, argb32);
          img.color = ctrl.color;
          _sysStg.TellChanged();
        }/*if*/
      }/*if*/
      _colorPickerController.isHidden = true;
      return false;
    }
  }/*class TextSettingController*/
}/*namespace*/
