/*
 * Animates a UI Image every frame by style: Blink toggles alpha between 0 and 1, AlphaFading fades
 * alpha along the absolute cosine, and VerticalArrow shifts the position captured in Awake upward.
 * Time since _baseTime wraps at _loopTime, so ResetTime restarts the cycle. param0 is the blink
 * threshold for Blink and the travel distance for VerticalArrow.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ADV
{
    [System.Serializable]
    public class ImageAnimator : MonoBehaviour
    {
        private Image _image;
        private Vector3 _pos;

        [SerializeField]private float _loopTime;
        private float _baseTime;

        [SerializeField]private float _param0;

        public float loopTime
        {
            get { return _loopTime; }
            set
            {
                // Zero or negative loop times are ignored, because repeatedTime wraps at _loopTime
                // and animRatio divides by it.
                if (value <= 0 || value == _loopTime) { return; }
                _loopTime = value;
            }
        }

        public float param0
        {
            get { return _param0; }
            set
            {
                if (_param0 == value) { return; }

                switch (_style)
                {
                    case Style.Blink:
                        // For Blink the threshold must lie within 0 to _loopTime, and out-of-range
                        // values are dropped; while style is None or AlphaFading, any change is
                        // dropped.
                        if (value >= 0 && value <= _loopTime) { _param0 = value; }
                        break;

                    case Style.VerticalArrow:
                        _param0 = value;
                        break;
                }
            }
        }

        public enum Style : byte
        {
            None,
            Blink,
            AlphaFading,
            VerticalArrow,
        }

        [SerializeField]private Style _style;
        public Style style
        {
            get { return _style; }
            set
            {
                if (value == _style) { return; }
                _style = value;
                StyleSetted();
            }
        }

        private void StyleSetted()
        {
            if (_image == null) { return; }

            var setAlpha255 = false;
            switch (_style)
            {
                case Style.None:
                case Style.VerticalArrow:
                    setAlpha255 = true;
                    break;
            }

            if (setAlpha255)
            {
                var c = _image.color;
                // Update never drives alpha for these styles, so it is set once here to a fixed
                // value.
                c.a = 255;
                _image.color = c;
            }
        }

        private bool _hidden;
        public bool hidden
        {
            get { return !enabled; }
            set
            {
                if (value == !enabled) { return; }
                enabled = !value;
                _image.enabled = !value;
            }
        }

        public void ResetTime()
        {
            _baseTime = Time.time;
        }

        private void Awake()
        {
            _image = GetComponent<Image>();
            _pos = transform.localPosition;

            if (_image != null)
            {
                // The component starts enabled exactly when the Image is, so hidden matches the
                // Image's visibility.
                enabled = _image.enabled;
            }

            StyleSetted();
            ResetTime();
        }

        private float repeatedTime
        {
            // Example: with _loopTime 2 and 5.5 s since ResetTime, repeatedTime is 1.5 and
            // animRatio is 0.75.
            get { return Mathf.Repeat(Time.time - _baseTime, _loopTime); }
        }
        private float animRatio
        {
            get { return repeatedTime / _loopTime; }
        }
        private void Update()
        {
            if (_image == null) { return; }

            switch (_style)
            {
                case Style.Blink:
                    // Example: with _loopTime 1 and _param0 0.3, the image is invisible for the
                    // first 0.3 s of each cycle and opaque for the remaining 0.7 s.
                    setAlpha(repeatedTime > _param0 ? 1 : 0);
                    break;

                case Style.AlphaFading:
                    // Alpha starts at 1, falls to 0 at mid-cycle where cos(π/2) is 0, and climbs
                    // back to 1.
                    setAlpha(Mathf.Abs(Mathf.Cos(animRatio * Mathf.PI)));
                    break;

                case Style.VerticalArrow:
                    var pos = _pos;
                    // The image moves linearly up to _param0 units from _pos, then snaps back when
                    // the cycle wraps.
                    pos.y += (animRatio * _param0);
                    transform.localPosition = pos;
                    break;
            }
        }

        private void setAlpha(float alpha)
        {
            var c = _image.color;
            if (c.a != alpha)
            {
                c.a = alpha;
                _image.color = c;
            }
        }
    }
}
