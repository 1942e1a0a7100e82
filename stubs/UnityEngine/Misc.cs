// Stand-in for the Unity engine's log hooks, material and canvas (UnityEngine).
namespace UnityEngine;

public enum LogType { Error, Assert, Warning, Log, Exception }

public static class Application
{
    public delegate void LogCallback(string condition, string stackTrace, LogType type);

    public static event LogCallback logMessageReceived;

    internal static void Raise(string condition, LogType type) => logMessageReceived?.Invoke(condition, string.Empty, type);
}

public static class Debug
{
    /// <summary>As the game's own log lines do, every message reaches Application.logMessageReceived.</summary>
    public static void Log(object message) => Application.Raise(message?.ToString(), LogType.Log);
}

public class Material : Object;

public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

public sealed class Canvas : Component
{
    public RenderMode renderMode;
    public int sortingOrder;
}
