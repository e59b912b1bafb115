/*
 * Base parameter set for an animation. It understands only the wait flag and keeps every other
 * key=value pair as an unparsed extension entry. Subclasses override the numeric properties and
 * ModifyParamWithHelper to claim their own keys. ModifyParamsWithText walks the pairs produced by
 * the shared helper and marks the parse failed when any pair is rejected. Only on success does it
 * copy the collected extension pairs out of the helper, and it clears the helper either way.
 */
using System.Globalization;
using UnityEngine;

namespace ADV.Anim
{
    public class AnimationParams
    {
        /// <summary>
        /// Flat name/value list: each even index holds a name and the next index its value, e.g.
        /// a=1&amp;b=2 gives {a,1,b,2}; null when there were none.
        /// </summary>
        private string[] _extendParams;
        private bool _forWaiting;

        public AnimationParams()
        {
            _extendParams = null;
            _forWaiting = false;
        }

        public virtual bool isForWaiting
        {
            get { return _forWaiting; }
        }

        public virtual float count
        {
            get { return 1.0f; }
        }

        public virtual float time
        {
            get { return 0.0f; }
        }

        public virtual float width
        {
            get { return 0.0f; }
        }

        public string ExtractParamFor(string key)
        {
            if (_extendParams == null)
                return null;
            int count = _extendParams.Length;
            // The first matching name wins when a name appears more than once.
            for (int i = 0; i < count; i += 2)
            {
                if (_extendParams[i] == key)
                    return _extendParams[i + 1];
            }
            return null;
        }

        public bool ExtractFloatParamFor(string key, out float value)
        {
            value = float.NaN;
            string strVal = this.ExtractParamFor(key);
            if (strVal == null)
                return false;
            // Parsed with the invariant culture, so 1.5 reads the same in any locale; value stays
            // NaN when the key is absent.
            return float.TryParse(strVal, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        public bool ExtractWebColorParamFor(string key, out Color value)
        {
            string strVal = this.ExtractParamFor(key);
            if (strVal != null)
            {
                VELVEREN.Display.ColorTool.ConvertWebColorToColor(strVal, out value);
                return true;
            }
            else
            {
                value = Color.white;
                return false;
            }
        }

        public virtual bool ModifyParamWithHelper(AnimationParamsCreatingHelper hlpr)
        {
            string name = hlpr.name;
            if (name == "wait")
            {
                try
                {
                    // Convert.ToBoolean on a string accepts only true or false in any casing;
                    // other text makes the whole parse fail.
                    _forWaiting = System.Convert.ToBoolean(hlpr.value);
                }
                catch
                {
                    return false;
                }
            }
            else
            {
                hlpr.AppendExtendParam();
            }

            return true;
        }

        public bool ModifyParamsWithText(string prmText)
        {
            if (prmText == null)
            {
                Debug.LogError("prmTextがnull");
                return false;
            }

            AnimationParamsCreatingHelper hlpr = AnimationParamsCreatingHelper.defaultHelper;
            foreach (AnimationParamsCreatingHelper hlpr2 in hlpr.CreateWithText(prmText))
            {
                if (!this.ModifyParamWithHelper(hlpr2))
                {
                    hlpr.SetFailed();
                }
            }

            bool ok = hlpr.isSucceed;
            if (ok)
            {
                _extendParams = hlpr.CreateExtendParams();
            }
            hlpr.Clear();
            return ok;
        }
    }
}
