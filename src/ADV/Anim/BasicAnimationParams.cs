/*
 * Parameter set with count, time and width, each parsed as an invariant-culture float from text.
 * The defaults are one repetition, zero time and zero width. Any other key, including resource,
 * falls through to the base class, which reads wait and stores the rest as extension pairs.
 */
using UnityEngine;

namespace ADV.Anim
{
    public class BasicAnimationParams : AnimationParams
    {
        private float _count;
        private float _time;
        private float _width;

        public BasicAnimationParams()
        {
            _count = 1.0f;
            _time = 0.0f;
            _width = 0.0f;
        }

        public BasicAnimationParams(float count, float time, float width)
        {
            _count = count;
            _time = time;
            _width = width;
        }

        public override float count
        {
            get { return _count; }
        }

        public override float time
        {
            get { return _time; }
        }

        public override float width
        {
            get { return _width; }
        }

        // KVを解析して変数初期化する
        public override bool ModifyParamWithHelper(AnimationParamsCreatingHelper hlpr)
        {
            string name = hlpr.name;

            bool rv = true;
            switch (name)
            {
                case "count":
                    // ValueForFloat writes 0 into the field on failure, so count=x leaves count at
                    // 0 and makes the whole parse fail.
                    rv = hlpr.ValueForFloat(out _count);
                    break;

                case "time":
                    rv = hlpr.ValueForFloat(out _time);
                    break;

                case "width":
                    rv = hlpr.ValueForFloat(out _width);
                    break;

                case "resource":
                    return base.ModifyParamWithHelper(hlpr);

                default:
                    return base.ModifyParamWithHelper(hlpr);
            }
            return rv;
        }
    }
}
