/*
 * Entry point that BepInEx loads. Awake publishes the plugin instance and its logger, runs
 * Core.Initialize, and then applies the assembly's Harmony patches, so the services are already
 * registered when any patched game method first runs. OnDestroy disposes the lifecycle service,
 * removes the UI elements, destroys the per-frame object and stops the background runner.
 */
using BepInEx;
using BepInEx.Logging;
using BetterInfoUI.Services.Game;
using BetterInfoUI.Services.Infrastructure;
using BetterInfoUI.Services.UI;
using BetterInfoUI.Framework;
using HarmonyLib;
using System.Reflection;

namespace BetterInfoUI;

[BepInPlugin(Id, Id, "0.0.1")]
public class Plugin : BaseUnityPlugin
{
    public const string Id = "BetterInfoUI";

    public static string Name => Id;
    public static string Version => "0.0.1";

    internal static Plugin Instance { get; private set; }
    internal static ManualLogSource Logger;

    private readonly Harmony _harmony = new Harmony(Id);

    public void Awake()
    {
        Instance = this;
        // Must come before Core.Initialize, because Core.Logger reads this field.
        Logger = base.Logger;

        Logger.LogInfo($"Plugin {Name} is loaded!");

        Core.Initialize();
        _harmony.PatchAll(Assembly.GetExecutingAssembly());
    }

    public void OnDestroy()
    {
        // TryGet lets shutdown proceed even if initialization failed before some services were
        // registered.
        if (GameContext.TryGet<RunLifecycleService>(out var lifecycleService))
        {
            lifecycleService.Dispose();
        }

        if (GameContext.TryGet<StaminaUIService>(out var staminaService))
        {
            staminaService.Cleanup();
        }

        if (GameContext.TryGet<AfflictionUIService>(out var afflictionService))
        {
            afflictionService.Cleanup();
        }

        // The logger closes last: TaskRunner logs its shutdown through it, and its flush writes the
        // last lines to the log file.
        GameFrame.DestroyInstance();
        TaskRunner.Shutdown();
        LoggerService.Shutdown();
    }
}
