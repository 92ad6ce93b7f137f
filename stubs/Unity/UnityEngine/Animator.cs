// Stand-in for Unity (Animator, Animation, RuntimeAnimatorController, AnimationClip): Unity can't run here, so the game's scripts run on this plain version.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }
    public enum AnimatorUpdateMode { Normal, AnimatePhysics, UnscaledTime }
    public enum AnimatorCullingMode { AlwaysAnimate, CullUpdateTransforms, CullCompletely }
    public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8, Clamp = 1 }

    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
    }
    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        readonly Dictionary<string, AnimationClip> m_overrides = new Dictionary<string, AnimationClip>();
        public AnimatorOverrideController() { }
        public AnimatorOverrideController(RuntimeAnimatorController controller) { runtimeAnimatorController = controller; }
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public AnimationClip this[string name] { get { m_overrides.TryGetValue(name, out var c); return c; } set { m_overrides[name] = value; } }
        public AnimationClip this[AnimationClip clip] { get { return clip == null ? null : this[clip.name]; } set { if (clip != null) this[clip.name] = value; } }
        public int overridesCount => m_overrides.Count;
    }

    public sealed class AnimatorControllerParameter
    {
        public string name { get; set; }
        public int nameHash => Animator.StringToHash(name);
        public AnimatorControllerParameterType type { get; set; }
        public float defaultFloat { get; set; }
        public int defaultInt { get; set; }
        public bool defaultBool { get; set; }
    }

    public class AnimationEvent
    {
        public string functionName { get; set; }
        public string stringParameter { get; set; }
        public float floatParameter { get; set; }
        public int intParameter { get; set; }
        public Object objectReferenceParameter { get; set; }
        public float time { get; set; }
        public AnimatorStateInfo animatorStateInfo { get; internal set; }
        public AnimatorClipInfo animatorClipInfo { get; internal set; }
    }

    public sealed class AnimationClip : Object
    {
        readonly List<AnimationEvent> m_events = new List<AnimationEvent>();
        public AnimationClip() { }
        public float length { get; set; }
        public float frameRate { get; set; } = 60f;
        public WrapMode wrapMode { get; set; }
        public bool legacy { get; set; }
        public bool isLooping => wrapMode == WrapMode.Loop;
        /// <summary>
        /// Unity reports a clip as empty when it has no curves. This stub calls it empty only when
        /// its length is 0.
        /// </summary>
        public bool empty => length == 0;
        public AnimationEvent[] events { get { return m_events.ToArray(); } set { m_events.Clear(); if (value != null) m_events.AddRange(value); } }
        public void AddEvent(AnimationEvent evt) { m_events.Add(evt); }
        /// <summary>
        /// Both methods are empty here: sampling writes nothing to the GameObject, and a curve set
        /// here is dropped. In Unity they pose the object and add the curve.
        /// </summary>
        public void SampleAnimation(GameObject go, float time) { }
        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve) { }
    }

    public struct AnimatorClipInfo
    {
        internal AnimationClip m_clip;
        public AnimationClip clip => m_clip;
        public float weight => 1f;
    }

    public struct AnimatorStateInfo
    {
        internal int m_hash, m_tag;
        internal float m_normalizedTime, m_length, m_speed;
        internal bool m_loop;
        // state 0 is a state the stand-in doesn't know (the controller's default state, or where a trigger led): it answers to any name
        public bool IsName(string name) { return m_hash == 0 || Animator.StringToHash(name) == m_hash || Animator.StringToHash("Base Layer." + name) == m_hash; }
        /// <summary>
        /// All three hashes return the one hash that Play was given, whereas Unity keeps the
        /// full-path and short-name hashes apart. IsName accepts either form by also trying the
        /// "Base Layer." prefix.
        /// </summary>
        public int fullPathHash => m_hash;
        public int shortNameHash => m_hash;
        public int nameHash => m_hash;
        public float normalizedTime => m_normalizedTime;
        public float length => m_length;
        public float speed => m_speed;
        public float speedMultiplier => 1f;
        public int tagHash => m_tag;
        public bool IsTag(string tag) { return Animator.StringToHash(tag) == m_tag; }
        public bool loop => m_loop;
    }

    public struct AnimatorTransitionInfo
    {
        public bool IsName(string name) { return false; }
        public bool IsUserName(string name) { return false; }
        public float normalizedTime => 0f;
        public bool anyState => false;
        public int fullPathHash => 0;
        public int nameHash => 0;
        public int userNameHash => 0;
        public float duration => 0f;
    }

    // A state plays on game time for the length of its controller's clip of the state's name (a prefab's .fields.json may
    // give its Animator's m_Controller such clips); with none a state is 0 long and ends on the next frame.
    public class Animator : Behaviour
    {
        static readonly TickedSet<Animator> s_all = new TickedSet<Animator>(Tick);
        readonly Dictionary<int, object> m_params = new Dictionary<int, object>();
        int m_state;
        float m_elapsed;
        float m_stateLength;
        bool m_playing;
        int m_playFrame = -1;   // a state runs from the frame after it was played

        public Animator()
        {
            s_all.Add(this);
        }
        static void Tick(Animator a)
        {
            // AnimatePhysics advances by the frame's deltaTime here, once per frame. Unity steps
            // it with the physics update instead.
            if (a.m_live && a.m_playFrame != Time.frameCount) a.Advance(a.updateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime);
        }
        void OnEnable() { if (!m_playing || !keepAnimatorControllerStateOnDisable) Play(0, -1, 0f); }
        void Advance(float dt)
        {
            if (!m_playing) return;
            m_elapsed += dt * speed;
        }

        [SerializeField] RuntimeAnimatorController m_Controller;   // serialized with the Animator, as in Unity
        public RuntimeAnimatorController runtimeAnimatorController { get { return m_Controller; } set { m_Controller = value; } }
        public Avatar avatar { get; set; }
        public float speed { get; set; } = 1f;
        public float playbackTime { get; set; }
        public bool applyRootMotion { get; set; }
        public bool hasRootMotion => false;
        public bool isHuman => false;
        public bool isOptimizable => false;
        public bool isInitialized => true;
        public bool hasBoundPlayables => false;
        public bool stabilizeFeet { get; set; }
        public bool logWarnings { get; set; } = true;
        public bool fireEvents { get; set; } = true;
        public bool keepAnimatorControllerStateOnDisable { get; set; }
        public bool keepAnimatorStateOnDisable { get { return keepAnimatorControllerStateOnDisable; } set { keepAnimatorControllerStateOnDisable = value; } }
        public AnimatorUpdateMode updateMode { get; set; }
        public AnimatorCullingMode cullingMode { get; set; }
        public int layerCount => 1;
        /// <summary>
        /// parameterCount counts the values stored through the Set calls, not the controller's
        /// parameters as in Unity. parameters is always empty, and GetParameter always returns
        /// null.
        /// </summary>
        public int parameterCount => m_params.Count;
        public AnimatorControllerParameter[] parameters => new AnimatorControllerParameter[0];
        public Vector3 deltaPosition => Vector3.zero;
        public Quaternion deltaRotation => Quaternion.identity;
        public Vector3 velocity => Vector3.zero;
        public Vector3 rootPosition { get; set; }
        public Quaternion rootRotation { get; set; }

        public static int StringToHash(string name)
        {
            if (name == null) return 0;
            uint crc = 0xFFFFFFFF;
            foreach (var b in System.Text.Encoding.UTF8.GetBytes(name))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            return (int)~crc;
        }

        public void Play(string stateName) { Play(StringToHash(stateName), -1, 0f); }
        public void Play(string stateName, int layer) { Play(StringToHash(stateName), layer, 0f); }
        public void Play(string stateName, int layer, float normalizedTime) { Play(StringToHash(stateName), layer, normalizedTime); }
        public void Play(int stateNameHash) { Play(stateNameHash, -1, 0f); }
        public void Play(int stateNameHash, int layer) { Play(stateNameHash, layer, 0f); }
        /// <summary>
        /// The layer argument is always ignored, because there is one layer. Playing restarts the
        /// state even if it is already playing.
        /// </summary>
        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            m_state = stateNameHash; m_playing = true; m_playFrame = Time.frameCount;
            m_stateLength = 0f;
            foreach (var c in m_Controller != null ? m_Controller.animationClips : new AnimationClip[0])
                if (c != null && StringToHash(c.name) == stateNameHash) m_stateLength = c.length;
            // Unity takes negative infinity to mean "keep the current time if already playing".
            // Here it always restarts at 0. Example: normalizedTime 0.5 on a 2-second clip gives
            // m_elapsed 1.
            m_elapsed = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime * m_stateLength;
            m_startNormalized = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
        }
        float m_startNormalized;
        /// <summary>
        /// The fixed time is ignored, so the state always starts at 0.
        /// </summary>
        public void PlayInFixedTime(string stateName, int layer = -1, float fixedTime = 0f) { Play(stateName, layer, 0f); }
        public void PlayInFixedTime(int stateNameHash, int layer = -1, float fixedTime = 0f) { Play(stateNameHash, layer, 0f); }
        /// <summary>
        /// Unlike Unity, every CrossFade here switches at once with no blend. The fixed-time forms
        /// also drop their time offset.
        /// </summary>
        public void CrossFade(string stateName, float normalizedTransitionDuration) { Play(stateName); }
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer) { Play(stateName, layer); }
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer, float normalizedTimeOffset) { Play(stateName, layer, normalizedTimeOffset); }
        public void CrossFade(int stateHashName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = 0f) { Play(stateHashName, layer, normalizedTimeOffset); }
        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f) { Play(stateName, layer); }
        public void CrossFadeInFixedTime(int stateHashName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f) { Play(stateHashName, layer); }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            float n;
            if (!m_playing) n = 0f;
            else if (m_stateLength <= 0f) n = m_elapsed > 0f ? Math.Max(1f, m_startNormalized) + m_elapsed : m_startNormalized;   // past its end, it goes on counting as in Unity
            else n = m_startNormalized + m_elapsed / m_stateLength;
            return new AnimatorStateInfo { m_hash = m_state, m_normalizedTime = n, m_length = m_stateLength, m_speed = speed };
        }
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(); }
        public AnimatorTransitionInfo GetAnimatorTransitionInfo(int layerIndex) { return new AnimatorTransitionInfo(); }
        /// <summary>
        /// These always report no clips, even while a state with a matching controller clip is
        /// playing.
        /// </summary>
        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex) { return new AnimatorClipInfo[0]; }
        public void GetCurrentAnimatorClipInfo(int layerIndex, List<AnimatorClipInfo> clips) { clips.Clear(); }
        public AnimatorClipInfo[] GetNextAnimatorClipInfo(int layerIndex) { return new AnimatorClipInfo[0]; }
        public int GetCurrentAnimatorClipInfoCount(int layerIndex) { return 0; }
        /// <summary>
        /// IsInTransition is always false and HasState always true, since there are no transitions
        /// and no state list to check.
        /// </summary>
        public bool IsInTransition(int layerIndex) { return false; }
        public bool HasState(int layerIndex, int stateID) { return true; }
        public string GetLayerName(int layerIndex) { return layerIndex == 0 ? "Base Layer" : ""; }
        public int GetLayerIndex(string layerName) { return layerName == "Base Layer" ? 0 : -1; }
        public float GetLayerWeight(int layerIndex) { return layerIndex == 0 ? 1f : m_layerWeights.TryGetValue(layerIndex, out var w) ? w : 0f; }
        readonly Dictionary<int, float> m_layerWeights = new Dictionary<int, float>();
        public void SetLayerWeight(int layerIndex, float weight) { m_layerWeights[layerIndex] = weight; }
        public AnimatorControllerParameter GetParameter(int index) { return null; }

        T Get<T>(int id, T def) { return m_params.TryGetValue(id, out var v) && v is T t ? t : def; }
        // the controller's transitions are not written here: a trigger leads to a state of no length
        public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
        public void SetTrigger(int id) { m_params[id] = true; if (m_live) Play(0, -1, 0f); }
        public void ResetTrigger(string name) { m_params[StringToHash(name)] = false; }
        public void ResetTrigger(int id) { m_params[id] = false; }
        public void SetBool(string name, bool value) { m_params[StringToHash(name)] = value; }
        public void SetBool(int id, bool value) { m_params[id] = value; }
        public bool GetBool(string name) { return Get(StringToHash(name), false); }
        public bool GetBool(int id) { return Get(id, false); }
        public void SetInteger(string name, int value) { m_params[StringToHash(name)] = value; }
        public void SetInteger(int id, int value) { m_params[id] = value; }
        public int GetInteger(string name) { return Get(StringToHash(name), 0); }
        public int GetInteger(int id) { return Get(id, 0); }
        public void SetFloat(string name, float value) { m_params[StringToHash(name)] = value; }
        public void SetFloat(int id, float value) { m_params[id] = value; }
        /// <summary>
        /// The damping arguments are ignored, and the value is set at once. Unity moves toward it
        /// over dampTime.
        /// </summary>
        public void SetFloat(string name, float value, float dampTime, float deltaTime) { SetFloat(name, value); }
        public float GetFloat(string name) { return Get(StringToHash(name), 0f); }
        public float GetFloat(int id) { return Get(id, 0f); }
        public bool IsParameterControlledByCurve(string name) { return false; }

        public void Update(float deltaTime) { Advance(deltaTime); }
        public void Rebind() { m_params.Clear(); m_playing = false; m_elapsed = 0; }
        public void WriteDefaultValues() { }
        public void StartPlayback() { }
        public void StopPlayback() { }
        public void StartRecording(int frameCount) { }
        public void StopRecording() { }
        public Transform GetBoneTransform(HumanBodyBones humanBoneId) { return null; }
    }
    public enum HumanBodyBones { Hips = 0, Head = 10, LastBone = 55 }
    public class Avatar : Object { public bool isValid => true; public bool isHuman => false; }

    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }
    public enum QueueMode { CompleteOthers = 0, PlayNow = 2 }
    public enum AnimationBlendMode { Blend, Additive }

    public sealed class AnimationState : TrackedReference
    {
        internal AnimationClip m_clip;
        internal Animation m_owner;
        internal int m_playFrame = -1;
        public bool enabled { get; set; }
        public float weight { get; set; } = 1f;
        public WrapMode wrapMode { get; set; }
        public float time { get; set; }
        public float normalizedTime { get { return length > 0 ? time / length : (enabled ? 0f : 1f); } set { time = value * length; } }
        public float speed { get; set; } = 1f;
        public float normalizedSpeed { get; set; } = 1f;
        public float length => m_clip != null ? m_clip.length : 0f;
        public int layer { get; set; }
        public AnimationClip clip => m_clip;
        public string name { get; set; }
        public AnimationBlendMode blendMode { get; set; }
    }
    public class TrackedReference { }

    // Legacy Animation: clips play on game time and stop after their length (a blank clip is 0 long).
    public sealed class Animation : Behaviour, IEnumerable
    {
        static readonly TickedSet<Animation> s_all = new TickedSet<Animation>(Tick);
        readonly List<AnimationState> m_states = new List<AnimationState>();
        public Animation()
        {
            s_all.Add(this);
        }
        static void Tick(Animation a)
        {
            if (a.m_live)
                foreach (var s in a.m_states)
                    if (s.enabled && s.m_playFrame != Time.frameCount)
                    {
                        s.time += Time.deltaTime * s.speed;
                        var wm = s.wrapMode == WrapMode.Default ? a.wrapMode : s.wrapMode;
                        if (s.time >= s.length && wm != WrapMode.Loop && wm != WrapMode.PingPong && wm != WrapMode.ClampForever) s.enabled = false;
                    }
        }
        public AnimationClip clip { get; set; }
        public bool playAutomatically { get; set; } = true;
        public WrapMode wrapMode { get; set; }
        public bool animatePhysics { get; set; }
        public AnimationCullingType cullingType { get; set; }
        public bool isPlaying { get { foreach (var s in m_states) if (s.enabled) return true; return false; } }
        public AnimationState this[string name] { get { return State(name, false); } }
        AnimationState State(string name, bool make)
        {
            foreach (var s in m_states) if (s.name == name) return s;
            if (!make && clip == null) return null;
            var c = clip != null && clip.name == name ? clip : new AnimationClip { name = name };
            var st = new AnimationState { m_clip = c, m_owner = this, name = name };
            m_states.Add(st);
            return st;
        }
        public bool Play() { return Play(clip != null ? clip.name : "", PlayMode.StopSameLayer); }
        public bool Play(PlayMode mode) { return Play(); }
        public bool Play(string animation) { return Play(animation, PlayMode.StopSameLayer); }
        /// <summary>
        /// Every state is stopped whatever the PlayMode or layer; Unity's StopSameLayer stops only
        /// the same layer. An unknown name gets a blank 0-long state, so this always returns true.
        /// Unity returns false in that case.
        /// </summary>
        public bool Play(string animation, PlayMode mode)
        {
            foreach (var s in m_states) s.enabled = false;
            var st = State(animation, true);
            st.time = 0; st.enabled = true; st.m_playFrame = Time.frameCount;
            return true;
        }
        public void CrossFade(string animation, float fadeLength = 0.3f, PlayMode mode = PlayMode.StopSameLayer) { Play(animation, mode); }
        /// <summary>
        /// Nothing is queued: the animation plays at once, as Play does.
        /// </summary>
        public AnimationState PlayQueued(string animation, QueueMode queue = QueueMode.CompleteOthers, PlayMode mode = PlayMode.StopSameLayer) { Play(animation); return State(animation, true); }
        public void Blend(string animation, float targetWeight = 1f, float fadeLength = 0.3f) { }
        public void Stop() { foreach (var s in m_states) { s.enabled = false; s.time = 0; } }
        public void Stop(string name) { var s = State(name, false); if (s != null) { s.enabled = false; s.time = 0; } }
        public void Rewind() { foreach (var s in m_states) s.time = 0; }
        public void Rewind(string name) { var s = State(name, false); if (s != null) s.time = 0; }
        public void Sample() { }
        public bool IsPlaying(string name) { var s = State(name, false); return s != null && s.enabled; }
        public void AddClip(AnimationClip clip, string newName) { var s = State(newName, true); s.m_clip = clip; }
        public void RemoveClip(string clipName) { m_states.RemoveAll(s => s.name == clipName); }
        public void RemoveClip(AnimationClip clip) { m_states.RemoveAll(s => s.m_clip == clip); }
        public int GetClipCount() { return m_states.Count; }
        public AnimationClip GetClip(string name) { return State(name, false)?.clip; }
        public IEnumerator GetEnumerator() { return m_states.ToArray().GetEnumerator(); }
    }
    public enum AnimationCullingType { AlwaysAnimate, BasedOnRenderers }

    [Serializable]
    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;
        public Keyframe(float time, float value) { this.time = time; this.value = value; inTangent = outTangent = 0; }
        public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
    }

    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys { get; set; }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys ?? new Keyframe[0]; }
        public AnimationCurve() { keys = new Keyframe[0]; }
        public int length => keys.Length;
        public Keyframe this[int index] => keys[index];
        public WrapMode preWrapMode { get; set; }
        public WrapMode postWrapMode { get; set; }
        public int AddKey(float time, float value) { return AddKey(new Keyframe(time, value)); }
        /// <summary>
        /// Unity refuses a key at a time already used and returns -1. Here it is added beside the
        /// existing key, and the index of the first key equal to it is returned.
        /// </summary>
        public int AddKey(Keyframe key)
        {
            var l = new List<Keyframe>(keys); l.Add(key); l.Sort((a, b) => a.time.CompareTo(b.time)); keys = l.ToArray();
            return l.IndexOf(key);
        }
        public void RemoveKey(int index) { var l = new List<Keyframe>(keys); l.RemoveAt(index); keys = l.ToArray(); }
        public int MoveKey(int index, Keyframe key) { RemoveKey(index); return AddKey(key); }
        // Hermite evaluation between keys, clamped outside.
        public float Evaluate(float time)
        {
            var k = keys;
            if (k.Length == 0) return 0f;
            if (time <= k[0].time) return k[0].value;
            if (time >= k[k.Length - 1].time) return k[k.Length - 1].value;
            for (int i = 0; i < k.Length - 1; i++)
            {
                var a = k[i]; var b = k[i + 1];
                if (time < a.time || time > b.time) continue;
                float dt = b.time - a.time;
                if (dt <= 0) return b.value;
                float t = (time - a.time) / dt, t2 = t * t, t3 = t2 * t;
                float m0 = a.outTangent * dt, m1 = b.inTangent * dt;
                if (float.IsInfinity(m0) || float.IsInfinity(m1)) return a.value;
                return (2 * t3 - 3 * t2 + 1) * a.value + (t3 - 2 * t2 + t) * m0 + (-2 * t3 + 3 * t2) * b.value + (t3 - t2) * m1;
            }
            return k[k.Length - 1].value;
        }
        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            float tan = timeEnd == timeStart ? 0 : (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0, tan), new Keyframe(timeEnd, valueEnd, tan, 0));
        }
        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0, 0), new Keyframe(timeEnd, valueEnd, 0, 0));
        }
        public static AnimationCurve Constant(float timeStart, float timeEnd, float value)
        {
            return new AnimationCurve(new Keyframe(timeStart, value, 0, 0), new Keyframe(timeEnd, value, 0, 0));
        }
    }
}
