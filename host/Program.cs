// The start: does Unity's part for the game. Sets the data root and installs the app's build content (app/) there,
// starts the stand-in server (stubs/Server) unless GALVAREX_SERVER names one, registers the scenes (Scenes.cs),
// loads the GameManager scene (CGameManager) and runs frames on game time; prints each scene load and
// unload, each sound started (cue, length, volume) and each logged error or exception. No game logic lives here.
//   dotnet run --project host -- [--scene NAME] [--frames N] [--until SCENE|PATH] [--data DIR] [--server URL]
//   stdin: frames N | wait MS | until SCENE|PATH | load SCENE | click PATH | hold PATH N | drag PATH PATH2 [N] | tap PATH CAMERA [N] | type PATH TEXT | call PATH Component.Method [ARG] | tree [PATH] | quit
//   (PATH: Root/Child/..., in double quotes where a name holds a space; Name[N]: the Nth of same-named siblings)
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

public static class Program
{
    /// <summary>--until and until give up once both UntilLimit frames (5 min of game time) and UntilSeconds of the wall clock
    /// have passed (--until with --frames N: after N frames): the game's threads (master data, downloads) take more frames on a busier host.</summary>
    const int UntilLimit = 9000;
    const int UntilSeconds = 120;

    public static int Main(string[] args)
    {
        int frames = -1;
        string until = null;
        string first = "GameManager";
        for (int i = 0; i + 1 < args.Length; i += 2) {
            switch (args[i]) {
                case "--frames": frames = int.Parse(args[i + 1]); break;
                case "--until": until = args[i + 1]; break;
                case "--scene": first = args[i + 1]; break;   // as opening that scene in Unity and pressing Play
                case "--data": Environment.SetEnvironmentVariable("GALVAREX_DATA", args[i + 1]); break;
                case "--server": Environment.SetEnvironmentVariable("GALVAREX_SERVER", args[i + 1]); break;
                default: Console.Error.WriteLine("unknown argument " + args[i]); return 2;
            }
        }
        Console.WriteLine("data root: " + Engine.DataRoot);
        InstallApp();
        GameServer.StandInServer server = null;
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("GALVAREX_SERVER"))) {
            server = new GameServer.StandInServer();
            DateTime started = DateTime.Now;
            server.Now = () => started + TimeSpan.FromSeconds(Time.time);   // the stand-in's clock runs on game time, as the frames do
            Environment.SetEnvironmentVariable("GALVAREX_SERVER", server.Url);
            Console.WriteLine("server: " + server.Url + " (stand-in, stubs/Server)");
        }
        else Console.WriteLine("server: " + Environment.GetEnvironmentVariable("GALVAREX_SERVER"));

        foreach (string name in Scenes.Register())
            Console.WriteLine("scene not in the build: " + name);

        int frame = 0;
        bool reached = false;
        SceneManager.sceneLoaded += (scene, mode) => {
            Console.WriteLine($"[{frame}] load {scene.name}");
            if (scene.name == until) reached = true;
        };
        SceneManager.sceneUnloaded += scene => {
            if (scene.name != "") Console.WriteLine($"[{frame}] unload {scene.name}");   // not the stand-in's first, nameless scene
        };
        Engine.Logged += (type, message) => {
            if (type == LogType.Error || type == LogType.Exception || type == LogType.Assert)
                Console.WriteLine($"[{frame}] {type}: {message}");
            else if (message.StartsWith("Application.OpenURL: ")) Console.WriteLine($"[{frame}] {message}");   // what the browser would open
        };

        CriAtomExPlayer.Started += (cue, length, volume) =>   // what would be heard
            Console.WriteLine($"[{frame}] sound {cue} ({length} ms, volume {volume:0.##})");

        SceneManager.LoadScene(first);

        void RunUntil(int limit, int seconds)
        {
            limit += frame;
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!(reached |= until.Contains('/') && Find(until) != null) && (frame < limit || DateTime.Now < end)) { Engine.Frame(); frame++; }
            if (reached) { Engine.Frame(); frame++; }   // the scene's Start runs on the frame after its load
            Console.WriteLine(reached ? $"reached {until} at frame {frame}" : $"{until} not reached by frame {frame}");
        }

        if (until != null) RunUntil(frames >= 0 ? frames : UntilLimit, frames >= 0 ? 0 : UntilSeconds);
        else {
            for (int n = 0; n < (frames >= 0 ? frames : 0); n++) { Engine.Frame(); frame++; }
        }

        string line;
        while ((line = Console.ReadLine()) != null) {
            string[] words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) continue;
            GameObject go;
            switch (words[0]) {
                case "quit": Application.Quit(); return until == null || reached ? 0 : 1;   // as stopping Play: OnApplicationQuit
                case "until":   // a SCENE loaded, or an object at a PATH (Root/Child/...) active
                    if (words.Length < 2) break;
                    until = PathArg(line, out _);
                    reached = false;
                    RunUntil(UntilLimit, UntilSeconds);
                    break;
                case "load":   // as adding a scene in the editor during Play (EditorSceneManager.LoadSceneInPlayMode, additive)
                    if (words.Length > 1) SceneManager.LoadScene(words[1], LoadSceneMode.Additive);
                    break;
                case "frames":
                    int n = words.Length > 1 ? int.Parse(words[1]) : 1;
                    for (int k = 0; k < n; k++) { Engine.Frame(); frame++; }
                    Console.WriteLine($"frame {frame}");
                    break;
                case "wait":   // frames until MS milliseconds of the wall clock (DateTime.Now, which CTime reads) have passed
                    DateTime end = DateTime.Now.AddMilliseconds(words.Length > 1 ? int.Parse(words[1]) : 0);
                    while (DateTime.Now < end) { Engine.Frame(); frame++; }
                    Console.WriteLine($"frame {frame}");
                    break;
                case "click":
                    go = Find(PathArg(line, out _));
                    Console.WriteLine(go == null ? "no such object" : "click: " + HostInput.Click(go));
                    break;
                case "hold":   // a long press: PATH held N frames, then released
                    go = Find(PathArg(line, out string held));
                    int hold = int.TryParse(held.Trim(), out int h) ? h : 60;
                    Console.WriteLine(go == null ? "no such object" : "hold: " + HostInput.Hold(go, hold, () => { Engine.Frame(); frame++; }));
                    break;
                case "drag":   // a finger pressed on PATH, moved to PATH2 over N frames (default 20), lifted there
                    go = Find(PathArg(line, out string after));
                    GameObject to = Find(PathArg("drag " + after, out string steps));
                    int moves = int.TryParse(steps.Trim(), out int m) ? m : 20;
                    Console.WriteLine(go == null || to == null ? "no such object" : "drag: " + HostInput.Drag(go, to, moves, () => { Engine.Frame(); frame++; }));
                    break;
                case "tap":   // a finger on the screen where the camera at CAMERA draws PATH, one frame (or N), lifted
                    go = Find(PathArg(line, out string cam));
                    Camera camera = null;
                    if (Find(PathArg("tap " + cam, out string pressed)) is GameObject eye) eye.TryGetComponent(out camera);
                    int press = int.TryParse(pressed.Trim(), out int t) ? t : 1;
                    Console.WriteLine(go == null || camera == null ? "no such object" : "tap: " + HostInput.Tap(go, camera, () => { Engine.Frame(); frame++; }, press));
                    break;
                case "type":
                    go = Find(PathArg(line, out string text));
                    Console.WriteLine(go == null ? "no such object" : "type: " + HostInput.Type(go, text));
                    break;
                case "call":
                    go = Find(PathArg(line, out string rest));
                    string[] call = rest.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
                    Console.WriteLine(go == null || call.Length == 0 ? "no such object" : "call: " + Call(go, call[0], call.Length > 1 ? call[1] : null));
                    break;
                case "tree":
                    if (words.Length > 1) {
                        go = Find(PathArg(line, out _));
                        if (go == null) Console.WriteLine("no such object");
                        else Tree(go.transform, 0);
                    }
                    else foreach (Transform root in Roots()) Tree(root, 0);
                    break;
                default: Console.WriteLine("commands: frames N | wait MS | until SCENE|PATH | load SCENE | click PATH | hold PATH N | drag PATH PATH2 [N] | tap PATH CAMERA [N] | type PATH TEXT | call PATH Component.Method [ARG] | tree [PATH] | quit"); break;
            }
        }
        Application.Quit();
        return until == null || reached ? 0 : 1;
    }

    /// <summary>Installs the app's build content (app/ beside the host: Resources, StreamingAssets) into the data
    /// root, as installing the player would; files already there are kept.</summary>
    public static void InstallApp()
    {
        string app = Path.Combine(AppContext.BaseDirectory, "app");
        if (!Directory.Exists(app)) return;
        foreach (string file in Directory.GetFiles(app, "*", SearchOption.AllDirectories)) {
            string target = Path.Combine(Engine.DataRoot, Path.GetRelativePath(app, file));
            if (File.Exists(target)) continue;
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(file, target);
        }
        // The app's own master tables (Resources/MasterData), which CMasterData reads until its first download: the
        // stand-in server's tables, packed as the app's build packs them, encoded by the game's CSecurity.
        foreach (string file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "MasterData"), "*.json")) {
            string target = Path.Combine(Engine.DataRoot, "Resources", "MasterData", Path.GetFileName(file));
            if (File.Exists(target)) continue;
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.WriteAllText(target, SelbeDex.CSecurity.Encry(File.ReadAllText(file)));
        }
    }

    /// <summary>Active root objects, of every scene and of none (DontDestroyOnLoad, new GameObject).</summary>
    static List<Transform> Roots()
    {
        var roots = new List<Transform>();
        foreach (Transform t in UnityEngine.Object.FindObjectsOfType<Transform>())
            if (t.parent == null) roots.Add(t);
        return roots;
    }

    /// <summary>The active object at Root/Child/...; walks existing children only (no Transform.Find,
    /// which makes missing paths under scene content).</summary>
    /// A name may end in [N]: the Nth (from 0) active child of that name, where siblings share it.
    public static GameObject Find(string path)
    {
        string[] names = path.Split('/');
        Transform t = Roots().Find(r => r.name == names[0]);
        for (int i = 1; t != null && i < names.Length; i++) {
            string name = names[i];
            int nth = 0, open = name.LastIndexOf('[');
            if (open > 0 && name.EndsWith("]") && int.TryParse(name.Substring(open + 1, name.Length - open - 2), out nth))
                name = name.Substring(0, open);
            Transform next = null;
            for (int c = 0; c < t.childCount && next == null; c++)
                if (t.GetChild(c).name == name && t.GetChild(c).gameObject.activeSelf && nth-- == 0) next = t.GetChild(c);
            t = next;
        }
        return t == null ? null : t.gameObject;
    }

    /// <summary>The PATH after a command's word: up to the next space, or within double quotes where it holds
    /// spaces ("Root/Scroll View/Item"); rest is what follows it.</summary>
    static string PathArg(string line, out string rest)
    {
        string s = line.Trim();
        int start = s.IndexOf(' ');
        s = start < 0 ? "" : s.Substring(start + 1).TrimStart();
        int end = s.StartsWith("\"") ? s.IndexOf('"', 1) : s.IndexOf(' ');
        if (end < 0) { rest = ""; return s.Trim('"'); }
        rest = s.Substring(end + 1).Trim();
        return s.StartsWith("\"") ? s.Substring(1, end - 1) : s.Substring(0, end);
    }

    /// <summary>Invokes go's component's public method, as a persistent listener wired in the scene's inspector
    /// (a Button's OnClick, a Dropdown's or Toggle's change) would: ARG is the event's value or the listener's
    /// fixed argument (int, float, bool or string); Component may be GameObject (SetActive); an exception is logged, as UnityEvent's invoke does;
    /// a value it returns is printed (a property's getter, get_NAME, reads what the inspector shows).</summary>
    public static string Call(GameObject go, string target, string arg)
    {
        int dot = target.LastIndexOf('.');
        if (dot <= 0) return "Component.Method expected";
        string typeName = target.Substring(0, dot), methodName = target.Substring(dot + 1);
        object component = typeName == "GameObject" ? go : Array.Find(go.GetComponents<Component>(),
            c => c != null && (c.GetType().Name == typeName || c.GetType().FullName == typeName))
            ?? (typeName == "Transform" || go.transform.GetType().Name == typeName ? go.transform : null);   // the object's Transform (or RectTransform)
        if (component == null) return "no component " + typeName;
        // the method of that name whose one parameter ARG reads as (int, float, bool, string, enum), or with none
        MethodInfo method = null;
        object[] values = null;
        foreach (MethodInfo m in component.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)) {
            ParameterInfo[] ps = m.GetParameters();
            if (m.Name != methodName || ps.Length != (arg == null ? 0 : 1)) continue;
            if (arg == null) { method = m; values = Array.Empty<object>(); break; }
            Type pt = ps[0].ParameterType;
            try {
                object v = pt.IsEnum ? Enum.Parse(pt, arg) : Convert.ChangeType(arg, pt, System.Globalization.CultureInfo.InvariantCulture);
                method = m; values = new[] { v }; break;
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException || e is ArgumentException) { }
        }
        if (method == null) return "no public method " + methodName + (arg == null ? "()" : "(" + arg + ")");
        object result = null;
        try { result = method.Invoke(component, values); }
        catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        // a value the method returns (a getter: get_localPosition), as the inspector would show it (a sprite with its rect and pivot)
        if (result is Sprite sprite) result = sprite + ", rect " + sprite.rect + ", pivot " + sprite.pivot;
        return component.GetType().Name + "." + method.Name + "(" + arg + ")" + (method.ReturnType == typeof(void) ? "" : " = " + result);
    }

    static void Tree(Transform t, int depth)
    {
        if (!t.gameObject.activeSelf) return;
        string text = HostInput.TextOf(t.gameObject);
        Console.WriteLine(new string(' ', depth * 2) + t.name + (text != null ? "  \"" + text + "\"" : ""));
        for (int c = 0; c < t.childCount; c++) Tree(t.GetChild(c), depth + 1);
    }
}
