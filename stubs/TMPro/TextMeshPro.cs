// Stand-in for TextMeshPro (TMPro): a UI text label that holds what the plug-in sets, and a font asset.
using UnityEngine;

namespace TMPro;

public enum TextAlignmentOptions { Left, Center, Right }
public enum TextWrappingModes { NoWrap, Normal }
public enum TextOverflowModes { Overflow, Ellipsis }
public enum FontStyles { Normal, Bold }

public sealed class TMP_FontAsset : Object;

public sealed class TextMeshProUGUI : Component
{
    public string text;
    public float fontSize;
    public float outlineWidth;
    public Color32 outlineColor;
    public Color color = Color.white;
    public Color32 faceColor;
    public TextAlignmentOptions alignment;
    public TextWrappingModes textWrappingMode;
    public TextOverflowModes overflowMode;
    public bool enableAutoSizing;
    public FontStyles fontStyle;
    public TMP_FontAsset font;
    public Material material;
    public bool raycastTarget = true;
}
