/*
 * Settings object serialized as JSON; its initializers supply the defaults used by CreateDefault
 * and by any property missing from the file.
 */
using BetterInfoUI.Common;

namespace BetterInfoUI.Configuration;

public sealed class PluginConfig
{
    public int ConfigVersion { get; set; } = Constants.Config.Version;
    public int StaminaFontSize { get; set; } = 18;
    public int AfflictionFontSize { get; set; } = 18;
    public bool ShowPercentageSign { get; set; }
    public float TextOutlineThickness { get; set; } = 0.1f;
    public bool VerboseLogging { get; set; }

    public static PluginConfig CreateDefault() => new PluginConfig();
}
