/*
 * Drives a timed show and hide cycle for a UI object. Enabling resets the timer and flags. Once
 * delayTime passes, Showable fires, and once delayTime plus duration passes, DisShowable fires and
 * can deactivate the GameObject. Subclasses react through the OnEnable0, OnDisable0, OnShowable
 * and OnDisShowable hooks.
 */
using UnityEngine;

namespace MILAREL.UI{
    public class UITimer : MonoBehaviour
        {
            public float delayTime;
            public float duration;
            public bool ignoreTimeScale;

            /// <summary>
            /// When true, finishing the duration deactivates the object. Its OnDisable then resets
            /// the state, so enabling it again restarts the whole cycle.
            /// </summary>
            public bool disableObjWhenDurationDone = true;

            protected bool actived = false; // 是否激活过
            protected bool show = false;    // 是否显示 , 没被激活 或 延迟时间没到 都为false
            protected bool durationDone = false; // 持续时间完成

            protected float timer = 0f;

            private void OnEnable()
            {
                timer = 0;
                actived = false;
                show = false;
                durationDone = false;

                // A delay of zero or less shows the object at once, before OnEnable0 runs.
                if (delayTime <= 0f)
                {
                    Showable();
                }

                OnEnable0();
            }

            private void OnDisable()
            {
                timer = 0;
                actived = false;
                show = false;
                durationDone = false;

                OnDisable0();
            }

            private void Update()
            {
                // With ignoreTimeScale set, the step comes from RealTime.deltaTime instead of the
                // scaled Time.deltaTime.
                float dt = ignoreTimeScale ? RealTime.deltaTime : Time.deltaTime;

                timer += dt;

                // The actived flag makes Showable fire only once per enable.
                if(timer >= delayTime && !actived)
                {
                    Showable();
                }

                // A duration of zero or less never hides the object. With delay 0.5 and duration
                // 2, the hide happens on the first frame the timer passes 2.5. One large step can
                // show and hide in the same frame.
                if(timer > duration + delayTime && !durationDone && duration > 0f)
                {
                    DisShowable();
                }
            }

            public virtual void OnEnable0()
            {

            }

            public virtual void OnDisable0()
            {

            }

            /// <summary>
            /// This is public, so it can hide the object early. Setting durationDone stops Update
            /// from calling it again.
            /// </summary>
            public void DisShowable()
            {
                show = false;
                durationDone = true;
                OnDisShowable();
                
                if (disableObjWhenDurationDone)
                {
                    gameObject.SetActive(false);
                }
            }

            public virtual void OnDisShowable()
            {

            }

            public void Showable()
            {
                actived = true;
                show = true;
                OnShowable();
            }

            public virtual void OnShowable()
            {

            }

        }
}
