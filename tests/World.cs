// The one scene of the test process (StateManager's states are static), built by the start as it builds it,
// with helpers that drive it through the start's commands and frame loop.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using UniRx;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Setup
{
    public static readonly string DataPath = Path.Combine(Path.GetTempPath(), "snowball-tests", Guid.NewGuid().ToString());

    [ModuleInitializer]
    public static void Init() => Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", DataPath);

    /// Runs the start as a child process on a command file, with its own save folder; returns what it printed.
    public static (string output, int exitCode) Play(string dataPath, params string[] commands)
    {
        var file = Path.GetTempFileName();
        File.WriteAllLines(file, commands);
        var info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
        info.ArgumentList.Add(typeof(Commands).Assembly.Location);
        info.ArgumentList.Add(file);
        info.Environment["PERSISTENT_DATA_PATH"] = dataPath;
        using var process = Process.Start(info);
        process.StandardError.ReadToEndAsync();
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return (output, process.ExitCode);
    }
}

public sealed class World
{
    static World instance;
    public static World Get() => instance ??= new World();

    public readonly StringWriter Log = new StringWriter();
    public readonly Commands Commands;
    public readonly Scene Scene;
    public float TitleTime;
    /// When each state of a round last started, in game time.
    public readonly System.Collections.Generic.Dictionary<StateManager.State, float> Started = new System.Collections.Generic.Dictionary<StateManager.State, float>();

    World()
    {
        Console.SetOut(Log);
        Console.SetError(Log);
        KeyValueStore.Get("DefaultKVS").Set("PlayerName", "Yuki");
        var setting = KeyValueStore.Get("SnowBallSetting");
        setting.SetMultiKeysScope(() => { setting.Set("Exp", false); setting.Set("Rank", 2); });
        StateManager.Title.OnStart.Subscribe(_ => { if (TitleTime == 0) TitleTime = EngineHost.Time; });
        foreach (var state in new[] { StateManager.CountDown, StateManager.Game, StateManager.LosePlayer, StateManager.Success, StateManager.Result })
            state.OnStart.Subscribe(_ => Started[state] = EngineHost.Time);
        Commands = Commands.Start(Log);
        Scene = Commands.scene;
    }

    public BallHolderController Player => Scene.Player;
    public GameRuleController Rule => GameRuleController.Instance;
    public static bool In(StateManager.State state) => StateManager.Instance.NowStateIs(state);

    /// Runs the commands and returns what the game printed meanwhile.
    public string Do(params string[] commands)
    {
        var start = Log.GetStringBuilder().Length;
        foreach (var c in commands) Commands.Execute(c);
        return Log.ToString().Substring(start);
    }

    /// Runs frames until the condition holds; false when the time ran out first.
    public static bool Until(Func<bool> condition, float seconds = 30)
    {
        var end = EngineHost.Time + seconds;
        while (!condition())
        {
            if (EngineHost.Time > end) return false;
            EngineHost.Step();
        }
        return true;
    }

    /// From the title into play; with stay the bots stand still (the game's own Stay AI), so nothing is left to luck.
    public void ToGame(bool stay = false)
    {
        if (In(StateManager.Title)) Do("tap StartButton");
        Assert.True(Until(() => In(StateManager.Game)));
        if (stay) Rule.ChangeAllEnemiesAI(AIInputWrapper.AiType.Stay);
    }

    /// Drops a character into the DeadArea under the arena.
    public static void Drop(BallHolderController c)
    {
        c.transform.position = new Vector3(c.transform.position.x, -15, c.transform.position.z);
        c.GetComponent<Rigidbody>().velocity = Vector3.zero;
    }

    /// Plays the round out from wherever it is, back to the title.
    public void ToTitle()
    {
        if (In(StateManager.SkinUI)) StateManager.Instance.ShiftTo(StateManager.Title);
        if (In(StateManager.Title)) return;
        Until(() => !In(StateManager.Matching) && !In(StateManager.CountDown));
        if (In(StateManager.Game)) Drop(Player);
        Assert.True(Until(() => In(StateManager.Result)), Do("screen") + $" lives {Player.LifeCount} kinematic {Player.GetComponent<Rigidbody>().isKinematic} enemies {Rule.ActiveEnemies.Count} errors {EngineHost.ErrorCount}\n" + string.Join("\n", Log.ToString().Split('\n').Where(l => l.Contains("Exception") || l.Contains("  at ")).TakeLast(30)));
        Assert.True(Until(() => GameObject("ContinueButton").activeInHierarchy));
        Do("tap ContinueButton");
        Assert.True(In(StateManager.Title));
    }

    public static GameObject GameObject(string name) => EngineHost.Objects.First(o => o.name == name);
    public static T[] Live<T>() where T : Component =>
        EngineHost.Objects.Where(o => o.activeInHierarchy).Select(o => o.GetComponent<T>()).Where(c => c).ToArray();
}
