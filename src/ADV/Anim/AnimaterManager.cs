/*
 * Abstract base for a per-id factory of animaters that also owns one default parameter set.
 * Subclasses supply the animater and the first default parameters. Parameter text is parsed as
 * BasicAnimationParams unless CreateAnimationParams is overridden. CreateAnimationParamsAsDefault
 * replaces the cached default only when parsing succeeds. The character and stage accessors and
 * CreateResourceKey return null unless a subclass overrides them.
 */
using UnityEngine;

namespace ADV.Anim
{
    public abstract class AnimaterManager
    {
        private string _id;
        /// <summary>
        /// Filled either by the first PrepareDefaultAnimationParams call or by a successful
        /// CreateAnimationParamsAsDefault; once set, the subclass factory is no longer asked.
        /// </summary>
        private AnimationParams _defaultParams;

        public abstract Animater CreateAnimater();
        protected abstract AnimationParams _CreateDefaultAnimationParams();

        protected AnimaterManager(string id)
        {
            _id = id;
        }

        public virtual Chr.CharacterAnimaterManager characterAnimaterManager
        {
            get { return null; }
        }

        public virtual Stage.StageAnimaterManager stageAnimaterManager
        {
            get { return null; }
        }

        public string id
        {
            get { return _id; }
        }

        public virtual string CreateResourceKey(AnimationParams prms)
        {
            return null;
        }

        public AnimationParams PrepareDefaultAnimationParams()
        {
            if (_defaultParams == null)
                _defaultParams = _CreateDefaultAnimationParams();
            return _defaultParams;
        }

        protected AnimationParams CreateTimeAnimationParams(string prmText)
        {
            // Returns null rather than a partly filled object when any key=value pair fails to
            // parse.
            TimeAnimationParams tm = new TimeAnimationParams();
            if (!tm.ModifyParamsWithText(prmText))
                return null;
            return tm;
        }

        protected AnimationParams CreateBasicAnimationParams(string prmText)
        {
            BasicAnimationParams tm = new BasicAnimationParams();
            if (!tm.ModifyParamsWithText(prmText))
                return null;
            return tm;
        }

        public virtual AnimationParams CreateAnimationParams(string prmText)
        {
            return this.CreateBasicAnimationParams(prmText);
        }

        public AnimationParams CreateAnimationParamsAsDefault(string prmText)
        {
            AnimationParams prms = this.CreateAnimationParams(prmText);
            if (prms == null)
                return null;

            _defaultParams = prms;
            return prms;
        }
    }

}
