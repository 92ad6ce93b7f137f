// Stand-in for Unity (GameObject): Unity can't run here, so the game's scripts run on this plain version.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_activeSelf = true;
        internal bool m_sceneContent;   // made by a scene load, a prefab load or instantiating a prefab
        internal bool m_asset;          // a prefab asset: never live, only copied
        internal bool m_heldEmpty;      // a scene's or prefab's part held empty for the code's own loads: Find of a missing child misses, GetComponent adds no blank
        internal bool m_ownDeclared;    // a prefab root whose components host/ declares: GetComponent adds no blank there
        internal HashSet<Type> m_removedKinds;   // kinds of component the code destroyed here: no blank of them again
        internal int m_blankDepth;      // 0: the scene's or prefab's own; n: made by a blank of depth n-1 for itself
        internal Scene m_scene;
        string m_tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, null) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            m_scene = SceneManager.GetActiveScene();
            var t = components != null && Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform();
            Engine.Attach(this, t);
            Engine.Register(this);
            if (components != null)
                foreach (var c in components)
                    if (!typeof(Transform).IsAssignableFrom(c)) AddComponent(c);
        }

        public Transform transform { get { return (Transform)m_components[0]; } }
        public GameObject gameObject { get { return this; } }
        public int layer { get; set; }
        public string tag { get { return m_tag; } set { m_tag = value; } }
        public bool isStatic { get; set; }
        public Scene scene { get { return m_scene; } }
        public bool activeSelf { get { return m_activeSelf; } }
        public bool activeInHierarchy
        {
            get
            {
                if (m_destroyed || m_asset || !m_activeSelf) return false;
                var p = transform.parent;
                return p == null || p.gameObject.activeInHierarchy;
            }
        }
        // active as far as its own chain goes, an asset counting as active (for looking inside prefab assets)
        internal bool activeInOwnTree
        {
            get
            {
                if (m_destroyed || !m_activeSelf) return false;
                if (m_asset) return true;
                var p = transform.parent;
                return p == null || p.gameObject.activeInOwnTree;
            }
        }
        [Obsolete] public bool active { get { return activeInHierarchy; } set { SetActive(value); } }
        public bool CompareTag(string tag) { return m_tag == tag; }

        public void SetActive(bool value)
        {
            if (m_activeSelf == value) return;
            m_activeSelf = value;
            Engine.Refresh(this);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type componentType) { return Engine.AddComponent(this, componentType, false); }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type)
        {
            foreach (var c in m_components) if (Alive(c) && type.IsInstanceOfType(c)) return c;
            // A missing component on scene or prefab content gives whatever Engine.Blank returns,
            // where Unity returns null.
            if (m_sceneContent && !m_destroyed) return Engine.Blank(this, type);
            return null;
        }
        public Component GetComponent(string type)
        {
            foreach (var c in m_components) if (Alive(c) && c.GetType().Name == type) return c;
            return null;
        }
        public bool TryGetComponent<T>(out T component)
        {
            component = default(T);
            foreach (var c in m_components) if (Alive(c) && c is T t) { component = t; return true; }
            return false;
        }
        public bool TryGetComponent(Type type, out Component component)
        {
            component = null;
            foreach (var c in m_components) if (Alive(c) && type.IsInstanceOfType(c)) { component = c; return true; }
            return false;
        }
        static bool Alive(Component c) { return !c.m_destroyed; }

        public T[] GetComponents<T>() { var l = new List<T>(); GetComponents(l); return l.ToArray(); }
        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            foreach (var c in m_components) if (Alive(c) && c is T t) results.Add(t);
        }
        public Component[] GetComponents(Type type)
        {
            var l = new List<Component>();
            foreach (var c in m_components) if (Alive(c) && type.IsInstanceOfType(c)) l.Add(c);
            return l.ToArray();
        }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }
        public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }
        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            var found = FindInChildren(this, type, includeInactive);
            // As in GetComponent, a miss on scene or prefab content goes to Engine.Blank instead
            // of giving null as Unity does.
            if (found == null && m_sceneContent && !m_destroyed) return Engine.Blank(this, type);
            return found;
        }
        static Component FindInChildren(GameObject go, Type type, bool includeInactive)
        {
            if (!includeInactive && !go.activeInOwnTree) return null;
            foreach (var c in go.m_components) if (Alive(c) && type.IsInstanceOfType(c)) return c;
            foreach (var ch in go.transform.m_children)
            {
                var r = FindInChildren(ch.gameObject, type, includeInactive);
                if (r != null) return r;
            }
            return null;
        }

        public T GetComponentInParent<T>() { return GetComponentInParent<T>(false); }
        public T GetComponentInParent<T>(bool includeInactive) { return (T)(object)GetComponentInParent(typeof(T), includeInactive); }
        public Component GetComponentInParent(Type type) { return GetComponentInParent(type, false); }
        public Component GetComponentInParent(Type type, bool includeInactive)
        {
            for (var t = transform; t != null; t = t.parent)
            {
                if (!includeInactive && !t.gameObject.activeInOwnTree) continue;
                foreach (var c in t.gameObject.m_components) if (Alive(c) && type.IsInstanceOfType(c)) return c;
            }
            // the root object of a scene registered as holding no canvas (its canvases are its children): a search for the
            // canvas above ends there
            if (type == typeof(Canvas) && transform.parent == null && Engine.IsCanvaslessRoot(this)) return null;
            // As in GetComponent, a miss here goes to Engine.Blank instead of giving null as Unity
            // does.
            if (m_sceneContent && !m_destroyed) return Engine.Blank(this, type);
            return null;
        }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { var l = new List<T>(); GetComponentsInChildren(includeInactive, l); return l.ToArray(); }
        public void GetComponentsInChildren<T>(List<T> results) { GetComponentsInChildren(false, results); }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            CollectChildren(this, includeInactive, results);
        }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            var l = new List<Component>();
            CollectChildren(this, includeInactive, l);
            return l.FindAll(c => type.IsInstanceOfType(c)).ToArray();
        }
        static void CollectChildren<T>(GameObject go, bool includeInactive, List<T> results)
        {
            if (!includeInactive && !go.activeInOwnTree) return;
            foreach (var c in go.m_components) if (Alive(c) && c is T t) results.Add(t);
            foreach (var ch in go.transform.m_children) CollectChildren(ch.gameObject, includeInactive, results);
        }
        public T[] GetComponentsInParent<T>() { return GetComponentsInParent<T>(false); }
        public T[] GetComponentsInParent<T>(bool includeInactive)
        {
            var l = new List<T>();
            for (var t = transform; t != null; t = t.parent)
            {
                if (!includeInactive && !t.gameObject.activeInOwnTree) continue;
                foreach (var c in t.gameObject.m_components) if (Alive(c) && c is T x) l.Add(x);
            }
            return l.ToArray();
        }

        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool any = false;
            if (!activeInHierarchy) return;
            foreach (var c in m_components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || c.m_destroyed) continue;
                if (Engine.CallByName(mb, methodName, value)) any = true;
            }
            if (!any && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
        public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            // The options argument is never read: every object up the chain is sent
            // DontRequireReceiver, so a missing receiver is never logged, where Unity logs an
            // error under RequireReceiver when no object on the chain has the method.
            for (var t = transform; t != null; t = t.parent) t.gameObject.SendMessage(methodName, value, SendMessageOptions.DontRequireReceiver);
        }
        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            // Each object, this one and every child, is sent DontRequireReceiver, and options is
            // only passed down, so a missing receiver is never logged, unlike Unity under
            // RequireReceiver.
            SendMessage(methodName, parameter, SendMessageOptions.DontRequireReceiver);
            foreach (var ch in transform.m_children.ToArray()) ch.gameObject.BroadcastMessage(methodName, parameter, options);
        }

        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            bool rooted = name[0] == '/';
            string path = rooted ? name.Substring(1) : name;
            foreach (var go in Engine.AllGameObjects())
            {
                if (!go.activeInHierarchy) continue;
                if (rooted && go.transform.parent != null) continue;
                if (Engine.PathEndsWith(go.transform, path)) return go;
            }
            // what the game's scenes hold is not written here: an object the code looks up by name is made blank,
            // a root of the scene whose script looks it up (the game's scripts use what GameObject.Find returns at once)
            return Engine.BlankRoot(path);
        }
        public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }
        /// <summary>
        /// Any tag string is accepted: a tag that is not defined gives null here, and an empty
        /// array in FindGameObjectsWithTag, where Unity throws.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (var go in Engine.AllGameObjects()) if (go.activeInHierarchy && go.tag == tag) return go;
            return null;
        }
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            var l = new List<GameObject>();
            foreach (var go in Engine.AllGameObjects()) if (go.activeInHierarchy && go.tag == tag) l.Add(go);
            return l.ToArray();
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            // Only a MeshFilter and a MeshRenderer are added and no mesh is set, where Unity also
            // gives the primitive its built-in mesh and a collider.
            go.AddComponent<MeshFilter>();
            go.AddComponent<MeshRenderer>();
            return go;
        }
    }

    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }
}
