/*
 * Relays Unity's per-frame Update and LateUpdate callbacks to static events, so plain classes can
 * run code each frame without being components. Initialize creates one instance on its own
 * GameObject, and Awake keeps that object alive across scene loads. When frame monitoring is on,
 * each frame is timed from before the OnUpdate handlers to after the OnLateUpdate handlers, and
 * the result is stored in Core.LastFramePerformance. DestroyInstance detaches every subscriber and
 * destroys the object at shutdown.
 */
using BepInEx.Logging;
using BetterInfoUI.Common;
using BetterInfoUI.Services.Infrastructure;
using System;
using UnityEngine;

namespace BetterInfoUI;

public class GameFrame : MonoBehaviour
{
    private static GameFrame _instance;

    public delegate void GameFrameUpdateEventHandler();
    public static event GameFrameUpdateEventHandler OnUpdate;
    public static event GameFrameUpdateEventHandler OnLateUpdate;

    public void Awake()
    {
        LoggerService.Debug("Awake called", nameof(GameFrame), true);
        // Without this the object, and with it every per-frame event, would be destroyed on the
        // next scene change.
        DontDestroyOnLoad(gameObject);
    }

    public void Update()
    {
        try
        {
            if (Core.IsFrameMonitoringEnabled)
            {
                // The timer starts before any OnUpdate handler runs, so the measured time includes
                // both handler sets.
                Core.FrameMonitor.StartFrame();
            }

            // A handler that throws stops the remaining OnUpdate subscribers for this frame; the
            // catch below only logs the error, and dispatch resumes on the next frame.
            OnUpdate?.Invoke();
        }
        catch (Exception error)
        {
            LoggerService.Error($"Error dispatching OnUpdate event:\n{error}", nameof(GameFrame), true);
        }
    }

    public void LateUpdate()
    {
        try
        {
            // If a handler throws here, the catch jumps past EndFrame, so that frame produces no
            // new measurement.
            OnLateUpdate?.Invoke();

            // Мониторинг только если включен
            if (!Core.IsFrameMonitoringEnabled)
                return;

            // Завершаем измерение и получаем данные
            Core.LastFramePerformance = Core.FrameMonitor.EndFrame();

            // Логируем только критические лаги
            if (Core.LastFramePerformance.Type == FrameType.CriticalLag)
            {
                LoggerService.Warning(
                    $"Critical lag detected: {Core.LastFramePerformance.DelayMs}ms delay " +
                    $"(frame time: {Core.LastFramePerformance.FrameTime}ms)",
                    "TaskRunner",
                    false
                );
            }
        }
        catch (Exception error)
        {
            LoggerService.Error($"Error dispatching OnLateUpdate event:\n{error}", nameof(GameFrame), true);
        }
    }

    public static void Initialize()
    {
        LoggerService.Debug("Creating GameFrame instance...", nameof(GameFrame), false);

        // AddComponent runs Awake right away, so the object is already marked to survive scene
        // loads when this line returns.
        _instance = new GameObject("BetterInfoUI_GameFrame").AddComponent<GameFrame>();
        LoggerService.Info($"GameFrame instance created: {_instance != null}", nameof(GameFrame), false);

        if (_instance != null)
        {
            LoggerService.Info($"GameFrame instance name: {_instance.gameObject.name}", nameof(GameFrame), false);
            LoggerService.Info($"GameFrame instance type: {_instance.GetType()}", nameof(GameFrame), false);
        }
    }

    public static void DestroyInstance()
    {
        Core.Logger.LogInfo("[GameFrame]: Destroying instance...");

        // Each subscriber is removed one by one from the invocation list, so the count in the log
        // is the number of handlers attached when shutdown began.
        if (OnUpdate != null)
        {
            // Получаем количество подписчиков перед уничтожением
            Delegate[] subscribers = OnUpdate.GetInvocationList();
            int subscriberCount = subscribers.Length;

            // Отписываем всех подписчиков от события OnUpdate
            foreach (var subscriber in subscribers)
            {
                OnUpdate -= (GameFrameUpdateEventHandler)subscriber;
            }

            Core.Logger.LogDebug($"[{nameof(GameFrame)}]: OnUpdate subscribers removed: {subscriberCount}");
            // Clears anything still attached, so later subscriptions start from an empty event.
            OnUpdate = null;
        }

        if (OnLateUpdate != null)
        {
            // Получаем количество подписчиков перед уничтожением
            Delegate[] subscribers = OnLateUpdate.GetInvocationList();
            int subscriberCount = subscribers.Length;

            // Отписываем всех подписчиков от события OnLateUpdate
            foreach (var subscriber in subscribers)
            {
                OnLateUpdate -= (GameFrameUpdateEventHandler)subscriber;
            }

            Core.Logger.LogInfo($"[{nameof(GameFrame)}]: OnLateUpdate subscribers removed: {subscriberCount}");
            OnLateUpdate = null;
        }

        // Guards against a call before Initialize or a second call after the object has already
        // been destroyed.
        if (_instance == null)
        {
            Core.Logger.LogInfo($"[{nameof(GameFrame)}]: Instance is null, nothing to destroy");
            return;
        }

        Core.Logger.LogInfo($"[{nameof(GameFrame)}]: Destroying instance: {_instance.gameObject.name}");
        Destroy(_instance.gameObject);
        _instance = null;
        Core.Logger.LogInfo($"[{nameof(GameFrame)}]: Instance destroyed");
    }
}
