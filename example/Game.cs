// The mod loader's and the game's part: sets the game folder, loads the plug-in as the loader does,
// builds the observed character and a stamina bar with its status bars, and prints what is on screen.
using System;
using System.IO;
using System.Linq;
using BetterInfoUI;
using BetterInfoUI.Trackers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Status = CharacterAfflictions.STATUSTYPE;

public static class Game
{
    public static readonly Status[] BarStatuses = [Status.Injury, Status.Hunger, Status.Cold];

    public static GameObject PluginObject;
    public static Character Character;
    public static StaminaBar Bar;

    public static string LogFile => Path.Combine("BepInEx", "config", "betterinfoui", "Logs", "BetterInfoUI.log");

    public static void Load(string gameFolder)
    {
        Directory.CreateDirectory(gameFolder);
        Directory.SetCurrentDirectory(gameFolder);
        new GameObject("InteractNameText").AddComponent<TextMeshProUGUI>().font = new TMP_FontAsset { name = "GameFont" };

        PluginObject = new GameObject("BepInEx_Manager");
        PluginObject.AddComponent<Plugin>();

        Character = Character.observedCharacter = new GameObject("Character").AddComponent<Character>();
        Bar = BuildBar();
    }

    /// <summary>A stamina bar with a green inner image and a status bar for each of BarStatuses.</summary>
    public static StaminaBar BuildBar()
    {
        var bar = new GameObject("StaminaBar").AddComponent<StaminaBar>();
        var image = new GameObject("Bar");
        image.transform.SetParent(bar.transform, false);
        image.AddComponent<Image>().color = new Color(0.2f, 0.6f, 0.2f);
        bar.staminaBar = (RectTransform)image.transform;
        bar.afflictions = BarStatuses.Select((status, i) =>
        {
            var affliction = new GameObject($"{status}Bar").AddComponent<BarAffliction>();
            affliction.afflictionType = status;
            affliction.width = 30f + 70f * i;
            affliction.transform.SetParent(bar.transform, false);
            affliction.transform.position = new Vector3(800f + 100f * i, 60f, 0f);
            affliction.gameObject.SetActive(false);
            return affliction;
        }).ToArray();
        return bar;
    }

    /// <summary>Sets a status as the game does: its bar shows while the value is above 0.</summary>
    public static void SetStatus(Status status, float value)
    {
        Character.refs.afflictions.currentStatuses[(int)status] = value;
        foreach (var affliction in Bar.afflictions.Where(a => a.afflictionType == status))
            affliction.gameObject.SetActive(value > 0f);
    }

    public static void Frames(int count)
    {
        for (int i = 0; i < count; i++) Engine.RunFrame();
    }

    public static void Print(string step)
    {
        Console.WriteLine($"--- {step}");
        foreach (var label in Resources.FindObjectsOfTypeAll<TextMeshProUGUI>().Where(t => t.name != "InteractNameText"))
        {
            var c = label.color;
            var place = label.GetComponent<AfflictionTextTracker>() ? $" at ({label.transform.position.x}, {label.transform.position.y})" : "";
            Console.WriteLine($"{label.name}: {(label.gameObject.activeInHierarchy ? "shown" : "hidden")} \"{label.text}\" colour ({c.r:0.00}, {c.g:0.00}, {c.b:0.00}){place}");
        }
    }
}
