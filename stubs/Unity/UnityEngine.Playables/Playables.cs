// Stand-in for Unity (UnityEngine.Playables: PlayableDirector, Playable, PlayableGraph, PlayableAsset, PlayableBehaviour): Unity can't run here, so the game's scripts run on this plain version.
using System;
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    public enum PlayState { Paused, Playing, Delayed }
    public enum DirectorWrapMode { Hold, Loop, None }
    public enum DirectorUpdateMode { DSPClock, GameTime, UnscaledGameTime, Manual }
    public enum DataStreamType { Animation, Audio, Texture, None }

    public interface IExposedPropertyTable
    {
        void SetReferenceValue(PropertyName id, Object value);
        Object GetReferenceValue(PropertyName id, out bool idValid);
        void ClearReferenceValue(PropertyName id);
    }

    public interface IPlayableAsset
    {
        double duration { get; }
        IEnumerable<PlayableBinding> outputs { get; }
        Playable CreatePlayable(PlayableGraph graph, GameObject owner);
    }
    public interface IPlayableBehaviour
    {
        void OnGraphStart(Playable playable);
        void OnGraphStop(Playable playable);
        void OnPlayableCreate(Playable playable);
        void OnPlayableDestroy(Playable playable);
        void OnBehaviourPlay(Playable playable, FrameData info);
        void OnBehaviourPause(Playable playable, FrameData info);
        void PrepareFrame(Playable playable, FrameData info);
        void ProcessFrame(Playable playable, FrameData info, object playerData);
    }
    public interface IPlayable { PlayableHandle GetHandle(); }
    public interface INotification { PropertyName id { get; } }
    public interface INotificationReceiver { void OnNotify(Playable origin, INotification notification, object context); }

    public struct PlayableHandle
    {
        internal PlayableData m_data;
        public static PlayableHandle Null => new PlayableHandle();
        public bool IsValid() { return m_data != null; }
    }
    internal sealed class PlayableData
    {
        public PlayableGraph graph;
        public object behaviour;
        public double time, duration = double.MaxValue, speed = 1;
        public PlayState state = PlayState.Playing;
        public int inputCount;
        public readonly List<Playable> inputs = new List<Playable>();
        public readonly Dictionary<int, float> weights = new Dictionary<int, float>();
        public bool done;
    }

    public struct Playable : IPlayable, IEquatable<Playable>
    {
        internal PlayableData m_data;
        internal Playable(PlayableData d) { m_data = d; }
        public static Playable Null => new Playable();
        public static Playable Create(PlayableGraph graph, int inputCount = 0) { var d = new PlayableData { graph = graph, inputCount = inputCount }; graph.Add(d); return new Playable(d); }
        public PlayableHandle GetHandle() { return new PlayableHandle { m_data = m_data }; }
        public bool IsValid() { return m_data != null; }
        public bool Equals(Playable other) { return m_data == other.m_data; }
        public override bool Equals(object o) { return o is Playable p && Equals(p); }
        public override int GetHashCode() { return m_data == null ? 0 : m_data.GetHashCode(); }
        public Type GetPlayableType() { return m_data?.behaviour?.GetType(); }
    }

    public static class PlayableExtensions
    {
        static PlayableData D<U>(U p) where U : struct, IPlayable { return p.GetHandle().m_data; }
        public static bool IsValid<U>(this U playable) where U : struct, IPlayable { return D(playable) != null; }
        public static bool IsNull<U>(this U playable) where U : struct, IPlayable { return D(playable) == null; }
        /// <summary>
        /// Only marks the playable done in this stub: it stays valid and OnPlayableDestroy is never
        /// called, unlike Unity, which invalidates the playable and calls OnPlayableDestroy on its
        /// behaviour.
        /// </summary>
        public static void Destroy<U>(this U playable) where U : struct, IPlayable { var d = D(playable); if (d != null) d.done = true; }
        public static PlayableGraph GetGraph<U>(this U playable) where U : struct, IPlayable { return D(playable)?.graph ?? default(PlayableGraph); }
        public static double GetTime<U>(this U playable) where U : struct, IPlayable { return D(playable)?.time ?? 0; }
        public static void SetTime<U>(this U playable, double value) where U : struct, IPlayable { var d = D(playable); if (d != null) d.time = value; }
        public static double GetDuration<U>(this U playable) where U : struct, IPlayable { return D(playable)?.duration ?? 0; }
        public static void SetDuration<U>(this U playable, double value) where U : struct, IPlayable { var d = D(playable); if (d != null) d.duration = value; }
        public static double GetSpeed<U>(this U playable) where U : struct, IPlayable { return D(playable)?.speed ?? 0; }
        public static void SetSpeed<U>(this U playable, double value) where U : struct, IPlayable { var d = D(playable); if (d != null) d.speed = value; }
        public static PlayState GetPlayState<U>(this U playable) where U : struct, IPlayable { return D(playable)?.state ?? PlayState.Paused; }
        public static void Play<U>(this U playable) where U : struct, IPlayable { var d = D(playable); if (d != null) d.state = PlayState.Playing; }
        public static void Pause<U>(this U playable) where U : struct, IPlayable { var d = D(playable); if (d != null) d.state = PlayState.Paused; }
        public static bool IsDone<U>(this U playable) where U : struct, IPlayable { return D(playable)?.done ?? true; }
        public static void SetDone<U>(this U playable, bool value) where U : struct, IPlayable { var d = D(playable); if (d != null) d.done = value; }
        public static int GetInputCount<U>(this U playable) where U : struct, IPlayable { return D(playable)?.inputCount ?? 0; }
        public static void SetInputCount<U>(this U playable, int value) where U : struct, IPlayable { var d = D(playable); if (d != null) d.inputCount = value; }
        public static Playable GetInput<U>(this U playable, int inputPort) where U : struct, IPlayable { var d = D(playable); return d != null && inputPort < d.inputs.Count ? d.inputs[inputPort] : Playable.Null; }
        public static float GetInputWeight<U>(this U playable, int inputIndex) where U : struct, IPlayable { var d = D(playable); return d != null && d.weights.TryGetValue(inputIndex, out var w) ? w : 0f; }
        public static void SetInputWeight<U>(this U playable, int inputIndex, float weight) where U : struct, IPlayable { var d = D(playable); if (d != null) d.weights[inputIndex] = weight; }
        /// <summary>
        /// Always 0 in this stub, unlike Unity, which returns the playable's real output count.
        /// </summary>
        public static int GetOutputCount<U>(this U playable) where U : struct, IPlayable { return 0; }
        /// <summary>
        /// The flag is ignored in this stub, so SetTime never reaches a playable's inputs.
        /// </summary>
        public static void SetPropagateSetTime<U>(this U playable, bool value) where U : struct, IPlayable { }
    }

    public struct ScriptPlayable<T> : IPlayable, IEquatable<ScriptPlayable<T>> where T : class, IPlayableBehaviour, new()
    {
        internal PlayableData m_data;
        public static ScriptPlayable<T> Null => new ScriptPlayable<T>();
        public static ScriptPlayable<T> Create(PlayableGraph graph, int inputCount = 0) { return Create(graph, new T(), inputCount); }
        public static ScriptPlayable<T> Create(PlayableGraph graph, T template, int inputCount = 0)
        {
            // The template instance itself becomes the behaviour in this stub, unlike Unity, which
            // clones the template, so two playables made from one template share state here.
            var p = new ScriptPlayable<T> { m_data = new PlayableData { graph = graph, behaviour = template ?? new T(), inputCount = inputCount } };
            graph.Add(p.m_data);
            ((T)p.m_data.behaviour).OnPlayableCreate(p);
            return p;
        }
        public T GetBehaviour() { return m_data?.behaviour as T; }
        public PlayableHandle GetHandle() { return new PlayableHandle { m_data = m_data }; }
        public static implicit operator Playable(ScriptPlayable<T> playable) { return new Playable(playable.m_data); }
        public static explicit operator ScriptPlayable<T>(Playable playable) { return new ScriptPlayable<T> { m_data = playable.m_data }; }
        public bool Equals(ScriptPlayable<T> other) { return m_data == other.m_data; }
    }

    public struct FrameData
    {
        public enum Flags { Evaluate = 1, SeekOccured = 2, Loop = 4, Hold = 8, EffectivePlayStateDelayed = 16, EffectivePlayStatePlaying = 32 }
        public enum EvaluationType { Evaluate, Playback }
        internal float m_delta, m_weight, m_effectiveWeight, m_speed;
        /// <summary>
        /// Only deltaTime, weight, effectiveWeight and effectiveSpeed carry values in this stub.
        /// The rest are fixed: no seek, loop or hold, always Playing and Playback, and a null
        /// output. In Unity these reflect the actual evaluation.
        /// </summary>
        public ulong frameId => (ulong)Time.frameCount;
        public float deltaTime => m_delta;
        public float weight => m_weight;
        public float effectiveWeight => m_effectiveWeight;
        public double effectiveParentDelay => 0;
        public double effectiveParentSpeed => 1;
        public double effectiveSpeed => m_speed;
        public EvaluationType evaluationType => EvaluationType.Playback;
        public bool seekOccurred => false;
        public bool timeLooped => false;
        public bool timeHeld => false;
        public PlayableOutput output => default(PlayableOutput);
        public PlayState effectivePlayState => PlayState.Playing;
    }

    public struct PlayableOutput
    {
        public static PlayableOutput Null => new PlayableOutput();
        /// <summary>
        /// An output is never valid and has no user data in this stub, unlike Unity, where a real
        /// output reports its state and user data.
        /// </summary>
        public bool IsOutputValid() { return false; }
        public bool IsOutputNull() { return true; }
        public Object GetUserData() { return null; }
    }

    public struct PlayableBinding
    {
        public static readonly PlayableBinding[] None = new PlayableBinding[0];
        public static readonly double DefaultDuration = double.PositiveInfinity;
        public string streamName { get; set; }
        public Object sourceObject { get; set; }
        public Type outputTargetType { get; internal set; }
    }

    public struct PlayableGraph
    {
        internal sealed class GraphData { public readonly List<PlayableData> playables = new List<PlayableData>(), roots = new List<PlayableData>(); public IExposedPropertyTable resolver; public string name; public bool playing, valid = true; public DirectorUpdateMode mode = DirectorUpdateMode.GameTime; }
        internal GraphData m_data;
        public static PlayableGraph Create() { return Create(null); }
        public static PlayableGraph Create(string name) { return new PlayableGraph { m_data = new GraphData { name = name } }; }
        internal void Add(PlayableData d) { m_data?.playables.Add(d); }
        internal void SetResolver(IExposedPropertyTable r) { if (m_data != null) m_data.resolver = r; }
        public IExposedPropertyTable GetResolver() { return m_data?.resolver; }
        public bool IsValid() { return m_data != null && m_data.valid; }
        public bool IsPlaying() { return m_data != null && m_data.playing; }
        public bool IsDone() { return false; }
        public void Play() { if (m_data != null) m_data.playing = true; }
        public void Stop() { if (m_data != null) m_data.playing = false; }
        /// <summary>
        /// Both overloads do nothing in this stub, unlike Unity, which evaluates every playable in
        /// the graph.
        /// </summary>
        public void Evaluate() { }
        public void Evaluate(float deltaTime) { }
        public void Destroy() { if (m_data != null) { m_data.valid = false; m_data.playing = false; } }
        public string GetEditorName() { return m_data?.name; }
        public int GetPlayableCount() { return m_data?.playables.Count ?? 0; }
        public int GetRootPlayableCount() { return m_data?.roots.Count ?? 0; }
        public Playable GetRootPlayable(int index) { return new Playable(m_data.roots[index]); }
        internal void AddRoot(PlayableData d) { if (m_data != null && d != null && !m_data.roots.Contains(d)) { m_data.roots.Add(d); if (!m_data.playables.Contains(d)) m_data.playables.Add(d); } }
        public int GetOutputCount() { return 0; }
        public DirectorUpdateMode GetTimeUpdateMode() { return m_data?.mode ?? DirectorUpdateMode.GameTime; }
        public void SetTimeUpdateMode(DirectorUpdateMode value) { if (m_data != null) m_data.mode = value; }
        /// <summary>
        /// Port numbers are not checked against the declared input count, and the source's output
        /// port is ignored. Unity instead rejects ports that are out of range.
        /// </summary>
        public bool Connect<U, V>(U source, int sourceOutputPort, V destination, int destinationInputPort) where U : struct, IPlayable where V : struct, IPlayable
        {
            var d = destination.GetHandle().m_data; if (d == null) return false;
            while (d.inputs.Count <= destinationInputPort) d.inputs.Add(Playable.Null);
            d.inputs[destinationInputPort] = new Playable(source.GetHandle().m_data);
            return true;
        }
        public void Disconnect<U>(U input, int inputPort) where U : struct, IPlayable { var d = input.GetHandle().m_data; if (d != null && inputPort < d.inputs.Count) d.inputs[inputPort] = Playable.Null; }
        public void DestroyPlayable<U>(U playable) where U : struct, IPlayable { playable.Destroy(); }
        public void DestroySubgraph<U>(U playable) where U : struct, IPlayable { playable.Destroy(); }
    }

    public abstract class PlayableAsset : ScriptableObject, IPlayableAsset
    {
        public abstract Playable CreatePlayable(PlayableGraph graph, GameObject owner);
        public virtual double duration => PlayableBinding.DefaultDuration;
        public virtual IEnumerable<PlayableBinding> outputs => PlayableBinding.None;
    }

    public abstract class PlayableBehaviour : IPlayableBehaviour, ICloneable
    {
        public virtual void OnGraphStart(Playable playable) { }
        public virtual void OnGraphStop(Playable playable) { }
        public virtual void OnPlayableCreate(Playable playable) { }
        public virtual void OnPlayableDestroy(Playable playable) { }
        public virtual void OnBehaviourPlay(Playable playable, FrameData info) { }
        public virtual void OnBehaviourPause(Playable playable, FrameData info) { }
        public virtual void PrepareData(Playable playable, FrameData info) { }
        public virtual void PrepareFrame(Playable playable, FrameData info) { }
        public virtual void ProcessFrame(Playable playable, FrameData info, object playerData) { }
        public virtual object Clone() { return MemberwiseClone(); }
    }

    public abstract class Notification : INotification { public PropertyName id { get; } }

    // Plays its asset on game time; with wrap mode None it stops after the asset's duration and raises
    // stopped (a blank asset is 0 long and ends on the next frame). Hold keeps the last frame, Loop wraps.
    public class PlayableDirector : Behaviour, IExposedPropertyTable
    {
        /// <summary>
        /// Every director registers with this set in its constructor, and the set drives Tick each
        /// frame. In this stub, only the director's own time moves: no playable's time advances,
        /// and no PrepareFrame or ProcessFrame is ever called, unlike Unity, which evaluates the
        /// graph as it plays.
        /// </summary>
        static readonly TickedSet<PlayableDirector> s_all = new TickedSet<PlayableDirector>(Tick);
        readonly Dictionary<Object, Object> m_bindings = new Dictionary<Object, Object>();
        readonly Dictionary<PropertyName, Object> m_references = new Dictionary<PropertyName, Object>();
        [SerializeField] PlayableAsset m_PlayableAsset;
        PlayableGraph m_graph;
        PlayState m_state = PlayState.Paused;
        int m_playFrame = -1;
        bool m_playedOnce;

        public PlayableDirector()
        {
            s_all.Add(this);
        }
        public event Action<PlayableDirector> played;
        public event Action<PlayableDirector> paused;
        public event Action<PlayableDirector> stopped;

        public PlayableAsset playableAsset
        {
            get
            {
                // An unset asset on a scene object is filled with a new empty TimelineAsset here,
                // unlike Unity, whose getter just returns whatever asset was assigned, possibly
                // null.
                if (m_PlayableAsset == null && gameObject != null && gameObject.m_sceneContent)
                    m_PlayableAsset = ScriptableObject.CreateInstance<Timeline.TimelineAsset>();
                return m_PlayableAsset;
            }
            set { m_PlayableAsset = value; }
        }
        public ScriptableObject playableAssetObject => playableAsset;
        public double time { get; set; }
        public double initialTime { get; set; }
        public double duration => playableAsset == null ? 0 : Math.Max(0, playableAsset.duration);
        public PlayState state => m_state;
        public DirectorWrapMode extrapolationMode { get; set; } = DirectorWrapMode.None;
        public DirectorUpdateMode timeUpdateMode { get; set; } = DirectorUpdateMode.GameTime;
        public bool playOnAwake { get; set; } = true;
        public PlayableGraph playableGraph { get { if (!m_graph.IsValid()) RebuildGraph(); return m_graph; } }

        void OnEnable() { if (playOnAwake && !m_playedOnce && playableAsset != null) Play(); }

        static void Tick(PlayableDirector d)
        {
            if (d.m_live && d.m_state == PlayState.Playing && d.m_playFrame != Time.frameCount) d.Advance();
        }
        void Advance()
        {
            float dt = timeUpdateMode == DirectorUpdateMode.UnscaledGameTime ? Time.unscaledDeltaTime : timeUpdateMode == DirectorUpdateMode.Manual ? 0f : Time.deltaTime;
            var roots = m_graph.m_data?.roots;
            if (roots != null && roots.Count > 0) dt *= (float)roots[0].speed;
            time += dt;
            double len = duration;
            if (time < len) return;
            switch (extrapolationMode)
            {
                case DirectorWrapMode.Loop: time = len > 0 ? time % len : 0; break;
                case DirectorWrapMode.Hold: time = len; break;
                default: Stop(); break;
            }
        }

        public void RebuildGraph()
        {
            m_graph = PlayableGraph.Create(name);
            m_graph.SetResolver(this);
            if (playableAsset != null)
            {
                // the asset's playable is the graph's root: its speed is the speed the director plays at
                var root = playableAsset.CreatePlayable(m_graph, gameObject);
                m_graph.AddRoot(root.m_data);
            }
        }
        public void Play()
        {
            m_playedOnce = true;
            if (playableAsset == null) { Debug.LogWarning("No playable asset set on " + name); return; }
            if (m_state != PlayState.Playing) time = initialTime;
            if (!m_graph.IsValid()) RebuildGraph();
            m_graph.Play();
            m_state = PlayState.Playing;
            m_playFrame = Time.frameCount;   // time runs from the next frame on
            played?.Invoke(this);
        }
        public void Play(PlayableAsset asset) { playableAsset = asset; m_graph = default(PlayableGraph); m_state = PlayState.Paused; Play(); }
        public void Play(PlayableAsset asset, DirectorWrapMode mode) { extrapolationMode = mode; Play(asset); }
        public void Pause() { if (m_state == PlayState.Playing) { m_state = PlayState.Paused; paused?.Invoke(this); } }
        public void Resume() { if (m_state != PlayState.Playing) { m_state = PlayState.Playing; played?.Invoke(this); } }
        public void Stop()
        {
            bool wasActive = m_graph.IsValid();
            m_state = PlayState.Paused;
            time = initialTime;
            if (wasActive) { m_graph.Destroy(); m_graph = default(PlayableGraph); }
            stopped?.Invoke(this);
        }
        /// <summary>
        /// Does nothing in this stub, unlike Unity, which evaluates the graph at the current time.
        /// </summary>
        public void Evaluate() { }
        public void DeferredEvaluate() { }
        public void SetGenericBinding(Object key, Object value) { if ((object)key != null) m_bindings[key] = value; }
        public Object GetGenericBinding(Object key) { return (object)key != null && m_bindings.TryGetValue(key, out var v) ? v : null; }
        public void ClearGenericBinding(Object key) { if ((object)key != null) m_bindings.Remove(key); }
        public void SetReferenceValue(PropertyName id, Object value) { m_references[id] = value; }
        public Object GetReferenceValue(PropertyName id, out bool idValid) { idValid = m_references.TryGetValue(id, out var v); return v; }
        public void ClearReferenceValue(PropertyName id) { m_references.Remove(id); }
    }
}

namespace UnityEngine
{
    [Serializable]
    public struct PropertyName : IEquatable<PropertyName>
    {
        internal int id;
        internal string m_name;
        public PropertyName(string name) { m_name = name; id = name == null ? 0 : Shader.PropertyToID("PropertyName:" + name); }
        public PropertyName(int id) { this.id = id; m_name = null; }
        public static bool IsNullOrEmpty(PropertyName prop) { return prop.id == 0; }
        public static implicit operator PropertyName(string name) => new PropertyName(name);
        public static implicit operator PropertyName(int id) => new PropertyName(id);
        public static bool operator ==(PropertyName a, PropertyName b) => a.id == b.id;
        public static bool operator !=(PropertyName a, PropertyName b) => a.id != b.id;
        public bool Equals(PropertyName o) => id == o.id;
        public override bool Equals(object o) => o is PropertyName p && Equals(p);
        public override int GetHashCode() => id;
        public override string ToString() => m_name ?? id.ToString();
    }

    [Serializable]
    public struct ExposedReference<T> where T : Object
    {
        public PropertyName exposedName;
        public Object defaultValue;
        public T Resolve(Playables.IExposedPropertyTable resolver)
        {
            if (resolver != null)
            {
                var v = resolver.GetReferenceValue(exposedName, out bool valid);
                if (valid) return v as T;
            }
            return defaultValue as T;
        }
    }
}
