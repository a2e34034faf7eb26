// The start: builds the scene, runs Unity's frame loop on the stand-in, and turns typed commands into touches and keys.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Commands
{
    static readonly Vector2 FingerStart = new Vector2(540, 960);
    public readonly Scene scene;
    readonly TextWriter output;
    Vector2 finger;
    bool fingerDown;

    public Commands(Scene scene, TextWriter output)
    {
        this.scene = scene;
        this.output = output;
    }

    /// Builds the scene, prints each state as it starts, wakes it and runs until the title is up.
    public static Commands Start(TextWriter output)
    {
        var scene = Scene.Build();
        foreach (var state in States()) state.OnStart.Subscribe(_ => output.WriteLine("state: " + state.Name));
        EngineHost.Load();
        EngineHost.Run(0.1f);
        return new Commands(scene, output);
    }

    static StateManager.State[] States() =>
        typeof(StateManager).GetFields(BindingFlags.Public | BindingFlags.Static).Select(f => f.GetValue(null)).OfType<StateManager.State>().ToArray();

    public void Execute(string line)
    {
        line = line.Trim();
        if (line.Length == 0 || line.StartsWith("#")) return;
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var rest = line.Substring(words[0].Length).Trim();
        switch (words[0])
        {
            case "name":
                if (!scene.NameField.gameObject.activeInHierarchy) { output.WriteLine("the name field is not on screen"); return; }
                scene.NameField.text = rest;
                scene.NameField.onEndEdit.Invoke(rest);
                EngineHost.Step();
                return;
            case "tap":
                var button = EngineHost.Objects.Where(o => o.name == rest && o.activeInHierarchy).Select(o => o.GetComponent<Button>()).FirstOrDefault(b => b);
                if (!button) { output.WriteLine($"{rest} is not on screen"); return; }
                button.OnPointerDown(new PointerEventData());
                EngineHost.Step();
                button.OnPointerUp(new PointerEventData());
                button.onClick.Invoke();
                EngineHost.Step();
                return;
            case "drag" when words.Length == 4:
                var move = new Vector2(Number(words[1]), Number(words[2]));
                if (!fingerDown)
                {
                    finger = FingerStart;
                    fingerDown = true;
                    EngineHost.PointerDown(finger);
                    EngineHost.Step();
                }
                var end = EngineHost.Time + Number(words[3]) - 1e-4f;
                while (EngineHost.Time < end && !EngineHost.QuitRequested)
                {
                    finger = new Vector2(finger.x + move.x, finger.y + move.y);
                    EngineHost.PointerMove(finger);
                    EngineHost.Step();
                }
                return;
            case "release":
                fingerDown = false;
                EngineHost.PointerUp();
                EngineHost.Step();
                return;
            case "wait" when words.Length == 2:
                EngineHost.Run(Number(words[1]));
                return;
            case "key" when rest == "escape":
                EngineHost.KeyDown(KeyCode.Escape);
                EngineHost.Step();
                return;
            case "screen":
                Screen();
                return;
        }
        output.WriteLine("unknown command: " + line);
    }

    static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

    /// What the screen shows: the state, the texts and fields, the buttons, and each character.
    void Screen()
    {
        var state = States().First(s => StateManager.Instance.NowStateIs(s));
        output.WriteLine("screen: " + state.Name);
        var shown = EngineHost.Objects.Where(o => o.activeInHierarchy).ToArray();
        foreach (var text in shown.Select(o => o.GetComponent<Text>()).Where(t => t && t.text != ""))
            output.WriteLine($"  text {text.name}: {text.text.Replace("\n", " ")}");
        foreach (var field in shown.Select(o => o.GetComponent<InputField>()).Where(f => f))
            output.WriteLine($"  field {field.name}: {field.text}");
        output.WriteLine("  buttons: " + string.Join(", ", shown.Where(o => o.GetComponent<Button>()).Select(o => o.name)));
        foreach (var c in shown.Select(o => o.GetComponent<BallHolderController>()).Where(c => c))
            output.WriteLine($"  character {c.PlayerName}: at {c.transform.position} scale {c.transform.localScale.x:F2} ball {(c.heldBall ? c.heldBall.Size.ToString("F2") : "none")} kills {c.KillCount} {(c.isDead ? "dead" : "alive")}");
    }

    public static int Main(string[] args)
    {
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
        var input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
        var commands = Start(Console.Out);
        for (string line; !EngineHost.QuitRequested && (line = input.ReadLine()) != null;)
            commands.Execute(line);
        return 0;
    }
}
