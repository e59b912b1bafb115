/*
 * Holds the per-character values that text and voice playback read: ReflectChrPrefs combines the
 * game-wide reflected data, the game preferences and one character's preferences into a voice
 * volume, two text colors and a text-on-voice flag. The getters only expose these fields, so they
 * change only when ReflectChrPrefs runs again with non-null inputs.
 */
using UnityEngine;

namespace ADV.Data
{
    /// <summary>
    /// 反映された情報を参照可能にする、それ以外変更不可能なクラス.
    /// </summary>
    public class ChrPrefsReflectData : IVolumeTextColorGetter
    {
        /// <summary>
        /// 文字列化して返す.
        /// </summary>
        /// <returns>文字列</returns>
        public override string ToString()
        {
            // Only the volume and the two colors are formatted; the text-on-voice flag is left
            // out.
            return string.Format(
                "voiceVolume:{0},textColor:{1},alreadReadTextColor:{2}",
                _voiceVolume,
                _textColor,
                _alreadyReadTextColor);
        }

        /// <summary>
        /// 音量を返す.
        /// </summary>
        /// <value>音量</value>
        public float voiceVolume { get { return _voiceVolume; } }

        /// <summary>
        /// 表示テキストの色（通常）を返す.
        /// </summary>
        public Color textColor { get { return _textColor; } }

        /// <summary>
        /// 表示テキストの色（既読）を返す.
        /// </summary>
        public Color alreadyReadTextColor { get { return _alreadyReadTextColor; } }

        /// <summary>
        /// Voice時にテキスト表示を行うか否かを返す.
        /// </summary>
        public bool isTextDisplayOnVoice { get { return _isTextDisplayOnVoice; } }

        /// <summary>
        /// キャラ設定の情報を反映する.
        /// </summary>
        /// <param name="data">ゲーム設定の反映データ</param>
        /// <param name="prefs">ゲーム情報</param>
        /// <param name="chrPrefs">キャラのゲーム情報</param>
        /// <param name="totalVolume">全体ボリューム</param>
        public void ReflectChrPrefs(
            GamePreferencesReflectData data,
            GamePreferences prefs,
            ChrPrefs chrPrefs,
            float totalVolume)
        {
            // A null input returns early and keeps the values of the previous call, or the field
            // defaults before the first one. Otherwise voice volume is the character's volume
            // times the game-wide one, e.g. 0.5 times 0.8 gives 0.4, or 0 when the character's
            // voice is disabled, and text is forced on whenever that result is 0.
            if (data == null || prefs == null || chrPrefs == null)
            {
                return;
            }

            // ボイスはフォーカスされてなくても読み上げる
            _voiceVolume = chrPrefs.isVoiceEnabled ? chrPrefs.voiceVolume * data.voiceVolume : 0;

            // テキストの色反映.
            _isTextDisplayOnVoice = data.isTextDisplayOnVoice || _voiceVolume == 0;
            // The common flag selects the game-wide colors; otherwise each character's packed
            // ARGB32 values are converted to Color.
            if (prefs.isTextColorCommon)
            {
                _textColor = data.textColor;
                _alreadyReadTextColor = data.alreadyReadTextColor;
            }
            else
            {
                _textColor = VELVEREN.Display.ColorTool.ConvertARGB32ToColor(chrPrefs.textColor);
                _alreadyReadTextColor = VELVEREN.Display.ColorTool.ConvertARGB32ToColor(chrPrefs.alreadyReadTextColor);
            }
        }

        private float _voiceVolume;
        private Color _textColor;
        private Color _alreadyReadTextColor;
        private bool _isTextDisplayOnVoice;
    }
}
