using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LitJson;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Drives the player's scene with the player's own commands and collects its output lines
/// ("state ...", "sdk ...", "audio ...") and any exception a script throws.
/// </summary>
public sealed class Session : IDisposable
{
    public const string CHILD = "{\"ChildInfo\":{\"childId\":\"c1\",\"childLevel\":\"1\",\"profileImageURLString\":\"\"}}";

    /// <summary>On HAT: rolls for H and places it, rolls for A and places it, then rolls for T.</summary>
    public const string HAT_UP_TO_T = "roll\nwait 3\nsdk OnUpdateCharacters H\nwait 3\nroll\nwait 3\nsdk OnUpdateCharacters HA\nwait 3\nroll\nwait 3";

    public readonly List<string> Lines = new List<string>();
    public readonly List<string> Errors = new List<string>();
    public readonly string Folder;
    public Scene Scene;

    public Session(string folder = null)
    {
        Folder = folder ?? Path.Combine(Path.GetTempPath(), "bowling-tests", Guid.NewGuid().ToString("N"));
        UnityEngine.Random.InitState(7);
        Program.Output = Lines.Add;
        Program.Errors = Errors.Add;
        Scene = Program.Start(Folder);
    }

    /// <summary>Runs command lines as typed into the player.</summary>
    public Session Do(string commands)
    {
        foreach (string line in commands.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0))
        {
            Program.Command(line);
        }
        return this;
    }

    /// <summary>Signs in, connects the board, picks the child and presses Resume.</summary>
    public Session StartPlaying(string child = CHILD)
    {
        return Do("wait 3\nsdk OnDefaultLoginModeSuccesswithProfile {}\nsdk OnZPadConnected Board-1\nsdk OnDidSelectedChild " + child + "\nwait 4\nclick MainMenu OnClickResume\nwait 3");
    }

    public static string SaveFile(string saveId, string updated, int lesson, string word, bool tutorialDone, params string[] sheets)
    {
        string entries = string.Join(",", sheets.Select((s, i) =>
        {
            string[] f = s.Split(',');
            return "\"wordEntry" + i + "\":{\"word\":\"" + f[0] + "\",\"curriculum\":\"" + f[1] + "\",\"family\":\"" + f[2] + "\",\"score\":\"" + f[3] + "\",\"correct\":\"" + f[4] + "\",\"incorrect\":\"" + f[5] + "\"}";
        }));
        return "{\"childId\":\"c1\",\"saveId\":\"" + saveId + "\",\"lastWordlistVersion\":\"0\",\"lastUpdated\":\"" + updated + "\",\"lastLesson\":\"" + lesson
            + "\",\"lastWord\":\"" + word + "\",\"tutorialDone\":\"" + tutorialDone + "\",\"lessonsDone\":\"False\",\"words\":{" + entries + "}}";
    }

    /// <summary>Every word of the shipped list as a passed score sheet ("WORD,curriculum,family,True,1,0").</summary>
    public static IEnumerable<string> AllWords()
    {
        return File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "Resources", "WordsList", "WordList.csv")).Skip(1)
            .Select(l => l.Split(',')).Select(f => f[0] + "," + f[2] + "," + f[3] + ",True,1,0");
    }

    public void Put(string place, string name, string text)
    {
        Directory.CreateDirectory(Path.Combine(Folder, place));
        File.WriteAllText(Path.Combine(Folder, place, name), text);
    }

    public JsonData Saved(string place = "cloud")
    {
        return JsonMapper.ToObject(File.ReadAllText(Path.Combine(Folder, place, "UserDatac1.bin")));
    }

    /// <summary>A child whose cloud save is at the given lesson and word, past the tutorial, playing.</summary>
    public Session PlayingAt(int lesson, string word)
    {
        Put("cloud", "UserDatac1.bin", SaveFile("d1", "2025-01-01T00:00:00", lesson, word, true));
        return StartPlaying();
    }

    public T Find<T>(string name) where T : UnityEngine.Component
    {
        return UnityEngine.GameObject.Find(name).GetComponent<T>();
    }

    /// <summary>The audio mixer's value for one of AudioManager's volume names.</summary>
    public float Decibels(string volumeName)
    {
        UnityEngine.Audio.AudioMixer mixer = (UnityEngine.Audio.AudioMixer)typeof(AudioManager)
            .GetField("m_audioMixer", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
            .GetValue(UnityEngine.Object.FindObjectOfType<AudioManager>());
        float decibel;
        mixer.GetFloat(volumeName, out decibel);
        return decibel;
    }

    public int Mark { get { return Lines.Count; } }

    public List<string> Since(int mark) { return Lines.Skip(mark).ToList(); }

    public string State { get { return Scene.stateText.text; } }

    public string Word { get { return Scene.lessons.GetCurrentWord(); } }

    public void Dispose()
    {
        try { Directory.Delete(Folder, true); } catch (IOException) { }
        Assert.Empty(Errors);
    }
}
