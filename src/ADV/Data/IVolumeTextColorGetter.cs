/*
 * Supplies voice volume, unread and already-read text colors, and a voice display flag.
 */
using UnityEngine;

namespace ADV.Data
{
    public interface IVolumeTextColorGetter
    {
        float voiceVolume { get; }
        Color textColor { get; }
        Color alreadyReadTextColor { get; }
        bool isTextDisplayOnVoice { get; }
    }
}
