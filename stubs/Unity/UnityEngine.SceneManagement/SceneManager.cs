// Stand-in for Unity (SceneManager, Scene): Unity can't run here, so the game's scripts run on this plain version.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }
    public enum LocalPhysicsMode { None, Physics2D, Physics3D }
    public enum UnloadSceneOptions { None, UnloadAllEmbeddedSceneObjects }

    public struct LoadSceneParameters
    {
        public LoadSceneMode loadSceneMode;
        public LocalPhysicsMode localPhysicsMode;
        public LoadSceneParameters(LoadSceneMode mode) { loadSceneMode = mode; localPhysicsMode = LocalPhysicsMode.None; }
    }

    public struct Scene : IEquatable<Scene>
    {
        internal int m_Handle;
        internal Scene(int handle) { m_Handle = handle; }
        public int handle => m_Handle;
        public string name { get { return SceneManager.Data(this)?.name; } set { var d = SceneManager.Data(this); if (d != null) d.name = value; } }
        /// <summary>
        /// The path is always built from the fixed Assets/Scenes folder and the current name, not
        /// from where the scene asset really lies, so renaming a scene also changes its path.
        /// </summary>
        public string path => SceneManager.Data(this) == null ? null : "Assets/Scenes/" + name + ".unity";
        public bool isLoaded => SceneManager.Data(this)?.state == SceneManager.State.Loaded;
        public int buildIndex => SceneManager.Data(this)?.buildIndex ?? -1;
        public bool isDirty => false;
        public int rootCount => GetRootGameObjects().Length;
        public bool IsValid() { var d = SceneManager.Data(this); return d != null && d.state != SceneManager.State.Unloaded; }
        /// <summary>
        /// Gives the roots for a scene in any state, whereas Unity throws an ArgumentException when
        /// the scene is not loaded.
        /// </summary>
        public GameObject[] GetRootGameObjects()
        {
            var l = new List<GameObject>();
            foreach (var go in Engine.AllGameObjects()) if (go.transform.parent == null && go.m_scene == this) l.Add(go);
            return l.ToArray();
        }
        public void GetRootGameObjects(List<GameObject> rootGameObjects) { rootGameObjects.Clear(); rootGameObjects.AddRange(GetRootGameObjects()); }
        public static bool operator ==(Scene a, Scene b) => a.m_Handle == b.m_Handle;
        public static bool operator !=(Scene a, Scene b) => a.m_Handle != b.m_Handle;
        public bool Equals(Scene o) => m_Handle == o.m_Handle;
        public override bool Equals(object o) => o is Scene s && Equals(s);
        public override int GetHashCode() => m_Handle;
    }

    /// <summary>
    /// Progress reads 0.9 from the moment of queuing until completion, with none of Unity's gradual
    /// rise from 0.
    /// </summary>
    sealed class SceneOperation : AsyncOperation
    {
        public override float progress => isDone ? 1f : 0.9f;
    }

    // A loaded scene is one root GameObject named as the scene, with the component class host/ registered for it.
    public static class SceneManager
    {
        internal enum State { Loading, Loaded, Unloaded }
        internal sealed class SceneData { public int handle; public string name; public State state; public int buildIndex; }
        static readonly List<SceneData> s_scenes = new List<SceneData>();
        static int s_nextHandle;
        static Scene s_active;
        static Scene s_dontDestroy;
        sealed class Pending { public string name; public LoadSceneMode mode; public AsyncOperation op; public Scene scene; public bool isUnload; }
        static readonly List<Pending> s_pending = new List<Pending>();

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        static SceneManager() { ResetAll(); }
        internal static void ResetAll()
        {
            s_scenes.Clear(); s_pending.Clear();
            s_nextHandle = 0;
            var first = NewScene("", 0);
            Data(first).state = State.Loaded;
            s_active = first;
            s_dontDestroy = NewScene("DontDestroyOnLoad", -1);
            Data(s_dontDestroy).state = State.Unloaded;
        }
        static Scene NewScene(string name, int buildIndex)
        {
            var d = new SceneData { handle = ++s_nextHandle, name = name, state = State.Loading, buildIndex = buildIndex };
            s_scenes.Add(d);
            return new Scene(d.handle);
        }
        internal static SceneData Data(Scene s) { foreach (var d in s_scenes) if (d.handle == s.m_Handle) return d; return null; }
        internal static Scene DontDestroyScene => s_dontDestroy;

        static bool Listed(SceneData d) { return d.state != State.Unloaded; }
        public static int sceneCount { get { int n = 0; foreach (var d in s_scenes) if (Listed(d)) n++; return n; } }
        public static int loadedSceneCount { get { int n = 0; foreach (var d in s_scenes) if (d.state == State.Loaded) n++; return n; } }
        public static int sceneCountInBuildSettings => new List<string>(Engine.RegisteredScenes).Count;
        public static Scene GetActiveScene() { return s_active; }
        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded) return false;
            var old = s_active; s_active = scene;
            activeSceneChanged?.Invoke(old, scene);
            return true;
        }
        public static Scene GetSceneAt(int index)
        {
            int i = 0;
            foreach (var d in s_scenes) if (Listed(d)) { if (i == index) return new Scene(d.handle); i++; }
            throw new ArgumentException("Invalid scene index");
        }
        public static Scene GetSceneByName(string name)
        {
            foreach (var d in s_scenes) if (Listed(d) && d.name == name) return new Scene(d.handle);
            return default(Scene);
        }
        /// <summary>
        /// Matches on the file name alone, so a path in any folder ending in "/Name.unity" finds
        /// the scene, where Unity needs the full asset path.
        /// </summary>
        public static Scene GetSceneByPath(string scenePath)
        {
            foreach (var d in s_scenes) if (Listed(d) && scenePath != null && scenePath.EndsWith("/" + d.name + ".unity")) return new Scene(d.handle);
            return default(Scene);
        }
        public static Scene GetSceneByBuildIndex(int buildIndex)
        {
            foreach (var d in s_scenes) if (Listed(d) && d.buildIndex == buildIndex) return new Scene(d.handle);
            return default(Scene);
        }
        public static Scene CreateScene(string sceneName) { var s = NewScene(sceneName, -1); Data(s).state = State.Loaded; return s; }
        /// <summary>
        /// A non-root GameObject is silently left where it is, whereas Unity throws an
        /// ArgumentException for it.
        /// </summary>
        public static void MoveGameObjectToScene(GameObject go, Scene scene) { if (go.transform.parent == null) Engine.SetScene(go.transform, scene); }

        static string NameOf(int buildIndex)
        {
            int i = 0;
            foreach (var n in Engine.RegisteredScenes) { if (i == buildIndex) return n; i++; }
            return "Scene" + buildIndex;
        }

        // Unity loads the scene on the next frame; the engine does it at the start of the next frame.
        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        public static void LoadScene(string sceneName, LoadSceneMode mode) { Queue(sceneName, mode); }
        /// <summary>
        /// Returns the default Scene with handle 0, unlike Unity, which returns the scene being
        /// loaded, so the result never equals the queued scene.
        /// </summary>
        public static Scene LoadScene(string sceneName, LoadSceneParameters parameters) { Queue(sceneName, parameters.loadSceneMode); return default(Scene); }
        public static void LoadScene(int sceneBuildIndex) { LoadScene(NameOf(sceneBuildIndex)); }
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) { LoadScene(NameOf(sceneBuildIndex), mode); }
        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) { return Queue(sceneName, mode); }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneParameters parameters) { return Queue(sceneName, parameters.loadSceneMode); }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) { return Queue(NameOf(sceneBuildIndex), mode); }
        public static AsyncOperation UnloadSceneAsync(string sceneName) { return QueueUnload(GetSceneByName(sceneName)); }
        public static AsyncOperation UnloadSceneAsync(Scene scene) { return QueueUnload(scene); }
        public static AsyncOperation UnloadSceneAsync(string sceneName, UnloadSceneOptions options) { return QueueUnload(GetSceneByName(sceneName)); }
        public static AsyncOperation UnloadSceneAsync(Scene scene, UnloadSceneOptions options) { return QueueUnload(scene); }
        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex) { return QueueUnload(GetSceneByBuildIndex(sceneBuildIndex)); }
        [Obsolete] public static bool UnloadScene(string sceneName) { var s = GetSceneByName(sceneName); if (!s.IsValid()) return false; Unload(s); return true; }
        [Obsolete] public static bool UnloadScene(Scene scene) { if (!scene.IsValid()) return false; Unload(scene); return true; }

        /// <summary>
        /// A name missing from the registered scenes is still queued, with build index -1, and
        /// loaded later, whereas Unity logs an error and loads nothing.
        /// </summary>
        static AsyncOperation Queue(string name, LoadSceneMode mode)
        {
            int index = 0, bi = -1;
            foreach (var n in Engine.RegisteredScenes) { if (n == name) bi = index; index++; }
            // as in Unity the scene is listed (valid, not loaded) at once and loaded on the next frame
            var p = new Pending { name = name, mode = mode, op = new SceneOperation(), scene = NewScene(name, bi) };
            p.op.m_isDone = () => false;
            s_pending.Add(p);
            return p.op;
        }
        /// <summary>
        /// Any valid scene may be queued, including the only loaded one, which Unity refuses to
        /// unload.
        /// </summary>
        static AsyncOperation QueueUnload(Scene s)
        {
            if (!s.IsValid()) { Debug.LogError("Scene to unload is invalid"); return null; }
            var p = new Pending { isUnload = true, scene = s, op = new SceneOperation() };
            p.op.m_isDone = () => false;
            s_pending.Add(p);
            return p.op;
        }
        internal static void ProcessPending()
        {
            while (s_pending.Count > 0)
            {
                var p = s_pending[0];
                if (!p.op.allowSceneActivation) break;   // Unity holds the load (progress 0.9) until activation is allowed
                s_pending.RemoveAt(0);
                if (p.isUnload) { if (p.scene.IsValid()) Unload(p.scene); }
                else if (p.scene.IsValid())
                {
                    Engine.RunInitializers(false);
                    Load(p.scene, p.mode);
                    Engine.RunInitializers(true);
                }
                p.op.Complete();
            }
        }
        static void Unload(Scene s)
        {
            foreach (var go in s.GetRootGameObjects()) Engine.DestroyNow(go);
            var d = Data(s);
            d.state = State.Unloaded;
            // the placeholder scene the engine starts in is not one of the game's: no event for it
            if (!(d.buildIndex == 0 && d.name == "" && d.handle == 1)) sceneUnloaded?.Invoke(s);
            if (s_active == s)
            {
                foreach (var o in s_scenes) if (o.state == State.Loaded && o.handle != s_dontDestroy.m_Handle) { SetActiveScene(new Scene(o.handle)); break; }
            }
        }
        static void Load(Scene scene, LoadSceneMode mode)
        {
            var name = scene.name;
            if (mode == LoadSceneMode.Single)
            {
                foreach (var d in s_scenes.ToArray())
                    if (d.state == State.Loaded && d.handle != s_dontDestroy.m_Handle) Unload(new Scene(d.handle));
            }
            Data(scene).state = State.Loaded;
            if (mode == LoadSceneMode.Single || !s_active.isLoaded) { var old = s_active; s_active = scene; activeSceneChanged?.Invoke(old, scene); }
            var saved = s_active; s_active = scene;
            var root = new GameObject(name, Engine.s_blankTransform);
            root.m_sceneContent = true;
            var roots = new List<GameObject> { root };
            foreach (var other in Engine.SceneRoots(name)) { var go = new GameObject(other, Engine.s_blankTransform); go.m_sceneContent = true; roots.Add(go); }
            // the parts the scene holds empty, for the code to load its prefabs into (Transform.Find under them misses)
            foreach (var path in Engine.EmptyParts(name))
            {
                var parts = path.Split(new[] { '/' }, 2);
                var r = roots.Find(g => g.name == parts[0]);
                if (r != null) (parts.Length == 1 ? r.transform : Engine.BlankPath(r.transform, parts[1], true)).gameObject.m_heldEmpty = true;
            }
            Engine.AddSceneParts(name, root.transform);
            s_active = saved;
            Time.LevelLoaded();
            if (Engine.TryGetSceneComponent(name, out var type)) Engine.AddComponent(root, type, true);
            else Debug.LogWarning("Scene '" + name + "' has no registered root component: it is loaded blank.");
            sceneLoaded?.Invoke(scene, mode);
        }
    }
}
