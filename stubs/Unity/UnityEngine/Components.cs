// Stand-in for Unity (Camera, Canvas, CanvasGroup, renderers, LayerMask, Ray): Unity can't run here, so the game's scripts run on this plain version.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
    public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2, MotionVectors = 4 }
    [Flags] public enum AdditionalCanvasShaderChannels { None = 0, TexCoord1 = 1, TexCoord2 = 2, TexCoord3 = 4, Normal = 8, Tangent = 16 }

    public sealed class Camera : Behaviour
    {
        static readonly List<Camera> s_all = new List<Camera>();
        public Camera() { s_all.Add(this); }
        public static Camera main
        {
            get
            {
                s_all.RemoveAll(c => c.m_destroyed);
                foreach (var c in s_all) if (c && c.m_live && c.CompareTag("MainCamera")) return c;
                // a scene's own main camera is not written here: the first live camera stands for it
                foreach (var c in s_all) if (c && c.m_live) return c;
                return null;
            }
        }
        /// <summary>
        /// Always null here; in Unity it is the camera being rendered during render callbacks.
        /// </summary>
        public static Camera current => null;
        public static Camera[] allCameras { get { var l = new List<Camera>(); foreach (var c in s_all) if (c && c.m_live) l.Add(c); return l.ToArray(); } }
        public static int allCamerasCount => allCameras.Length;
        public float fieldOfView { get; set; } = 60f;
        public float focalLength { get; set; } = 50f;
        public Vector2 sensorSize { get; set; } = new Vector2(36f, 24f);
        public bool usePhysicalProperties { get; set; }
        public void CopyFrom(Camera other)
        {
            if (other == null) return;
            fieldOfView = other.fieldOfView; focalLength = other.focalLength; orthographicSize = other.orthographicSize; orthographic = other.orthographic;
            nearClipPlane = other.nearClipPlane; farClipPlane = other.farClipPlane; depth = other.depth; cullingMask = other.cullingMask;
            backgroundColor = other.backgroundColor; clearFlags = other.clearFlags; rect = other.rect; targetTexture = other.targetTexture;
            transform.position = other.transform.position; transform.rotation = other.transform.rotation;
        }
        public float orthographicSize { get; set; } = 5f;
        public bool orthographic { get; set; }
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public int eventMask { get; set; } = -1;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public DepthTextureMode depthTextureMode { get; set; }
        public RenderTexture targetTexture { get; set; }
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
        /// <summary>
        /// Setting pixelRect, aspect, projectionMatrix or worldToCameraMatrix is ignored here, so
        /// each always derives from rect, Screen size, the projection settings and the transform;
        /// Unity keeps an assigned value until it is reset.
        /// </summary>
        public Rect pixelRect { get { var r = rect; return new Rect(r.x * Screen.width, r.y * Screen.height, r.width * Screen.width, r.height * Screen.height); } set { } }
        public int pixelWidth => (int)pixelRect.width;
        public int pixelHeight => (int)pixelRect.height;
        public float aspect { get { var r = pixelRect; return r.height == 0 ? 1 : r.width / r.height; } set { } }
        public bool allowHDR { get; set; }
        public bool allowMSAA { get; set; }
        public bool useOcclusionCulling { get; set; }
        public int targetDisplay { get; set; }
        public Matrix4x4 projectionMatrix
        {
            get { return orthographic ? Matrix4x4.Ortho(-orthographicSize * aspect, orthographicSize * aspect, -orthographicSize, orthographicSize, nearClipPlane, farClipPlane) : Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane); }
            set { }
        }
        public Matrix4x4 worldToCameraMatrix
        {
            get { var m = transform.worldToLocalMatrix; m.m20 = -m.m20; m.m21 = -m.m21; m.m22 = -m.m22; m.m23 = -m.m23; return m; }
            set { }
        }
        public Matrix4x4 cameraToWorldMatrix => worldToCameraMatrix.inverse;
        /// <summary>
        /// Render and the command-buffer methods below do nothing here, whereas Unity renders the
        /// camera and runs the attached buffers at their camera event.
        /// </summary>
        public void Render() { }
        public void ResetAspect() { }
        public void ResetProjectionMatrix() { }
        public void ResetWorldToCameraMatrix() { }
        public void AddCommandBuffer(Rendering.CameraEvent evt, Rendering.CommandBuffer buffer) { }
        public void RemoveCommandBuffer(Rendering.CameraEvent evt, Rendering.CommandBuffer buffer) { }
        public void RemoveCommandBuffers(Rendering.CameraEvent evt) { }
        public void RemoveAllCommandBuffers() { }

        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            var cp = worldToCameraMatrix.MultiplyPoint(p);
            var v = projectionMatrix * new Vector4(cp.x, cp.y, cp.z, 1);
            float w = v.w == 0 ? 1 : v.w;
            return new Vector3((v.x / w + 1) / 2, (v.y / w + 1) / 2, -cp.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            var inv = (projectionMatrix * worldToCameraMatrix).inverse;
            float ndcX = v.x * 2 - 1, ndcY = v.y * 2 - 1;
            var proj = projectionMatrix;
            var clip = proj * new Vector4(0, 0, -v.z, 1);
            float ndcZ = clip.w == 0 ? 0 : clip.z / clip.w;
            return inv.MultiplyPoint(new Vector3(ndcX, ndcY, ndcZ));
        }
        public Vector3 WorldToScreenPoint(Vector3 p) { var v = WorldToViewportPoint(p); var r = pixelRect; return new Vector3(r.x + v.x * r.width, r.y + v.y * r.height, v.z); }
        public Vector3 ScreenToWorldPoint(Vector3 p) { var r = pixelRect; return ViewportToWorldPoint(new Vector3(r.width == 0 ? 0 : (p.x - r.x) / r.width, r.height == 0 ? 0 : (p.y - r.y) / r.height, p.z)); }
        public Vector3 ScreenToViewportPoint(Vector3 p) { var r = pixelRect; return new Vector3(r.width == 0 ? 0 : (p.x - r.x) / r.width, r.height == 0 ? 0 : (p.y - r.y) / r.height, p.z); }
        public Vector3 ViewportToScreenPoint(Vector3 v) { var r = pixelRect; return new Vector3(r.x + v.x * r.width, r.y + v.y * r.height, v.z); }
        public Ray ScreenPointToRay(Vector3 p)
        {
            var a = ScreenToWorldPoint(new Vector3(p.x, p.y, nearClipPlane));
            var b = ScreenToWorldPoint(new Vector3(p.x, p.y, nearClipPlane + 1));
            return new Ray(a, b - a);
        }
        public Ray ViewportPointToRay(Vector3 p) { return ScreenPointToRay(ViewportToScreenPoint(p)); }
    }

    public sealed class Canvas : Behaviour
    {
        // a root canvas covers the screen, as Unity sizes it
        void OnEnable()
        {
            // This runs only on enable, so a later Screen size change leaves the size set here,
            // unlike Unity, which keeps a root canvas matching the screen.
            if (isRootCanvas && renderMode != RenderMode.WorldSpace && transform is RectTransform rt)
                rt.sizeDelta = new Vector2(Screen.width, Screen.height) / (scaleFactor > 0 ? scaleFactor : 1f);
        }
        public RenderMode renderMode { get; set; }
        [SerializeField] Camera m_Camera;   // serialized, as in Unity
        public Camera worldCamera { get { return m_Camera; } set { m_Camera = value; } }
        public float planeDistance { get; set; } = 100f;
        public float scaleFactor { get; set; } = 1f;
        public float referencePixelsPerUnit { get; set; } = 100f;
        public bool overrideSorting { get; set; }
        public bool pixelPerfect { get; set; }
        public bool overridePixelPerfect { get; set; }
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public int renderOrder => 0;
        public int targetDisplay { get; set; }
        public AdditionalCanvasShaderChannels additionalShaderChannels { get; set; }
        public bool isRootCanvas
        {
            get
            {
                for (var t = transform.parent; t != null; t = t.parent)
                    if (t.gameObject.TryGetComponent<Canvas>(out _)) return false;
                return true;
            }
        }
        public Canvas rootCanvas
        {
            get
            {
                Canvas r = this;
                for (var t = transform.parent; t != null; t = t.parent)
                    if (t.gameObject.TryGetComponent<Canvas>(out var c)) r = c;
                return r;
            }
        }
        public Rect pixelRect => new Rect(0, 0, Screen.width, Screen.height);
        public static void ForceUpdateCanvases() { willRenderCanvases?.Invoke(); }
        public static event WillRenderCanvases willRenderCanvases;
        public delegate void WillRenderCanvases();
        public static Material GetDefaultCanvasMaterial() { return new Material(Shader.Find("UI/Default")); }
        public static Material GetETC1SupportedCanvasMaterial() { return GetDefaultCanvasMaterial(); }
    }

    public interface ICanvasRaycastFilter { bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera); }

    public sealed class CanvasGroup : Behaviour, ICanvasRaycastFilter
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
        public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) { return blocksRaycasts; }
    }

    public class Renderer : Component
    {
        Material[] m_materials = new Material[0];
        public bool enabled { get; set; } = true;
        /// <summary>
        /// This only checks the enabled flag and active state; in Unity isVisible means some camera
        /// actually sees the renderer.
        /// </summary>
        public bool isVisible => enabled && gameObject.activeInHierarchy;
        public Material material
        {
            // material and sharedMaterial are the same object here, so an edit reaches every
            // renderer sharing it; Unity's material getter gives this renderer its own copy.
            get { if (m_materials.Length == 0) m_materials = new[] { new Material(Shader.Find("Standard")) }; return m_materials[0]; }
            set { if (m_materials.Length == 0) m_materials = new Material[1]; m_materials[0] = value; }
        }
        public Material sharedMaterial { get { return material; } set { material = value; } }
        /// <summary>
        /// This returns the stored array itself, so writing an element takes effect at once; Unity
        /// returns a copy that must be assigned back.
        /// </summary>
        public Material[] materials { get { return m_materials; } set { m_materials = value ?? new Material[0]; } }
        public Material[] sharedMaterials { get { return m_materials; } set { m_materials = value ?? new Material[0]; } }
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public int rendererPriority { get; set; }
        /// <summary>
        /// This is a zero-size box at the transform position, unlike Unity's bounds, which enclose
        /// the rendered geometry.
        /// </summary>
        public Bounds bounds => new Bounds(transform.position, Vector3.zero);
        public Rendering.ShadowCastingMode shadowCastingMode { get; set; }
        public bool receiveShadows { get; set; }
        public void GetPropertyBlock(MaterialPropertyBlock dest) { }
        public void SetPropertyBlock(MaterialPropertyBlock properties) { }
        public void GetSharedMaterials(List<Material> m) { m.Clear(); m.AddRange(m_materials); }
    }
    public enum SpriteDrawMode { Simple, Sliced, Tiled }
    public enum SpriteMaskInteraction { None, VisibleInsideMask, VisibleOutsideMask }
    public sealed class SpriteRenderer : Renderer
    {
        [SerializeField] Sprite m_Sprite;   // serialized, as in Unity
        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public bool flipY { get; set; }
        public SpriteDrawMode drawMode { get; set; }
        public Vector2 size { get; set; }
        public SpriteMaskInteraction maskInteraction { get; set; }
    }
    public class MeshRenderer : Renderer { public Mesh additionalVertexStreams { get; set; } }
    public class SkinnedMeshRenderer : Renderer { public Mesh sharedMesh { get; set; } }
    public sealed class SpriteMask : Renderer
    {
        public Sprite sprite { get; set; }
        public float alphaCutoff { get; set; } = 0.2f;
        public bool isCustomRangeActive { get; set; }
        public int frontSortingOrder { get; set; }
        public int backSortingOrder { get; set; }
        public int frontSortingLayerID { get; set; }
        public int backSortingLayerID { get; set; }
    }
    public sealed class MeshFilter : Component
    {
        Mesh m_mesh;
        /// <summary>
        /// mesh and sharedMesh return one and the same Mesh here; Unity's mesh getter gives the
        /// filter its own copy of the shared mesh.
        /// </summary>
        public Mesh mesh { get { return m_mesh ?? (m_mesh = new Mesh()); } set { m_mesh = value; } }
        public Mesh sharedMesh { get { return mesh; } set { m_mesh = value; } }
    }
    public class LineRenderer : Renderer
    {
        Vector3[] m_positions = new Vector3[0];
        public int positionCount { get { return m_positions.Length; } set { Array.Resize(ref m_positions, value); } }
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public bool useWorldSpace { get; set; } = true;
        public bool loop { get; set; }
        public void SetPosition(int index, Vector3 position) { m_positions[index] = position; }
        public Vector3 GetPosition(int index) { return m_positions[index]; }
        /// <summary>
        /// This replaces the array, so positionCount becomes positions.Length; Unity only writes
        /// into the existing positionCount slots and leaves the count as set.
        /// </summary>
        public void SetPositions(Vector3[] positions) { m_positions = (Vector3[])positions.Clone(); }
        public int GetPositions(Vector3[] positions) { Array.Copy(m_positions, positions, Math.Min(positions.Length, m_positions.Length)); return m_positions.Length; }
        public void SetWidth(float start, float end) { startWidth = start; endWidth = end; }
        public void SetColors(Color start, Color end) { startColor = start; endColor = end; }
    }
    public class TrailRenderer : Renderer { public float time { get; set; } = 5f; public bool emitting { get; set; } = true; public void Clear() { } }

    [Serializable]
    public struct LayerMask
    {
        int m_Mask;
        public int value { get { return m_Mask; } set { m_Mask = value; } }
        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };
        /// <summary>
        /// Only the built-in layer names are known here: layer names added in a project give -1
        /// from NameToLayer and are skipped by GetMask, while Unity reads the project's layer
        /// settings.
        /// </summary>
        static readonly string[] s_names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
        public static string LayerToName(int layer) { return layer >= 0 && layer < s_names.Length ? s_names[layer] : ""; }
        public static int NameToLayer(string layerName) { return Array.IndexOf(s_names, layerName); }
        public static int GetMask(params string[] layerNames) { int m = 0; foreach (var n in layerNames) { int l = NameToLayer(n); if (l >= 0) m |= 1 << l; } return m; }
    }

    public struct Ray
    {
        Vector3 m_Origin, m_Direction;
        public Ray(Vector3 origin, Vector3 direction) { m_Origin = origin; m_Direction = direction.normalized; }
        public Vector3 origin { get { return m_Origin; } set { m_Origin = value; } }
        public Vector3 direction { get { return m_Direction; } set { m_Direction = value.normalized; } }
        public Vector3 GetPoint(float distance) { return m_Origin + m_Direction * distance; }
    }
    public struct Ray2D
    {
        public Ray2D(Vector2 origin, Vector2 direction) { this.origin = origin; this.direction = direction.normalized; }
        public Vector2 origin { get; set; }
        public Vector2 direction { get; set; }
    }
}
