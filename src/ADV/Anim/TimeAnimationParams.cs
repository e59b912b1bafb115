/*
 * Parameter set that parses only time as a float, defaulting to zero, and hands wait and every
 * other key to the base class.
 */
using UnityEngine;

namespace ADV.Anim
{
    public class TimeAnimationParams : AnimationParams
    {
        private float _time;

        public override float time
        {
            get { return _time; }
        }

        public TimeAnimationParams()
        {
            _time = 0.0f;
        }

        public TimeAnimationParams(float time)
        {
            _time = time;
        }

        public override bool ModifyParamWithHelper(AnimationParamsCreatingHelper hlpr)
        {
            bool rv = true;
            string name = hlpr.name;
            if (name == "time")
            {
                // A bad value sets time to 0 and fails the parse.
                rv = hlpr.ValueForFloat(out _time);
            }
            else
            {
                return base.ModifyParamWithHelper(hlpr);
            }
            return rv;
        }
    }
}
