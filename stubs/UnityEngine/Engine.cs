// Stand-in for the Unity engine (the host program, not rebuilt): only the members that the scripts
// call, and the player loop that Unity runs (Host). Debug prints to standard output, GUI buttons
// and labels are printed and pressed by label, PlayerPrefs is kept in a file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace UnityEngine
{
    public enum RuntimePlatform { Android, IPhonePlayer }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public class Object
    {
        public string name;

        /// <summary>
        /// Does nothing here; in Unity it keeps the object alive across scene loads, which this
        /// host never performs.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        /// <summary>
        /// A GameObject comes back as a new empty object under the same name, and anything else
        /// comes back as the same instance. Unity clones the object with its components and adds
        /// "(Clone)" to the name.
        /// </summary>
        public static Object Instantiate(Object original)
        {
            var go = original as GameObject;
            return go == null ? original : new GameObject(go.name);
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return Host.Components.OfType<T>().FirstOrDefault();
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public Transform transform { get; private set; }
        public GameObject gameObject { get { return this; } }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            Host.Objects.Add(this);
        }

        /// <summary>Adds the component and runs its Awake at once; Start waits for the next frame.</summary>
        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T { gameObject = this };
            components.Add(c);
            Host.Invoke(c, "Awake");
            return c;
        }

        public T[] GetComponents<T>() where T : class
        {
            return components.OfType<T>().ToArray();
        }

        public static GameObject Find(string name)
        {
            return Host.Objects.FirstOrDefault(o => o.name == name);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject == null ? null : gameObject.transform; } }
    }

    public class Transform
    {
        public GameObject gameObject { get; internal set; }
        public Transform parent { get; set; }
        public void SetParent(Transform p) { parent = p; }
    }

    public class Behaviour : Component { }

    public class Coroutine
    {
        internal IEnumerator routine;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        /// <summary>
        /// Only queues the routine, so its first step runs in the next Host.Frame, and each yield
        /// waits exactly one frame whatever it yields. Unity runs the routine at once up to its
        /// first yield.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine { routine = routine };
            Host.Coroutines.Add(c);
            return c;
        }
    }

    public class ScriptableObject : Object { }

    public class TextAsset : Object
    {
        public string text { get; internal set; }
    }

    public class WaitForEndOfFrame { }

    [AttributeUsage(AttributeTargets.Method)]
    public class ContextMenuAttribute : Attribute
    {
        public string menuItem;
        public ContextMenuAttribute(string itemName) { menuItem = itemName; }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height)
        {
            this.x = x; this.y = y; this.width = width; this.height = height;
        }
    }

    public class GUIStyle { }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1280×720 here; Unity reports the real screen size.
        /// </summary>
        public static int width { get { return 1280; } }
        public static int height { get { return 720; } }
    }

    public static class GUI
    {
        /// <summary>Shows the button this frame; true when the host pressed this label.</summary>
        public static bool Button(Rect position, string text)
        {
            return Host.ShowOnScreen("button", text);
        }

        public static void Label(Rect position, string text)
        {
            Host.ShowOnScreen("label", text);
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        /// <summary>
        /// Always 0.05 s here; in Unity it is the measured time of the last frame.
        /// </summary>
        public static float deltaTime { get { return Host.FrameSeconds; } }
        public static int frameCount { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object message) { Write(message, LogType.Log); }
        public static void LogWarning(object message) { Write(message, LogType.Warning); }
        public static void LogError(object message) { Write(message, LogType.Error); }

        static void Write(object message, LogType type)
        {
            string text = message == null ? "Null" : message.ToString();
            Console.WriteLine(type == LogType.Log ? text : type + ": " + text);
            Application.Report(text, type);
        }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;

        /// <summary>Set by the host; Wi-Fi until it says otherwise.</summary>
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        /// <summary>Setting GAME_VERSION, else 1.0.0.</summary>
        public static string version { get { return Environment.GetEnvironmentVariable("GAME_VERSION") ?? "1.0.0"; } }

        /// <summary>Setting GAME_DATA_PATH, else the repository's Assets folder.</summary>
        public static string dataPath
        {
            get
            {
                var set = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
                if (!string.IsNullOrEmpty(set)) return set;
                for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
                {
                    var assets = Path.Combine(dir.FullName, "Assets");
                    if (Directory.Exists(Path.Combine(assets, "Resources"))) return assets;
                }
                return Path.Combine(Directory.GetCurrentDirectory(), "Assets");
            }
        }

        internal static void Report(string text, LogType type)
        {
            var handler = logMessageReceived;
            // Passes an empty stack trace, where Unity supplies one.
            if (handler != null) handler(text, string.Empty, type);
        }
    }

    public static class Resources
    {
        /// <summary>Reads Assets/Resources/&lt;path&gt;.json or .txt as a TextAsset; anything else is null.</summary>
        public static Object Load(string path)
        {
            foreach (var ext in new[] { ".json", ".txt" })
            {
                var file = Path.Combine(Application.dataPath, "Resources", path + ext);
                if (File.Exists(file)) return new TextAsset { name = path, text = File.ReadAllText(file) };
            }
            return null;
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            var o = Load(path);
            return o != null && systemTypeInstance.IsInstanceOfType(o) ? o : null;
        }
    }

    /// <summary>Kept in the file that GAME_PREFS_FILE names, else PlayerPrefs.prefs.json beside Assets.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;

        static string FilePath
        {
            get
            {
                return Environment.GetEnvironmentVariable("GAME_PREFS_FILE")
                    ?? Path.Combine(Path.GetDirectoryName(Application.dataPath.TrimEnd('/', '\\')), "PlayerPrefs.prefs.json");
            }
        }

        static Dictionary<string, string> Values
        {
            get
            {
                if (values == null)
                {
                    values = File.Exists(FilePath)
                        ? Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath))
                        : new Dictionary<string, string>();
                }
                return values;
            }
        }

        public static string GetString(string key, string defaultValue = "")
        {
            string v;
            return Values.TryGetValue(key, out v) ? v : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            Values[key] = value;
            // Writes the file on every SetString and DeleteKey; Unity writes to disk only on Save
            // or at quit.
            Save();
        }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }

        public static void DeleteKey(string key)
        {
            Values.Remove(key);
            Save();
        }

        internal static void Forget()
        {
            values = null;
        }

        public static void Save()
        {
            File.WriteAllText(FilePath, Newtonsoft.Json.JsonConvert.SerializeObject(Values));
        }
    }

    public class WWWForm
    {
        readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value)
        {
            fields.Add(new KeyValuePair<string, string>(fieldName, value ?? string.Empty));
        }

        /// <summary>The url-encoded body.</summary>
        public byte[] data
        {
            get
            {
                return System.Text.Encoding.UTF8.GetBytes(string.Join("&", fields.Select(f =>
                    Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value))));
            }
        }
    }

    /// <summary>
    /// The player loop that Unity runs: each frame Start where due, Update, OnGUI, coroutines, then
    /// the callbacks that background work queued for the main thread in an earlier frame.
    /// </summary>
    public static class Host
    {
        public const float FrameSeconds = 0.05f;
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        static readonly List<Tuple<Task, int, Action>> later = new List<Tuple<Task, int, Action>>();
        static readonly List<string> screen = new List<string>();
        static List<string> shown = new List<string>();
        static string press;
        static bool pressed;

        internal static IEnumerable<Component> Components
        {
            get { return Objects.ToList().SelectMany(o => o.components.ToList()); }
        }

        /// <summary>Runs callback on the main thread in a frame after this one, once task has ended.</summary>
        public static void Later(Task task, Action callback)
        {
            lock (later) later.Add(Tuple.Create(task, Time.frameCount, callback));
        }

        public static void Frame()
        {
            // Work started in an earlier frame is given time to end, so its callback comes next.
            Tuple<Task, int, Action>[] waiting;
            lock (later) waiting = later.ToArray();
            foreach (var w in waiting)
            {
                try { w.Item1.Wait(TimeSpan.FromSeconds(30)); } catch (AggregateException) { }
            }

            Time.frameCount++;
            Time.time += FrameSeconds;
            foreach (var c in Components.OfType<MonoBehaviour>().Where(c => !c.started).ToList())
            {
                c.started = true;
                Run(() => Invoke(c, "Start"));
            }
            foreach (var c in Components) Run(() => Invoke(c, "Update"));

            screen.Clear();
            foreach (var c in Components) Run(() => Invoke(c, "OnGUI"));
            if (press != null && !pressed) Console.WriteLine("[screen] no button \"" + press + "\"");
            press = null;
            if (!screen.SequenceEqual(shown))
            {
                shown = screen.ToList();
                Console.WriteLine("[screen] " + (shown.Count == 0 ? "(empty)" : string.Join(" | ", shown)));
            }

            foreach (var co in Coroutines.ToList())
            {
                Coroutines.Remove(co);
                Run(() => { if (co.routine.MoveNext()) Coroutines.Add(co); });
            }

            List<Tuple<Task, int, Action>> due;
            lock (later)
            {
                due = later.Where(l => l.Item1.IsCompleted && l.Item2 < Time.frameCount).ToList();
                foreach (var d in due) later.Remove(d);
            }
            foreach (var d in due) Run(d.Item3);
        }

        /// <summary>As in Unity, an exception in a script is logged and the frame goes on.</summary>
        static void Run(Action action)
        {
            try { action(); }
            catch (Exception e) { Debug.LogError(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace); }
        }

        /// <summary>An empty scene at time zero, on Wi-Fi, PlayerPrefs read anew: a new run.</summary>
        public static void Reset()
        {
            Objects.Clear();
            Coroutines.Clear();
            lock (later) later.Clear();
            shown = new List<string>();
            press = null;
            Time.time = 0;
            Time.frameCount = 0;
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            PlayerPrefs.Forget();
        }

        public static void RunFrames(int count)
        {
            for (int i = 0; i < count; i++) Frame();
        }

        public static void RunSeconds(float seconds)
        {
            RunFrames((int)Math.Ceiling(seconds / FrameSeconds));
        }

        /// <summary>Presses the first on-screen button whose label contains text, in the next frame.</summary>
        public static void Press(string text)
        {
            press = text;
            pressed = false;
            Frame();
        }

        public static IList<string> OnScreen { get { return shown; } }

        internal static bool ShowOnScreen(string kind, string text)
        {
            screen.Add(kind + ": " + text);
            if (kind == "button" && press != null && !pressed && text.Contains(press))
            {
                pressed = true;
                return true;
            }
            return false;
        }

        public static void Pause(bool paused)
        {
            foreach (var c in Components) Run(() => Invoke(c, "OnApplicationPause", paused));
        }

        public static void Quit()
        {
            foreach (var c in Components) Run(() => Invoke(c, "OnApplicationQuit"));
        }

        /// <summary>Calls the most derived method of that name, public or not, if the component has one.</summary>
        public static object Invoke(object target, string method, params object[] args)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == method && x.GetParameters().Length == args.Length);
                if (m != null)
                {
                    try { return m.Invoke(target, args); }
                    catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
                }
            }
            return null;
        }
    }
}
