/*
 * Checks plugin startup and the settings file against the shared loaded game. Loading must write a
 * default config, log its version, add postfixes to the stamina bar and affliction methods, and
 * create one frame driver. The settings tests write config.json directly and reload it through
 * ConfigService.Initialize, so each must restore the file for later tests.
 */
using System.IO;
using System.Linq;
using BetterInfoUI;
using BetterInfoUI.Configuration;
using BetterInfoUI.Framework;
using HarmonyLib;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;
using Status = CharacterAfflictions.STATUSTYPE;

/// <summary>
/// Shares the "game" collection, so these tests run one at a time against one loaded game and one
/// config file.
/// </summary>
[Collection("game")]
public sealed class StartAndSettingsTests : GameTest
{
    private static readonly string ConfigFile = Path.Combine(LoadedGame.Settings, "config.json");

    [Fact]
    public void Loading_the_plugin_writes_its_files_patches_the_bar_and_starts_the_frame_driver()
    {
        Assert.Equivalent(PluginConfig.CreateDefault(), JsonConvert.DeserializeObject<PluginConfig>(File.ReadAllText(ConfigFile)));
        Assert.True(LogShows("Core initialized! Version: v0.0.1"));
        var patched = new[] { (typeof(StaminaBar), "Start"), (typeof(StaminaBar), "Update"), (typeof(StaminaBar), "ChangeBar"), (typeof(BarAffliction), "UpdateAffliction") };
        foreach (var (type, method) in patched)
            Assert.Contains(Harmony.GetPatchInfo(AccessTools.Method(type, method)).Postfixes, patch => patch.owner == Plugin.Id);
        Assert.Equal("BetterInfoUI_GameFrame", Assert.Single(Resources.FindObjectsOfTypeAll<GameFrame>()).name);
    }

    [Fact]
    public void Settings_are_held_to_their_ranges_and_a_broken_file_is_replaced_with_defaults()
    {
        File.WriteAllText(ConfigFile, """{ "StaminaFontSize": 40, "TextOutlineThickness": 0.5 }""");
        var read = new ConfigService().Initialize().Current;
        // 40 is clamped to 32 and 0.5 to 0.3, and the absent AfflictionFontSize falls back to 18.
        Assert.Equal((32, 0.3f, 18), (read.StaminaFontSize, read.TextOutlineThickness, read.AfflictionFontSize));

        File.WriteAllText(ConfigFile, "{ not json");
        Assert.Equivalent(PluginConfig.CreateDefault(), new ConfigService().Initialize().Current);
        Assert.Equivalent(PluginConfig.CreateDefault(), JsonConvert.DeserializeObject<PluginConfig>(File.ReadAllText(ConfigFile)));
        // The unparsable text is kept unchanged in a .bak copy beside the rewritten file.
        Assert.Equal("{ not json", File.ReadAllText(ConfigFile + ".bak"));
    }

    [Fact]
    public void Settings_from_the_file_show_on_the_labels()
    {
        var settings = GameContext.Get<ConfigService>();
        File.WriteAllText(ConfigFile, """{ "ShowPercentageSign": true, "StaminaFontSize": 24, "AfflictionFontSize": 12, "TextOutlineThickness": 0.2 }""");
        try
        {
            settings.Initialize();
            // An injury of 0.3 must show as 30% once a frame has run.
            Game.SetStatus(Status.Injury, 0.3f);
            Engine.RunFrame();

            var stamina = Label("StaminaText");
            Assert.Equal(("75%", 24f, 0.2f), (stamina.text, stamina.fontSize, stamina.outlineWidth));
            var injury = Label("InjuryText");
            Assert.Equal(("30%", 12f, 0.2f), (injury.text, injury.fontSize, injury.outlineWidth));
        }
        finally
        {
            // Deleting the file and initializing again keeps these settings from leaking into
            // other tests in the collection.
            File.Delete(ConfigFile);
            settings.Initialize();
        }
    }
}
