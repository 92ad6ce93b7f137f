// Stand-in for Unity (assets: Texture, Texture2D, RenderTexture, Sprite, Material, Shader, Mesh, TextAsset, AudioClip, Font): Unity can't run here, so the game's scripts run on this plain version.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12, RGBA4444 = 13, BGRA32 = 14, RHalf = 15, RGHalf = 16, RGBAHalf = 17, RFloat = 18, RGFloat = 19, RGBAFloat = 20, ETC_RGB4 = 34, ASTC_4x4 = 48, ETC2_RGBA8 = 47 }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Shadowmap = 3, RGB565 = 4, ARGB4444 = 5, ARGB1555 = 6, Default = 7, ARGB2101010 = 8, DefaultHDR = 9, RFloat = 14, RHalf = 15, R8 = 16 }
    public enum RenderTextureReadWrite { Default, Linear, sRGB }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum SpriteMeshType { FullRect, Tight }
    public enum SpritePackingMode { Tight, Rectangle }
    public enum AnisotropicFiltering { Disable, Enable, ForceEnable }

    public class Texture : Object
    {
        internal int m_width, m_height;
        public virtual int width { get { return m_width; } set { m_width = value; } }
        public virtual int height { get { return m_height; } set { m_height = value; } }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
        public TextureWrapMode wrapModeU { get; set; }
        public TextureWrapMode wrapModeV { get; set; }
        public int anisoLevel { get; set; }
        public float mipMapBias { get; set; }
        /// <summary>
        /// Always 1 and always readable here, whatever the texture was made with, where Unity
        /// reports the real mip levels and readability.
        /// </summary>
        public int mipmapCount => 1;
        public bool isReadable => true;
        public Vector2 texelSize => new Vector2(m_width == 0 ? 0 : 1f / m_width, m_height == 0 ? 0 : 1f / m_height);
        public IntPtr GetNativeTexturePtr() { return IntPtr.Zero; }
        public static AnisotropicFiltering anisotropicFiltering { get; set; }
        public static int masterTextureLimit { get; set; }
    }

    public sealed class Texture2D : Texture
    {
        internal byte[] m_data;
        Color32[] m_pixels;
        Texture2D() { }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { m_width = width; m_height = height; format = textureFormat; }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) : this(width, height, textureFormat, mipChain) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, int mipCount, bool linear) : this(width, height, textureFormat, true) { }
        public TextureFormat format { get; private set; } = TextureFormat.RGBA32;
        /// <summary>
        /// Each access builds a fresh 4x4 texture whose pixels are all zero (transparent black), so
        /// GetPixel on it gives Color.clear; Unity hands back one shared texture with white pixels,
        /// and black and gray likewise.
        /// </summary>
        public static Texture2D whiteTexture => new Texture2D(4, 4) { name = "whiteTexture" };
        public static Texture2D blackTexture => new Texture2D(4, 4) { name = "blackTexture" };
        public static Texture2D grayTexture => new Texture2D(4, 4) { name = "grayTexture" };

        // Keeps the bytes and reads the size from a PNG or JPEG header.
        public bool LoadImage(byte[] data) { return LoadImage(data, false); }
        /// <summary>
        /// Pixels are never decoded: after a load, GetPixel and GetPixels still return zeroed
        /// pixels and format is left as it was, whereas Unity decodes the image into the texture
        /// and switches its format.
        /// </summary>
        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            if (data == null || data.Length == 0) return false;
            m_data = data; m_pixels = null;
            if (data.Length > 24 && data[0] == 0x89 && data[1] == 0x50 && data[2] == 0x4E && data[3] == 0x47)
            {
                m_width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
                m_height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
                return true;
            }
            if (data.Length > 4 && data[0] == 0xFF && data[1] == 0xD8)
            {
                int i = 2;
                while (i + 9 < data.Length)
                {
                    if (data[i] != 0xFF) { i++; continue; }
                    byte m = data[i + 1];
                    if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC)
                    {
                        m_height = (data[i + 5] << 8) | data[i + 6];
                        m_width = (data[i + 7] << 8) | data[i + 8];
                        return true;
                    }
                    i += 2 + ((data[i + 2] << 8) | data[i + 3]);
                }
                return true;
            }
            // Unity shows a question-mark image (8x8) for data it can't read and returns false
            m_width = 8; m_height = 8;
            return false;
        }
        public void LoadRawTextureData(byte[] data) { m_data = data; }
        public void LoadRawTextureData(IntPtr data, int size) { }
        public byte[] GetRawTextureData() { return m_data ?? new byte[m_width * m_height * 4]; }
        /// <summary>
        /// Returns the last bytes given to LoadImage or LoadRawTextureData unchanged, so JPEG bytes
        /// stay JPEG and SetPixel edits are not included, or an empty array; Unity encodes the
        /// current pixels.
        /// </summary>
        public byte[] EncodeToPNG() { return m_data ?? new byte[0]; }
        public byte[] EncodeToJPG() { return m_data ?? new byte[0]; }
        public byte[] EncodeToJPG(int quality) { return EncodeToJPG(); }
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
        public bool Resize(int width, int height) { m_width = width; m_height = height; m_pixels = null; return true; }
        public bool Reinitialize(int width, int height) { return Resize(width, height); }
        public void Compress(bool highQuality) { }
        Color32[] Pixels { get { return m_pixels ?? (m_pixels = new Color32[Math.Max(0, m_width * m_height)]); } }
        /// <summary>
        /// The index is y * width + x with no clamping or wrapping: on a 4-wide texture GetPixel(4,
        /// 0) reads pixel (0, 1), and anything past the end gives Color.clear, where Unity clamps
        /// or repeats according to wrapMode.
        /// </summary>
        public Color GetPixel(int x, int y) { var p = Pixels; int i = y * m_width + x; return i >= 0 && i < p.Length ? (Color)p[i] : Color.clear; }
        /// <summary>
        /// Samples one pixel by truncation with no blending, e.g. u = 0.5 on width 5 reads x =
        /// (int)(0.5 * 4) = 2, where Unity interpolates between neighbours.
        /// </summary>
        public Color GetPixelBilinear(float u, float v) { return GetPixel((int)(u * (m_width - 1)), (int)(v * (m_height - 1))); }
        public void SetPixel(int x, int y, Color c) { var p = Pixels; int i = y * m_width + x; if (i >= 0 && i < p.Length) p[i] = c; }
        public Color[] GetPixels() { var p = Pixels; var r = new Color[p.Length]; for (int i = 0; i < p.Length; i++) r[i] = p[i]; return r; }
        public Color[] GetPixels(int x, int y, int w, int h) { var r = new Color[w * h]; for (int j = 0; j < h; j++) for (int i = 0; i < w; i++) r[j * w + i] = GetPixel(x + i, y + j); return r; }
        public void SetPixels(Color[] colors) { var p = Pixels; for (int i = 0; i < p.Length && i < colors.Length; i++) p[i] = colors[i]; }
        public void SetPixels(int x, int y, int w, int h, Color[] colors) { for (int j = 0; j < h; j++) for (int i = 0; i < w; i++) SetPixel(x + i, y + j, colors[j * w + i]); }
        public Color32[] GetPixels32() { return (Color32[])Pixels.Clone(); }
        public void SetPixels32(Color32[] colors) { var p = Pixels; Array.Copy(colors, p, Math.Min(p.Length, colors.Length)); }
        /// <summary>
        /// No-op: nothing is copied from RenderTexture.active, unlike Unity.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY) { }
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps) { }
    }

    public class RenderTexture : Texture
    {
        RenderTexture() { }
        public RenderTexture(int width, int height, int depth) { m_width = width; m_height = height; this.depth = depth; }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth) { this.format = format; }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite) : this(width, height, depth, format) { }
        public RenderTexture(RenderTexture textureToCopy) : this(textureToCopy.width, textureToCopy.height, textureToCopy.depth, textureToCopy.format) { }
        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public int antiAliasing { get; set; } = 1;
        public bool useMipMap { get; set; }
        public bool autoGenerateMips { get; set; }
        public bool enableRandomWrite { get; set; }
        public bool IsCreated() { return true; }
        public bool Create() { return true; }
        public void Release() { }
        public void DiscardContents() { }
        public static RenderTexture active { get; set; }
        /// <summary>
        /// Each call makes a new texture and ReleaseTemporary does nothing, where Unity reuses
        /// pooled textures.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height) { return new RenderTexture(width, height, 0); }
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer) { return new RenderTexture(width, height, depthBuffer); }
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format) { return new RenderTexture(width, height, depthBuffer, format); }
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite) { return new RenderTexture(width, height, depthBuffer, format); }
        public static void ReleaseTemporary(RenderTexture temp) { }
    }

    public sealed class Sprite : Object
    {
        Texture2D m_texture;
        Rect m_rect;
        Vector2 m_pivot;
        float m_ppu = 100f;
        Vector4 m_border;
        Sprite() { }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return Create(texture, rect, pivot, 100f, 0, SpriteMeshType.Tight, Vector4.zero); }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) { return Create(texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.Tight, Vector4.zero); }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude) { return Create(texture, rect, pivot, pixelsPerUnit, extrude, SpriteMeshType.Tight, Vector4.zero); }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType) { return Create(texture, rect, pivot, pixelsPerUnit, extrude, meshType, Vector4.zero); }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border)
        {
            return new Sprite { m_texture = texture, m_rect = rect, m_pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), m_ppu = pixelsPerUnit, m_border = border, name = texture != null ? texture.name : "" };
        }
        public Texture2D texture => m_texture ?? (m_texture = new Texture2D(0, 0) { name = name });
        public Rect rect => m_rect;
        public Rect textureRect => m_rect;
        public Vector2 textureRectOffset => Vector2.zero;
        public Vector2 pivot => m_pivot;
        public float pixelsPerUnit => m_ppu;
        public Vector4 border => m_border;
        public bool packed => false;
        public Bounds bounds => new Bounds(new Vector3((m_rect.width / 2 - m_pivot.x) / m_ppu, (m_rect.height / 2 - m_pivot.y) / m_ppu, 0), new Vector3(m_rect.width / m_ppu, m_rect.height / m_ppu, 0));
        /// <summary>
        /// Empty arrays, where Unity returns the sprite's mesh data.
        /// </summary>
        public Vector2[] vertices => new Vector2[0];
        public ushort[] triangles => new ushort[0];
        public Vector2[] uv => new Vector2[0];
        public Texture2D associatedAlphaSplitTexture => null;
    }

    public sealed class Shader : Object
    {
        Shader() { }
        /// <summary>
        /// Any name gives a new Shader, never null; Unity returns null for a shader it can't find.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
        static readonly Dictionary<string, int> s_ids = new Dictionary<string, int>();
        // one number per name for the session, handed out in order (the same from run to run)
        public static int PropertyToID(string name)
        {
            if (name == null) return 0;
            if (!s_ids.TryGetValue(name, out var id)) { id = s_ids.Count + 1; s_ids[name] = id; }
            return id;
        }
        public bool isSupported => true;
        public int maximumLOD { get; set; }
        public static int globalMaximumLOD { get; set; }
        /// <summary>
        /// Every global setter drops its value, where Unity stores it for all shaders.
        /// </summary>
        public static void SetGlobalFloat(string name, float value) { }
        public static void SetGlobalFloat(int nameID, float value) { }
        public static void SetGlobalInt(string name, int value) { }
        public static void SetGlobalColor(string name, Color value) { }
        public static void SetGlobalColor(int nameID, Color value) { }
        public static void SetGlobalVector(string name, Vector4 value) { }
        public static void SetGlobalVector(int nameID, Vector4 value) { }
        public static void SetGlobalTexture(string name, Texture value) { }
        public static void SetGlobalTexture(int nameID, Texture value) { }
        public static void SetGlobalMatrix(string name, Matrix4x4 value) { }
        public static void EnableKeyword(string keyword) { }
        public static void DisableKeyword(string keyword) { }
        /// <summary>
        /// Always false, even right after EnableKeyword, unlike Unity.
        /// </summary>
        public static bool IsKeywordEnabled(string keyword) { return false; }
        public static void WarmupAllShaders() { }
    }

    public sealed class ShaderVariantCollection : Object
    {
        public ShaderVariantCollection() { }
        public int shaderCount => 0;
        public int variantCount => 0;
        public bool isWarmedUp { get; private set; }
        public void WarmUp() { isWarmedUp = true; }
        public void Clear() { }
    }

    // Material properties are kept, so values set are read back.
    public class Material : Object
    {
        readonly Dictionary<int, object> m_props = new Dictionary<int, object>();
        readonly HashSet<string> m_keywords = new HashSet<string>();
        Material() { shader = Shader.Find("Standard"); }
        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
        public Material(Material source)
        {
            shader = source.shader; name = source.name;
            foreach (var kv in source.m_props) m_props[kv.Key] = kv.Value;
            foreach (var k in source.m_keywords) m_keywords.Add(k);
        }
        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;
        public int passCount => 1;
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }
        public Vector2 mainTextureScale { get { return GetTextureScale("_MainTex"); } set { SetTextureScale("_MainTex", value); } }
        public string[] shaderKeywords { get { return new List<string>(m_keywords).ToArray(); } set { m_keywords.Clear(); if (value != null) foreach (var k in value) m_keywords.Add(k); } }
        public bool enableInstancing { get; set; }
        static int Id(string n) { return Shader.PropertyToID(n); }
        T Get<T>(int id, T def) { return m_props.TryGetValue(id, out var v) && v is T t ? t : def; }
        /// <summary>
        /// Always true, where Unity answers false for a property its shader lacks.
        /// </summary>
        public bool HasProperty(string name) { return true; }
        public bool HasProperty(int nameID) { return true; }
        public void SetFloat(string name, float value) { m_props[Id(name)] = value; }
        public void SetFloat(int nameID, float value) { m_props[nameID] = value; }
        public float GetFloat(string name) { return Get(Id(name), 0f); }
        public float GetFloat(int nameID) { return Get(nameID, 0f); }
        public void SetInt(string name, int value) { m_props[Id(name)] = (float)value; }
        public void SetInt(int nameID, int value) { m_props[nameID] = (float)value; }
        public int GetInt(string name) { return (int)Get(Id(name), 0f); }
        public int GetInt(int nameID) { return (int)Get(nameID, 0f); }
        public void SetInteger(string name, int value) { SetInt(name, value); }
        public void SetInteger(int nameID, int value) { SetInt(nameID, value); }
        public int GetInteger(string name) { return GetInt(name); }
        public void SetColor(string name, Color value) { m_props[Id(name)] = value; }
        public void SetColor(int nameID, Color value) { m_props[nameID] = value; }
        public Color GetColor(string name) { return Get(Id(name), Color.white); }
        public Color GetColor(int nameID) { return Get(nameID, Color.white); }
        public void SetVector(string name, Vector4 value) { m_props[Id(name)] = value; }
        public void SetVector(int nameID, Vector4 value) { m_props[nameID] = value; }
        public Vector4 GetVector(string name) { return Get(Id(name), Vector4.zero); }
        public Vector4 GetVector(int nameID) { return Get(nameID, Vector4.zero); }
        public void SetTexture(string name, Texture value) { m_props[Id(name)] = value; }
        public void SetTexture(int nameID, Texture value) { m_props[nameID] = value; }
        public Texture GetTexture(string name) { return Get<Texture>(Id(name), null); }
        public Texture GetTexture(int nameID) { return Get<Texture>(nameID, null); }
        public void SetMatrix(string name, Matrix4x4 value) { m_props[Id(name)] = value; }
        public void SetMatrix(int nameID, Matrix4x4 value) { m_props[nameID] = value; }
        public void SetFloatArray(string name, float[] values) { m_props[Id(name)] = values; }
        public void SetFloatArray(int nameID, float[] values) { m_props[nameID] = values; }
        public void SetColorArray(string name, Color[] values) { m_props[Id(name)] = values; }
        public void SetVectorArray(string name, Vector4[] values) { m_props[Id(name)] = values; }
        public void SetTextureOffset(string name, Vector2 value) { m_props[Id(name + "_ST_offset")] = value; }
        public void SetTextureOffset(int nameID, Vector2 value) { m_props[nameID * 31 + 1] = value; }
        public Vector2 GetTextureOffset(string name) { return Get(Id(name + "_ST_offset"), Vector2.zero); }
        public void SetTextureScale(string name, Vector2 value) { m_props[Id(name + "_ST_scale")] = value; }
        public void SetTextureScale(int nameID, Vector2 value) { m_props[nameID * 31 + 2] = value; }
        public Vector2 GetTextureScale(string name) { return Get(Id(name + "_ST_scale"), Vector2.one); }
        public void EnableKeyword(string keyword) { m_keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { m_keywords.Remove(keyword); }
        public bool IsKeywordEnabled(string keyword) { return m_keywords.Contains(keyword); }
        public void SetPass(int pass) { }
        public void CopyPropertiesFromMaterial(Material mat) { foreach (var kv in mat.m_props) m_props[kv.Key] = kv.Value; }
        public void SetOverrideTag(string tag, string val) { }
    }

    public sealed class MaterialPropertyBlock
    {
        readonly Dictionary<int, object> m_props = new Dictionary<int, object>();
        public bool isEmpty => m_props.Count == 0;
        public void Clear() { m_props.Clear(); }
        public void SetFloat(string name, float value) { m_props[Shader.PropertyToID(name)] = value; }
        public void SetFloat(int nameID, float value) { m_props[nameID] = value; }
        public void SetColor(string name, Color value) { m_props[Shader.PropertyToID(name)] = value; }
        public void SetColor(int nameID, Color value) { m_props[nameID] = value; }
        public void SetVector(string name, Vector4 value) { m_props[Shader.PropertyToID(name)] = value; }
        public void SetVector(int nameID, Vector4 value) { m_props[nameID] = value; }
        public void SetTexture(string name, Texture value) { m_props[Shader.PropertyToID(name)] = value; }
        public void SetTexture(int nameID, Texture value) { m_props[nameID] = value; }
        public float GetFloat(string name) { return m_props.TryGetValue(Shader.PropertyToID(name), out var v) && v is float f ? f : 0f; }
        public Color GetColor(string name) { return m_props.TryGetValue(Shader.PropertyToID(name), out var v) && v is Color c ? c : Color.clear; }
    }

    public sealed class Mesh : Object
    {
        public Mesh() { }
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Vector2[] uv2 { get; set; } = new Vector2[0];
        public Color[] colors { get; set; } = new Color[0];
        public Color32[] colors32 { get; set; } = new Color32[0];
        public int[] triangles { get; set; } = new int[0];
        public Vector4[] tangents { get; set; } = new Vector4[0];
        public int vertexCount => vertices.Length;
        public int subMeshCount { get; set; } = 1;
        public Bounds bounds { get; set; }
        /// <summary>
        /// uv2 and tangents are kept, where Unity's Clear empties all vertex data.
        /// </summary>
        public void Clear() { vertices = new Vector3[0]; normals = new Vector3[0]; uv = new Vector2[0]; colors = new Color[0]; colors32 = new Color32[0]; triangles = new int[0]; }
        public void Clear(bool keepVertexLayout) { Clear(); }
        public void SetVertices(List<Vector3> inVertices) { vertices = inVertices.ToArray(); }
        /// <summary>
        /// Only channel 0 is stored; Unity puts channel 1 and up into uv2 and the further UV sets.
        /// </summary>
        public void SetUVs(int channel, List<Vector2> uvs) { if (channel == 0) uv = uvs.ToArray(); }
        public void SetColors(List<Color> inColors) { colors = inColors.ToArray(); }
        public void SetColors(List<Color32> inColors) { colors32 = inColors.ToArray(); }
        /// <summary>
        /// submesh is ignored: every call replaces the one triangles array, so all submeshes share
        /// it, unlike Unity.
        /// </summary>
        public void SetTriangles(int[] t, int submesh) { triangles = t; }
        public void SetTriangles(List<int> t, int submesh) { triangles = t.ToArray(); }
        public void SetIndices(int[] indices, MeshTopology topology, int submesh) { triangles = indices; }
        public int[] GetTriangles(int submesh) { return triangles; }
        public void RecalculateBounds()
        {
            var v = vertices; if (v.Length == 0) { bounds = new Bounds(); return; }
            var b = new Bounds(v[0], Vector3.zero); foreach (var p in v) b.Encapsulate(p); bounds = b;
        }
        /// <summary>
        /// Both are no-ops, so normals and tangents stay as last set; Unity computes them from the
        /// triangles.
        /// </summary>
        public void RecalculateNormals() { }
        public void RecalculateTangents() { }
        public void MarkDynamic() { }
        public void UploadMeshData(bool markNoLongerReadable) { }
    }
    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

    public class TextAsset : Object
    {
        byte[] m_bytes;
        string m_text;
        public TextAsset() : this("") { }
        public TextAsset(string text) { m_text = text ?? ""; }
        internal TextAsset(byte[] bytes) { m_bytes = bytes; }
        public string text => m_text ?? (m_text = System.Text.Encoding.UTF8.GetString(m_bytes));
        public byte[] bytes => m_bytes ?? (m_bytes = System.Text.Encoding.UTF8.GetBytes(m_text));
        public long dataSize => bytes.Length;
        public override string ToString() { return text; }
    }

    public enum AudioDataLoadState { Unloaded, Loading, Loaded, Failed }
    public sealed class AudioClip : Object
    {
        AudioClip() { }
        public float length { get; private set; }
        public int samples { get; private set; }
        public int channels { get; private set; } = 2;
        public int frequency { get; private set; } = 44100;
        public AudioDataLoadState loadState => AudioDataLoadState.Loaded;
        public bool LoadAudioData() { return true; }
        public bool UnloadAudioData() { return true; }
        /// <summary>
        /// GetData leaves the buffer untouched and SetData keeps nothing, both still returning
        /// true; Unity copies sample data out of and into the clip.
        /// </summary>
        public bool GetData(float[] data, int offsetSamples) { return true; }
        public bool SetData(float[] data, int offsetSamples) { return true; }
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, length = frequency > 0 ? (float)lengthSamples / frequency : 0f };
        }
    }

    public sealed class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
        public Material material { get; set; }
        public int fontSize => 16;
        public bool dynamic => true;
        public string[] fontNames { get; set; } = new string[0];
        /// <summary>
        /// Always true, where Unity checks the font's glyphs.
        /// </summary>
        public bool HasCharacter(char c) { return true; }
        public void RequestCharactersInTexture(string characters, int size = 0) { }
        public static Font CreateDynamicFontFromOSFont(string fontname, int size) { return new Font(fontname); }
        /// <summary>
        /// Always empty, where Unity lists the fonts installed on the system.
        /// </summary>
        public static string[] GetOSInstalledFontNames() { return new string[0]; }
        public static event Action<Font> textureRebuilt;
    }
}
