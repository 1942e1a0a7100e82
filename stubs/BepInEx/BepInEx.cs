// Stand-in for the BepInEx mod loader (BepInEx, BepInEx.Logging): the plug-in attribute, the
// plug-in base class and its log source, which writes to the loader's console.
using System;
using System.Reflection;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin(string GUID, string Name, string Version) : Attribute
    {
        public string GUID { get; } = GUID;
        public string Name { get; } = Name;
        public string Version { get; } = Version;
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin() => Logger = new ManualLogSource(GetType().GetCustomAttribute<BepInPlugin>().Name);

        protected ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Logging
{
    public sealed class ManualLogSource(string sourceName)
    {
        public string SourceName { get; } = sourceName;

        public void LogInfo(object data) => Write("Info", data);
        public void LogWarning(object data) => Write("Warning", data);
        public void LogError(object data) => Write("Error", data);
        public void LogDebug(object data) => Write("Debug", data);
        public void LogFatal(object data) => Write("Fatal", data);

        /// <summary>
        /// Writes straight to the console here; BepInEx hands each entry to its registered log
        /// listeners instead.
        /// </summary>
        private void Write(string level, object data) => Console.WriteLine($"[{level}:{SourceName}] {data}");
    }
}
