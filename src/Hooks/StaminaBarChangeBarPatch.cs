/*
 * After StaminaBar.ChangeBar runs, hands the bar to AfflictionUIService.HandleBarChanged. The
 * service comes from GameContext in Initialize, which throws if it is not registered yet.
 */
using BetterInfoUI.Framework;
using BetterInfoUI.Services.UI;
using HarmonyLib;

namespace BetterInfoUI.Hooks;

[HarmonyPatch(typeof(StaminaBar), "ChangeBar")]
public static class StaminaBarChangeBarPatch
{
  private static AfflictionUIService _afflictionUiService;

  public static void Initialize() => _afflictionUiService = GameContext.Get<AfflictionUIService>();

  [HarmonyPostfix]
  public static void Postfix(StaminaBar __instance) {
    if (_afflictionUiService == null) { return; }
    _afflictionUiService.HandleBarChanged(__instance);
  }
}
