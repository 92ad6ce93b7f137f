// Stand-in for Unity (coroutines and yield instructions): Unity can't run here, so the game's scripts run on this plain version.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_owner;
        internal IEnumerator m_routine;
        internal string m_methodName;
        internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal object m_wait;        // what the coroutine waits on
        internal float m_until;        // WaitForSeconds end (scaled game time)
        internal bool m_done;
        internal int m_frame;          // frame it last ran
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float m_until = -1;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (m_until < 0) m_until = Time.realtimeSinceStartup + waitTime;
                bool wait = Time.realtimeSinceStartup < m_until;
                if (!wait) m_until = -1;
                return wait;
            }
        }
        public override void Reset() { m_until = -1; }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_predicate;
        public WaitUntil(Func<bool> predicate) { m_predicate = predicate; }
        public override bool keepWaiting => !m_predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_predicate;
        public WaitWhile(Func<bool> predicate) { m_predicate = predicate; }
        public override bool keepWaiting => m_predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        internal Func<bool> m_isDone;
        bool m_done;
        Action<AsyncOperation> m_completed;
        public bool isDone
        {
            get
            {
                if (!m_done && (m_isDone == null || m_isDone())) { m_done = true; var c = m_completed; m_completed = null; c?.Invoke(this); }
                return m_done;
            }
        }
        /// <summary>
        /// Progress is only ever 0 or 1 here, jumping when isDone turns true; Unity reports
        /// fractional progress while the operation runs.
        /// </summary>
        public virtual float progress => isDone ? 1f : 0f;
        public int priority { get; set; }
        /// <summary>
        /// This has no effect here, since isDone never checks it; in Unity false holds a scene load
        /// back from activating.
        /// </summary>
        public bool allowSceneActivation { get; set; } = true;
        public event Action<AsyncOperation> completed
        {
            add { if (isDone) value(this); else m_completed += value; }
            remove { m_completed -= value; }
        }
        internal void Complete() { m_isDone = null; bool _ = isDone; }
        internal System.Threading.Tasks.Task m_task;   // real work (HTTP): the engine waits for it at the next frame
        public AsyncOperation() { }
    }
}
