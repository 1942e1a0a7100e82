/*
 * After StaminaBar.Start, passes the bar to HandleBarStart on the stamina UI service and then on
 * the affliction UI service. Initialize fetches both services from GameContext, and a service that
 * is still null is skipped.
 */
using BetterInfoUI.Framework;
using BetterInfoUI.Services.UI;
using HarmonyLib;

namespace BetterInfoUI.Hooks;

[HarmonyPatch(typeof(StaminaBar), "Start")]
public static class StaminaBarStartPatch
{
  private static StaminaUIService _staminaUiService;
  private static AfflictionUIService _afflictionUiService;

  public static void Initialize()
  {
    _staminaUiService = GameContext.Get<StaminaUIService>();
    _afflictionUiService = GameContext.Get<AfflictionUIService>();
  }

  [HarmonyPostfix]
  public static void Postfix(StaminaBar __instance) {
    _staminaUiService?.HandleBarStart(__instance);
    _afflictionUiService?.HandleBarStart(__instance);
  }
}
