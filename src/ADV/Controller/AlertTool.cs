/*
 * Static helpers that build alert controllers with the "Default" alert view, fill in their strings
 * and buttons, and attach them under a parent transform. CreateAlertController does the work. The
 * cancellable, return-confirmation and single-button variants only shape their arguments for it,
 * and only the single-button variant also calls StartOpen. With no parent given, the adventure's
 * main-stage popover transform is used, and null is returned when no adventure exists.
 */
using UnityEngine;
using UnityEngine.UI;

using VELVEREN.System;
using VELVEREN.UnityEngine;
using VELVEREN.Controller;
using VELVEREN.View;

namespace ADV.Controller {
  //==============================
  // AlertTool

  // Alertコントローラの便利メソッド集
  public static class AlertTool {

    // 親(parent)、文字列群(strs)、メッセージ(message)、
    // キャンセルボタン(cancel)、その他ボタン(buttons)、
    // トグルボタン(toggle; 1個まで)、トグル値(toggleValue) より、
    // アラートコントローラを作成する
    //
    // ・strsはnullなら Settings.settings.systemLocalizedStrings から取られる
    // ・cancel はnullなら表示されない

    // アラートの表示は外部から行う必要がある

    public static AlertController CreateAlertController(
      Transform parent, LocalizedStrings strs, string message,
      string cancel, string[] buttons, string toggle, bool toggleValue) {

      var ctrl = AlertController.CreateDefaultAlertController();
      // Falling back here means Setup receives a string table even when the caller passes null.
      if (strs == null)
        strs = Settings.settings.systemLocalizedStrings;
      ctrl.Setup(strs, null, message, cancel, buttons,
                 toggle != null ? new string[]{toggle} : null);
      ctrl.SetupView(null, AlertView.CreateAlertViewWithKey("Default"));
      // The toggle array built above holds at most one entry, so index 0 is the only toggle that
      // can be set.
      if (toggle != null)
        ctrl.SetToggleValueAtIndex(0, toggleValue);

      // Without a parent, the alert goes under the adventure's popover transform; with no
      // adventure there is nowhere to place it.
      if (parent == null) {
        var adventure = Adventure.adventure;
        if (adventure == null) {
          Debug.LogError("アラートが使える親Transformが存在しない");
          return null;
        }
        parent = adventure.mainStageController.popoverTransform;
      }
      // Passing false keeps the controller's local position, rotation and scale instead of
      // preserving its world values.
      ctrl.transform.SetParent(parent, false);

      return ctrl;
    }

    // parentは中で使われる
    public static AlertController CreateCancellableAlertController(
      Transform parent, LocalizedStrings strs, string message,
      string cancel, string button, string toggle, bool toggleValue) {

      return CreateAlertController(parent, strs, message, cancel,
                                   button != null ? new string[]{button} : null,
                                   toggle, toggleValue);
    }

    public static AlertController CreateReturnAlertController(
      Transform parent, LocalizedStrings strs, string stageName,
      bool enableDontConfirmAfter) {

      if (strs == null)
        strs = Settings.settings.systemLocalizedStrings;

      // The message is the "returnConfirmAlertTitle" format filled with the localized stage name.
      // The cancel text is resolved here, while "returnButton" and "dontConfirmAfter" are passed
      // as they stand, and the toggle starts unchecked.
      return CreateAlertController(
        parent, strs,
        string.Format(strs.StringWithKey("returnConfirmAlertTitle"),
                      strs.StringWithKey(stageName)),
        strs.StringWithKey("cancel"),
        new string[]{"returnButton"},
        enableDontConfirmAfter ? "dontConfirmAfter" : null,
        false);
    }

    // OKBoxを作る

    // ・buttonはnullならOK
    // ・返されたアラートはStartOpenされているので、そのまま使える
    public static AlertController StartSingleButtonAlertController(
      Transform parent, LocalizedStrings strs, string message, string button) {

      if (button == null)
        button = "OK";

      var ctrl = CreateAlertController(parent, strs, message, null,
                                       new string[]{button}, null, false);
      // This call relies on a parent or an adventure being available, since CreateAlertController
      // returns null otherwise.
      ctrl.StartOpen();
      return ctrl;
    }

  }  // class AlertTool

}  // namespace ADV.Controller
