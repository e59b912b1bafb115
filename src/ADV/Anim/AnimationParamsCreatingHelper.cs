/*
 * Splits parameter text of the form name=value&name=value into pairs and yields them one at a
 * time. It reuses a single shared instance whose index, name and value fields are overwritten
 * before each yield. The success flag starts true and turns false on any malformed pair or when a
 * consumer calls SetFailed. Pairs that the consumer hands back through AppendExtendParam
 * accumulate until CreateExtendParams copies them out. Because callers share defaultHelper, each
 * parse must be consumed and cleared before the next one starts.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using VELVEREN.System;
using ArrayTool = VELVEREN.System.ArrayTool;
using ListTool = VELVEREN.System.Collections.Generic.ListTool;
using UnityEngine;

namespace ADV.Anim
{
    public class AnimationParamsCreatingHelper
    {
        public int index;
        public string name;
        public string value;

        /// <summary>
        /// Holds name, value, name, value in append order and survives across yields until Clear.
        /// </summary>
        private List<string> _extendParams;
        private bool _succeed;

        private static AnimationParamsCreatingHelper _default;

        private AnimationParamsCreatingHelper()
        {
        }

        public void Clear()
        {
            name = null;
            value = null;
            if (ListTool.GetCount<string>(_extendParams) > 0)
                _extendParams.Clear();
        }

        public bool isSucceed
        {
            get { return _succeed; }
        }

        public void SetFailed()
        {
            _succeed = false;
        }

        public bool isValueDefault
        {
            get { return value != null && value.ToLower() == "default"; }
        }

        public bool ValueForInteger(out int intValue)
        {
            try
            {
                intValue = int.Parse(value);
                return true;
            }
            catch (Exception)
            {
                intValue = 0;
                Debug.LogErrorFormat("変数{0}の値{1}は整数ではない", this.name, this.value);
                return false;
            }
        }

        public bool ValueForFloat(out float floatValue)
        {
            try
            {
                // Invariant culture, so 0.5 parses the same in any locale.
                floatValue = float.Parse(value, CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception)
            {
                floatValue = 0.0f;
                Debug.LogErrorFormat("変数 {0} の値 {1} は浮動小数点数ではない", this.name, this.value);
                return false;
            }
        }

        public void AppendExtendParam()
        {
            if (_extendParams == null)
                _extendParams = new List<string>(2);
            _extendParams.Add(this.name);
            _extendParams.Add(this.value);
        }

        public string[] CreateExtendParams()
        {
            return (ListTool.GetCount<string>(_extendParams) > 0) ? _extendParams.ToArray() : null;
        }

        public IEnumerable<AnimationParamsCreatingHelper> CreateWithText(string prmText)
        {
            // Because this is an iterator, Clear runs on the first MoveNext rather than at the
            // call, and it leaves the success flag to be set below.
            this.Clear();

            if (prmText == null)
            {
                Debug.LogError("prmTextがnull");
                _succeed = false;
                yield break;
            }

            _succeed = true;

            // 一つのパラメタをそれぞれ&区切りで切り分ける
            string newName, newValue;

            // Empty segments, e.g. from a=1&&b=2 or an empty string, fail as pairs with neither
            // name nor value.
            string[] prmPatts = prmText.Split('&');
            foreach (VELVEREN.System.Collections.Generic.IndexValuePair<string> prmPatt in ArrayTool.GetIndexValueEnumerable<string>(prmPatts))
            {
                // パラメタ名と値をそれぞれ = 区切りで区切る
                string p = prmPatt.value;
                int idx = p.IndexOf('=');
                // idx <= 0 covers both a missing '=' (-1) and an empty name, as in =5 (0).
                if (idx <= 0)
                {
                    newName = null;
                    newValue = null;
                }
                else
                {
                    newName = p.Substring(0, idx);
                    int len = p.Length;
                    // A trailing '=' as in time= leaves the value null, which is reported as an
                    // empty value below.
                    if (idx == len - 1)
                        newValue = null;
                    else
                        newValue = p.Substring(idx + 1, len - idx - 1);
                }

                bool isValueValid = StringTool.GetLength(newValue) > 0;
                string error;

                if (StringTool.GetLength(newName) <= 0)
                {
                    if (!isValueValid)
                        error = "パラメタ名と値が空";
                    else
                        error = "パラメタ名が空";
                }
                else if (!isValueValid)
                {
                    error = "値が空";
                }
                else
                {
                    error = null;
                }

                // エラーがあるとき
                if (error != null)
                {
                    // Bad pairs are logged with their position and skipped; the remaining pairs
                    // are still yielded.
                    _succeed = false;
                    Debug.LogErrorFormat("{0}(index:{1})", error, prmPatt.index);
                    continue;
                }

                // データの成立
                this.index = prmPatt.index;
                this.name = newName;
                this.value = newValue;
                // Yields this same object, so a consumer must read name and value before
                // advancing.
                yield return this;
            }
        }

        public static AnimationParamsCreatingHelper defaultHelper
        {
            get
            {
                if (_default == null)
                    _default = new AnimationParamsCreatingHelper();
                return _default;
            }
        }
    }
}
