using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Drives the player's scene with the player's own commands and collects its output lines
/// ("state ...", "sdk ...", "audio ...") and any exception a script throws.
/// </summary>
public sealed class Session : IDisposable
{
    public const string CHILD = "{\"ChildInfo\":{\"childId\":\"c1\",\"childLevel\":\"1\",\"profileImageURLString\":\"\"}}";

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
