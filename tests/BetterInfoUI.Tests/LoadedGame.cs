using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>
/// The plug-in starts once per process (Core keeps static state), so every test that goes through it
/// shares this one start in a scratch game folder.
/// </summary>
public sealed class LoadedGame
{
    public static readonly string Folder = Path.Combine(Path.GetTempPath(), "betterinfoui-" + Guid.NewGuid().ToString("N"));
    public static string Settings => Path.Combine(Folder, "BepInEx", "config", "betterinfoui");
    public static string Logs => Path.Combine(Settings, "Logs");

    public LoadedGame()
    {
        // What an earlier start left behind; this start archives it.
        Directory.CreateDirectory(Logs);
        File.WriteAllText(Path.Combine(Logs, "BetterInfoUI.log"), "a line of an earlier start");
        Game.Load(Folder);
    }
}

[CollectionDefinition("game")]
public sealed class GameCollection : ICollectionFixture<LoadedGame>;

public abstract class GameTest
{
    /// <summary>Each test begins from a rested character with no status and the bar's image shown.</summary>
    protected GameTest()
    {
        var data = Game.Character.data;
        (data.currentStamina, data.extraStamina, data.fullyPassedOut) = (0.75f, 0f, false);
        Game.Character.refs.stats.heightInMeters = 0f;
        Game.Bar.staminaBar.gameObject.SetActive(true);
        foreach (var status in Game.BarStatuses) Game.SetStatus(status, 0f);
    }

    protected static TextMeshProUGUI Label(string name) =>
        Resources.FindObjectsOfTypeAll<TextMeshProUGUI>().Single(label => label.name == name);

    protected static void AssertColour(Color expected, Color actual)
    {
        Assert.Equal(expected.r, actual.r, 0.01f);
        Assert.Equal(expected.g, actual.g, 0.01f);
        Assert.Equal(expected.b, actual.b, 0.01f);
    }

    /// <summary>Runs frames until done holds, for at most 7 s (the log task flushes every 5 s).</summary>
    protected static bool RunUntil(Func<bool> done)
    {
        var clock = Stopwatch.StartNew();
        while (!done())
        {
            if (clock.Elapsed.TotalSeconds > 7) return false;
            Engine.RunFrame();
            Thread.Sleep(20);
        }
        return true;
    }

    protected static bool LogShows(string text, string file = "BetterInfoUI.log") => RunUntil(() =>
        File.Exists(Path.Combine(LoadedGame.Logs, file)) && File.ReadAllText(Path.Combine(LoadedGame.Logs, file)).Contains(text));
}
