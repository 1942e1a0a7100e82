/*
 * Runs StaminaUIService.Update after each StaminaBar.Update, so the stamina overlay is refreshed
 * whenever the bar updates. It stays idle until Initialize has fetched the service.
 */
using BetterInfoUI.Framework;
using BetterInfoUI.Services.UI;
using HarmonyLib;

namespace BetterInfoUI.Hooks;

[HarmonyPatch(typeof(StaminaBar), "Update")]
public static class StaminaBarUpdatePatch
{
  private static StaminaUIService _staminaUiService;

  public static void Initialize() => _staminaUiService = GameContext.Get<StaminaUIService>();

  [HarmonyPostfix]
  public static void Postfix(StaminaBar __instance) {
    if (_staminaUiService == null) { return; }
    _staminaUiService.Update(__instance);
  }
}
