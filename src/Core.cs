/*
 * Builds the mod's runtime once at plugin load. Initialize starts the logger first so each later
 * step can log, then creates the service context and registers the services in dependency order:
 * the two UI services and RunLifecycleService pull ConfigService and FontService back out of the
 * context, so those must already be registered. It then sets up the Harmony patch classes,
 * TaskRunner and the per-frame GameFrame object, and creates the frame monitor only if monitoring
 * is enabled at that moment. The static properties expose the shared configuration, logger and
 * last frame timing to the rest of the code.
 */
using System;
using System.Reflection;
using BepInEx.Logging;
using BetterInfoUI.Common;
using BetterInfoUI.Configuration;
using UnityEngine;
using BetterInfoUI.Services.Infrastructure;
using BetterInfoUI.Services.Game;
using BetterInfoUI.Services.UI;
using BetterInfoUI.Framework;
using BetterInfoUI.Hooks;

namespace BetterInfoUI;

internal static class Core
{
    /// <summary>
    /// Set only after every step has finished, so a call that throws partway leaves it false and a
    /// later call runs the whole sequence again.
    /// </summary>
    private static bool _hasInitialized;

    /// <summary>
    /// True only when the plugin assembly was built with the "Debug" configuration.
    /// </summary>
    public static bool IsDebug { get; private set; }

    public static ManualLogSource Logger => Plugin.Logger;

    public static ConfigService Config { get; private set; }
    public static volatile bool IsFrameMonitoringEnabled = true;

    /// <summary>
    /// Stays null when monitoring is disabled during Initialize; GameFrame reads it only while
    /// IsFrameMonitoringEnabled is true.
    /// </summary>
    public static FrameMonitor FrameMonitor;
    public static FramePerformanceData LastFramePerformance;

    public static void Initialize()
    {
        if (_hasInitialized) return;

        // Отладочный режим
        IsDebug = typeof(Plugin).Assembly.GetCustomAttribute<AssemblyConfigurationAttribute>()?.Configuration == "Debug";

        // Инициализация логгера
        LoggerService.Create()
            .Initialize(true);

        // Инициализация контекста
        GameContext.Initialize();

        // Инициализация сервисов
        Config = new ConfigService().Initialize();
        GameContext.RegisterSingleton(Config);
        GameContext.RegisterSingleton(new CharacterService());
        GameContext.RegisterSingleton(new FontService());
        GameContext.RegisterSingleton(new AfflictionService());
        GameContext.RegisterSingleton(new StaminaUIService(
            GameContext.Get<ConfigService>(),
            GameContext.Get<FontService>()
        ));
        GameContext.RegisterSingleton(new AfflictionUIService(
            GameContext.Get<ConfigService>(),
            GameContext.Get<FontService>()
        ));
        GameContext.RegisterSingleton(new RunLifecycleService(
            GameContext.Get<ConfigService>(),
            GameContext.Get<AfflictionUIService>()
        ).Initialize());

        StaminaBarUpdatePatch.Initialize();
        StaminaBarStartPatch.Initialize();
        BarAfflictionUpdatePatch.Initialize();
        StaminaBarChangeBarPatch.Initialize();

        // Инициализация TaskRunner
        TaskRunner.Initialize();
        // Adds the GameObject whose Update and LateUpdate drive the OnUpdate and OnLateUpdate
        // events and the frame measurements below.
        GameFrame.Initialize();

        // Инициализация мониторинга (только если включено)
        if (IsFrameMonitoringEnabled)
        {
            // A frame slower than 75 ms counts as a lag and one slower than 150 ms as critical;
            // GameFrame logs only the critical ones.
            FrameMonitor = new FrameMonitor(
                lagThresholdMs: 75,
                criticalLagThresholdMs: 150,
                minExpectedFPS: 20f
            );
            LoggerService.Info("Frame monitoring enabled: LagThreshold=75ms, CriticalLag=150ms", nameof(Core), false);
        }


        LoggerService.Info($"Core initialized! Version: v{Plugin.Version}", nameof(Core), true);
        _hasInitialized = true;
    }
}
