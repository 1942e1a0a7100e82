/*
 * Watches every message written to Unity's log. When a message contains the exact, case-sensitive
 * text "RUN STARTED", it resets the affliction overlay through AfflictionUIService.Cleanup.
 * Initialize and Dispose manage a single subscription guarded by a flag, so repeated calls neither
 * add a second handler nor remove one that was never added. Info messages reach the console only
 * when verbose logging is on in the current config.
 */
using System;
using BetterInfoUI.Configuration;
using BetterInfoUI.Services.Infrastructure;
using BetterInfoUI.Services.UI;
using UnityEngine;

namespace BetterInfoUI.Services.Game;

public sealed class RunLifecycleService
{
  private readonly ConfigService _configService;
  private readonly AfflictionUIService _afflictionUiService;
  private bool _isSubscribed;

  public RunLifecycleService(ConfigService configService, AfflictionUIService afflictionUiService)
  {
    _configService = configService;
    _afflictionUiService = afflictionUiService;
  }

  public RunLifecycleService Initialize()
  {
    if (_isSubscribed)
    {
      return this;
    }

    Application.logMessageReceived += OnLogMessageReceived;
    _isSubscribed = true;
    LoggerService.Info("Subscribed to Application.logMessageReceived", nameof(RunLifecycleService), _configService.Current.VerboseLogging);
    return this;
  }

  public void Dispose()
  {
    if (!_isSubscribed)
    {
      return;
    }

    Application.logMessageReceived -= OnLogMessageReceived;
    _isSubscribed = false;
    LoggerService.Info("Unsubscribed from Application.logMessageReceived", nameof(RunLifecycleService), _configService.Current.VerboseLogging);
  }

  private void OnLogMessageReceived(string logString, string stackTrace, LogType logType)
  {
    if (string.IsNullOrEmpty(logString) || !logString.Contains("RUN STARTED", StringComparison.Ordinal))
    {
      return;
    }

    // Any exception from the reset is caught here and always printed to the console, so it does
    // not propagate out of Unity's log callback.
    try
    {
      LoggerService.Info("RUN STARTED detected, resetting affliction UI state", nameof(RunLifecycleService), _configService.Current.VerboseLogging);
      _afflictionUiService.Cleanup();
    }
    catch (Exception ex)
    {
      LoggerService.Error($"Failed to reset affliction UI: {ex.Message}", nameof(RunLifecycleService), true);
    }
  }
}
