/*
 * Harmony postfix that passes every BarAffliction.UpdateAffliction call, with its StaminaBar, to
 * AfflictionUIService. It does nothing until Initialize has fetched that service from GameContext.
 */
using BetterInfoUI.Framework;
using BetterInfoUI.Services.UI;
using HarmonyLib;

namespace BetterInfoUI.Hooks;

[HarmonyPatch(typeof(BarAffliction), "UpdateAffliction")]
public static class BarAfflictionUpdatePatch
{
  private static AfflictionUIService _afflictionUiService;

  public static void Initialize() => _afflictionUiService = GameContext.Get<AfflictionUIService>();

  [HarmonyPostfix]
  public static void Postfix(BarAffliction __instance, StaminaBar bar) {
    if (_afflictionUiService == null) { return; }
    _afflictionUiService.HandleAfflictionUpdate(__instance, bar);
  }
}
