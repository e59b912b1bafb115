/*
 * Plays a position animation over groups of GameObjects. Data holds the timing, curve, offset and
 * grouped element list, and the animator built from it records each element's starting local
 * position. Groups start one after another, each delayed by sectionDelayTime and lasting
 * sectionTime, and each group's progress passes through BuiltinCurve before it is applied. Callers
 * build through Create, which rejects null or invalid data, then call Start, then call Anim once
 * per frame until it returns true. Anim does nothing before Start because the constructor marks
 * the animator finished.
 */
using VELVEREN.System;
using VELVEREN.System.Collections.Generic;
using System;
using UnityEngine;

namespace VELVEREN.Anim
{
    /// <summary>
    /// アニメ単位
    /// </summary>
    public class TransformAnimator
    {
        /// <summary>
        /// Base settings for one animation. Fix zeroes negative delays, and isValid requires a
        /// positive sectionTime, so together they keep the total time the constructor divides by
        /// above zero.
        /// </summary>
        [Serializable]
        public abstract class Data
        {
            /// <summary>
            /// An infinite component tells CreatePos to leave that axis at its current position, so
            /// the default moves no axis at all.
            /// </summary>
            [SerializeField] private Vector3 _offset
                = Vector3.positiveInfinity;

            /// <summary>
            /// These two are not serialized; AnimationData keeps string copies of them that its Fix
            /// parses back.
            /// </summary>
            private AnimStyle _animStyle;
            private CurveStyle _curveStyle;

            [SerializeField] private float _delayTime;
            [SerializeField] private float _curveParam0;
            [SerializeField] private float _curveParam1;
            [SerializeField] private float _sectionTime;
            [SerializeField] private float _sectionDelayTime;
            /// <summary>
            /// Group sizes passed together with _elements to JaggedListController to build the
            /// jagged group array.
            /// </summary>
            [SerializeField] private int[] _elementCounts;
            [SerializeField] private GameObject[] _elements;

            //================================================================
            // Set,Get
            //================================================================
            /// <summary>
            /// animStyle を指定してください。
            /// </summary>
            public virtual AnimStyle animStyle
            {
                get => _animStyle;
                set => _animStyle = value;
            }

            /// <summary>
            /// 動きのカーブ
            /// </summary>
            public virtual CurveStyle curveStyle
            {
                get => _curveStyle;
                set => _curveStyle = value;
            }

            public float popupCurveMaxRatio
            {
                get => _curveParam0;
                set => SetPopupCurveMaxRatio(value);
            }

            /// <summary>
            /// ポップアップカーブの最大値になるタイミング(*1.0fを推奨)
            /// </summary>
            /// <param name="value"></param>
            public void SetPopupCurveMaxRatio(float value)
            {
                _curveParam0 = value;
            }

            public float popupCurveMaxRatioRatio
            {
                get => _curveParam1;
                set => SetPopupCurveMaxRatioRatio(value);
            }

            /// <summary>
            /// ポップアップカーブの最大値になるタイミングの比率(0.5f を推奨)
            /// </summary>
            /// <param name="value"></param>
            public void SetPopupCurveMaxRatioRatio(float value)
            {
                // Kept within 0..1; Fix repeats this clamp for Popup curves because serialized
                // values reach the field without going through this setter.
                _curveParam1 = Mathf.Clamp(value, 0.0f, 1.0f);
            }

            public float delayTime => _delayTime;
            public float sectionTime => _sectionTime;
            public float sectionDelayTime => _sectionDelayTime;

            public Vector3 offset
            {
                get => _offset;
                set => _offset = value;
            }

            //================================================================
            // Sugar
            //================================================================
            /// <summary>
            /// AnimationDataへのセット処理が終わったら
            /// Animator側から呼ばれます。
            /// </summary>
            public virtual void Fix()
            {
                // Negative delays are zeroed so start ratios stay non-negative and the total time
                // cannot fall below sectionTime.
                if (_delayTime < 0.0f)
                {
                    _delayTime = 0.0f;
                }

                if (_sectionDelayTime < 0.0f)
                {
                    _sectionDelayTime = 0.0f;
                }

                FixCurveParams();
            }

            public void FixCurveParams()
            {
                // Only Popup has a parameter rule; other curve styles pass through unchanged.
                switch (_curveStyle)
                {
                    case CurveStyle.Popup:
                        _curveParam1 = Mathf.Clamp(_curveParam1, 0.0f, 1.0f);
                        break;
                }
            }

            public bool isValid
            {
                get
                {
                    // Invalid when the style is Nil, sectionTime is not positive, or no elements
                    // are given; otherwise valid only if at least one element is non-null.
                    if (_animStyle == AnimStyle.Nil
                        || _sectionTime <= 0.0f
                        || ArrayTool.GetCount(_elements) == 0)
                    {
                        return false;
                    }

                    foreach (var element in _elements)
                    {
                        if (element != null)
                        {
                            return true;
                        }
                    }
                    return false;
                }
            }


            //================================================================
            // Internal
            //================================================================

            public GameObject[][] CreateElementsArray()
            {
                return JaggedListController<GameObject>.CreateJaggedArray(_elementCounts, _elements);
            }
        }

        public enum AnimStyle : byte
        {
            Nil,
            Move,
        }

        Data _data;
        GameObject[][] _elementsArray;
        Vector3[][] _posArray;
        float _time;
        float _totalTime;
        /// <summary>
        /// Each group's start time as a fraction of _totalTime; _unitRatio is one section's length
        /// as the same kind of fraction.
        /// </summary>
        float[] _startRatios;
        float _unitRatio;
        bool _finished;

        public TransformAnimator(Data data)
        {
            var groupElementArray = data.CreateElementsArray();
            var groupCount = groupElementArray.Length;
            if (groupCount == 0)
            {
                Debug.LogError("有効なセクションが存在しない");
                return;
            }

            var delayTime = data.delayTime;
            var sectionTime = data.sectionTime;
            var sectionDelayTime = data.sectionDelayTime;

            // Example: delay 0.5, sectionTime 1, sectionDelayTime 0.25 and 3 groups give 0.5 + 1 +
            // 0.5 = 2 seconds, so unitRatio is 0.5 and the start ratios are 0.25, 0.375 and 0.5;
            // the last group ends exactly at ratio 1.
            var totalTime = delayTime + sectionTime + sectionDelayTime * (groupCount - 1);
            var unitRatio = sectionTime / totalTime;

            var groupArray = new Vector3[groupCount][];
            float[] startRatios = new float[groupCount];
            float startTime = delayTime;
            for (int i = 0; i < groupCount; ++i)
            {
                var groupElements = groupElementArray[i];
                var elementCount = groupElements.Length;
                var elmGroup = new Vector3[elementCount];
                for (int j = 0; j < elementCount; ++j)
                {
                    var element = groupElements[j];
                    if (element != null)
                    {
                        // Recorded local positions are the end points the Move style settles on;
                        // slots for null elements keep Vector3.zero.
                        elmGroup[j] = element.transform.localPosition;
                    }
                    groupArray[i] = elmGroup;
                }
                startRatios[i] = startTime / totalTime;
                startTime += sectionDelayTime;
            }

            _data = data;
            _totalTime = totalTime;
            _unitRatio = unitRatio;
            _startRatios = startRatios;
            _elementsArray = groupElementArray;
            _posArray = groupArray;
            // Starts out finished so Anim returns at once until Start is called.
            _finished = true;
        }

        //================================================================
        // プロパティ
        //================================================================
        public Data data => _data;

        //================================================================
        // Loop
        //================================================================

        public void Start()
        {
            // Resets only the clock; recorded positions come from construction, so every restart
            // moves toward the same targets.
            _finished = false;
            _time = 0.0f;
        }

        public bool Anim(float deltaTime)
        {
            if (_finished)
            {
                return true;
            }

            _time += deltaTime;
            // The final step is forced to ratio 1 so every group lands on its final curve value
            // even when time overshoots.
            _finished = _time >= _totalTime;
            float ratio;
            if (_finished)
            {
                ratio = 1.0f;
            }
            else
            {
                ratio = _time / _totalTime;
            }
            Reflect(ratio);
            return _finished;
        }

        private void Reflect(float ratio)
        {
            var screenHeight = Screen.height;
            int animStyle = (byte)_data.animStyle;
            var offset = _data.offset;

            var GroupCount = _elementsArray.Length;
            for (int i = 0; i < GroupCount; ++i)
            {
                var elements = _elementsArray[i];
                if (elements == null)
                {
                    continue;
                }
                float startRatio = _startRatios[i];

                // Maps the overall ratio to this group's own progress: 0 before its start, linear
                // within its section, 1 after it. Example: ratio 0.3 with start 0.25 and unit 0.5
                // gives 0.1.
                if (ratio < startRatio)
                {
                    startRatio = 0.0f;
                }
                else if (ratio < startRatio + _unitRatio)
                {
                    startRatio = (ratio - startRatio) / _unitRatio;
                }
                else
                {
                    startRatio = 1.0f;
                }
                startRatio = BuiltinCurve.Calc(_data.curveStyle, startRatio, _data.popupCurveMaxRatio, _data.popupCurveMaxRatioRatio);

                var posArray = _posArray[i];
                var elementCount = ArrayTool.GetCount(elements);
                for (int j = 0; j < elementCount; ++j)
                {
                    var element = elements[j];
                    if (element == null)
                    {
                        continue;
                    }

                    switch (animStyle)
                    {
                        case (int)AnimStyle.Move:
                            // Progress is inverted so elements begin displaced by the full offset
                            // and reach the recorded position when the curve reaches 1.
                            SetPosition(element, posArray[j], offset, 1.0f - startRatio);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// recPos is a struct copy, so overwriting its components leaves _posArray unchanged.
        /// </summary>
        private void SetPosition(GameObject element, Vector3 recPos, Vector3 offset, float ratio)
        {
            var mt = element.transform;
            var pos = mt.localPosition;

            recPos.x = CreatePos(pos.x, recPos.x, offset.x, ratio);
            recPos.y = CreatePos(pos.y, recPos.y, offset.y, ratio);
            recPos.z = CreatePos(pos.z, recPos.z, offset.z, ratio);
            mt.localPosition = recPos;
        }

        private static float CreatePos(float pos, float recPos, float offset, float ratio)
        {
            float newPos;
            // An infinite offset keeps the element's current coordinate on that axis; otherwise
            // the result is the recorded coordinate plus the scaled offset. Example: recorded 100,
            // offset -50 and ratio 0.4 give 80.
            if (float.IsInfinity(offset))
            {
                newPos = pos;
            }
            else
            {
                newPos = recPos + offset * ratio;
            }
            return newPos;
        }

        //================================================================
        // Create
        //================================================================

        public static TransformAnimator Create(Data data)
        {
            // Returns null instead of an animator for null or invalid data.
            if ((data == null) || (!data.isValid))
            {
                return null;
            }

            return new TransformAnimator(data);
        }
    }
}
