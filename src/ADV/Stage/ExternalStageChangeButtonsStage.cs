/*
 * Gives stages that have an ExternalStageChangeButtons panel function-key shortcuts: F8, F9, F10
 * and F11 push the panel's Save, Load, System and Title buttons. Without a panel no keys are
 * supplied, so the base shortcut loop does nothing.
 */
namespace ADV.Stage {
using UnityEngine;
using UnityEngine.UI;

using ADV.View;

[System.Serializable]
public abstract class ExternalStageChangeButtonsStage : ExternalStage
{
    //====================================================================
    [SerializeField] private ADV.Stage.ExternalStageChangeButtons	_externalStageChangeButtons;

    protected override KeyCode[] CreateShortcutKeycodeArray()
    {
        if (_externalStageChangeButtons == null)
        {
            return null;
        }

        // The base class checks these in this order and fires at most one per frame.
        return new KeyCode[]{
            KeyCode.F8,
            KeyCode.F9,
            KeyCode.F10,
            KeyCode.F11
        };
    }

    protected override void ExecuteShortcut(KeyCode keyCode)
    {
        // This null check matches the one in CreateShortcutKeycodeArray. Any key other than these
        // four is ignored.
        if (_externalStageChangeButtons != null)
        {
            switch (keyCode)
            {
                case KeyCode.F8:
                    _externalStageChangeButtons.InvokeButtonPushed(ExternalStageChangeButtons.ButtonId.Save);
                    break;

                case KeyCode.F9:
                    _externalStageChangeButtons.InvokeButtonPushed(ExternalStageChangeButtons.ButtonId.Load);
                    break;

                case KeyCode.F10:
                    _externalStageChangeButtons.InvokeButtonPushed(ExternalStageChangeButtons.ButtonId.System);
                    break;

                case KeyCode.F11:
                    _externalStageChangeButtons.InvokeButtonPushed(ExternalStageChangeButtons.ButtonId.Title);
                    break;
            }
        }
    }
}

} // namespace ADV.Stage
