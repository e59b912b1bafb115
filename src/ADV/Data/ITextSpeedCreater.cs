/*
 * Turns speed and wait ratios into character rates and wait times.
 */
using UnityEngine;

namespace ADV.Data
{
    public interface ITextSpeedCreater
    {
        float CalclateTextAppearsCharCountInSecond(float speedRatio, out float charAppearTime);
        float CalclateTextWaitTime(float waitTimeRatio);
    }
}
