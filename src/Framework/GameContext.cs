/*
 * Holds one shared instance per type in a static dictionary keyed by the exact type argument, so a
 * service registered as a concrete class cannot be fetched through an interface or base type.
 * Registering the same type again replaces the earlier instance, and Clear empties the registry
 * and resets the initialized flag.
 */
using System;
using System.Collections.Generic;

namespace BetterInfoUI.Framework;

public static class GameContext
{
  private static readonly Dictionary<Type, object> Services = [];
  private static bool _isInitialized;

  public static void Initialize()
  {
    if (_isInitialized)
    {
      return;
    }
    _isInitialized = true;
  }

  public static void RegisterSingleton<TService>(TService instance) where TService : class => Services[typeof(TService)] = instance ?? throw new ArgumentNullException(nameof(instance));

  /// <summary>
  /// The cast cannot fail, because RegisterSingleton only stores a TService under typeof(TService).
  /// </summary>
  public static TService Get<TService>() where TService : class => Services.TryGetValue(typeof(TService), out var service)
    ? (TService)service
    : throw new InvalidOperationException($"Service not registered: {typeof(TService).Name}");

  public static bool TryGet<TService>(out TService service) where TService : class
  {
    if (Services.TryGetValue(typeof(TService), out var rawService))
    {
      service = (TService)rawService;
      return true;
    }

    service = null;
    return false;
  }

  public static void Clear()
  {
    Services.Clear();
    _isInitialized = false;
  }
}
