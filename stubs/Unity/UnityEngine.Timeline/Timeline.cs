// Stand-in for Unity (UnityEngine.Timeline): Unity can't run here, so the game's scripts run on this plain version.
using System;
using System.Collections.Generic;
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
    [Flags] public enum ClipCaps { None = 0, Looping = 1, Extrapolation = 2, ClipIn = 4, SpeedMultiplier = 8, Blending = 16, AutoScale = 40, All = -1 }
    public interface ITimelineClipAsset { ClipCaps clipCaps { get; } }
    public interface ITimeControl { void SetTime(double time); void OnControlTimeStart(); void OnControlTimeStop(); }
    public interface IPropertyPreview { }
    public interface IMarker { double time { get; set; } TrackAsset parent { get; } }

    [AttributeUsage(AttributeTargets.Class)] public class TrackClipTypeAttribute : Attribute { public TrackClipTypeAttribute(Type clipClass) { } public TrackClipTypeAttribute(Type clipClass, bool allowAutoCreate) { } }
    [AttributeUsage(AttributeTargets.Class)] public class TrackBindingTypeAttribute : Attribute { public TrackBindingTypeAttribute(Type type) { } }
    [AttributeUsage(AttributeTargets.Class)] public class TrackColorAttribute : Attribute { public TrackColorAttribute(float r, float g, float b) { } }
    [AttributeUsage(AttributeTargets.Class)] public class HideInMenuAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public class CustomStyleAttribute : Attribute { public CustomStyleAttribute(string ussStyle) { } }
    [AttributeUsage(AttributeTargets.Field)] public class NotKeyableAttribute : Attribute { }

    public class TimelineAsset : PlayableAsset, ITimelineClipAsset
    {
        public enum DurationMode { BasedOnClips, FixedLength }
        [SerializeField] List<TrackAsset> m_Tracks = new List<TrackAsset>();
        public DurationMode durationMode { get; set; }
        public double fixedDuration { get; set; }
        public ClipCaps clipCaps => ClipCaps.All;
        public override double duration
        {
            get
            {
                if (durationMode == DurationMode.FixedLength) return fixedDuration;
                double d = 0;
                foreach (var t in GetOutputTracks()) d = Math.Max(d, t.end);
                return d;
            }
        }
        public int rootTrackCount => m_Tracks.Count;
        public TrackAsset GetRootTrack(int index) { return m_Tracks[index]; }
        public IEnumerable<TrackAsset> GetRootTracks() { return m_Tracks.ToArray(); }
        public IEnumerable<TrackAsset> GetOutputTracks() { var l = new List<TrackAsset>(); foreach (var t in m_Tracks) t.Collect(l); return l; }
        public int outputTrackCount => new List<TrackAsset>(GetOutputTracks()).Count;
        public TrackAsset GetOutputTrack(int index) { return new List<TrackAsset>(GetOutputTracks())[index]; }
        public MarkerTrack markerTrack { get; } = null;
        public override IEnumerable<PlayableBinding> outputs
        {
            get
            {
                foreach (var t in GetOutputTracks())
                    foreach (var b in t.outputs) yield return b;
            }
        }
        /// <summary>
        /// The clip playables are created and then dropped, and the returned playable has no
        /// inputs, so nothing here is connected or evaluated as in Unity's timeline graph.
        /// </summary>
        public override Playable CreatePlayable(PlayableGraph graph, GameObject go)
        {
            foreach (var t in GetOutputTracks())
                foreach (var c in t.GetClips())
                    if (c.asset is PlayableAsset pa) pa.CreatePlayable(graph, go);
            return Playable.Create(graph);
        }
        public T CreateTrack<T>(TrackAsset parent, string name) where T : TrackAsset, new()
        {
            var t = CreateInstance<T>(); t.name = name; t.m_timeline = this;
            if (parent != null) { parent.m_children.Add(t); t.m_parent = parent; } else m_Tracks.Add(t);
            return t;
        }
        public T CreateTrack<T>(string name) where T : TrackAsset, new() { return CreateTrack<T>(null, name); }
        public T CreateTrack<T>() where T : TrackAsset, new() { return CreateTrack<T>(null, typeof(T).Name); }
        /// <summary>
        /// Only root tracks are looked for, so a sub-track stays under its parent and the result is
        /// false; Unity's DeleteTrack also removes child tracks.
        /// </summary>
        public bool DeleteTrack(TrackAsset track) { return m_Tracks.Remove(track); }
    }

    public abstract class TrackAsset : PlayableAsset
    {
        internal readonly List<TrackAsset> m_children = new List<TrackAsset>();
        internal readonly List<TimelineClip> m_clips = new List<TimelineClip>();
        internal TrackAsset m_parent;
        internal TimelineAsset m_timeline;
        public bool muted { get; set; }
        public bool mutedInHierarchy => muted || (m_parent != null && m_parent.mutedInHierarchy);
        public bool locked { get; set; }
        public bool isEmpty => m_clips.Count == 0;
        public bool hasClips => m_clips.Count > 0;
        public bool isSubTrack => m_parent != null;
        public PlayableAsset parent => (PlayableAsset)m_parent ?? m_timeline;
        public TimelineAsset timelineAsset => m_timeline;
        public double start { get { double s = double.MaxValue; foreach (var c in m_clips) s = Math.Min(s, c.start); return m_clips.Count == 0 ? 0 : s; } }
        public double end { get { double e = 0; foreach (var c in m_clips) e = Math.Max(e, c.end); return e; } }
        public override double duration => end - start;
        public IEnumerable<TrackAsset> GetChildTracks() { return m_children.ToArray(); }
        public IEnumerable<TimelineClip> GetClips() { return m_clips.ToArray(); }
        /// <summary>
        /// Markers are never stored on a track here, so the list is always empty and GetMarker
        /// throws for every index, unlike Unity.
        /// </summary>
        public IEnumerable<IMarker> GetMarkers() { return new IMarker[0]; }
        public int GetMarkerCount() { return 0; }
        public IMarker GetMarker(int idx) { throw new ArgumentOutOfRangeException(nameof(idx)); }
        public override IEnumerable<PlayableBinding> outputs { get { yield return new PlayableBinding { streamName = name, sourceObject = this }; } }
        internal void Collect(List<TrackAsset> l) { if (!(this is GroupTrack)) l.Add(this); foreach (var c in m_children) c.Collect(l); }
        public override Playable CreatePlayable(PlayableGraph graph, GameObject go) { return Playable.Create(graph); }
        public virtual Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount) { return Playable.Create(graph, inputCount); }
        public TimelineClip CreateDefaultClip() { var c = new TimelineClip { m_track = this, duration = 1 }; m_clips.Add(c); return c; }
        public TimelineClip CreateClip<T>() where T : ScriptableObject, IPlayableAsset { var c = CreateDefaultClip(); c.asset = CreateInstance<T>(); return c; }
        public bool DeleteClip(TimelineClip clip) { return m_clips.Remove(clip); }
    }

    public class TimelineClip
    {
        public enum ClipExtrapolation { None, Hold, Loop, PingPong, Continue }
        public enum BlendCurveMode { Auto, Manual }
        internal TrackAsset m_track;
        public string displayName { get; set; } = "";
        public double start { get; set; }
        public double duration { get; set; }
        public double end => start + duration;
        public double clipIn { get; set; }
        public double timeScale { get; set; } = 1;
        public double easeInDuration { get; set; }
        public double easeOutDuration { get; set; }
        public double blendInDuration { get; set; }
        public double blendOutDuration { get; set; }
        public Object asset { get; set; }
        public Object underlyingAsset { get { return asset; } set { asset = value; } }
        public TrackAsset parentTrack => m_track;
        public TrackAsset GetParentTrack() { return m_track; }
        public ClipCaps clipCaps => asset is ITimelineClipAsset a ? a.clipCaps : ClipCaps.None;
        public AnimationClip animationClip => asset as AnimationClip;
        /// <summary>
        /// Extrapolation is fixed at None and IsExtrapolatedTime is always false, so setting hold,
        /// loop or other modes is not possible as it is in Unity.
        /// </summary>
        public ClipExtrapolation preExtrapolationMode => ClipExtrapolation.None;
        public ClipExtrapolation postExtrapolationMode => ClipExtrapolation.None;
        /// <summary>
        /// A plain linear map with no extrapolation or clamping, for example start 2, timeScale 2,
        /// clipIn 0.5 and time 3 give (3 - 2) * 2 + 0.5 = 2.5, and times before the start give
        /// values below clipIn.
        /// </summary>
        public double ToLocalTime(double time) { return (time - start) * timeScale + clipIn; }
        public bool IsExtrapolatedTime(double sequenceTime) { return false; }
    }

    public class GroupTrack : TrackAsset { }
    public class PlayableTrack : TrackAsset { }
    public class MarkerTrack : TrackAsset { }
    public class SignalTrack : MarkerTrack { }
    public class AudioTrack : TrackAsset { }
    public class ControlTrack : TrackAsset { }
    public class AnimationTrack : TrackAsset
    {
        public AnimationClip infiniteClip { get; set; }
        public bool applyOffsets { get; set; }
        public Vector3 position { get; set; }
        public Quaternion rotation { get; set; } = Quaternion.identity;
    }
    public class ActivationTrack : TrackAsset
    {
        public enum PostPlaybackState { Active, Inactive, Revert, LeaveAsIs }
        public PostPlaybackState postPlaybackState { get; set; } = PostPlaybackState.LeaveAsIs;
    }
    public class ActivationPlayableAsset : PlayableAsset, ITimelineClipAsset
    {
        public ClipCaps clipCaps => ClipCaps.None;
        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner) { return Playable.Create(graph); }
    }
    public class ControlPlayableAsset : PlayableAsset, ITimelineClipAsset
    {
        public ExposedReference<GameObject> sourceGameObject;
        public GameObject prefabGameObject;
        public bool updateParticle = true;
        public uint particleRandomSeed;
        public bool updateDirector = true;
        public bool updateITimeControl = true;
        public bool searchHierarchy;
        public bool active = true;
        public ActivationControlPlayable.PostPlaybackState postPlayback = ActivationControlPlayable.PostPlaybackState.Revert;
        public ClipCaps clipCaps => ClipCaps.ClipIn | ClipCaps.SpeedMultiplier;
        public override Playable CreatePlayable(PlayableGraph graph, GameObject go) { return Playable.Create(graph); }
    }
    public class ActivationControlPlayable : PlayableBehaviour
    {
        public enum PostPlaybackState { Active, Inactive, Revert }
        public GameObject gameObject;
        public PostPlaybackState postPlayback = PostPlaybackState.Revert;
    }
    public class AudioPlayableAsset : PlayableAsset, ITimelineClipAsset
    {
        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public ClipCaps clipCaps => ClipCaps.ClipIn | ClipCaps.SpeedMultiplier | ClipCaps.Blending | ClipCaps.Looping;
        public override Playable CreatePlayable(PlayableGraph graph, GameObject go) { return Playable.Create(graph); }
    }
    public class AnimationPlayableAsset : PlayableAsset
    {
        public AnimationClip clip { get; set; }
        public override Playable CreatePlayable(PlayableGraph graph, GameObject go) { return Playable.Create(graph); }
    }

    public abstract class Marker : ScriptableObject, IMarker
    {
        public double time { get; set; }
        public TrackAsset parent { get; internal set; }
    }
    public class SignalAsset : ScriptableObject { public event Action OnEnableCallback; }
    public class SignalEmitter : Marker, INotification
    {
        public bool retroactive { get; set; }
        public bool emitOnce { get; set; }
        public SignalAsset asset { get; set; }
        public PropertyName id => new PropertyName(GetInstanceID());
    }
    public class SignalReceiver : MonoBehaviour, INotificationReceiver
    {
        readonly Dictionary<SignalAsset, Events.UnityEvent> m_events = new Dictionary<SignalAsset, Events.UnityEvent>();
        public void OnNotify(Playable origin, INotification notification, object context)
        {
            if (notification is SignalEmitter e && e.asset != null && m_events.TryGetValue(e.asset, out var ev)) ev?.Invoke();
        }
        public void AddReaction(SignalAsset asset, Events.UnityEvent reaction) { m_events[asset] = reaction; }
        public void Remove(SignalAsset asset) { m_events.Remove(asset); }
        public Events.UnityEvent GetReaction(SignalAsset key) { m_events.TryGetValue(key, out var r); return r; }
        public IEnumerable<SignalAsset> GetRegisteredSignals() { return m_events.Keys; }
        public int Count() { return m_events.Count; }
    }
}
