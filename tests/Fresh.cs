using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.Loader;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each run of the game is fresh, as a new process is on a phone: the test body runs in its own
/// load context, with its own copy of the game, the stand-ins and the host, and so their static
/// state.
/// </summary>
public static class Fresh
{
    static readonly string[] own = { "Stubs", "Assembly-CSharp", "Host", "Tests" };

    // Not collectible: XmlSerializer (SaveLoad's stamp and text lists) cannot generate its code
    // for types of a collectible context.
    sealed class Context : AssemblyLoadContext
    {
        public Context() : base(isCollectible: false) { }

        protected override Assembly Load(AssemblyName name) =>
            own.Contains(name.Name) ? LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name.Name + ".dll")) : null;
    }

    public static void Run(Action body) => Invoke(body.Method);

    public static void Run(Action<string> body, string argument) => Invoke(body.Method, argument);

    static void Invoke(MethodInfo method, params object[] args)
    {
        var context = new Context();
        try
        {
            Assembly tests = context.LoadFromAssemblyName(new AssemblyName("Tests"));
            MethodInfo body = tests.GetType(method.DeclaringType.FullName)
                .GetMethod(method.Name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            // BinaryFormatter (SaveLoad.LoadStamps) resolves the game's types in this run's context.
            using (context.EnterContextualReflection()) body.Invoke(null, args);
        }
        catch (TargetInvocationException e)
        {
            ExceptionDispatchInfo.Capture(e.InnerException).Throw();
        }
        finally
        {
            Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
        }
    }
}

/// <summary>One start of the host, inside a fresh context: its printed output and its commands.</summary>
public sealed class Game
{
    public readonly Host Host = new Host();
    public readonly string Data;
    readonly StringWriter output = new StringWriter();

    /// <summary>
    /// Frames for a way back to the index to end: the save, and the interstitial that the ad
    /// network shows online for 60 frames.
    /// </summary>
    public const string AdClosed = "frames 64";

    public static string NewFolder()
    {
        string dir = Path.Combine(Path.GetTempPath(), "coloring-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    Game(string data, string[] args)
    {
        Data = data;
        Console.SetOut(output);
        Host.Configure(new[] { "--data", data, "--resources", Path.Combine(AppContext.BaseDirectory, "Resources") }.Concat(args).ToArray());
        Host.Start();
    }

    /// <summary>Starts the game with a data folder of its own, or the given one.</summary>
    public static Game Start(string data = null, params string[] args) => new Game(data ?? NewFolder(), args);

    public string Output => output.ToString();

    public Game Do(params string[] commands)
    {
        foreach (string command in commands) Host.Run(command);
        return this;
    }

    /// <summary>Waits for the analytics: Firebase's dependency check answers on another thread, and events before it are dropped.</summary>
    public Game AnalyticsReady()
    {
        FieldInfo ready = typeof(Tracking).GetField("isFirebaseInitialized", BindingFlags.NonPublic | BindingFlags.Instance);
        Assert.True(System.Threading.SpinWait.SpinUntil(() => (bool)ready.GetValue(Tracking.Instance), 5000));
        return this;
    }

    /// <summary>An image file decoded into a texture, its pixels bottom row first.</summary>
    public static Texture2D Image(string file)
    {
        var texture = new Texture2D(1, 1);
        Assert.True(texture.LoadImage(File.ReadAllBytes(file)));
        return texture;
    }

    /// <summary>The main camera's render, as the host's shot writes it.</summary>
    public Texture2D Shot()
    {
        string file = Path.Combine(NewFolder(), "shot.png");
        Do("shot " + file);
        return Image(file);
    }

    /// <summary>Fails when the run printed an exception.</summary>
    public void AssertNoException() => Assert.DoesNotContain("Exception", Output);
}
