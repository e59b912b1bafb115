/*
 * Converts colors between Unity's float Color, packed 32-bit ARGB integers, and '#rrggbb' or
 * '#aarrggbb' web strings.
 */
using UnityEngine;

namespace VELVEREN.Display {
    public static class ColorTool {
        /// <summary>
        /// Alpha sits in bits 24 to 31, followed by red, green and blue; each byte is divided by
        /// 255. Example: 0x80FF0000 gives r 1, g 0, b 0 and a 128/255.
        /// </summary>
        public static Color ConvertARGB32ToColor(uint color) {
            return new Color((float)((color >> 16) & 0xff) / 255.0f,
                             (float)((color >>  8) & 0xff) / 255.0f,
                             (float)((color >>  0) & 0xff) / 255.0f,
                             (float)((color >> 24) & 0xff) / 255.0f);
        }

        public static uint ConvertColorToARGB32(Color color) {
            return (MulRoundClamp(color.a) << 24)
                 | (MulRoundClamp(color.r) << 16)
                 | (MulRoundClamp(color.g) <<  8)
                 | (MulRoundClamp(color.b) <<  0);
        }

        /// <summary>
        /// Scales a channel to 0 to 255, rounds it and clamps it, so values outside 0 to 1 still
        /// fit in one byte; 1.2 gives 306, which is clamped to 255.
        /// </summary>
        private static uint MulRoundClamp(float cpnt) {
            return (uint)Mathf.Clamp(Mathf.Round(cpnt * 255.0f), min : 0.0f, max : 255.0f);
        }

        /// <summary>
        /// On failure, color is set to white and false is returned.
        /// </summary>
        public static bool ConvertWebColorToColor(string web, out Color color) {
            if (web == null) {
                Debug.LogError("webがnull");
                color = Color.white;
                return false;
            }

            int suffixLength = web.Length;
            int charLength;
            float ca;
            switch (suffixLength) {
            case 7: {   // #rrggbb
                charLength = 0;
                ca = 1.0f;
                break;
            }
            case 9: {  // #aarrggbb
                // Starting the counter at -2 makes the alpha pair complete at 0 and the red, green
                // and blue pairs at 2, 4 and 6, the same counts the 7-character form reaches.
                charLength = -2;
                ca = 0.0f;
                break;
            }
            default: {
                Debug.LogErrorFormat("web {0} が正しくない", web);
                color = Color.white;
                return false;
            }}

            float cr = 0.0f;
            float cg = 0.0f;
            float cb = 0.0f;
            float c  = 0.0f;

            int cv = 0;
            int pv = 0;

            // State 0 expects the '#'; after that the state only needs to be non-zero.
            int state = 0;
            foreach (var ch in web) {
                switch (state) {
                case 0: {
                    if (ch != '#') {
                        Debug.LogErrorFormat("web {0} が正しくない", web);
                        color = Color.white;
                        return false;
                    }
                    state = 1;
                    break;
                }
                default: {
                    // pv keeps the previous digit, so on every second digit the pair combines as
                    // pv*16+cv. Example: #ff8000 completes 255 at count 2 (red 1.0), 128 at count
                    // 4 (green 128/255) and 0 at count 6 (blue).
                    pv = cv;
                    if ('0' <= ch && ch <= '9') {
                        cv = ch - '0';
                    } else if ('a' <= ch && ch <= 'f') {
                        cv = ch - 'a' + 10;
                    } else if ('A' <= ch && ch <= 'F') {
                        cv = ch - 'A' + 10;
                    }
                    charLength++;
                    if (charLength % 2 == 0) {
                        c = ((float)(pv * 16 + cv)) / 255.0f;
                    }
                    switch (charLength) {
                    case 0: {
                        ca = c;
                        break;
                    }
                    case 2: {
                        cr = c;
                        break;
                    }
                    case 4: {
                        cg = c;
                        break;
                    }
                    case 6: {
                        cb = c;
                        break;
                    }
                    default: {
                        break;
                    }}

                    state++;
                    break;
                }}
            }

            color = new Color(cr, cg, cb, ca);
            return true;
        }
    }
}
