// Stand-in helper (not Unity's): the registry the stand-in's self-running components share (Animator, Animation,
// ParticleSystem, PlayableDirector). Each instance is added when made; once a frame (on Engine.Ticking, hooked when
// the first one is added) the destroyed ones are dropped and tick runs for each of the rest, in the order they were made.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    internal sealed class TickedSet<T> where T : Object
    {
        readonly List<T> m_all = new List<T>();
        readonly Action<T> m_tick;
        bool m_hooked;

        public TickedSet(Action<T> tick) { m_tick = tick; }

        public void Add(T item)
        {
            m_all.Add(item);
            if (!m_hooked) { m_hooked = true; Engine.Ticking += TickAll; }
        }

        void TickAll()
        {
            m_all.RemoveAll(o => o.m_destroyed);
            foreach (var o in m_all.ToArray()) m_tick(o);
        }
    }
}
