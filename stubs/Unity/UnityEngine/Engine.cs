// Stand-in for Unity (the engine: frame loop, object registry, scenes, blanks): Unity can't run here, so the game's scripts run on this plain version.
#pragma warning disable SYSLIB0050 // Type.IsSerializable / FieldInfo.IsNotSerialized are how [Serializable]/[NonSerialized] read, as Unity's serializer reads them
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    // Not Unity's: the calls host/ and the tests use to run the stand-in (see CONTRACT.md).
    public static class Engine
    {
        // ---------- data root, scene registry, events ----------
        public static string DataRoot
        {
            get
            {
                var env = Environment.GetEnvironmentVariable("GALVAREX_DATA");
                var root = Path.GetFullPath(string.IsNullOrEmpty(env) ? "galvarex-data" : env);
                Directory.CreateDirectory(root);
                return root;
            }
        }

        static readonly Dictionary<string, Type> s_sceneRegistry = new Dictionary<string, Type>();
        public static void RegisterScene(string sceneName, Type rootComponent) { s_sceneRegistry[sceneName] = rootComponent; }
        internal static bool TryGetSceneComponent(string sceneName, out Type type) { return s_sceneRegistry.TryGetValue(sceneName, out type) && type != null; }
        // A scene's other root objects that its script looks up among the scene's roots (Scene.GetRootGameObjects, by
        // name): made blank beside the registered root when the scene loads.
        static readonly Dictionary<string, string[]> s_sceneRoots = new Dictionary<string, string[]>();
        public static void RegisterSceneRoots(string sceneName, params string[] roots) { s_sceneRoots[sceneName] = roots; }
        internal static string[] SceneRoots(string sceneName) { return s_sceneRoots.TryGetValue(sceneName, out var r) ? r : Array.Empty<string>(); }
        internal static IEnumerable<string> RegisteredScenes => s_sceneRegistry.Keys;
        // Parts that a scene (of its roots) or a prefab (of its root), by name, holds empty: the code puts its content there
        // itself, looking first for what it put there before (Find, else load or copy it), so Find of a missing child there
        // misses as in Unity instead of making a blank.
        static readonly Dictionary<string, string[]> s_emptyParts = new Dictionary<string, string[]>();
        public static void RegisterEmptyParts(string name, params string[] paths) { s_emptyParts[name] = paths; }
        internal static string[] EmptyParts(string name) { return s_emptyParts.TryGetValue(name, out var r) ? r : Array.Empty<string>(); }
        // Objects with components of their own that a scene holds under its root ("Path:Class"): made as the scene loads,
        // before its root's component, as the scene's content is there when its scripts wake.
        static readonly Dictionary<string, string[]> s_sceneParts = new Dictionary<string, string[]>();
        public static void RegisterSceneParts(string sceneName, params string[] parts) { s_sceneParts[sceneName] = parts; }
        internal static void AddSceneParts(string sceneName, Transform root)
        {
            if (!s_sceneParts.TryGetValue(sceneName, out var parts)) return;
            foreach (var part in parts)
            {
                var pc = part.Split(':');
                if (TypeNamed(pc[1]) is Type type) BlankPath(root, pc[0], true).gameObject.GetComponent(type);
            }
        }
        // Scenes whose root object is no Canvas (its canvases are its children), where code climbs to the outermost canvas.
        static readonly HashSet<string> s_canvaslessRoots = new HashSet<string>();
        public static void RegisterCanvaslessRoot(string sceneName) { s_canvaslessRoots.Add(sceneName); }
        internal static bool IsCanvaslessRoot(GameObject go) { return go.m_sceneContent && !go.m_asset && go.name == go.scene.name && s_canvaslessRoots.Contains(go.name); }
        // A scene's fields that its inspector points at another object of the scene (by the field's name, on the scene's
        // objects): the field is filled with the object at that path under the scene's root, not a blank of its own.
        static readonly Dictionary<string, Dictionary<string, string>> s_sceneLinks = new Dictionary<string, Dictionary<string, string>>();
        public static void RegisterSceneLink(string sceneName, string field, string path)
        {
            if (!s_sceneLinks.TryGetValue(sceneName, out var links)) s_sceneLinks[sceneName] = links = new Dictionary<string, string>();
            links[field] = path;
        }
        // What a prefab holds under its root that its script finds only by walking the children by name (foreach over
        // a transform): paths made blank under the prefab when it loads, as host/ declares them ("Path:Class" holding that component;
        // ":Class" a component of the root, which then holds only those declared).
        static readonly Dictionary<string, string[]> s_prefabContent = new Dictionary<string, string[]>();
        public static void RegisterPrefabContent(string prefabName, params string[] paths) { s_prefabContent[prefabName] = paths; }
        // A class by its full name, in whichever loaded assembly holds it (the game's or Unity's), as host/ and the app's files name them.
        public static Type TypeNamed(string fullName)
        {
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                if (asm.GetType(fullName) is Type t) return t;
            return null;
        }

        public static event Action Ticking;
        public static event Action<LogType, string> Logged;
        public static bool QuitRequested { get; private set; }

        internal static void RaiseLogged(LogType type, string message)
        {
            var h = Logged;
            if (h != null) h(type, message);
        }

        // ---------- registry of objects ----------
        static readonly List<GameObject> s_objects = new List<GameObject>();
        static readonly HashSet<GameObject> s_objectSet = new HashSet<GameObject>();
        static readonly List<Behaviour> s_behaviours = new List<Behaviour>();
        static bool s_behavioursDirty;

        internal static void Register(GameObject go)
        {
            if (s_objectSet.Add(go)) s_objects.Add(go);
        }
        internal static IEnumerable<GameObject> AllGameObjects()
        {
            foreach (var go in s_objects.ToArray()) if (!go.m_destroyed && !go.m_asset) yield return go;
        }
        internal static IEnumerable<Object> FindAll(Type type, bool includeInactive)
        {
            foreach (var go in AllGameObjects())
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) { yield return go; continue; }
                foreach (var c in go.m_components.ToArray())
                    if (!c.m_destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }
        internal static bool PathEndsWith(Transform t, string path)
        {
            var parts = path.Split('/');
            for (int i = parts.Length - 1; i >= 0; i--)
            {
                if (t == null || t.name != parts[i]) return false;
                t = t.parent;
            }
            return true;
        }

        internal static void Attach(GameObject go, Component c)
        {
            c.m_gameObject = go;
            go.m_components.Add(c);
            if (c is Behaviour b) { s_behaviours.Add(b); }
        }

        // fill: a component of what a scene or prefab holds (its null serialized fields get blanks); false when the game's code adds it
        internal static Component AddComponent(GameObject go, Type type, bool fill)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));
            if (type.IsAbstract || type.IsInterface || !typeof(Component).IsAssignableFrom(type))
            {
                Debug.LogError("AddComponent: can't add abstract or non-component type " + type.FullName);
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform)) ToRectTransform(go);
                return go.transform;
            }
            if (type.IsDefined(typeof(DisallowMultipleComponent), true) && go.TryGetComponent(type, out _))
            {
                Debug.LogError("Can't add component '" + type.Name + "' to " + go.name + " because such a component is already added to the game object!");
                return null;
            }
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var rt in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                {
                    if (rt == typeof(RectTransform)) ToRectTransform(go);
                    else if (rt != null && !rt.IsAbstract && !typeof(Transform).IsAssignableFrom(rt) && !go.TryGetComponent(rt, out _)) AddComponent(go, rt, fill);
                }
            Component c;
            try { c = (Component)Activator.CreateInstance(type, true); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return null; }
            catch (Exception e) { Debug.LogException(e); return null; }
            Attach(go, c);
            // what a blank component makes for itself (while it is filled and while its Awake/OnEnable run) is one
            // generation further from the scene's own objects
            int saved = s_generation;
            if (fill) s_generation = go.m_blankDepth + 1;
            try
            {
                if (fill) Fill(c);
                if (c is Behaviour b) RefreshOne(b);
            }
            finally { s_generation = saved; }
            return c;
        }

        // As in Unity, a GameObject whose Transform must be a RectTransform has it replaced, keeping its place and children.
        internal static void ToRectTransform(GameObject go)
        {
            var old = go.transform;
            if (old is RectTransform) return;
            var rt = new RectTransform();
            rt.m_gameObject = go;
            rt.localPosition = old.localPosition; rt.localRotation = old.localRotation; rt.localScale = old.localScale;
            rt.m_parent = old.m_parent;
            if (old.m_parent != null) { int i = old.m_parent.m_children.IndexOf(old); old.m_parent.m_children[i] = rt; }
            foreach (var c in old.m_children) { c.m_parent = rt; rt.m_children.Add(c); }
            old.m_children.Clear();
            go.m_components[0] = rt;
            old.m_destroyed = true;
        }

        // ---------- the per-type magic methods ----------
        sealed class Magic
        {
            public MethodInfo Awake, OnEnable, Start, Update, LateUpdate, FixedUpdate, OnDisable, OnDestroy, OnApplicationPause, OnApplicationFocus, OnApplicationQuit;
        }
        static readonly Dictionary<Type, Magic> s_magic = new Dictionary<Type, Magic>();
        static readonly Dictionary<(Type, string, int), MethodInfo> s_methods = new Dictionary<(Type, string, int), MethodInfo>();

        // The method of that name on the type or its bases (any access); arity -1: none or one parameter, none preferred.
        internal static MethodInfo FindMethod(Type type, string name, int arity = -1)
        {
            if (s_methods.TryGetValue((type, name, arity), out var m)) return m;
            MethodInfo found = null;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object) && found == null; t = t.BaseType)
            {
                foreach (var mi in t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    int n = mi.GetParameters().Length;
                    if (mi.Name != name || mi.IsGenericMethodDefinition || n > 1 || (arity >= 0 && n != arity)) continue;
                    if (found == null || n == 0) found = mi;
                }
            }
            s_methods[(type, name, arity)] = found;
            return found;
        }
        static Magic MagicOf(Type t)
        {
            if (s_magic.TryGetValue(t, out var mg)) return mg;
            mg = new Magic();
            if (typeof(Behaviour).IsAssignableFrom(t))
            {
                MethodInfo F(string n) { return FindMethod(t, n, 0); }
                MethodInfo F1(string n) { var m = FindMethod(t, n, 1); return m != null && m.GetParameters()[0].ParameterType == typeof(bool) ? m : null; }
                mg.Awake = F("Awake"); mg.OnEnable = F("OnEnable"); mg.Start = F("Start"); mg.Update = F("Update");
                mg.LateUpdate = F("LateUpdate"); mg.FixedUpdate = F("FixedUpdate"); mg.OnDisable = F("OnDisable"); mg.OnDestroy = F("OnDestroy");
                mg.OnApplicationPause = F1("OnApplicationPause"); mg.OnApplicationFocus = F1("OnApplicationFocus"); mg.OnApplicationQuit = F("OnApplicationQuit");
            }
            s_magic[t] = mg;
            return mg;
        }
        // The object whose script runs now (a message or a coroutine step): what its script finds blank belongs to its scene.
        static GameObject s_running;
        internal static object Call(Object target, MethodInfo m, object arg = null)
        {
            if (m == null) return null;
            var saved = s_running;
            if (target is Component rc) s_running = rc.m_gameObject;
            try
            {
                var ps = m.GetParameters();
                return m.Invoke(target, ps.Length == 0 ? null : new[] { arg ?? (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) });
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, target); }
            catch (Exception e) { Debug.LogException(e, target); }
            finally { s_running = saved; }
            return null;
        }
        internal static bool CallByName(MonoBehaviour mb, string name, object arg)
        {
            var m = FindMethod(mb.GetType(), name);
            if (m == null) return false;
            Call(mb, m, arg);
            return true;
        }

        // ---------- activation: Awake / OnEnable / OnDisable ----------
        internal static void Refresh(GameObject go)
        {
            foreach (var c in go.m_components.ToArray())
                if (c is Behaviour b && !b.m_destroyed) RefreshOne(b);
            if (!go.activeInHierarchy) StopCoroutinesOf(go);
            foreach (var ch in go.transform.m_children.ToArray()) Refresh(ch.gameObject);
        }
        internal static void RefreshOne(Behaviour b)
        {
            var go = b.m_gameObject;
            if (go == null || b.m_destroyed) return;
            bool active = go.activeInHierarchy;
            var mg = MagicOf(b.GetType());
            if (active && !b.m_awoken)
            {
                b.m_awoken = true;
                Call(b, mg.Awake);
                if (b.m_destroyed || !go.activeInHierarchy) return;
            }
            bool live = go.activeInHierarchy && b.m_enabled && !b.m_destroyed;
            if (live && !b.m_live) { b.m_live = true; Call(b, mg.OnEnable); }
            else if (!live && b.m_live) { b.m_live = false; Call(b, mg.OnDisable); }
        }
        internal static void OnParentChanged(Transform t) { }

        // ---------- frame ----------
        static bool s_inFrame;
        public static void Frame()
        {
            Time.Advance();
            s_inFrame = true;
            if (SynchronizationContext.Current != s_mainContext) SynchronizationContext.SetSynchronizationContext(s_mainContext);
            WaitPending();
            SceneManager.ProcessPending();
            StartPhase();
            Phase(m => m.FixedUpdate);
            Phase(m => m.Update);
            StartPhase();   // Start is a delayed call: an object made in Update starts before the coroutines and LateUpdate
            RunInvokes();
            RunCoroutines(false);
            s_mainContext.Run();
            var tick = Ticking;
            if (tick != null)
                foreach (Action a in tick.GetInvocationList())
                {
                    try { a(); } catch (Exception e) { Debug.LogException(e); }
                }
            Phase(m => m.LateUpdate);
            RunCoroutines(true);
            RunDestroys();
            Input.EndFrame();
            Compact();
            s_inFrame = false;
        }
        public static void RunFrames(int n) { for (int i = 0; i < n; i++) Frame(); }

        static void StartPhase()
        {
            for (int pass = 0; pass < 10; pass++)
            {
                bool any = false;
                foreach (var b in s_behaviours.ToArray())
                {
                    if (!b.m_live || b.m_started || b.m_destroyed) continue;
                    b.m_started = true; any = true;
                    var r = Call(b, MagicOf(b.GetType()).Start);
                    if (r is IEnumerator e && b is MonoBehaviour mb) StartCoroutine(mb, e);
                }
                if (!any) break;
            }
        }
        // calls the message on each started, enabled MonoBehaviour of an active object (one disabled meanwhile is skipped)
        static void Phase(Func<Magic, MethodInfo> pick)
        {
            foreach (var b in s_behaviours.ToArray())
            {
                if (!b.m_live || !b.m_started || b.m_destroyed || !(b is MonoBehaviour)) continue;
                var m = pick(MagicOf(b.GetType()));
                if (m != null) Call(b, m);
            }
        }
        static void Compact()
        {
            s_behaviours.RemoveAll(b => b.m_destroyed);
            if (s_objects.Exists(g => g.m_destroyed))
            {
                s_objects.RemoveAll(g => g.m_destroyed);
                s_objectSet.RemoveWhere(g => g.m_destroyed);
            }
        }

        // ---------- pending real work (HTTP) ----------
        // Real work (HTTP) runs on the thread pool; at the start of the next frame the engine waits for it and
        // hands its result to the game on the main thread, so each request ends on the frame after it was sent.
        static readonly List<(Task task, Action onMain)> s_pending = new List<(Task, Action)>();
        internal static void AddPending(Task t, Action onMain) { lock (s_pending) s_pending.Add((t, onMain)); }
        static void WaitPending()
        {
            (Task task, Action onMain)[] ts;
            lock (s_pending) { ts = s_pending.ToArray(); s_pending.Clear(); }
            foreach (var t in ts)
            {
                try { t.task.Wait(); } catch { }
                try { t.onMain?.Invoke(); } catch (Exception e) { Debug.LogException(e); }
            }
        }

        // ---------- the main thread's SynchronizationContext ----------
        // As Unity's: the code after an `await` in the game's scripts runs on the main thread, in the frame after the
        // awaited task ended, not on the thread pool beside the frame loop.
        sealed class MainContext : SynchronizationContext
        {
            readonly List<(SendOrPostCallback call, object state)> m_posted = new List<(SendOrPostCallback, object)>();
            public override void Post(SendOrPostCallback d, object state) { lock (m_posted) m_posted.Add((d, state)); }
            internal void Run()
            {
                (SendOrPostCallback call, object state)[] posted;
                lock (m_posted) { posted = m_posted.ToArray(); m_posted.Clear(); }
                foreach (var p in posted)
                {
                    try { p.call(p.state); } catch (Exception e) { Debug.LogException(e); }
                }
            }
        }
        static readonly MainContext s_mainContext = new MainContext();

        // ---------- coroutines ----------
        static readonly List<Coroutine> s_coroutines = new List<Coroutine>();

        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!mb.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { m_owner = mb, m_routine = routine };
            c.m_stack.Push(routine);
            s_coroutines.Add(c);
            Step(c);
            return c;
        }
        internal static void StopCoroutine(MonoBehaviour mb, IEnumerator routine)
        {
            foreach (var c in s_coroutines) if (c.m_owner == (object)mb && c.m_routine == routine) c.m_done = true;
        }
        internal static void StopCoroutine(MonoBehaviour mb, Coroutine routine)
        {
            if (routine != null && routine.m_owner == (object)mb) routine.m_done = true;
        }
        internal static void StopCoroutine(MonoBehaviour mb, string name)
        {
            foreach (var c in s_coroutines) if (c.m_owner == (object)mb && c.m_methodName == name) c.m_done = true;
        }
        internal static void StopAllCoroutines(MonoBehaviour mb)
        {
            foreach (var c in s_coroutines) if (c.m_owner == (object)mb) c.m_done = true;
        }
        static void StopCoroutinesOf(GameObject go)
        {
            foreach (var c in s_coroutines) if (c.m_owner.m_gameObject == go) c.m_done = true;
        }
        static bool Ready(Coroutine c)
        {
            switch (c.m_wait)
            {
                case null: return true;
                case WaitForSeconds _: return Time.time >= c.m_until;
                case WaitForEndOfFrame _: return true;
                case Coroutine other: return other.m_done;
                case AsyncOperation op: return op.isDone;
                default: return true;
            }
        }
        static void RunCoroutines(bool endOfFrame)
        {
            foreach (var c in s_coroutines.ToArray())
            {
                if (c.m_done) continue;
                if ((c.m_wait is WaitForEndOfFrame) != endOfFrame) continue;
                if (c.m_frame == Time.frameCount && !(endOfFrame && c.m_wait is WaitForEndOfFrame)) continue;
                if (!Ready(c)) continue;
                Step(c);
            }
            s_coroutines.RemoveAll(c => c.m_done);
        }
        static void Step(Coroutine c)
        {
            var saved = s_running;
            s_running = c.m_owner.m_gameObject;
            try { StepOn(c); }
            finally { s_running = saved; }
            s_coroutines.Remove(c); s_coroutines.Add(c);   // as Unity, the next frame runs them in the order they yielded
        }
        static void StepOn(Coroutine c)
        {
            c.m_frame = Time.frameCount + (s_inFrame ? 0 : 1);   // host input between frames is the next frame's Update (EventSystem's)
            c.m_wait = null;
            for (int guard = 0; guard < 100000; guard++)
            {
                if (c.m_done || c.m_owner.m_destroyed) { c.m_done = true; return; }
                var top = c.m_stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e, c.m_owner); c.m_done = true; return; }
                if (c.m_done) return;
                if (!moved)
                {
                    c.m_stack.Pop();
                    if (c.m_stack.Count == 0) { c.m_done = true; return; }
                    continue;
                }
                var cur = top.Current;
                if (cur is IEnumerator nested)
                {
                    c.m_stack.Push(nested);
                    if (nested is CustomYieldInstruction) { c.m_wait = null; return; }
                    continue;
                }
                if (cur is WaitForSeconds ws) c.m_until = Time.time + ws.m_Seconds;
                c.m_wait = cur;
                return;
            }
        }

        // ---------- Invoke ----------
        sealed class InvokeEntry { public MonoBehaviour mb; public string name; public float time, rate; public bool dead; }
        static readonly List<InvokeEntry> s_invokes = new List<InvokeEntry>();
        internal static void AddInvoke(MonoBehaviour mb, string name, float time, float rate)
        {
            s_invokes.Add(new InvokeEntry { mb = mb, name = name, time = Time.time + time, rate = rate });
        }
        internal static void CancelInvoke(MonoBehaviour mb, string name)
        {
            foreach (var e in s_invokes) if (e.mb == (object)mb && (name == null || e.name == name)) e.dead = true;
        }
        internal static bool IsInvoking(MonoBehaviour mb, string name)
        {
            foreach (var e in s_invokes) if (!e.dead && e.mb == (object)mb && (name == null || e.name == name)) return true;
            return false;
        }
        static void RunInvokes()
        {
            foreach (var e in s_invokes.ToArray())
            {
                if (e.dead) continue;
                if (e.mb.m_destroyed) { e.dead = true; continue; }
                if (Time.time < e.time) continue;
                if (e.rate > 0) e.time += e.rate; else if (e.rate == 0) e.time = Time.time; else e.dead = true;
                var m = FindMethod(e.mb.GetType(), e.name, 0);
                if (m == null) Debug.LogError("Trying to Invoke method: " + e.mb.GetType().Name + "." + e.name + " couldn't be called.");
                else Call(e.mb, m);
            }
            s_invokes.RemoveAll(e => e.dead);
        }

        // ---------- Destroy ----------
        sealed class DestroyEntry { public Object obj; public float time; }
        static readonly List<DestroyEntry> s_destroys = new List<DestroyEntry>();
        internal static void ScheduleDestroy(Object obj, float t) { s_destroys.Add(new DestroyEntry { obj = obj, time = Time.time + t }); }
        static void RunDestroys()
        {
            foreach (var d in s_destroys.ToArray())
            {
                if (d.time > Time.time) continue;
                s_destroys.Remove(d);
                if (Object.IsAlive(d.obj)) DestroyNow(d.obj);
            }
        }
        internal static void DestroyNow(Object obj)
        {
            if (obj is GameObject go) DestroyGameObject(go, true);
            else if (obj is Transform tr) Debug.LogError("Can't destroy Transform component of '" + tr.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead.");
            else if (obj is Component c) DestroyComponent(c);
            else
            {
                if (obj is ScriptableObject so)
                {
                    var t = so.GetType();
                    Call(so, FindMethod(t, "OnDisable", 0));
                    Call(so, FindMethod(t, "OnDestroy", 0));
                }
                obj.m_destroyed = true;
            }
        }
        static void DestroyComponent(Component c)
        {
            if (c.m_destroyed) return;
            if (c is Behaviour b)
            {
                var mg = MagicOf(b.GetType());
                if (b.m_live) { b.m_live = false; Call(b, mg.OnDisable); }
                if (b is MonoBehaviour mb) { StopAllCoroutines(mb); CancelInvoke(mb, null); }
                c.m_destroyed = true;
                if (b.m_awoken) Call(b, mg.OnDestroy);
            }
            c.m_destroyed = true;
            // as in Unity, the object holds none of that kind now: GetComponent makes no blank of it there again
            if (c.m_gameObject != null) (c.m_gameObject.m_removedKinds ??= new HashSet<Type>()).Add(c.GetType());
            c.m_gameObject?.m_components.Remove(c);
        }
        static void DestroyGameObject(GameObject go, bool detach)
        {
            if (go.m_destroyed) return;
            var t = go.transform;
            // OnDisable through the whole tree first, then OnDestroy, as Unity does
            DisableTree(go);
            foreach (var ch in t.m_children.ToArray()) DestroyGameObject(ch.gameObject, false);
            foreach (var c in go.m_components.ToArray())
                if (!(c is Transform)) DestroyComponent(c);
            go.m_destroyed = true;
            t.m_destroyed = true;
            if (detach && t.m_parent != null) t.m_parent.m_children.Remove(t);
        }
        static void DisableTree(GameObject go)
        {
            foreach (var c in go.m_components.ToArray())
                if (c is Behaviour b && b.m_live) { b.m_live = false; Call(b, MagicOf(b.GetType()).OnDisable); }
            StopCoroutinesOf(go);
            foreach (var ch in go.transform.m_children.ToArray()) DisableTree(ch.gameObject);
        }

        // ---------- DontDestroyOnLoad ----------
        internal static void KeepOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            go = go.transform.root.gameObject;
            go.m_scene = SceneManager.DontDestroyScene;
            SetScene(go.transform, SceneManager.DontDestroyScene);
        }
        internal static void SetScene(Transform t, Scene s)
        {
            t.gameObject.m_scene = s;
            foreach (var ch in t.m_children) SetScene(ch, s);
        }

        // ---------- [RuntimeInitializeOnLoadMethod] ----------
        // As in Unity: the static methods so marked run once, around the first scene load (BeforeSceneLoad and
        // earlier kinds before it, AfterSceneLoad after its Awake/OnEnable).
        static bool s_initBefore, s_initAfter;
        internal static void RunInitializers(bool afterSceneLoad)
        {
            if (afterSceneLoad ? s_initAfter : s_initBefore) return;
            if (afterSceneLoad) s_initAfter = true; else s_initBefore = true;
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (asm.IsDynamic || asm == typeof(Engine).Assembly) continue;
                var n = asm.GetName().Name;
                if (n.StartsWith("System") || n.StartsWith("Microsoft") || n == "netstandard" || n == "mscorlib" || n.StartsWith("xunit")) continue;
                Type[] types;
                try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { types = Array.FindAll(e.Types, t => t != null); }
                foreach (var t in types)
                    foreach (var m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        var a = (RuntimeInitializeOnLoadMethodAttribute)Attribute.GetCustomAttribute(m, typeof(RuntimeInitializeOnLoadMethodAttribute));
                        if (a == null || m.GetParameters().Length != 0) continue;
                        if ((a.loadType == RuntimeInitializeLoadType.AfterSceneLoad) != afterSceneLoad) continue;
                        try { m.Invoke(null, null); }
                        catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
                    }
            }
        }

        // ---------- application events ----------
        internal static void Quit()
        {
            if (QuitRequested) return;
            QuitRequested = true;
            foreach (var b in s_behaviours.ToArray()) if (!b.m_destroyed && b is MonoBehaviour) Call(b, MagicOf(b.GetType()).OnApplicationQuit);
        }
        public static void Pause(bool paused)
        {
            foreach (var b in s_behaviours.ToArray()) if (b.m_live && b is MonoBehaviour) Call(b, MagicOf(b.GetType()).OnApplicationPause, paused);
            foreach (var b in s_behaviours.ToArray()) if (b.m_live && b is MonoBehaviour) Call(b, MagicOf(b.GetType()).OnApplicationFocus, !paused);
        }

        // ---------- Reset (tests) ----------
        public static void Reset()
        {
            foreach (var go in s_objects.ToArray())
                if (!go.m_destroyed && go.transform.parent == null) DestroyGameObject(go, true);
            s_objects.Clear(); s_objectSet.Clear(); s_behaviours.Clear();
            s_coroutines.Clear(); s_invokes.Clear(); s_destroys.Clear();
            lock (s_pending) s_pending.Clear();
            Time.Reset();
            SceneManager.ResetAll();
            Resources.ResetCache();
            PlayerPrefs.Reload();
            Random.InitState(0);
            Debug.unityLogger = new Logger(Debug.s_engineHandler);
            Input.s_held.Clear(); Input.EndFrame();
            QuitRequested = false;
            s_initBefore = s_initAfter = false;
        }

        // ---------- Instantiate ----------
        internal static Object Instantiate(Object original, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation)
        {
            if ((object)original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null)
            {
                var copy = original is Material mat ? new Material(mat) : original.CloneRaw();
                if (original is ScriptableObject)
                {
                    copy = (Object)Activator.CreateInstance(original.GetType(), true);
                    var map0 = new Dictionary<Object, Object>();
                    CopyFields(original, copy, map0);
                }
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            var cloneRoot = CloneTree(srcGo, map);
            foreach (var kv in map)
                if (kv.Key is Component sc && !(sc is Transform)) CopyFields(sc, kv.Value, map);
            cloneRoot.name = srcGo.name + "(Clone)";
            var t = cloneRoot.transform;
            if (parent != null)
            {
                if (position.HasValue)
                {
                    t.SetParent(parent, false);
                    t.position = position.Value; t.rotation = rotation ?? Quaternion.identity;
                }
                else if (worldStays)
                {
                    var wp = srcGo.transform.position; var wr = srcGo.transform.rotation;
                    t.SetParent(parent, false);
                    t.position = wp; t.rotation = wr;
                }
                else t.SetParent(parent, false);
            }
            else if (position.HasValue) { t.position = position.Value; t.rotation = rotation ?? Quaternion.identity; }
            ActivateTree(cloneRoot);
            if (original is GameObject) return cloneRoot;
            return map[original];
        }
        static void ActivateTree(GameObject go)
        {
            // Awake/OnEnable for the copied tree, after all of it is built
            if (go.activeInHierarchy) Refresh(go);
        }
        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name, src.transform is RectTransform ? new[] { typeof(RectTransform) } : null);
            go.m_activeSelf = src.m_activeSelf;
            go.m_sceneContent = src.m_sceneContent || src.m_asset;
            go.m_blankDepth = src.m_blankDepth; go.m_ownDeclared = src.m_ownDeclared; go.m_heldEmpty = src.m_heldEmpty;
            go.layer = src.layer; go.tag = src.tag; go.isStatic = src.isStatic;
            map[src] = go;
            var st = src.transform; var dt = go.transform;
            map[st] = dt;
            CopyTransform(st, dt);
            // the components are made before any Awake: the tree is inactive while it is built
            bool keep = go.m_activeSelf; go.m_activeSelf = false;
            foreach (var c in src.m_components)
            {
                if (c is Transform || c.m_destroyed) continue;
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                Attach(go, nc);
                if (c is Behaviour b) ((Behaviour)nc).m_enabled = b.m_enabled;
                map[c] = nc;
            }
            foreach (var ch in st.m_children.ToArray())
            {
                if (ch.m_destroyed) continue;
                var cc = CloneTree(ch.gameObject, map);
                cc.transform.m_parent = dt; dt.m_children.Add(cc.transform);
            }
            go.m_activeSelf = keep;
            return go;
        }
        static void CopyTransform(Transform s, Transform d)
        {
            if (s is RectTransform rs && d is RectTransform rd)
            {
                rd.anchorMin = rs.anchorMin; rd.anchorMax = rs.anchorMax; rd.pivot = rs.pivot; rd.sizeDelta = rs.sizeDelta;
            }
            d.localPosition = s.localPosition; d.localRotation = s.localRotation; d.localScale = s.localScale;
        }

        static readonly HashSet<Type> s_engineBases = new HashSet<Type> { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform), typeof(ScriptableObject) };
        static bool IsStubType(Type t) { return t.Assembly == typeof(Object).Assembly; }

        static IEnumerable<FieldInfo> SerializedFields(Type type, bool all)
        {
            for (var t = type; t != null && !s_engineBases.Contains(t) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (f.IsInitOnly || f.IsNotSerialized && !all) continue;
                    if (typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (all && IsStubType(t)) { yield return f; continue; }
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true) && !f.IsDefined(typeof(SerializeReference), true)) continue;
                    if (f.IsNotSerialized) continue;
                    if (!Serializable(f.FieldType)) continue;
                    yield return f;
                }
        }
        static bool Serializable(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 && SerializableElement(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return SerializableElement(t.GetGenericArguments()[0]);
            return SerializableElement(t);
        }
        static bool SerializableElement(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (IsStubType(t)) return !t.IsInterface && !typeof(Delegate).IsAssignableFrom(t);
            if (t.IsGenericType) return t.IsSerializable && !t.Namespace.StartsWith("System");
            return t.IsSerializable && !t.IsAbstract && !t.IsInterface && (t.Namespace == null || !t.Namespace.StartsWith("System"));
        }

        static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
        {
            bool all = IsStubType(src.GetType());
            foreach (var f in SerializedFields(src.GetType(), true))
            {
                bool stubField = IsStubType(f.DeclaringType);
                if (!stubField && !(f.IsPublic || f.IsDefined(typeof(SerializeField), true) || f.IsDefined(typeof(SerializeReference), true))) continue;
                f.SetValue(dst, CopyValue(f.GetValue(src), map, 0));
            }
        }
        static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string) return v;
            if (v is Array a)
            {
                var na = (Array)a.Clone();
                if (!t.GetElementType().IsPrimitive) for (int i = 0; i < na.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(t);
                foreach (var e in (IList)v) nl.Add(CopyValue(e, map, depth + 1));
                return nl;
            }
            if (t.IsValueType) return v;
            if (depth > 10 || !t.IsSerializable) return v;
            object copy;
            try { copy = Activator.CreateInstance(t, true); } catch { return v; }
            foreach (var f in SerializedFields(t, false)) f.SetValue(copy, CopyValue(f.GetValue(v), map, depth + 1));
            return copy;
        }

        // ---------- blanks: what a scene or a prefab would hold ----------
        // Blank objects get a RectTransform: most of what the game's scenes and prefabs hold is UI, and a
        // RectTransform serves as a Transform too (code reads `transform as RectTransform` of scene objects).
        internal static readonly Type[] s_blankTransform = { typeof(RectTransform) };
        static readonly List<Object> s_chain = new List<Object>();
        static int s_generation = -1;
        // GetComponent adds blanks on the scene's own objects and on what blanks made for themselves, not further:
        // code that walks a tree asking each object for a component would otherwise grow it without end.
        const int MaxBlankDepth = 1;
        // asking for one of these kinds names no particular component: no blank is made for it
        static readonly HashSet<Type> s_baseKinds = new HashSet<Type> { typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Renderer), typeof(Collider), typeof(Collider2D) };

        // A kind asked for (a field's type, GetComponent<T>) that names no particular class stands for the one a prefab holds:
        // a named default where Unity's UI has one, else the only concrete class of that kind in its assembly.
        static readonly Dictionary<string, string> s_concreteNames = new Dictionary<string, string>
        {
            { "TMPro.TMP_Text", "TMPro.TextMeshProUGUI" },
            { "UnityEngine.UI.Graphic", "UnityEngine.UI.Image" },
            { "UnityEngine.UI.MaskableGraphic", "UnityEngine.UI.Image" },
            { "UnityEngine.UI.Selectable", "UnityEngine.UI.Button" },
            { "UnityEngine.UI.LayoutGroup", "UnityEngine.UI.VerticalLayoutGroup" },
            { "UnityEngine.UI.HorizontalOrVerticalLayoutGroup", "UnityEngine.UI.VerticalLayoutGroup" },
            { "UnityEngine.EventSystems.UIBehaviour", null },
        };
        static readonly Dictionary<Type, Type> s_concrete = new Dictionary<Type, Type>();
        internal static Type Concrete(Type t)
        {
            if (t.IsInterface) return null;
            if (s_concrete.TryGetValue(t, out var c)) return c;
            c = t.IsAbstract ? null : t;
            var asm = typeof(Engine).Assembly;
            if (s_concreteNames.TryGetValue(t.FullName ?? "", out var name)) c = name == null ? c : asm.GetType(name) ?? c;
            else if (t.IsAbstract)
            {
                Type only = null; int n = 0;
                Type[] types;
                try { types = t.Assembly.GetTypes(); } catch (ReflectionTypeLoadException e) { types = Array.FindAll(e.Types, x => x != null); }
                foreach (var x in types)
                    if (!x.IsAbstract && t.IsAssignableFrom(x) && x.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null) { only = x; n++; }
                if (n == 1) c = only;
            }
            s_concrete[t] = c;
            return c;
        }

        internal static Component Blank(GameObject go, Type type)
        {
            if (!type.IsInterface && typeof(Component).IsAssignableFrom(type)) type = Concrete(type) ?? type;
            if (type.IsAbstract || type.IsInterface || !typeof(Component).IsAssignableFrom(type) || s_baseKinds.Contains(type)) return null;
            if (go.m_blankDepth > MaxBlankDepth || go.m_heldEmpty || go.m_ownDeclared || AddedByCode(type)) return null;
            if (go.m_removedKinds != null && go.m_removedKinds.Contains(type)) return null;   // the code removed the one it held
            return AddComponent(go, type, true);
        }

        // A game class that its own assembly adds with AddComponent<T> and that has no [SerializeField] (nothing a
        // scene or prefab would set) is one the code makes itself: the game gets or adds it (GetComponent<T>, and
        // AddComponent<T> and its set-up when none is there, e.g. CHomeQuestSelect's CHomeQuestDetail), so no scene
        // or prefab is taken to hold one and GetComponent finds none rather than a blank. The added classes are read
        // from the assembly's generic method instances (the MethodSpec table), once per assembly.
        static readonly Dictionary<Assembly, HashSet<Type>> s_addedByCode = new Dictionary<Assembly, HashSet<Type>>();
        static bool AddedByCode(Type type)
        {
            var asm = type.Assembly;
            if (asm == typeof(Engine).Assembly || asm.IsDynamic || string.IsNullOrEmpty(asm.Location)) return false;
            HashSet<Type> set;
            lock (s_addedByCode)
                if (!s_addedByCode.TryGetValue(asm, out set))
                {
                    s_addedByCode[asm] = set = new HashSet<Type>();
                    using (var pe = new System.Reflection.PortableExecutable.PEReader(File.OpenRead(asm.Location)))
                    {
                        var md = System.Reflection.Metadata.PEReaderExtensions.GetMetadataReader(pe);
                        int n = System.Reflection.Metadata.Ecma335.MetadataReaderExtensions.GetTableRowCount(md, System.Reflection.Metadata.Ecma335.TableIndex.MethodSpec);
                        for (int i = 1; i <= n; i++)
                        {
                            var spec = md.GetMethodSpecification(System.Reflection.Metadata.Ecma335.MetadataTokens.MethodSpecificationHandle(i));
                            if (spec.Method.Kind != System.Reflection.Metadata.HandleKind.MemberReference
                                || md.GetString(md.GetMemberReference((System.Reflection.Metadata.MemberReferenceHandle)spec.Method).Name) != "AddComponent") continue;
                            var blob = md.GetBlobReader(spec.Signature);
                            blob.ReadByte();
                            if (blob.ReadCompressedInteger() != 1 || blob.ReadSignatureTypeCode() != System.Reflection.Metadata.SignatureTypeCode.TypeHandle) continue;
                            var t = blob.ReadTypeHandle();
                            if (t.Kind == System.Reflection.Metadata.HandleKind.TypeDefinition)
                                set.Add(asm.ManifestModule.ResolveType(System.Reflection.Metadata.Ecma335.MetadataTokens.GetToken(t)));
                        }
                    }
                }
            if (!set.Contains(type)) return false;
            foreach (var f in SerializedFields(type, false)) if (!f.IsPublic) return false;   // a [SerializeField] is set in a scene/prefab
            return true;
        }
        internal static GameObject BlankRoot(string path)
        {
            var parts = path.Split(new[] { '/' }, 2);
            GameObject root = null;
            foreach (var go in AllGameObjects())
                if (go.transform.parent == null && go.name == parts[0] && go.activeInHierarchy) { root = go; break; }
            if (root == null)
            {
                root = new GameObject(parts[0], s_blankTransform);
                root.m_sceneContent = true;
                // as in Unity, what a scene's script finds is that scene's and goes with its unload (a script kept across
                // loads finds it in the active scene)
                var running = s_running != null && !s_running.m_destroyed ? s_running.scene : default(Scene);
                if (running.isLoaded && running != SceneManager.DontDestroyScene) root.m_scene = running;
            }
            if (parts.Length == 1) return root;
            return BlankPath(root.transform, parts[1], true).gameObject;
        }

        // own: the game's code asked for the path (Transform.Find), so the objects are the scene's own; otherwise a
        // blank component makes them for itself (one generation further)
        internal static Transform BlankPath(Transform from, string path) { return BlankPath(from, path, false); }
        internal static Transform BlankPath(Transform from, string path, bool own)
        {
            var t = from;
            foreach (var part in path.Split('/'))
            {
                if (part.Length == 0) continue;
                if (part == "..") { if (t.m_parent != null) t = t.m_parent; continue; }
                var next = t.FindPath(part);
                if (next == null)
                {
                    var go = new GameObject(part, s_blankTransform);
                    go.m_sceneContent = true;
                    go.m_blankDepth = !own && s_generation >= 0 ? s_generation : t.gameObject.m_blankDepth;
                    go.transform.SetParent(t, false);
                    next = go.transform;
                }
                t = next;
            }
            return t;
        }
        internal static void Fill(Object target)
        {
            if (s_chain.Count > 12) return;
            s_chain.Add(target);
            try
            {
                var owner = (target as Component)?.gameObject;
                foreach (var f in SerializedFields(target.GetType(), false))
                {
                    var v = f.GetValue(target);
                    if (v is Object vo ? Object.IsAlive(vo) : v != null) continue;
                    var filled = Linked(owner, f) ?? BlankValue(f.FieldType, owner, f.Name, 0);
                    if (filled != null) f.SetValue(target, filled);
                }
            }
            catch (Exception e) { Debug.LogException(e); }
            finally { s_chain.RemoveAt(s_chain.Count - 1); }
        }
        static object Linked(GameObject owner, FieldInfo f)
        {
            if (owner == null || owner.m_asset || !s_sceneLinks.TryGetValue(owner.scene.name ?? "", out var links) || !links.TryGetValue(f.Name, out var path)) return null;
            foreach (var root in owner.scene.GetRootGameObjects())
            {
                if (root.name != owner.scene.name) continue;
                var go = BlankPath(root.transform, path, true).gameObject;
                if (f.FieldType == typeof(GameObject)) return go;
                return typeof(Component).IsAssignableFrom(f.FieldType) ? go.GetComponent(f.FieldType) : null;
            }
            return null;
        }
        static object BlankValue(Type ft, GameObject owner, string name, int depth)
        {
            if (ft.IsArray) return Array.CreateInstance(ft.GetElementType(), 0);
            if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(ft);
            if (ft == typeof(string)) return "";
            if (typeof(Object).IsAssignableFrom(ft)) return BlankObject(ft, owner, name);
            if (ft.IsClass && !ft.IsAbstract && depth < 6)
            {
                object o;
                try { o = Activator.CreateInstance(ft, true); } catch { return null; }
                if (!IsStubType(ft))
                    foreach (var f in SerializedFields(ft, false))
                    {
                        var v = f.GetValue(o);
                        if (v is Object vo ? Object.IsAlive(vo) : v != null) continue;
                        var filled = BlankValue(f.FieldType, owner, f.Name, depth + 1);
                        if (filled != null) f.SetValue(o, filled);
                    }
                return o;
            }
            return null;
        }
        static readonly Dictionary<Type, Object> s_assetBlanks = new Dictionary<Type, Object>();
        internal static Object BlankObject(Type ft, GameObject owner, string name)
        {
            for (int i = s_chain.Count - 1; i >= 0; i--)
            {
                var o = s_chain[i];
                if (ft.IsInstanceOfType(o)) return o;
            }
            if (typeof(Component).IsAssignableFrom(ft) || ft.IsAbstract || ft.IsInterface) ft = Concrete(ft);
            if (ft == null) return null;
            if (ft == typeof(GameObject) || typeof(Component).IsAssignableFrom(ft))
            {
                bool prefab = name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0 || owner == null;
                var go = new GameObject(name, s_blankTransform);
                go.m_sceneContent = true;
                go.m_blankDepth = s_generation >= 0 ? s_generation : (owner != null ? owner.m_blankDepth + 1 : 0);
                if (prefab) { go.m_asset = true; }
                else go.transform.SetParent(UIParent(ft, owner), false);
                if (ft == typeof(GameObject)) return go;
                if (typeof(Transform).IsAssignableFrom(ft)) return go.transform;
                return AddComponent(go, ft, true);
            }
            if (typeof(ScriptableObject).IsAssignableFrom(ft))
            {
                var so = ScriptableObject.CreateInstance(ft);
                if (so != null) { so.name = name; Fill(so); }
                return so;
            }
            try
            {
                var o = (Object)Activator.CreateInstance(ft, true);
                o.name = name;
                return o;
            }
            catch { return null; }
        }
        // UI is drawn only under a Canvas, and a scene's root object is none (its canvases are its children): a UI
        // component that the root's script names sits under a blank Canvas of the root's, so hiding the UI's parent
        // (CGachaMenu.SetVisible) hides that canvas and not the root and its script's coroutines.
        static Transform UIParent(Type ft, GameObject owner)
        {
            var root = owner.transform;
            if (root.parent != null || owner.m_asset || !typeof(UnityEngine.EventSystems.UIBehaviour).IsAssignableFrom(ft)) return root;
            foreach (var c in owner.m_components) if (c is Canvas) return root;
            var canvas = BlankPath(root, "Canvas");
            if (!canvas.gameObject.TryGetComponent<Canvas>(out _)) AddComponent(canvas.gameObject, typeof(Canvas), true);
            return canvas;
        }
        // An untyped load names no type: the file's extension tells it, and with none it is taken for a prefab.
        internal static Type GuessAssetType(string path)
        {
            switch (Path.GetExtension(path ?? "").ToLowerInvariant())
            {
                case ".png": case ".jpg": case ".jpeg": case ".tga": case ".psd": case ".webp": return typeof(Texture2D);
                case ".txt": case ".json": case ".bytes": case ".csv": case ".xml": case ".html": return typeof(TextAsset);
                case ".mat": return typeof(Material);
                case ".anim": return typeof(AnimationClip);
                case ".controller": case ".overridecontroller": return typeof(RuntimeAnimatorController);
                case ".wav": case ".ogg": case ".mp3": return typeof(AudioClip);
                case ".ttf": case ".otf": return typeof(Font);
                case ".shader": return typeof(Shader);
                default: return typeof(GameObject);
            }
        }
        internal const int BlankImageSize = 256;
        internal static Texture2D BlankImage(string name) { return new Texture2D(BlankImageSize, BlankImageSize) { name = name }; }
        internal static Object BlankAsset(Type type, string path)
        {
            if (type == typeof(Object)) type = GuessAssetType(path);
            var name = Path.GetFileNameWithoutExtension(path ?? "");

            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                var go = new GameObject(name, s_blankTransform);
                go.m_asset = true; go.m_sceneContent = true;
                // a prefab whose root class host/ registered under its name (as for a scene) holds that component
                if (TryGetSceneComponent(name, out var root)) AddComponent(go, root, true);
                if (s_prefabContent.TryGetValue(name, out var paths))
                    foreach (var p in paths)
                    {
                        // "Path:Class": the object there holds that component (a game class or a Unity one); ":Class", the
                        // root: its components are those declared, and GetComponent of another finds none, as in Unity
                        var pc = p.Split(':');
                        var part = BlankPath(go.transform, pc[0], true);
                        if (pc.Length > 1 && TypeNamed(pc[1]) is Type t) AddComponent(part.gameObject, t, true);
                        if (pc[0] == "") go.m_ownDeclared = true;
                    }
                // a part the prefab holds empty (host/ declares it as for a scene): Find there misses until the code put it there
                foreach (var p in EmptyParts(name)) BlankPath(go.transform, p, true).gameObject.m_heldEmpty = true;
                if (type == typeof(GameObject)) return go;
                if (typeof(Transform).IsAssignableFrom(type)) return go.transform;
                return type.IsAbstract ? null : AddComponent(go, type, true);
            }
            // missing art is a blank placeholder: a blank image of a plain size, so sprites made of it have a size and a pivot
            if (type == typeof(Texture2D) || type == typeof(Texture)) return BlankImage(name);
            if (type == typeof(Sprite)) return Sprite.Create(BlankImage(name), new Rect(0, 0, BlankImageSize, BlankImageSize), new Vector2(0.5f, 0.5f));
            return BlankObject(type, null, name);
        }
    }
}
