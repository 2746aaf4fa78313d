/*
 * Builds one isolated run of the game for each test. It resets the game assembly's static fields,
 * copies Assets into a new temp folder with the backend address changed to a free port, and points
 * the game at that folder and at a private prefs file through environment variables. It then
 * starts the backend and, unless told otherwise, builds the scene. Log lines are captured for
 * Logs, Count and Logged, and Dispose undoes the hook, the server and the folder. The assembly
 * attribute turns off parallel tests, because statics, environment variables and Host are shared
 * by the whole process.
 */
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using Backend;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One run of the game, as the start makes it: fresh statics, a copy of Assets/ whose server
/// addresses point at a stand-in backend of its own on a free loopback port, its own PlayerPrefs
/// file, and (unless told otherwise) the scene of example/.
/// </summary>
public sealed class World : IDisposable
{
    public readonly string DataPath;
    public readonly BackendServer Server;
    public readonly int Port;
    /// <summary>
    /// The temp folder that owns the asset copy and the prefs file; Dispose deletes it recursively.
    /// </summary>
    readonly string root;
    readonly List<string> logs = new List<string>();

    public World(bool scene = true, Action<World> before = null)
    {
        // Statics are reset first, so nothing from a previous test's managers survives into this
        // test's scene.
        ResetStatics();
        Host.Reset();
        root = Directory.CreateTempSubdirectory("game-test").FullName;
        DataPath = Path.Combine(root, "Assets");
        // The port is chosen before copying because CopyAssets writes it into the JSON files.
        Port = FreePort();
        CopyAssets(Path.Combine(Application.dataPath), DataPath);
        Environment.SetEnvironmentVariable("GAME_DATA_PATH", DataPath);
        Environment.SetEnvironmentVariable("GAME_PREFS_FILE", Path.Combine(root, "prefs.json"));
        // These variables are cleared before before runs, so a test's before can set them and no
        // earlier test's values leak in.
        Environment.SetEnvironmentVariable("SMS_LOGIN_USER", null);
        Environment.SetEnvironmentVariable("MSDK_LOGIN_USER", null);
        Environment.SetEnvironmentVariable("GAME_VERSION", null);
        Application.logMessageReceived += OnLog;
        Server = new BackendServer("127.0.0.1", Port);
        Server.Start();
        // before runs after the assets are copied and the server has started, so it can edit
        // resources and prefs, and it runs before the scene is built.
        before?.Invoke(this);
        if (scene)
        {
            Scene.Build();
            Host.Frame();
        }
    }

    public void Dispose()
    {
        Application.logMessageReceived -= OnLog;
        Server.Stop();
        Environment.SetEnvironmentVariable("GAME_DATA_PATH", null);
        Environment.SetEnvironmentVariable("GAME_PREFS_FILE", null);
        Directory.Delete(root, true);
    }

    void OnLog(string text, string stack, LogType type)
    {
        lock (logs) logs.Add(text);
        // An error log that contains "Exception" becomes a test failure thrown from inside the
        // logging call.
        if (type == LogType.Error && text.Contains("Exception")) throw new Xunit.Sdk.XunitException("script error: " + text);
    }

    /// <summary>
    /// Returns a copy taken under the lock, so callers can enumerate it while other threads keep
    /// logging.
    /// </summary>
    public List<string> Logs { get { lock (logs) return logs.ToList(); } }
    public int Count(string text) { return Logs.Count(l => l.Contains(text)); }
    public bool Logged(string text) { return Count(text) > 0; }
    public void ClearLogs() { lock (logs) logs.Clear(); }

    public void Seconds(float seconds) { Host.RunSeconds(seconds); }
    public object Call(string obj, string method) { return Scene.Call(obj, method); }

    /// <summary>Presses the button, which must be on screen, and shows the next frame.</summary>
    public void Press(string label)
    {
        // Checks that a button line containing the label is on screen. This is a substring match,
        // so a label inside a longer label also passes.
        Xunit.Assert.Contains(Host.OnScreen, s => s.StartsWith("button") && s.Contains(label));
        Host.Press(label);
        Host.Frame();
    }

    public string Resource(string name) { return Path.Combine(DataPath, "Resources", name + ".json"); }
    public void WriteResource(string name, string json) { File.WriteAllText(Resource(name), json); }

    public string Url(string path) { return "http://127.0.0.1:" + Port + path; }

    static int FreePort()
    {
        // Binding to port 0 lets the operating system choose a free port, which is read back and
        // released for the server to use.
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    void CopyAssets(string from, string to)
    {
        foreach (var file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
        {
            var target = Path.Combine(to, Path.GetRelativePath(from, file));
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(file, target);
            if (target.EndsWith(".json"))
            {
                // Only JSON files are rewritten, and every occurrence of the fixed address with
                // port 18080 gets this World's port instead.
                File.WriteAllText(target, File.ReadAllText(target).Replace("http://127.0.0.1:18080", "http://127.0.0.1:" + Port));
            }
        }
    }

    /// <summary>
    /// Static state of the game's and the stand-ins' types back to a new process's: every
    /// writable static field to its default (the engine's own state is reset by Host.Reset).
    /// </summary>
    static void ResetStatics()
    {
        var types = new HashSet<Type>();
        foreach (var t in typeof(LoginMgr).Assembly.GetTypes())
        {
            // Skips open generic types, UnityEngine types and compiler-generated types.
            if (t.IsGenericTypeDefinition || t.Namespace == "UnityEngine" || t.IsDefined(typeof(CompilerGeneratedAttribute))) continue;
            // Adds the type and each base type from the same assembly, because the field lookup
            // below uses DeclaredOnly and would otherwise miss inherited statics.
            for (var b = t; b != null && b.Assembly == t.Assembly; b = b.BaseType) types.Add(b);
            foreach (var singleton in new[] { typeof(PELTARO.SingletonClass<>), typeof(PELTARO.SingletonMonoBehaviourClass<>) })
            {
                // Closes both singleton generics over each type. MakeGenericType throws
                // ArgumentException when the type breaks a constraint, and such types are skipped.
                try { types.Add(singleton.MakeGenericType(t)); } catch (ArgumentException) { }
            }
        }
        foreach (var t in types)
        {
            foreach (var f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                // Constant and readonly fields are left alone. Every other static field becomes
                // its default value: a zeroed struct made by Activator, or null.
                if (f.IsLiteral || f.IsInitOnly) continue;
                f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
            }
        }
        // Sessions is cleared by hand rather than reset by the loop above.
        UMeng.UMengAnalytics.Sessions.Clear();
    }
}
