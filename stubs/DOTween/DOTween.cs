// Stand-in for DOTween (DG.Tweening): DOTween.To tweens a float from the getter's value to an end value
// over a duration, advancing with the frame loop by the frame time; each step sets the value and
// calls OnUpdate, the last step (the end value) calls OnComplete, then the tween is done. The value moves
// linearly. Kill stops a tween (with complete = true it first jumps to the end and calls OnComplete).
// A callback's exception is logged and the tween goes on.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public class Tweener
    {
        readonly DOGetter<float> m_Getter;
        readonly DOSetter<float> m_Setter;
        readonly float m_End;
        readonly float m_Duration;
        float m_Start;
        float m_Elapsed;
        bool m_Started;
        internal TweenCallback onUpdate;
        internal TweenCallback onComplete;
        internal bool active = true;

        internal Tweener(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            m_Getter = getter;
            m_Setter = setter;
            m_End = endValue;
            m_Duration = duration;
        }

        internal void Step(float deltaTime)
        {
            if (!m_Started)
            {
                m_Started = true;
                m_Start = m_Getter();
            }
            m_Elapsed += deltaTime;
            float t = m_Duration > 0f ? Mathf.Clamp01(m_Elapsed / m_Duration) : 1f;
            m_Setter(t < 1f ? m_Start + (m_End - m_Start) * t : m_End);
            Call(onUpdate);
            if (t >= 1f && active)
            {
                active = false;
                Call(onComplete);
            }
        }

        internal void Finish()
        {
            m_Setter(m_End);
            Call(onUpdate);
            Call(onComplete);
        }

        static void Call(TweenCallback callback)
        {
            if (callback == null) return;
            try
            {
                callback();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    public static class DOTween
    {
        static readonly List<Tweener> s_Tweens = new List<Tweener>();

        static DOTween()
        {
            Engine.FrameTicked += Update;
        }

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            Tweener tween = new Tweener(getter, setter, endValue, duration);
            s_Tweens.Add(tween);
            return tween;
        }

        static void Update(float deltaTime)
        {
            foreach (Tweener tween in s_Tweens.ToArray())
                if (tween.active) tween.Step(deltaTime);
            s_Tweens.RemoveAll(t => !t.active);
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tweener
        {
            t.onUpdate = action;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tweener
        {
            t.onComplete = action;
            return t;
        }
    }

    public static class TweenExtensions
    {
        public static void Kill(this Tweener t, bool complete = false)
        {
            if (!t.active) return;
            t.active = false;
            if (complete) t.Finish();
        }
    }
}
