/*
 * Caches layout facts about a UI Text for JPNTextHypenator: its RectTransform, line count and
 * space width. Assigning text refreshes the transform and calls Setup, which asks JPNTextHypenator
 * for both metrics. A positive lineCount passed to Setup overrides the computed one.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ADV
{
    public class JPNTextHypenatorInfo
    {
        private Text _text;
        private RectTransform _textTrs;

        public RectTransform textTransform { get { return _textTrs; } }

        private int _lineCount;
        public int lineCount { get { return _lineCount; } }

        private float _spaceWidth;
        public float spaceWidth { get { return _spaceWidth; } }

        public Text text
        {
            get { return _text; }
            set
            {
                if (_text == value) { return; }
                _text = value;
                _textTrs = _text != null ? _text.GetComponent<RectTransform>() : null;
                Setup();
            }
        }

        public void Setup(int lineCount = 0)
        {
            if (_text != null)
            {
                if (lineCount <= 0) { lineCount = JPNTextHypenator.CalculateLineCount(_text); }
                _spaceWidth = JPNTextHypenator.CalculateSpaceWidth(_text);
            }
            else
            {
                // Without a Text, the line count defaults to 1 and the space width to 0.
                if (lineCount <= 0) { lineCount = 1; }
                _spaceWidth = 0;
            }

            _lineCount = lineCount;
        }
    }
}
