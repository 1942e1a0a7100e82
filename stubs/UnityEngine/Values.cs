// Stand-in for the Unity engine's value types and maths helpers (UnityEngine): vectors, colours,
// Mathf and LayerMask.
using System;

namespace UnityEngine;

public struct Vector2(float x, float y)
{
    public float x = x;
    public float y = y;
}

public struct Vector3(float x, float y, float z)
{
    public float x = x;
    public float y = y;
    public float z = z;
}

public struct Color(float r, float g, float b, float a = 1f)
{
    public float r = r;
    public float g = g;
    public float b = b;
    public float a = a;

    public static Color white => new(1f, 1f, 1f);
    public static Color black => new(0f, 0f, 0f);

    public static void RGBToHSV(Color rgbColor, out float H, out float S, out float V)
    {
        float max = Math.Max(rgbColor.r, Math.Max(rgbColor.g, rgbColor.b));
        float delta = max - Math.Min(rgbColor.r, Math.Min(rgbColor.g, rgbColor.b));
        V = max;
        S = max > 0f ? delta / max : 0f;
        if (delta <= 0f) { H = 0f; return; }
        float sector = max == rgbColor.r ? (rgbColor.g - rgbColor.b) / delta
            : max == rgbColor.g ? 2f + (rgbColor.b - rgbColor.r) / delta
            : 4f + (rgbColor.r - rgbColor.g) / delta;
        H = (sector < 0f ? sector + 6f : sector) / 6f;
    }

    /// <summary>
    /// Unity also has an overload taking an hdr flag, absent here.
    /// </summary>
    public static Color HSVToRGB(float H, float S, float V)
    {
        float scaled = H * 6f;
        float fraction = scaled - MathF.Floor(scaled);
        float p = V * (1f - S), q = V * (1f - S * fraction), t = V * (1f - S * (1f - fraction));
        return (((int)MathF.Floor(scaled) % 6 + 6) % 6) switch
        {
            0 => new Color(V, t, p),
            1 => new Color(q, V, p),
            2 => new Color(p, V, t),
            3 => new Color(p, q, V),
            4 => new Color(t, p, V),
            _ => new Color(V, p, q)
        };
    }

    public static implicit operator Color(Color32 c) => new(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
}

public struct Color32(byte r, byte g, byte b, byte a)
{
    public byte r = r;
    public byte g = g;
    public byte b = b;
    public byte a = a;

    public static implicit operator Color32(Color c) => new(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a));

    private static byte ToByte(float value) => (byte)MathF.Round(Mathf.Clamp01(value) * 255f);
}

public static class Mathf
{
    public static float Max(float a, float b) => Math.Max(a, b);
    public static float Clamp01(float value) => Math.Clamp(value, 0f, 1f);
    public static int FloorToInt(float f) => (int)MathF.Floor(f);
}

public static class LayerMask
{
    /// <summary>
    /// Only built-in layer names are known here; Unity also resolves layers defined in the project,
    /// which this stub returns -1 for.
    /// </summary>
    private static readonly string[] BuiltinLayers = ["Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI"];

    public static int NameToLayer(string layerName) => Array.IndexOf(BuiltinLayers, layerName);
}
