/*
 * Looks up the game's own TextMeshPro font and material once, on first use, for the mod's labels
 * to reuse. A text element with one of three known names is preferred. Failing that, the first
 * loaded font asset is used and Material stays null.
 */
using System.Linq;
using TMPro;
using UnityEngine;

namespace BetterInfoUI.Services.UI;

public sealed class FontService
{
    private bool _hasResolved;

    public TMP_FontAsset Font { get; private set; }
    public Material Material { get; private set; }

    public void EnsureResolved()
    {
        if (_hasResolved)
        {
            return;
        }

        // Set before searching, so a search that finds nothing is not retried and both properties
        // stay null.
        _hasResolved = true;

        var preferredText = Resources.FindObjectsOfTypeAll<TextMeshProUGUI>()
            .FirstOrDefault(text =>
                text.name == "InteractNameText" ||
                text.name == "InteractPromptText" ||
                text.name == "ItemPromptMain");

        if (preferredText != null)
        {
            Font = preferredText.font;
            Material = preferredText.material;
            return;
        }

        var availableFonts = Resources.FindObjectsOfTypeAll<TMP_FontAsset>();
        if (availableFonts.Length > 0)
        {
            Font = availableFonts[0];
        }
    }
}
