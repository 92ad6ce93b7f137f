// Stand-in for Unity (Resources, AssetBundle and their requests): Unity can't run here, so the game's scripts run on this plain version.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    // Real files under <data root>/Resources are loaded where present; otherwise a blank asset of the asked type.
    public static class Resources
    {
        static readonly Dictionary<string, Object> s_cache = new Dictionary<string, Object>();
        internal static void ResetCache() { s_cache.Clear(); AssetBundle.ResetAll(); }

        internal static string ResourcesDir => Path.Combine(Engine.DataRoot, "Resources");

        internal static Object LoadFile(string file, Type type, string name)
        {
            if (type == typeof(Object)) type = Engine.GuessAssetType(file);
            var bytes = File.ReadAllBytes(file);
            if (type == typeof(Texture2D) || type == typeof(Texture) || type == typeof(Sprite))
            {
                var tex = new Texture2D(2, 2) { name = name };
                tex.LoadImage(bytes);
                if (type == typeof(Sprite)) return Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                return tex;
            }
            if (type == typeof(TextAsset)) return new TextAsset(bytes) { name = name };
            return null;
        }
        static string FindFile(string path)
        {
            var full = Path.Combine(ResourcesDir, path);
            var dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir)) return null;
            var stem = Path.GetFileName(full);
            foreach (var f in Directory.GetFiles(dir))
                if (Path.GetFileNameWithoutExtension(f) == stem) return f;
            return null;
        }

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path == null) return null;
            var key = systemTypeInstance.FullName + "|" + path;
            if (s_cache.TryGetValue(key, out var o) && o) return o;
            var name = Path.GetFileName(path);
            var file = FindFile(path);
            o = file != null ? LoadFile(file, systemTypeInstance, name) : null;
            // Unity returns null for a path it has no asset for; here whatever Engine.BlankAsset
            // gives for the type and path is cached and returned instead.
            if (o == null) o = Engine.BlankAsset(systemTypeInstance, path);
            s_cache[key] = o;
            return o;
        }
        public static ResourceRequest LoadAsync(string path) { return LoadAsync(path, typeof(Object)); }
        public static ResourceRequest LoadAsync<T>(string path) where T : Object { return LoadAsync(path, typeof(T)); }
        /// <summary>
        /// The asset is loaded before the request is returned, whereas Unity loads it over later
        /// frames.
        /// </summary>
        public static ResourceRequest LoadAsync(string path, Type type) { return new ResourceRequest { m_asset = Load(path, type) }; }
        public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }
        public static T[] LoadAll<T>(string path) where T : Object
        {
            var all = LoadAll(path, typeof(T));
            var r = new T[all.Length];
            for (int i = 0; i < all.Length; i++) r[i] = (T)all[i];
            return r;
        }
        public static Object[] LoadAll(string path, Type type)
        {
            var dir = Path.Combine(ResourcesDir, path ?? "");
            var l = new List<Object>();
            // A path that names a single file finds no folder and gives an empty array here; Unity
            // returns that asset.
            if (Directory.Exists(dir))
                foreach (var f in Directory.GetFiles(dir))
                {
                    var o = LoadFile(f, type, Path.GetFileNameWithoutExtension(f));
                    if (o != null) l.Add(o);
                }
            return l.ToArray();
        }
        /// <summary>
        /// Reads from the Resources folder, as Load does, not from Unity's built-in resources.
        /// </summary>
        public static T GetBuiltinResource<T>(string path) where T : Object { return Load<T>(path); }
        /// <summary>
        /// Does nothing here; Unity frees the asset from memory.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload) { }
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
        public static Object[] FindObjectsOfTypeAll(Type type) { return Object.FindObjectsOfType(type, true); }
        public static T[] FindObjectsOfTypeAll<T>() where T : Object { return Object.FindObjectsOfType<T>(true); }
    }

    public class ResourceRequest : AsyncOperation
    {
        internal Object m_asset;
        public Object asset => m_asset;
    }

    public class AssetBundleRequest : ResourceRequest
    {
        internal Object[] m_all;
        public new Object asset => m_asset;
        public Object[] allAssets => m_all ?? (m_asset != null ? new[] { m_asset } : new Object[0]);
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        internal AssetBundle m_bundle;
        public AssetBundle assetBundle => m_bundle;
    }

    public class AssetBundleRecompressOperation : AsyncOperation
    {
        public bool success => true;
        public string humanReadableResult => "Success";
    }

    public struct BuildCompression
    {
        public static readonly BuildCompression LZ4Runtime = new BuildCompression();
        public static readonly BuildCompression UncompressedRuntime = new BuildCompression();
    }

    // A bundle read from a file (or memory) holds its own names; what it would hold is made blank on first use.
    public class AssetBundle : Object
    {
        static readonly List<AssetBundle> s_loaded = new List<AssetBundle>();
        readonly Dictionary<string, Object> m_assets = new Dictionary<string, Object>();
        internal static void ResetAll() { s_loaded.Clear(); }
        AssetBundle() { }
        static AssetBundle Make(string name)
        {
            var b = new AssetBundle { name = name };
            s_loaded.Add(b);
            return b;
        }
        public bool isStreamedSceneAssetBundle => false;
        public static AssetBundle LoadFromFile(string path) { return LoadFromFile(path, 0, 0); }
        public static AssetBundle LoadFromFile(string path, uint crc) { return LoadFromFile(path, crc, 0); }
        public static AssetBundle LoadFromFile(string path, uint crc, ulong offset)
        {
            if (path == null) return null;
            // A missing file is only warned about and still gives a bundle, where Unity returns
            // null; the crc and offset are not used.
            if (!File.Exists(path)) Debug.LogWarning("AssetBundle file not found, loading it blank: " + path);
            return Make(Path.GetFileName(path));
        }
        public static AssetBundleCreateRequest LoadFromFileAsync(string path) { return new AssetBundleCreateRequest { m_bundle = LoadFromFile(path) }; }
        public static AssetBundleCreateRequest LoadFromFileAsync(string path, uint crc) { return LoadFromFileAsync(path); }
        public static AssetBundleCreateRequest LoadFromFileAsync(string path, uint crc, ulong offset) { return LoadFromFileAsync(path); }
        public static AssetBundle LoadFromMemory(byte[] binary) { return binary == null ? null : Make("memory"); }
        public static AssetBundle LoadFromMemory(byte[] binary, uint crc) { return LoadFromMemory(binary); }
        public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary) { return new AssetBundleCreateRequest { m_bundle = LoadFromMemory(binary) }; }
        public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary, uint crc) { return LoadFromMemoryAsync(binary); }
        public static AssetBundle LoadFromStream(Stream stream) { return stream == null ? null : Make("stream"); }
        public static AssetBundle LoadFromStream(Stream stream, uint crc, uint managedReadBufferSize) { return LoadFromStream(stream); }
        public static AssetBundleCreateRequest LoadFromStreamAsync(Stream stream) { return new AssetBundleCreateRequest { m_bundle = LoadFromStream(stream) }; }
        public static AssetBundleCreateRequest LoadFromStreamAsync(Stream stream, uint crc, uint managedReadBufferSize) { return LoadFromStreamAsync(stream); }
        public static IEnumerable<AssetBundle> GetAllLoadedAssetBundles() { return s_loaded.ToArray(); }
        /// <summary>
        /// Only empties the list of loaded bundles; unlike Unload, no bundle is marked destroyed.
        /// </summary>
        public static void UnloadAllAssetBundles(bool unloadAllObjects) { s_loaded.Clear(); }
        public static AssetBundleRecompressOperation RecompressAssetBundleAsync(string inputPath, string outputPath, BuildCompression method, uint expectedCRC = 0, ThreadPriority priority = ThreadPriority.Low)
        {
            // Only copies the file, and the returned operation reports success even when the copy
            // fails; Unity rewrites the bundle with the asked compression.
            try { File.Copy(inputPath, outputPath, true); } catch (Exception e) { Debug.LogException(e); }
            return new AssetBundleRecompressOperation();
        }

        // A blank bundle holds whatever is asked of it, save a file the app has of its own (under Resources, StreamingAssets,
        // the persistent or the cache folder, at the name's end): that one is not in a bundle (in Unity, Contains is false
        // for it), so the game's loaders go on to read the file.
        public bool Contains(string name)
        {
            return name == null || AppFile(name) == null;
        }
        // The app's own file at the name's end, or null.
        static string AppFile(string name)
        {
            string[] parts = name.Split('/');
            for (int i = 0; i < parts.Length; i++)
                foreach (string root in new[] { Resources.ResourcesDir, Application.streamingAssetsPath, Application.persistentDataPath, Application.temporaryCachePath })
                {
                    string file = FileIn(root, parts, i);
                    if (file != null) return file;
                }
            return null;
        }
        // The file parts[from..] under root, its names in any case (the game asks for bundle paths in lower case).
        static string FileIn(string dir, string[] parts, int from)
        {
            for (int k = from; k < parts.Length; k++) {
                if (!Directory.Exists(dir)) return null;
                string found = null;
                foreach (string e in Directory.EnumerateFileSystemEntries(dir))
                    if (string.Equals(Path.GetFileName(e), parts[k], StringComparison.OrdinalIgnoreCase)) { found = e; break; }
                if (found == null) return null;
                if (k == parts.Length - 1) return File.Exists(found) ? found : null;
                dir = found;
            }
            return null;
        }
        public Object LoadAsset(string name) { return LoadAsset(name, typeof(Object)); }
        public T LoadAsset<T>(string name) where T : Object { return (T)LoadAsset(name, typeof(T)); }
        public Object LoadAsset(string name, Type type)
        {
            if (name == null) return null;
            var key = type.FullName + "|" + name;
            if (m_assets.TryGetValue(key, out var o) && o) return o;
            o = Engine.BlankAsset(type, name);
            // A prefab is blank too, but a Spine skeleton the app ships beside it (the prefab's path with .json, as Spine
            // exports it) is its SkeletonAnimation's skeleton, as the prefab's skeleton data would be.
            string skeleton = o is GameObject ? AppFile(Path.ChangeExtension(name, ".json")) : null;
            if (skeleton != null)
                ((Spine.Unity.SkeletonAnimation)Engine.AddComponent((GameObject)o, typeof(Spine.Unity.SkeletonAnimation), true)).skeletonDataAsset.skeletonJSON
                    = (TextAsset)Resources.LoadFile(skeleton, typeof(TextAsset), Path.GetFileNameWithoutExtension(skeleton));
            // Parts a prefab holds hidden (saved inactive, shown by the code when needed) are named by a list the app ships
            // beside it (the prefab's path with .hidden.txt, a path from the prefab's root a line): blank, they start inactive.
            string hidden = o is GameObject ? AppFile(Path.ChangeExtension(name, ".hidden.txt")) : null;
            if (hidden != null)
                foreach (string part in File.ReadAllLines(hidden))
                    if (part.Trim() != "") ((GameObject)o).transform.Find(part.Trim()).gameObject.SetActive(false);
            // Values a prefab's components hold, set in the inspector (a list of the game's own classes, a reference to a
            // part), are named by a file the app ships beside it (the prefab's path with .fields.json):
            // {"Namespace.Class": {"field": value, ...}}, a part given by its path from the prefab's root, an asset it holds
            // as an object of the asset's values (an Animator's m_Controller: {"animationClips": [{"name", "length"}]}); a key
            // "Path:Namespace.Class" sets that component of the part at Path (a slider's range, a RectTransform's m_SizeDelta).
            string fields = o is GameObject ? AppFile(Path.ChangeExtension(name, ".fields.json")) : null;
            if (fields != null)
                foreach (var c in System.Text.Json.Nodes.JsonNode.Parse(File.ReadAllText(fields)).AsObject())
                {
                    var pc = c.Key.Split(':');
                    var holderRoot = ((GameObject)o).transform;
                    var part = pc.Length > 1 ? Engine.BlankPath(holderRoot, pc[0], true) : holderRoot;
                    if (Engine.TypeNamed(pc[pc.Length - 1]) is Type holder) SetFields(part.gameObject.GetComponent(holder), c.Value.AsObject(), holderRoot);
                }
            m_assets[key] = o;
            return o;
        }
        static void SetFields(object target, System.Text.Json.Nodes.JsonObject values, Transform root)
        {
            foreach (var v in values)
            {
                System.Reflection.FieldInfo f = null;
                for (var t = target.GetType(); f == null && t != null; t = t.BaseType)
                    f = t.GetField(v.Key, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
                if (f != null) f.SetValue(target, FieldValue(f.FieldType, f.GetValue(target), v.Value, root));
                else if (target.GetType().GetProperty(v.Key) is System.Reflection.PropertyInfo p && p.CanWrite)   // an asset's (a clip's name, length)
                    p.SetValue(target, FieldValue(p.PropertyType, p.GetValue(target), v.Value, root));
            }
        }
        static object FieldValue(Type type, object old, System.Text.Json.Nodes.JsonNode v, Transform root)
        {
            if (typeof(Object).IsAssignableFrom(type) && !(v is System.Text.Json.Nodes.JsonObject))   // a part; an asset is an object
            {
                var part = Engine.BlankPath(root, (string)v, true);
                return type == typeof(GameObject) ? part.gameObject : part.GetComponent(type);
            }
            if (v is System.Text.Json.Nodes.JsonArray items)
            {
                var element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                var list = (System.Collections.IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(element));
                foreach (var item in items) list.Add(FieldValue(element, null, item, root));
                if (!type.IsArray) return list;
                var array = Array.CreateInstance(element, list.Count);
                list.CopyTo(array, 0);
                return array;
            }
            if (v is System.Text.Json.Nodes.JsonObject o)
            {
                var value = old ?? Activator.CreateInstance(type, true);
                SetFields(value, o, root);
                return value;
            }
            return System.Text.Json.JsonSerializer.Deserialize(v, type);
        }
        public AssetBundleRequest LoadAssetAsync(string name) { return LoadAssetAsync(name, typeof(Object)); }
        public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object { return LoadAssetAsync(name, typeof(T)); }
        public AssetBundleRequest LoadAssetAsync(string name, Type type) { return new AssetBundleRequest { m_asset = LoadAsset(name, type) }; }
        /// <summary>
        /// Holds only the assets this bundle has handed out through LoadAsset so far, while Unity
        /// returns everything in the bundle.
        /// </summary>
        public Object[] LoadAllAssets() { return new List<Object>(m_assets.Values).ToArray(); }
        public T[] LoadAllAssets<T>() where T : Object { var l = new List<T>(); foreach (var o in m_assets.Values) if (o is T t) l.Add(t); return l.ToArray(); }
        public Object[] LoadAllAssets(Type type) { var l = new List<Object>(); foreach (var o in m_assets.Values) if (type.IsInstanceOfType(o)) l.Add(o); return l.ToArray(); }
        public AssetBundleRequest LoadAllAssetsAsync() { return new AssetBundleRequest { m_all = LoadAllAssets() }; }
        public AssetBundleRequest LoadAllAssetsAsync<T>() where T : Object { return new AssetBundleRequest { m_all = LoadAllAssets<T>() }; }
        public AssetBundleRequest LoadAllAssetsAsync(Type type) { return new AssetBundleRequest { m_all = LoadAllAssets(type) }; }
        /// <summary>
        /// Gives the main asset alone; Unity adds its sub-assets.
        /// </summary>
        public Object[] LoadAssetWithSubAssets(string name) { return new[] { LoadAsset(name) }; }
        public T[] LoadAssetWithSubAssets<T>(string name) where T : Object { return new[] { LoadAsset<T>(name) }; }
        public AssetBundleRequest LoadAssetWithSubAssetsAsync<T>(string name) where T : Object { return new AssetBundleRequest { m_all = LoadAssetWithSubAssets<T>(name) }; }
        /// <summary>
        /// Both lists are empty here; Unity names the bundle's assets and scenes.
        /// </summary>
        public string[] GetAllAssetNames() { return new string[0]; }
        public string[] GetAllScenePaths() { return new string[0]; }
        public void Unload(bool unloadAllLoadedObjects) { s_loaded.Remove(this); m_destroyed = true; }
        public AsyncOperation UnloadAsync(bool unloadAllLoadedObjects) { Unload(unloadAllLoadedObjects); return new AsyncOperation(); }
    }

    public class AssetBundleManifest : Object
    {
        AssetBundleManifest() { }
        public string[] GetAllAssetBundles() { return new string[0]; }
        public string[] GetAllAssetBundlesWithVariant() { return new string[0]; }
        /// <summary>
        /// Hashes the bundle's name, not its content, and this manifest lists no bundles or
        /// dependencies, where Unity's are read from the build.
        /// </summary>
        public Hash128 GetAssetBundleHash(string assetBundleName) { return Hash128.Compute(assetBundleName ?? ""); }
        public string[] GetDirectDependencies(string assetBundleName) { return new string[0]; }
        public string[] GetAllDependencies(string assetBundleName) { return new string[0]; }
    }

    [Serializable]
    public struct Hash128 : IEquatable<Hash128>, IComparable<Hash128>
    {
        ulong u0, u1;
        public Hash128(uint u32_0, uint u32_1, uint u32_2, uint u32_3) { u0 = ((ulong)u32_1 << 32) | u32_0; u1 = ((ulong)u32_3 << 32) | u32_2; }
        public Hash128(ulong u64_0, ulong u64_1) { u0 = u64_0; u1 = u64_1; }
        public bool isValid => u0 != 0 || u1 != 0;
        public static Hash128 Parse(string hashString)
        {
            var h = new Hash128();
            if (string.IsNullOrEmpty(hashString)) return h;
            hashString = hashString.PadRight(32, '0');
            ulong Swap(ulong v) { ulong r = 0; for (int i = 0; i < 8; i++) { r = (r << 8) | (v & 0xff); v >>= 8; } return r; }
            h.u0 = Swap(Convert.ToUInt64(hashString.Substring(0, 16), 16));
            h.u1 = Swap(Convert.ToUInt64(hashString.Substring(16, 16), 16));
            return h;
        }
        public static Hash128 Compute(string data)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                var b = md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(data));
                return new Hash128(BitConverter.ToUInt64(b, 0), BitConverter.ToUInt64(b, 8));
            }
        }
        public override string ToString()
        {
            var b = new byte[16];
            BitConverter.GetBytes(u0).CopyTo(b, 0); BitConverter.GetBytes(u1).CopyTo(b, 8);
            return BitConverter.ToString(b).Replace("-", "").ToLowerInvariant();
        }
        public static bool operator ==(Hash128 a, Hash128 b) => a.u0 == b.u0 && a.u1 == b.u1;
        public static bool operator !=(Hash128 a, Hash128 b) => !(a == b);
        public bool Equals(Hash128 o) => this == o;
        public override bool Equals(object o) => o is Hash128 h && this == h;
        public override int GetHashCode() => u0.GetHashCode() ^ u1.GetHashCode();
        public int CompareTo(Hash128 o) { int c = u1.CompareTo(o.u1); return c != 0 ? c : u0.CompareTo(o.u0); }
    }
}
