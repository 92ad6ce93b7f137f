// Stand-in for DOTween (DG.Tweening, tween engine): not available here, so the game's scripts run on this plain version.
// Tweens run on game time: each frame (Engine.Ticking) they advance by Time.deltaTime (Time.unscaledDeltaTime after
// SetUpdate(true)), move their target along the set Ease, raise their callbacks, and end after their duration
// (a 0-long tween ends on its first update). A tween whose UnityEngine.Object target is destroyed is killed.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T pNewValue);

    public enum LoopType
    {
        Restart,
        Yoyo,
        Incremental,
    }

    public enum RotateMode
    {
        Fast,
        FastBeyond360,
        WorldAxisAdd,
        LocalAxisAdd,
    }

    public enum UpdateType
    {
        Normal,
        Late,
        Fixed,
        Manual,
    }

    public static class DOTween
    {
        public static Ease defaultEaseType = Ease.OutQuad;
        public static bool defaultAutoKill = true;

        private static readonly List<Tween> s_Tweens = new List<Tween>();
        private static bool s_Hooked;

        internal static void Add(Tween t)
        {
            if (!s_Hooked)
            {
                s_Hooked = true;
                Engine.Ticking += Update;
            }
            s_Tweens.Add(t);
        }

        internal static void Remove(Tween t)
        {
            s_Tweens.Remove(t);
        }

        private static void Update()
        {
            foreach (Tween t in s_Tweens.ToArray())
            {
                if (!t.active) continue;
                UnityEngine.Object uo = t.target as UnityEngine.Object;
                if (t.target is UnityEngine.Object && uo == null)
                {
                    t.Kill();
                    continue;
                }
                try
                {
                    t.Advance(t.isIndependentUpdate ? Time.unscaledDeltaTime : Time.deltaTime);
                }
                catch (Exception e)
                {
                    // as DOTween's safe mode: a failing callback is logged and the other tweens go on
                    Debug.LogException(e);
                }
            }
        }

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return new TweenerCore<float>(getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t, (a, b) => a + b);
        }

        public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
        {
            return new TweenerCore<Vector3>(getter, setter, endValue, duration,
                (a, b, t) => new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t),
                (a, b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z));
        }

        public static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
        {
            return new TweenerCore<Color>(getter, setter, endValue, duration,
                (a, b, t) => new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t),
                (a, b) => new Color(a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a));
        }

        private static bool Matches(Tween t, object targetOrId)
        {
            if (!t.active || targetOrId == null) return false;
            return Equals(t.target, targetOrId) || Equals(t.id, targetOrId);
        }

        /// <summary>Kills the tweens with this target or ID (completing them first if asked); returns how many.</summary>
        public static int Kill(object targetOrId, bool complete = false)
        {
            int n = 0;
            foreach (Tween t in s_Tweens.ToArray())
            {
                if (!Matches(t, targetOrId)) continue;
                if (complete) t.Complete();
                t.Kill();
                n++;
            }
            return n;
        }

        public static int KillAll(bool complete = false)
        {
            int n = 0;
            foreach (Tween t in s_Tweens.ToArray())
            {
                if (complete) t.Complete();
                t.Kill();
                n++;
            }
            return n;
        }

        public static bool IsTweening(object targetOrId, bool alsoCheckIfIsPlaying = false)
        {
            foreach (Tween t in s_Tweens)
            {
                if (Matches(t, targetOrId) && (!alsoCheckIfIsPlaying || t.isPlaying)) return true;
            }
            return false;
        }

        /// <summary>
        /// Does nothing in this stub, unlike DOTween, which sets how many tweeners and sequences
        /// its pools hold. Here every tween is a new object made by To or a shortcut, and no tween
        /// is ever reused.
        /// </summary>
        public static void SetTweensCapacity(int tweenersCapacity, int sequencesCapacity) { }
    }

    public abstract class Tween
    {
        public object target;
        public object id;
        public float timeScale = 1f;
        public TweenCallback onPlay;
        public TweenCallback onPause;
        public TweenCallback onUpdate;
        public TweenCallback onStepComplete;
        public TweenCallback onComplete;
        public TweenCallback onKill;

        internal float duration;
        internal float delay;
        internal int loops = 1;
        internal LoopType loopType = LoopType.Restart;
        internal Ease easeType = DOTween.defaultEaseType;
        internal bool isRelative;
        internal bool isIndependentUpdate;
        internal bool autoKill = DOTween.defaultAutoKill;
        internal TweenCallback onStart;

        internal bool active = true;
        internal bool isPlaying = true;
        internal bool isComplete;
        internal bool startupDone;
        internal bool onStartCalled;
        internal float delayElapsed;
        internal float position;
        internal int completedLoops;

        protected Tween()
        {
            DOTween.Add(this);
        }

        /// <summary>Reads the start value and works out the end value (relative tweens add to the start).</summary>
        protected abstract void Startup();

        /// <summary>Sets the target to the value at eased progress t of the current loop.</summary>
        protected abstract void Apply(float t);

        /// <summary>Moves the start on by one loop's change (incremental loops).</summary>
        protected abstract void Increment();

        internal void Advance(float dt)
        {
            if (!active || !isPlaying || isComplete) return;
            dt *= timeScale;
            if (delayElapsed < delay)
            {
                delayElapsed += dt;
                if (delayElapsed < delay) return;
                dt = delayElapsed - delay;
            }
            if (!startupDone)
            {
                startupDone = true;
                Startup();
            }
            if (!onStartCalled)
            {
                onStartCalled = true;
                onStart?.Invoke();
                if (!active) return;
            }
            position += dt;
            while (position >= duration && active && !isComplete)
            {
                bool last = loops >= 0 && completedLoops + 1 >= loops;
                if (last)
                {
                    position = duration;
                    completedLoops++;
                    Finish();
                    return;
                }
                completedLoops++;
                position = duration > 0f ? position - duration : 0f;
                if (loopType == LoopType.Incremental) Increment();
                onStepComplete?.Invoke();
                if (duration <= 0f) break;
            }
            if (!active) return;
            Apply(EaseAt(position));
            onUpdate?.Invoke();
        }

        private bool Backwards { get { return loopType == LoopType.Yoyo && completedLoops % 2 == 1; } }

        private float EaseAt(float pos)
        {
            float p = duration > 0f ? Mathf.Clamp01(pos / duration) : 1f;
            if (Backwards) p = 1f - p;
            return EaseCurve.Evaluate(easeType, p);
        }

        private void Finish()
        {
            isComplete = true;
            isPlaying = false;
            Apply(EaseAt(duration));
            onUpdate?.Invoke();
            onStepComplete?.Invoke();
            onComplete?.Invoke();
            if (autoKill) Kill();
        }

        public void Kill(bool complete = false)
        {
            if (!active) return;
            if (complete && !isComplete) Complete();
            if (!active) return;
            active = false;
            isPlaying = false;
            DOTween.Remove(this);
            onKill?.Invoke();
        }

        public void Complete()
        {
            if (!active || isComplete) return;
            if (!startupDone)
            {
                startupDone = true;
                Startup();
            }
            if (loops >= 0)
            {
                completedLoops = loops - 1;
            }
            position = duration;
            Finish();
        }

        public void Play()
        {
            if (!active) return;
            if (!isPlaying && !isComplete) onPlay?.Invoke();
            isPlaying = !isComplete;
        }

        public void Pause()
        {
            if (!active || !isPlaying) return;
            isPlaying = false;
            onPause?.Invoke();
        }

        public void Restart(bool includeDelay = true)
        {
            if (!active) return;
            if (startupDone) Apply(EaseCurve.Evaluate(easeType, 0f));
            position = 0f;
            completedLoops = 0;
            isComplete = false;
            delayElapsed = includeDelay ? 0f : delay;
            isPlaying = true;
        }

        public bool IsActive() { return active; }

        public bool IsPlaying() { return active && isPlaying; }

        public bool IsComplete() { return isComplete; }

        /// <summary>
        /// With infinite loops (loops of -1) this gives the length of one loop, unlike DOTween,
        /// which returns infinity for an infinitely looping tween.
        /// </summary>
        public float Duration(bool includeLoops = true) { return includeLoops && loops > 1 ? duration * loops : duration; }

        public float Elapsed(bool includeLoops = true) { return includeLoops ? completedLoops * duration + position : position; }

        public int CompletedLoops() { return completedLoops; }

        /// <summary>Progress of the current loop, 0 to 1, delays excluded; backwards Yoyo loops count 1 to 0.</summary>
        public float ElapsedDirectionalPercentage()
        {
            float p = duration > 0f ? Mathf.Clamp01(position / duration) : 1f;
            return Backwards ? 1f - p : p;
        }
    }

    public abstract class Tweener : Tween
    {
    }

    /// <summary>A tween of one value read through a getter and written through a setter.</summary>
    public class TweenerCore<T> : Tweener
    {
        private readonly DOGetter<T> m_Getter;
        private readonly DOSetter<T> m_Setter;
        private readonly Func<T, T, float, T> m_Lerp;
        private readonly Func<T, T, T> m_Add;
        private T m_StartValue;
        private T m_EndValue;

        public TweenerCore(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Func<T, T, float, T> lerp, Func<T, T, T> add)
        {
            m_Getter = getter;
            m_Setter = setter;
            m_EndValue = endValue;
            m_Lerp = lerp;
            m_Add = add;
            this.duration = duration;
        }

        protected override void Startup()
        {
            m_StartValue = m_Getter();
            if (isRelative) m_EndValue = m_Add(m_StartValue, m_EndValue);
        }

        protected override void Apply(float t)
        {
            m_Setter(m_Lerp(m_StartValue, m_EndValue, t));
        }

        protected override void Increment()
        {
            T oldStart = m_StartValue;
            m_StartValue = m_EndValue;
            // end moves on by the same change: end + (end - start) = lerp(start, end, 2)
            m_EndValue = m_Lerp(oldStart, m_EndValue, 2f);
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { if (t != null) t.easeType = ease; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { if (t != null) t.delay = delay; return t; }
        public static T SetRelative<T>(this T t, bool isRelative = true) where T : Tween { if (t != null) t.isRelative = isRelative; return t; }
        public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween { if (t != null) { t.loops = loops == 0 ? 1 : loops; t.loopType = loopType; } return t; }
        public static T SetAutoKill<T>(this T t, bool autoKill = true) where T : Tween { if (t != null) t.autoKill = autoKill; return t; }
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { if (t != null) t.isIndependentUpdate = isIndependentUpdate; return t; }
        /// <summary>
        /// The updateType argument is ignored here, unlike DOTween, which runs Late, Fixed and
        /// Manual tweens at those times. In this stub every tween still advances on each
        /// Engine.Ticking with all the others, and only isIndependentUpdate is kept.
        /// </summary>
        public static T SetUpdate<T>(this T t, UpdateType updateType, bool isIndependentUpdate = false) where T : Tween { if (t != null) t.isIndependentUpdate = isIndependentUpdate; return t; }
        public static T SetId<T>(this T t, object id) where T : Tween { if (t != null) t.id = id; return t; }
        public static T SetTarget<T>(this T t, object target) where T : Tween { if (t != null) t.target = target; return t; }
        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onStart = action; return t; }
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onUpdate = action; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onComplete = action; return t; }
        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onKill = action; return t; }
    }
}
