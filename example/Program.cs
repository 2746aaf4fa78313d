// The start: plays Unity's part (the scene, the player loop) and the missing game caller's (it
// prints AdManager's events and what OfferWallMgr.FETCH_CAN_CALLBACK delivers), then runs the
// commands read from standard input (see README.md).
using System;
using System.Linq;
using System.Reflection;
using PELTARO;
using UnityEngine;

/// <summary>
/// Scene holds the steps that Main drives: Build once at start, then Execute once per input line.
/// </summary>
public static class Scene
{
    /// <summary>
    /// Builds the scene: "ThirdPartSdk" (ThirdPartSdkMgr, OfferWallMgr), "Login", "IAPTest",
    /// "TestScript", and hooks the game's listeners to the ad events.
    /// </summary>
    public static void Build()
    {
        // Both SDK managers sit on the one object "ThirdPartSdk", so a call to that object
        // searches both of their components for the method.
        var sdk = new GameObject("ThirdPartSdk");
        sdk.AddComponent<ThirdPartSdkMgr>();
        sdk.AddComponent<OfferWallMgr>();
        new GameObject("Login").AddComponent<Login>();
        new GameObject("IAPTest").AddComponent<IAPTest>();
        new GameObject("TestScript").AddComponent<TestScript>();

        var ads = AdManager.instance;
        ads.OnVideoLoadComplete += r => Console.WriteLine("[AdManager] OnVideoLoadComplete " + r);
        ads.OnVideoFinished += r => Console.WriteLine("[AdManager] OnVideoFinished " + r);
        ads.OnInterstitialLoadComplete += r => Console.WriteLine("[AdManager] OnInterstitialLoadComplete " + r);
        ads.OnInterstitialFinished += r => Console.WriteLine("[AdManager] OnInterstitialFinished " + r);
        ads.OnWallFinished += r => Console.WriteLine("[AdManager] OnWallFinished " + r);
        ads.OnWallRewardDelivered += ok => Console.WriteLine("[AdManager] OnWallRewardDelivered " + ok);
    }

    /// <summary>The game's offer-wall listener: from now on rewards are spent and reported.</summary>
    public static void FetchOfferWallRewards()
    {
        // Assigning the delegate replaces any earlier listener, so running fetch again leaves one
        // printer, not two.
        OfferWallMgr.Instance.FETCH_CAN_CALLBACK = amount => Console.WriteLine("[OfferWall] delivered " + amount);
    }

    /// <summary>
    /// Calls a method of a component of the named object, by its name or its context-menu label,
    /// with the arguments given (numbers, true/false, JSON, or text).
    /// </summary>
    public static object Call(string objectName, string methodAndArgs)
    {
        var go = GameObject.Find(objectName);
        // An unknown object name fails here, before any method search.
        if (go == null) throw new ArgumentException("no object " + objectName);
        var words = methodAndArgs.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Tries the longest method name first, so labels with spaces can match. For example, "Show
        // Ads 3" tries "Show Ads 3" with no args, then "Show Ads" with ["3"], then "Show" with
        // ["Ads","3"]. An empty method text skips the loop and ends at the final throw.
        for (int k = words.Length; k > 0; k--)
        {
            string name = string.Join(" ", words.Take(k));
            var args = words.Skip(k).ToArray();
            // The first component and the first method that match by name or label and by argument
            // count win. Overloads are told apart only by how many parameters they take.
            foreach (var component in go.GetComponents<Component>())
            {
                var method = component.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .FirstOrDefault(m => (m.Name == name || (m.GetCustomAttribute<ContextMenuAttribute>()?.menuItem == name))
                        && m.GetParameters().Length == args.Length);
                if (method != null)
                {
                    // String parameters take the word as it is; any other type is parsed as JSON
                    // ("5", "true", "{...}"). Because of the earlier split, no argument can
                    // contain a space.
                    var values = method.GetParameters().Select((p, i) =>
                        p.ParameterType == typeof(string) ? args[i] : Newtonsoft.Json.JsonConvert.DeserializeObject(args[i], p.ParameterType)).ToArray();
                    // Unwraps the reflection wrapper so the caller's error line shows the invoked
                    // method's own exception message.
                    try { return method.Invoke(component, values); }
                    catch (TargetInvocationException e) { throw e.InnerException; }
                }
            }
        }
        throw new ArgumentException("no method " + methodAndArgs + " on " + objectName);
    }

    /// <summary>Runs one command; false on quit.</summary>
    public static bool Execute(string line)
    {
        var parts = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        // Blank lines and lines starting with # are skipped and keep the loop running.
        if (parts.Length == 0 || parts[0].StartsWith("#")) return true;
        string rest = parts.Length > 1 ? parts[1] : string.Empty;
        switch (parts[0])
        {
            case "frames": Host.RunFrames(int.Parse(rest)); break;
            // Uses the invariant culture so "0.5" reads the same under any system locale.
            case "seconds": Host.RunSeconds(float.Parse(rest, System.Globalization.CultureInfo.InvariantCulture)); break;
            case "call":
                // Splits the rest once: the object name, then everything else as method and
                // arguments.
                var target = rest.Split(' ', 2);
                var result = Call(target[0], target.Length > 1 ? target[1] : string.Empty);
                if (result != null) Console.WriteLine("=> " + result);
                break;
            case "press": Host.Press(rest); break;
            case "pause": Host.Pause(true); break;
            case "resume": Host.Pause(false); break;
            case "network":
                // Any word other than "none" or "carrier", including "wifi" or a typo, selects the
                // local-area network.
                Application.internetReachability = rest == "none" ? NetworkReachability.NotReachable
                    : rest == "carrier" ? NetworkReachability.ReachableViaCarrierDataNetwork
                    : NetworkReachability.ReachableViaLocalAreaNetwork;
                break;
            case "fetch": FetchOfferWallRewards(); break;
            // Returning false is what makes Main leave its read loop.
            case "quit": Host.Quit(); return false;
            default: Console.WriteLine("commands: frames N, seconds S, call OBJECT METHOD [ARGS], press LABEL, pause, resume, network none|wifi|carrier, fetch, quit"); break;
        }
        return true;
    }
}

public static class Program
{
    public static void Main()
    {
        Scene.Build();
        // Runs one frame before the first command is read.
        Host.Frame();
        string line;
        // End of input also ends the loop, but without calling Host.Quit.
        while ((line = Console.ReadLine()) != null)
        {
            // Echoes each command so the output reads as a transcript.
            Console.WriteLine("> " + line);
            try
            {
                if (!Scene.Execute(line)) break;
            }
            catch (Exception e)
            {
                // A failing command, such as a bad number, unknown name or exception from an
                // invoked method, prints its message and the loop goes on to the next line.
                Console.WriteLine("error: " + e.Message);
            }
        }
    }
}
