/*
 * A Unity component that turns a list of serialized animation settings into TransformAnimators and
 * drives them from a coroutine. HitTrigger, depending on the trigger style, calls StartAnim. On
 * first use, StartAnim fixes each data entry, keeps only the entries Create accepts, then restarts
 * every animator and a single ticker coroutine. Enum settings are serialized as strings and parsed
 * back by the two Fix methods.
 */
using VELVEREN.System;
using VELVEREN.Trigger;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace VELVEREN.Anim
{
    [Serializable]
    public class TransformAnimatorComponent : MonoBehaviour, ITrigger
    {
        /// <summary>
        /// Adds string copies of the two enums; the overridden setters keep each string in step,
        /// and Fix parses them back into the base fields.
        /// </summary>
        [Serializable]
        public class AnimationData : TransformAnimator.Data
        {
            [SerializeField] private string _animStyleStr;
            [SerializeField] private string _curveStyleStr;


            //================================================================
            // Set,Get
            //================================================================
            public override TransformAnimator.AnimStyle animStyle
            {
                // Only the setter is overridden; reads still go to the base getter.
                set
                {
                    base.animStyle = value;
                    _animStyleStr = value.ToString();
                }
            }

            public override CurveStyle curveStyle
            {
                set
                {
                    base.curveStyle = value;
                    _curveStyleStr = value.ToString();
                }
            }

            //================================================================
            // constructor
            //================================================================
            public AnimationData()
            {
                // Going through the setters also fills the string fields with the Nil and Linear
                // names.
                animStyle = TransformAnimator.AnimStyle.Nil;
                curveStyle = CurveStyle.Linear;
            }

            //================================================================
            // Sugar
            //================================================================



            public override void Fix()
            {
                // The enum values are then rebuilt from the serialized strings, replacing whatever
                // the base fields held.
                base.Fix();
                TransformAnimator.AnimStyle animStyle;
                EnumTool.TryParse(typeof(TransformAnimator.AnimStyle), _animStyleStr, out animStyle);
                this.animStyle = animStyle;
                CurveStyle curveStyle;
                EnumTool.TryParse(typeof(CurveStyle), _curveStyleStr, out curveStyle);
                this.curveStyle = curveStyle;
            }
        }


        [SerializeField] private string _triggerStyleStr;
        /// <summary>
        /// Not serialized; it is set only by Fix or by the triggerStyle setter, which also updates
        /// the string.
        /// </summary>
        private TriggerStyle _triggerStyle;
        [SerializeField] private bool _triggerOnStart;
        [SerializeField] private AnimationData[] _animationDataArray;
        TransformAnimator[] _animators;
        private Coroutine _ticker;

      
        public TriggerStyle triggerStyle
        {
            get => _triggerStyle;
            set
            {
                _triggerStyle = value;
                _triggerStyleStr = _triggerStyle.ToString();
            }
        }

        public bool triggerOnStart
        {
            get => _triggerOnStart;
        }

        public int animationDataCount
        {
            get => ArrayTool.GetCount(_animationDataArray);
        }

        public AnimationData AnimationDataAtIndex(int index)
        {
            return ArrayTool.GetAt(_animationDataArray, index);
        }

        public void Fix()
        {
            EnumTool.TryParse(typeof(TriggerStyle), _triggerStyleStr, out _triggerStyle);
        }

        public void HitTrigger()
        {
            switch(_triggerStyle)
            {
                case TriggerStyle.None:
                    return;

                case TriggerStyle.Once:
                    // Once drops to None before starting, so later hits are ignored.
                    _triggerStyle = TriggerStyle.None;
                    StartAnim();
                    break;
                
                case TriggerStyle.Any:
                    StartAnim();
                    break;
            }
        }

        public void StartAnim()
        {
            var animDataCount = ArrayTool.GetCount(_animationDataArray);
            if (animDataCount == 0)
            {
                return;
            }
            // Animators are built only once; if no entry yields a valid animator, _animators stays
            // null and building is retried on the next call.
            if (_animators == null)
            {
                List<TransformAnimator> animators = null;
                foreach (var animData in _animationDataArray)
                {
                    if (animData != null)
                    {
                        animData.Fix();
                        var animator = TransformAnimator.Create(animData);
                        if(animator != null)
                        {
                            if (animators == null)
                            {
                                // The list is created only when the first valid animator appears.
                                animators = new List<TransformAnimator>(animDataCount);
                            }
                            animators.Add(animator);
                        }
                    }
                }
                if (animators != null)
                {
                    _animators = animators.ToArray();
                }
            }

            if (_animators != null)
            {
                foreach (var animator in _animators)
                {
                    // Every animator's clock is reset together, including animators still mid-run.
                    animator.Start();
                }
                // Each start replaces the running coroutine, so only one ticker advances the
                // animators.
                if (_ticker != null)
                {
                    StopCoroutine(_ticker);
                }
                _ticker = StartCoroutine(Ticker());
            }
        }

        private void Start()
        {
            if (_triggerOnStart)
            {
                TriggerTool.HitTriggerIfNeeded(this);
            }
        }

        IEnumerator Ticker()
        {
            bool notFinished;
            do
            {
                // Yields first, so the first advance happens on the next frame, using that frame's
                // deltaTime.
                yield return null;
                var deltaTime = Time.deltaTime;
                notFinished = false;
                // Every animator is ticked each frame; finished ones return true at once, and the
                // loop ends when all of them report finished.
                foreach (var animator in _animators)
                {
                    if (!animator.Anim(deltaTime))
                    {
                        notFinished = true;
                    }
                }
            } while (notFinished);
        }
    }
}
