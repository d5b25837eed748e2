// The start: does the host's part and no more. It builds and loads the scene, runs frames at a
// fixed step, reads one command a line from standard input and prints what the game does:
// "state <name>" when the game's state label changes, "sdk <Method> <args>" for each call the game
// makes on the SDK, "audio <clip>" for each clip that starts playing.
using System;
using System.Globalization;
using System.IO;
using com.miralia.BowlingGame;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Program
{
    public const float FRAME = 1f / 60f;

    /// <summary>Where the output lines go; standard output in the player.</summary>
    public static Action<string> Output = Console.WriteLine;

    /// <summary>Where exceptions thrown by the game's scripts are reported; standard error in the player.</summary>
    public static Action<string> Errors = Console.Error.WriteLine;

    private static Scene s_scene;
    private static string s_lastState = string.Empty;

    static Program()
    {
        MiraLiaActivity.Printed += line => Output(line);
        AudioSource.ClipStarted += clip => Output("audio " + clip.name);
        EngineHost.ExceptionLogged += e => Errors("exception " + e);
    }

    public static int Main(string[] args)
    {
        string data = args.Length >= 2 && args[0] == "--data" ? args[1] : Path.Combine(Path.GetTempPath(), "bowling-player");
        Start(data);

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            line = line.TrimStart();
            if (line.Length == 0 || line.StartsWith("#")) continue;
            try
            {
                Command(line);
            }
            catch (Exception e)
            {
                Errors("error " + e.GetBaseException().Message);
            }
        }
        return 0;
    }

    /// <summary>Starts the game with its saves and its cloud under the given folder.</summary>
    public static Scene Start(string dataFolder)
    {
        EngineHost.Reset();
        EngineHost.persistentDataPath = Path.Combine(dataFolder, "device");
        MiraLiaActivity.Reset(Path.Combine(dataFolder, "cloud"));
        s_lastState = string.Empty;
        s_scene = Scene.Load();
        return s_scene;
    }

    /// <summary>Carries out one command line and prints the state if it changed.</summary>
    public static void Command(string line)
    {
        Execute(line);
        PrintState();
    }

    private static void Execute(string line)
    {
        string[] words = line.TrimEnd('\r').Split(new[] { ' ' }, 2);
        string rest = words.Length > 1 ? words[1].Trim() : string.Empty;
        string[] parts = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        switch (words[0])
        {
            case "sdk":
                // The message is kept as typed after one space: a board may start with empty slots.
                string[] sdk = words[1].TrimStart().Split(new[] { ' ' }, 2);
                MiraLiaActivity.instance.UserAction(sdk[0], sdk.Length > 1 ? sdk[1] : string.Empty);
                break;
            case "click":
                Click(parts[0], parts[1], parts.Length > 2 ? parts[2] : null);
                break;
            case "hold":
                Hold(parts[0]);
                break;
            case "slider":
                Active(parts[0]).GetComponent<Slider>().value = Number(parts[1]);
                break;
            case "roll":
                Vector3 ball = s_scene.ball.transform.position;
                float aim = parts.Length > 0 ? Number(parts[0]) : 0f;
                EasyTouch.Swipe(new Vector2(ball.x, ball.z), new Vector2(ball.x + aim, ball.z + 60f));
                break;
            case "tap":
                EasyTouch.Tap(new Vector2(Number(parts[0]), Number(parts[1])));
                break;
            case "wait":
                Wait(Number(parts[0]));
                break;
            default:
                throw new ArgumentException("unknown command " + words[0]);
        }
    }

    /// <summary>Runs frames for that much game time, printing state changes as they happen.</summary>
    public static void Wait(float seconds)
    {
        int frames = Math.Max(1, (int)Math.Round(seconds / FRAME));
        for (int i = 0; i < frames; i++)
        {
            EngineHost.Step(FRAME);
            PrintState();
        }
    }

    private static void PrintState()
    {
        if (s_scene == null || s_scene.stateText.text == s_lastState) return;
        s_lastState = s_scene.stateText.text;
        Output("state " + s_lastState);
    }

    private static float Number(string text) { return float.Parse(text, CultureInfo.InvariantCulture); }

    private static GameObject Active(string name)
    {
        GameObject go = GameObject.Find(name);
        if (go == null) throw new ArgumentException("no active object " + name);
        return go;
    }

    /// <summary>A button press: the named object's method, with its argument, as a UI button calls it.</summary>
    public static void Click(string objectName, string method, string argument)
    {
        GameObject go = Active(objectName);
        foreach (MonoBehaviour behaviour in go.GetComponents<MonoBehaviour>())
        {
            System.Reflection.MethodInfo m = behaviour.GetType().GetMethod(method);
            if (m == null) continue;
            object[] args = m.GetParameters().Length == 0 ? null
                : new[] { Convert.ChangeType(argument ?? string.Empty, m.GetParameters()[0].ParameterType, CultureInfo.InvariantCulture) };
            m.Invoke(behaviour, args);
            return;
        }
        throw new ArgumentException(objectName + " has no method " + method);
    }

    /// <summary>Presses and holds a hold-to-fill button until its fill is full, then lets go.</summary>
    public static void Hold(string objectName)
    {
        TouchableImageFillUI button = Active(objectName).GetComponent<TouchableImageFillUI>();
        Image fill = button.transform.GetChild(0).GetComponent<Image>();
        button.OnPointerDown(new PointerEventData(null));
        for (int i = 0; i < 300 && fill.fillAmount < 1f; i++) Wait(FRAME);
        button.OnPointerUp(new PointerEventData(null));
    }
}
