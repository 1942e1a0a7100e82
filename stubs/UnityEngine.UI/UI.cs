// Stand-in for Unity's UI package (UnityEngine.UI): canvas scaler, raycaster, image and shadow.
namespace UnityEngine.UI;

public sealed class CanvasScaler : Component
{
    public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
    public enum ScreenMatchMode { MatchWidthOrHeight, Expand, Shrink }

    public ScaleMode uiScaleMode;
    public Vector2 referenceResolution;
    public ScreenMatchMode screenMatchMode;
}

public sealed class GraphicRaycaster : Component;

public sealed class Image : Component
{
    public Color color = Color.white;
}

public sealed class Shadow : Component
{
    /// <summary>
    /// Zero by default here; Unity starts with half-transparent black, offset (1, -1).
    /// </summary>
    public Color effectColor;
    public Vector2 effectDistance;
}
