// Stand-in for Unity (ParticleSystem): Unity can't run here, so the game's scripts run on this plain version.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
    public enum ParticleSystemSimulationSpace { Local, World, Custom }
    public enum ParticleSystemScalingMode { Hierarchy, Local, Shape }
    public enum ParticleSystemCurveMode { Constant, Curve, TwoCurves, TwoConstants }
    public enum ParticleSystemStopAction { None, Disable, Destroy, Callback }
    public enum ParticleSystemRenderMode { Billboard, Stretch, HorizontalBillboard, VerticalBillboard, Mesh, None }

    // Plays on game time for main.duration seconds (a blank system is 0 long and ends on the next frame);
    // a looping one plays until stopped.
    [RequireComponent(typeof(ParticleSystemRenderer))]
    public sealed class ParticleSystem : Component
    {
        static readonly TickedSet<ParticleSystem> s_all = new TickedSet<ParticleSystem>(Tick);
        internal float m_duration, m_time, m_simulationSpeed = 1f, m_startDelay, m_startLifetime, m_startSpeed, m_startSize = 1f, m_startRotation, m_gravity;
        internal bool m_loop, m_playOnAwake = true, m_playing, m_paused, m_emitting = true, m_useUnscaled;
        internal Color m_startColor = Color.white;
        internal int m_maxParticles = 1000;
        internal int m_playFrame = -1;   // plays from the frame after Play
        internal ParticleSystemSimulationSpace m_space;
        internal ParticleSystemScalingMode m_scaling;
        internal ParticleSystemStopAction m_stopAction;

        public ParticleSystem()
        {
            s_all.Add(this);
        }
        static void Tick(ParticleSystem p)
        {
            if (!p.m_playing || p.m_paused || p.gameObject == null || !p.gameObject.activeInHierarchy || p.m_playFrame == Time.frameCount) return;
            p.m_time += (p.m_useUnscaled ? Time.unscaledDeltaTime : Time.deltaTime) * p.m_simulationSpeed;
            if (!p.m_loop && p.m_time >= p.m_duration + p.m_startDelay) p.Finish();
        }
        void Finish()
        {
            m_playing = false; m_emitting = false;
            switch (m_stopAction)
            {
                case ParticleSystemStopAction.Disable: gameObject.SetActive(false); break;
                case ParticleSystemStopAction.Destroy: Destroy(gameObject); break;
                case ParticleSystemStopAction.Callback: gameObject.SendMessage("OnParticleSystemStopped", SendMessageOptions.DontRequireReceiver); break;
            }
        }
        List<ParticleSystem> Tree(bool withChildren)
        {
            var l = new List<ParticleSystem> { this };
            if (withChildren) foreach (var p in gameObject.GetComponentsInChildren<ParticleSystem>(true)) if (p != this) l.Add(p);
            return l;
        }

        public bool isPlaying => m_playing && !m_paused;
        public bool isEmitting => m_playing && m_emitting;
        public bool isStopped => !m_playing && !m_paused;
        public bool isPaused => m_paused;
        /// <summary>
        /// Always 0 here, since no particles are simulated, while Unity reports the number of live
        /// particles.
        /// </summary>
        public int particleCount => 0;
        public float time { get { return m_time; } set { m_time = value; } }
        public uint randomSeed { get; set; }
        public bool useAutoRandomSeed { get; set; } = true;
        public bool proceduralSimulationSupported => true;
        public float totalTime => m_duration;

        public void Play() { Play(true); }
        public void Play(bool withChildren) { foreach (var p in Tree(withChildren)) { if (!p.m_paused) p.m_time = 0; p.m_playing = true; p.m_paused = false; p.m_emitting = true; p.m_playFrame = Time.frameCount; } }
        public void Stop() { Stop(true, ParticleSystemStopBehavior.StopEmitting); }
        public void Stop(bool withChildren) { Stop(withChildren, ParticleSystemStopBehavior.StopEmitting); }
        /// <summary>
        /// stopBehavior is ignored and the stop action runs at once, so IsAlive turns false
        /// immediately. In Unity, StopEmittingAndClear also removes the particles, and a system
        /// stays alive until its last particle dies.
        /// </summary>
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) { foreach (var p in Tree(withChildren)) { if (p.m_playing) p.Finish(); p.m_paused = false; } }
        public void Pause() { Pause(true); }
        public void Pause(bool withChildren) { foreach (var p in Tree(withChildren)) if (p.m_playing) p.m_paused = true; }
        /// <summary>
        /// Does nothing here, while Unity removes all particles from the system, and from its
        /// children when asked.
        /// </summary>
        public void Clear() { }
        public void Clear(bool withChildren) { }
        public void Simulate(float t) { Simulate(t, true, true); }
        public void Simulate(float t, bool withChildren) { Simulate(t, withChildren, true); }
        public void Simulate(float t, bool withChildren, bool restart) { Simulate(t, withChildren, restart, true); }
        /// <summary>
        /// fixedTimeStep is ignored and time simply grows by t. For example, after time reaches
        /// 1.5, Simulate(0.5, true, false) leaves time at 2.
        /// </summary>
        public void Simulate(float t, bool withChildren, bool restart, bool fixedTimeStep) { foreach (var p in Tree(withChildren)) { if (restart) p.m_time = 0; p.m_time += t; p.m_paused = true; p.m_playing = true; } }
        public bool IsAlive() { return IsAlive(true); }
        public bool IsAlive(bool withChildren) { foreach (var p in Tree(withChildren)) if (p.m_playing) return true; return false; }
        /// <summary>
        /// Emit, GetParticles and SetParticles do nothing here, and GetParticles leaves the array
        /// as it is and returns 0. Unity creates particles, copies them out and writes them back.
        /// </summary>
        public void Emit(int count) { }
        public void Emit(EmitParams emitParams, int count) { }
        public int GetParticles(Particle[] particles) { return 0; }
        public void SetParticles(Particle[] particles, int size) { }
        public void TriggerSubEmitter(int subEmitterIndex) { }

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        /// <summary>
        /// Each read builds a fresh module with plain properties, so a setting made through var s =
        /// ps.shape; s.radius = 2 is lost at the next read. In Unity, module setters write through
        /// to the system.
        /// </summary>
        public ShapeModule shape => new ShapeModule();
        public TextureSheetAnimationModule textureSheetAnimation => new TextureSheetAnimationModule(this);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule();
        public SizeOverLifetimeModule sizeOverLifetime => new SizeOverLifetimeModule();
        public VelocityOverLifetimeModule velocityOverLifetime => new VelocityOverLifetimeModule();
        public RotationOverLifetimeModule rotationOverLifetime => new RotationOverLifetimeModule();
        public NoiseModule noise => new NoiseModule();
        public TrailModule trails => new TrailModule();
        public SubEmittersModule subEmitters => new SubEmittersModule();
        public CollisionModule collision => new CollisionModule();

        public struct MainModule
        {
            readonly ParticleSystem p;
            internal MainModule(ParticleSystem p) { this.p = p; }
            public float duration { get { return p.m_duration; } set { p.m_duration = value; } }
            public bool loop { get { return p.m_loop; } set { p.m_loop = value; } }
            public bool prewarm { get; set; }
            public bool playOnAwake { get { return p.m_playOnAwake; } set { p.m_playOnAwake = value; } }
            public float simulationSpeed { get { return p.m_simulationSpeed; } set { p.m_simulationSpeed = value; } }
            public bool useUnscaledTime { get { return p.m_useUnscaled; } set { p.m_useUnscaled = value; } }
            /// <summary>
            /// Only the constant is kept, so a curve or TwoConstants range reads back as a plain
            /// constant: MinMaxCurve(1, 3) becomes constant 3. Unity stores the whole MinMaxCurve.
            /// </summary>
            public MinMaxCurve startDelay { get { return p.m_startDelay; } set { p.m_startDelay = value.constant; } }
            public float startDelayMultiplier { get { return p.m_startDelay; } set { p.m_startDelay = value; } }
            public MinMaxCurve startLifetime { get { return p.m_startLifetime; } set { p.m_startLifetime = value.constant; } }
            public float startLifetimeMultiplier { get { return p.m_startLifetime; } set { p.m_startLifetime = value; } }
            public MinMaxCurve startSpeed { get { return p.m_startSpeed; } set { p.m_startSpeed = value.constant; } }
            public float startSpeedMultiplier { get { return p.m_startSpeed; } set { p.m_startSpeed = value; } }
            public MinMaxCurve startSize { get { return p.m_startSize; } set { p.m_startSize = value.constant; } }
            public float startSizeMultiplier { get { return p.m_startSize; } set { p.m_startSize = value; } }
            public MinMaxCurve startRotation { get { return p.m_startRotation; } set { p.m_startRotation = value.constant; } }
            public MinMaxGradient startColor { get { return p.m_startColor; } set { p.m_startColor = value.color; } }
            public MinMaxCurve gravityModifier { get { return p.m_gravity; } set { p.m_gravity = value.constant; } }
            public int maxParticles { get { return p.m_maxParticles; } set { p.m_maxParticles = value; } }
            public ParticleSystemSimulationSpace simulationSpace { get { return p.m_space; } set { p.m_space = value; } }
            public ParticleSystemScalingMode scalingMode { get { return p.m_scaling; } set { p.m_scaling = value; } }
            public ParticleSystemStopAction stopAction { get { return p.m_stopAction; } set { p.m_stopAction = value; } }
            public Transform customSimulationSpace { get; set; }
        }
        public struct EmissionModule
        {
            readonly ParticleSystem p;
            internal EmissionModule(ParticleSystem p) { this.p = p; }
            public bool enabled { get { return p.m_emitting; } set { p.m_emitting = value; } }
            /// <summary>
            /// rateOverTime, rateOverDistance and burstCount live only in this copy of the module
            /// and are lost, unlike Unity, where they write to the system.
            /// </summary>
            public MinMaxCurve rateOverTime { get; set; }
            public float rateOverTimeMultiplier { get; set; }
            public MinMaxCurve rateOverDistance { get; set; }
            public int burstCount { get; set; }
            /// <summary>
            /// Burst calls are ignored here: SetBurst stores nothing and GetBurst always gives a
            /// zero burst, while Unity keeps the bursts.
            /// </summary>
            public void SetBursts(Burst[] bursts) { }
            public void SetBurst(int index, Burst burst) { }
            public Burst GetBurst(int index) { return new Burst(); }
        }
        public struct ShapeModule { public bool enabled { get; set; } public float radius { get; set; } public float angle { get; set; } public Vector3 scale { get; set; } public Vector3 position { get; set; } public Vector3 rotation { get; set; } public SpriteRenderer spriteRenderer { get; set; } public Sprite sprite { get; set; } }
        public struct TextureSheetAnimationModule
        {
            readonly ParticleSystem p;
            internal TextureSheetAnimationModule(ParticleSystem p) { this.p = p; }
            public bool enabled { get; set; }
            public int spriteCount => 0;
            /// <summary>
            /// Sprite calls are ignored and spriteCount stays 0, while Unity keeps the sprite list.
            /// </summary>
            public void AddSprite(Sprite sprite) { }
            public void SetSprite(int index, Sprite sprite) { }
            public Sprite GetSprite(int index) { return null; }
            public void RemoveSprite(int index) { }
            public int numTilesX { get; set; }
            public int numTilesY { get; set; }
        }
        public struct ColorOverLifetimeModule { public bool enabled { get; set; } public MinMaxGradient color { get; set; } }
        public struct SizeOverLifetimeModule { public bool enabled { get; set; } public MinMaxCurve size { get; set; } }
        public struct VelocityOverLifetimeModule { public bool enabled { get; set; } }
        public struct RotationOverLifetimeModule { public bool enabled { get; set; } }
        public struct NoiseModule { public bool enabled { get; set; } }
        public struct TrailModule { public bool enabled { get; set; } }
        public struct SubEmittersModule { public bool enabled { get; set; } public int subEmittersCount => 0; }
        public struct CollisionModule { public bool enabled { get; set; } }
        public struct Burst { public float time { get; set; } public MinMaxCurve count { get; set; } public Burst(float time, short count) { this.time = time; this.count = count; } }
        public struct EmitParams { public Vector3 position { get; set; } public Vector3 velocity { get; set; } public float startSize { get; set; } public float startLifetime { get; set; } public Color32 startColor { get; set; } }
        public struct Particle { public Vector3 position { get; set; } public Vector3 velocity { get; set; } public float remainingLifetime { get; set; } public float startLifetime { get; set; } public Color32 startColor { get; set; } public float startSize { get; set; } }

        [Serializable]
        public struct MinMaxCurve
        {
            public ParticleSystemCurveMode mode { get; set; }
            /// <summary>
            /// constant and constantMax are two separate values here, so setting one leaves the
            /// other unchanged; in Unity they are the same value.
            /// </summary>
            public float constant { get; set; }
            public float constantMin { get; set; }
            public float constantMax { get; set; }
            public float curveMultiplier { get; set; }
            public AnimationCurve curve { get; set; }
            public MinMaxCurve(float constant) { this = default(MinMaxCurve); this.constant = constant; constantMax = constant; }
            public MinMaxCurve(float min, float max) { this = default(MinMaxCurve); mode = ParticleSystemCurveMode.TwoConstants; constantMin = min; constantMax = max; constant = max; }
            /// <summary>
            /// Returns constant for any mode and time, while Unity evaluates the curve or picks
            /// between the min and max values.
            /// </summary>
            public float Evaluate(float time) { return constant; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }
        [Serializable]
        public struct MinMaxGradient
        {
            /// <summary>
            /// color and colorMax are separate values here, while in Unity they are one value.
            /// </summary>
            public Color color { get; set; }
            public Color colorMin { get; set; }
            public Color colorMax { get; set; }
            public MinMaxGradient(Color color) { this = default(MinMaxGradient); this.color = color; colorMax = color; }
            public MinMaxGradient(Color min, Color max) { this = default(MinMaxGradient); colorMin = min; colorMax = max; color = max; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }
    }

    public class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode { get; set; }
        public Mesh mesh { get; set; }
        public float sortingFudge { get; set; }
        public Material trailMaterial { get; set; }
        public float maxParticleSize { get; set; } = 0.5f;
        public float minParticleSize { get; set; }
    }
}
