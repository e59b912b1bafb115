using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace ADV
{
    /// <summary>
    /// Breaks text into lines that fit the width of the box given by JPNTextHypenatorInfo, and the
    /// lines into pages of the box's line count.
    /// </summary>
    public class JPNTextHypenator
    {
        /// <summary>
        /// Characters that may not begin a line (kinsoku); with kickout they stay on the line before.
        /// </summary>
        private const string KICKOUT_CHARS = "、。，．」』）！？ぁぃぅぇぉっゃゅょゎァィゥェォッャュョヮー";

        /// <summary>
        /// One string a page, its lines joined by "\n". With returnToSpace the line returns of the
        /// text become spaces. Without a measuring text in info, lines break only at line returns.
        /// </summary>
        public List<string> ConvertText(JPNTextHypenatorInfo info, string text, bool kickout, bool returnToSpace)
        {
            var pages = new List<string>();
            var lines = new List<string>();
            var line = new StringBuilder();
            Text measure = info.text;
            float maxWidth = measure != null ? info.textTransform.rect.width : float.MaxValue;
            float lineWidth = 0;
            foreach (char c0 in text)
            {
                char c = c0;
                if (c == '\r') { continue; }
                if (c == '\n')
                {
                    if (!returnToSpace)
                    {
                        AddLine(info, pages, lines, line);
                        lineWidth = 0;
                        continue;
                    }
                    c = ' ';
                }
                float width = measure == null ? 0 : c == ' ' ? info.spaceWidth : CharacterWidth(measure, c);
                if (line.Length > 0 && lineWidth + width > maxWidth && !(kickout && KICKOUT_CHARS.IndexOf(c) >= 0))
                {
                    AddLine(info, pages, lines, line);
                    lineWidth = 0;
                }
                line.Append(c);
                lineWidth += width;
            }
            if (line.Length > 0)
            {
                AddLine(info, pages, lines, line);
            }
            if (lines.Count > 0)
            {
                pages.Add(string.Join("\n", lines));
            }
            return pages;
        }

        /// <summary>
        /// Ends the line; a page is closed once it holds the box's line count.
        /// </summary>
        private static void AddLine(JPNTextHypenatorInfo info, List<string> pages, List<string> lines, StringBuilder line)
        {
            lines.Add(line.ToString());
            line.Length = 0;
            if (lines.Count == info.lineCount)
            {
                pages.Add(string.Join("\n", lines));
                lines.Clear();
            }
        }

        private static float CharacterWidth(Text text, char c)
        {
            text.text = c.ToString();
            return text.preferredWidth;
        }

        /// <summary>
        /// Lines of the text's font size and line spacing that fit the height of its rect.
        /// </summary>
        public static int CalculateLineCount(Text text)
        {
            return Mathf.FloorToInt(text.rectTransform.rect.height / (text.fontSize * text.lineSpacing));
        }

        public static float CalculateSpaceWidth(Text text)
        {
            return CharacterWidth(text, ' ');
        }
    }
}
