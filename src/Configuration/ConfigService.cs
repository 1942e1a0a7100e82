/*
 * Loads the plugin's JSON settings from BepInEx/config/<lowercased plugin id> under the working
 * directory, creating the folder and a default file when either is missing. Current holds defaults
 * until Initialize runs, and Initialize returns the same instance so it can be chained. Values
 * loaded or saved pass through Normalize, which clamps font sizes and outline thickness into
 * range.
 */
using System;
using System.IO;
using BetterInfoUI.Common;
using Newtonsoft.Json;

namespace BetterInfoUI.Configuration;

public sealed class ConfigService
{
    public PluginConfig Current { get; private set; } = PluginConfig.CreateDefault();

    /// <summary>
    /// Resolved once when the type loads, so later working-directory changes do not move these
    /// paths.
    /// </summary>
    private static readonly string PluginPath = Directory.GetCurrentDirectory();
    private static readonly string BepInExConfigsPath = Path.Combine(PluginPath, "BepInEx", "config");
    private static readonly string ConfigsPath = Path.Combine(BepInExConfigsPath, Plugin.Id.ToLowerInvariant());
    private static readonly string ConfigFilePath = Path.Combine(ConfigsPath, Constants.Config.FileName);

    public ConfigService Initialize()
    {
        if (!Directory.Exists(ConfigsPath))
            Directory.CreateDirectory(ConfigsPath);

        if (!File.Exists(ConfigFilePath))
        {
            Current = PluginConfig.CreateDefault();
            Save();
            return this;
        }

        try
        {
            var json = File.ReadAllText(ConfigFilePath);
            var loaded = JsonConvert.DeserializeObject<PluginConfig>(json);
            // A file holding JSON null deserializes to null and falls back to defaults; properties
            // absent from the file keep their PluginConfig initializer values.
            Current = loaded ?? PluginConfig.CreateDefault();
            // Clamping here changes only memory; the file on disk is not rewritten.
            Normalize(Current);
        }
        catch (Exception ex)
        {
            // Any read or parse failure replaces the user's file with defaults; the file is kept
            // beside it as config.json.bak.
            File.Move(ConfigFilePath, ConfigFilePath + ".bak", true);
            Core.Logger.LogError($"Could not read {ConfigFilePath}, kept as {Constants.Config.FileName}.bak and replaced with defaults: {ex.Message}");
            Current = PluginConfig.CreateDefault();
            Save();
        }

        return this;
    }

    private void Save()
    {
        // Normalizing first means the written file always holds clamped values.
        Normalize(Current);
        var json = JsonConvert.SerializeObject(Current, Formatting.Indented);
        File.WriteAllText(ConfigFilePath, json);
    }

    private static void Normalize(PluginConfig config)
    {
        config.StaminaFontSize = Clamp(config.StaminaFontSize, Constants.Config.MinFontSize, Constants.Config.MaxFontSize);
        config.AfflictionFontSize = Clamp(config.AfflictionFontSize, Constants.Config.MinFontSize, Constants.Config.MaxFontSize);
        config.TextOutlineThickness = Math.Clamp(config.TextOutlineThickness, Constants.Config.MinOutlineThickness, Constants.Config.MaxOutlineThickness);
        // Only a version of zero or below is replaced; any positive version is kept unchanged.
        if (config.ConfigVersion <= 0)
            config.ConfigVersion = Constants.Config.Version;
    }

    /// <summary>
    /// With bounds 10 and 30, 5 returns 10 and 40 returns 30.
    /// </summary>
    private static int Clamp(int value, int min, int max)
    {
        if (value < min) return min;
        if (value > max) return max;
        return value;
    }
}
