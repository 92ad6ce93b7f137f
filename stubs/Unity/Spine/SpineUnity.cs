// Stand-in for spine-unity (Spine.Unity: skeleton components and assets): not available here, so the game's scripts run on this plain version.
// SkeletonAnimation and SkeletonGraphic build their skeleton from the data asset and, as in spine-unity, move their
// AnimationState on in Update, each frame on game time (Time.deltaTime times timeScale). Nothing is drawn, but as in
// spine-unity a SkeletonRenderer's mesh (its MeshFilter's) holds a quad for each region attachment of the setup pose.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Spine.Unity
{
    public class AtlasAssetBase : ScriptableObject
    {
        private Atlas m_Atlas;

        /// <summary>
        /// This is always null here; in spine-unity it is the atlas's first material.
        /// </summary>
        public Material PrimaryMaterial { get { return null; } }

        public void Clear()
        {
            m_Atlas = null;
        }

        /// <summary>The atlas, made on first use and kept until Clear.</summary>
        public Atlas GetAtlas()
        {
            if (m_Atlas == null) m_Atlas = new Atlas(name);
            return m_Atlas;
        }
    }

    public class SpineAtlasAsset : AtlasAssetBase
    {
        public TextAsset atlasFile;
        public Material[] materials = new Material[0];
    }

    public class SkeletonDataAsset : ScriptableObject
    {
        public AtlasAssetBase[] atlasAssets = new AtlasAssetBase[0];
        public float scale = 0.01f;
        public TextAsset skeletonJSON;
        public string[] fromAnimation = new string[0];
        public string[] toAnimation = new string[0];
        public float[] duration = new float[0];
        public float defaultMix;

        private SkeletonData m_SkeletonData;

        public bool IsLoaded { get { return m_SkeletonData != null; } }

        public static SkeletonDataAsset CreateRuntimeInstance(TextAsset skeletonDataFile, AtlasAssetBase atlasAsset, bool initialData, float scale = 0.01f)
        {
            return CreateRuntimeInstance(skeletonDataFile, new[] { atlasAsset }, initialData, scale);
        }

        public static SkeletonDataAsset CreateRuntimeInstance(TextAsset skeletonDataFile, AtlasAssetBase[] atlasAssets, bool initialData, float scale = 0.01f)
        {
            SkeletonDataAsset asset = ScriptableObject.CreateInstance<SkeletonDataAsset>();
            asset.Clear();
            asset.skeletonJSON = skeletonDataFile;
            asset.atlasAssets = atlasAssets;
            asset.scale = scale;
            if (initialData) asset.GetSkeletonData(true);
            return asset;
        }

        public void Clear()
        {
            m_SkeletonData = null;
        }

        /// <summary>The skeleton read from skeletonJSON (blank when there is no JSON text), read once and kept.</summary>
        public SkeletonData GetSkeletonData(bool quiet)
        {
            if (m_SkeletonData == null)
            {
                m_SkeletonData = SkeletonData.ReadJson(skeletonJSON != null ? skeletonJSON.text : null, scale);
                if (skeletonJSON != null) m_SkeletonData.Name = skeletonJSON.name;
            }
            return m_SkeletonData;
        }

        /// <summary>
        /// A new object is made on each call and only defaultMix is set. spine-unity keeps one and
        /// also applies the per-pair mixes from fromAnimation, toAnimation and duration.
        /// </summary>
        public AnimationStateData GetAnimationStateData()
        {
            return new AnimationStateData(GetSkeletonData(true)) { DefaultMix = defaultMix };
        }
    }

    /// <summary>Mix settings of a skeleton; kept, no mixing is worked out.</summary>
    public class AnimationStateData
    {
        public SkeletonData SkeletonData { get; private set; }
        public float DefaultMix { get; set; }

        public AnimationStateData(SkeletonData skeletonData)
        {
            SkeletonData = skeletonData;
        }
    }

    public interface IHasSkeletonDataAsset
    {
        SkeletonDataAsset SkeletonDataAsset { get; }
    }

    public interface ISkeletonComponent
    {
        SkeletonDataAsset SkeletonDataAsset { get; }
        Skeleton Skeleton { get; }
    }

    public interface IAnimationStateComponent
    {
        AnimationState AnimationState { get; }
    }

    [RequireComponent(typeof(MeshRenderer), typeof(MeshFilter))]
    public class SkeletonRenderer : MonoBehaviour, ISkeletonComponent, IHasSkeletonDataAsset
    {
        public SkeletonDataAsset skeletonDataAsset;
        public string initialSkinName;
        public bool initialFlipX;
        public bool initialFlipY;

        [System.NonSerialized] public bool valid;
        [System.NonSerialized] public Skeleton skeleton;

        public SkeletonDataAsset SkeletonDataAsset { get { return skeletonDataAsset; } }
        public Skeleton Skeleton { get { Initialize(false); return skeleton; } }

        protected virtual void Awake()
        {
            Initialize(false);
        }

        /// <summary>Builds the skeleton from the data asset (again when overwrite is set); without a data asset there is none.</summary>
        public virtual void Initialize(bool overwrite, bool quiet = false)
        {
            if (valid && !overwrite) return;
            ClearState();
            if (skeletonDataAsset == null) return;
            SkeletonData data = skeletonDataAsset.GetSkeletonData(quiet);
            if (data == null) return;
            valid = true;
            skeleton = new Skeleton(data)
            {
                ScaleX = initialFlipX ? -1f : 1f,
                ScaleY = initialFlipY ? -1f : 1f,
            };
            if (!string.IsNullOrEmpty(initialSkinName) && initialSkinName != "default") skeleton.SetSkin(initialSkinName);
            var vertices = new List<Vector3>();
            var triangles = new List<int>();
            foreach (RegionAttachment r in data.Regions)
            {
                float x0 = (r.X - r.Width / 2) * skeleton.ScaleX, x1 = (r.X + r.Width / 2) * skeleton.ScaleX;
                float y0 = (r.Y - r.Height / 2) * skeleton.ScaleY, y1 = (r.Y + r.Height / 2) * skeleton.ScaleY;
                int n = vertices.Count;
                triangles.AddRange(new[] { n, n + 1, n + 2, n + 2, n + 3, n });
                vertices.AddRange(new[] { new Vector3(x0, y0), new Vector3(x0, y1), new Vector3(x1, y1), new Vector3(x1, y0) });
            }
            var mesh = new Mesh { vertices = vertices.ToArray(), triangles = triangles.ToArray() };
            mesh.RecalculateBounds();
            if (TryGetComponent(out MeshFilter filter)) filter.sharedMesh = mesh;
            AfterInitialize();
        }

        protected virtual void ClearState()
        {
            valid = false;
            skeleton = null;
        }

        protected virtual void AfterInitialize() { }
    }

    public class SkeletonAnimation : SkeletonRenderer, IAnimationStateComponent
    {
        [System.NonSerialized] public AnimationState state;
        public bool loop;
        public float timeScale = 1f;

        [SerializeField] protected string _animationName;

        public AnimationState AnimationState { get { Initialize(false); return state; } }

        /// <summary>The animation on track 0; setting it plays that animation (with loop) or clears the track.</summary>
        public string AnimationName
        {
            get
            {
                if (!valid) return _animationName;
                TrackEntry entry = state.GetCurrent(0);
                return entry == null ? null : entry.Animation.Name;
            }
            // This starts the animation again even when it is already playing. spine-unity leaves
            // a playing animation with the same name and loop untouched.
            set
            {
                Initialize(false);
                _animationName = value;
                if (!valid) return;
                if (string.IsNullOrEmpty(value)) state.ClearTrack(0);
                else state.SetAnimation(0, value, loop);
            }
        }

        protected override void ClearState()
        {
            base.ClearState();
            if (state != null) state.ClearTracks();
            state = null;
        }

        /// <summary>
        /// The state is built on the skeleton data, not on GetAnimationStateData as in spine-unity,
        /// so defaultMix and the per-pair mixes are never used.
        /// </summary>
        protected override void AfterInitialize()
        {
            state = new AnimationState(skeletonDataAsset.GetSkeletonData(false));
            if (!string.IsNullOrEmpty(_animationName))
            {
                state.SetAnimation(0, _animationName, loop);
            }
        }

        /// <summary>Unity calls this each frame: the tracks move on by Time.deltaTime.</summary>
        public virtual void Update()
        {
            Update(Time.deltaTime);
        }

        /// <summary>
        /// This only moves the tracks on. spine-unity also applies the state to the skeleton and
        /// updates its world transform.
        /// </summary>
        public virtual void Update(float deltaTime)
        {
            if (!valid || state == null) return;
            state.Update(deltaTime * timeScale);
        }
    }

    public class SkeletonGraphic : MaskableGraphic, ISkeletonComponent, IAnimationStateComponent, IHasSkeletonDataAsset
    {
        public SkeletonDataAsset skeletonDataAsset;
        public string initialSkinName;
        public bool initialFlipX;
        public bool initialFlipY;
        public string startingAnimation;
        public bool startingLoop;
        public float timeScale = 1f;
        public bool freeze;

        private Skeleton m_Skeleton;
        private AnimationState m_State;

        public SkeletonDataAsset SkeletonDataAsset { get { return skeletonDataAsset; } }
        public Skeleton Skeleton { get { Initialize(false); return m_Skeleton; } }
        public AnimationState AnimationState { get { Initialize(false); return m_State; } }
        public bool IsValid { get { return m_Skeleton != null; } }

        public static SkeletonGraphic AddSkeletonGraphicComponent(GameObject gameObject, SkeletonDataAsset skeletonDataAsset, Material material)
        {
            SkeletonGraphic c = gameObject.AddComponent<SkeletonGraphic>();
            if (skeletonDataAsset != null)
            {
                c.material = material;
                c.skeletonDataAsset = skeletonDataAsset;
                c.Initialize(false);
            }
            return c;
        }

        protected override void Awake()
        {
            base.Awake();
            Initialize(false);
        }

        public void Clear()
        {
            m_Skeleton = null;
            if (m_State != null) m_State.ClearTracks();
            m_State = null;
        }

        public void Initialize(bool overwrite)
        {
            if (IsValid && !overwrite) return;
            Clear();
            if (skeletonDataAsset == null) return;
            SkeletonData data = skeletonDataAsset.GetSkeletonData(false);
            if (data == null) return;
            m_Skeleton = new Skeleton(data)
            {
                ScaleX = initialFlipX ? -1f : 1f,
                ScaleY = initialFlipY ? -1f : 1f,
            };
            m_State = new AnimationState(data);
            if (!string.IsNullOrEmpty(initialSkinName) && initialSkinName != "default") m_Skeleton.SetSkin(initialSkinName);
            if (!string.IsNullOrEmpty(startingAnimation)) m_State.SetAnimation(0, startingAnimation, startingLoop);
        }

        /// <summary>Unity calls this each frame: the tracks move on by Time.deltaTime, unless frozen.</summary>
        public virtual void Update()
        {
            if (freeze) return;
            Update(Time.deltaTime);
        }

        public virtual void Update(float deltaTime)
        {
            if (!IsValid || m_State == null) return;
            m_State.Update(deltaTime * timeScale);
        }
    }

    /// <summary>Keeps its transform on a bone of a skeleton; the bone's setup position is used, scaled by the skeleton.</summary>
    public class BoneFollower : MonoBehaviour
    {
        public SkeletonRenderer skeletonRenderer;
        public string boneName;
        public bool followXYPosition = true;
        public bool followZPosition = true;
        public bool followBoneRotation = true;
        public bool followSkeletonFlip = true;
        public bool followLocalScale;

        [System.NonSerialized] public BoneData bone;
        [System.NonSerialized] public bool valid;

        public SkeletonRenderer SkeletonRenderer
        {
            get { return skeletonRenderer; }
            set { skeletonRenderer = value; Initialize(); }
        }

        public bool SetBone(string name)
        {
            bone = null;
            boneName = name;
            if (skeletonRenderer == null || skeletonRenderer.skeleton == null) return false;
            bone = skeletonRenderer.skeleton.Data.FindBone(name);
            return bone != null;
        }

        public void Initialize()
        {
            bone = null;
            valid = skeletonRenderer != null && skeletonRenderer.valid;
            if (!valid) return;
            if (!string.IsNullOrEmpty(boneName)) SetBone(boneName);
            LateUpdate();
        }

        /// <summary>
        /// This uses the bone's own setup X and Y, which are relative to its parent, and
        /// followBoneRotation, followSkeletonFlip and followLocalScale have no effect. spine-unity
        /// follows the bone's animated world position.
        /// </summary>
        public void LateUpdate()
        {
            if (!valid || bone == null || !followXYPosition) return;
            Skeleton s = skeletonRenderer.skeleton;
            Vector3 p = transform.localPosition;
            transform.localPosition = new Vector3(bone.X * s.ScaleX, bone.Y * s.ScaleY, followZPosition ? 0f : p.z);
        }
    }
}
