/*
 * Builds a StaminaModel from the observed character's data and decides whether the stamina overlay
 * should be shown.
 */
using BetterInfoUI.Models;
using UnityEngine;

namespace BetterInfoUI.Services.Game;

public sealed class CharacterService
{
  private const int DeadHeightThreshold = 2000;
  
  public static bool TryGetStaminaModel(StaminaBar staminaBar, out StaminaModel model)
  {
    model = default;
    if (Character.observedCharacter == null
        || staminaBar == null
        || staminaBar.staminaBar == null) { return false; }

    var character = Character.observedCharacter;

    var data = character.data;
    // The overlay is visible only while the game's own stamina bar object is active, the character
    // is not fully passed out and the height check below is not exceeded.
    var isVisible = staminaBar.staminaBar.gameObject.activeSelf && !data.fullyPassedOut && !IsDead(character);
    model = new StaminaModel(
      data.currentStamina,
      data.extraStamina,
      character.GetMaxStamina(),
      isVisible
    );
    return true;
  }

  /// <summary>
  /// The height is floored first, so 2000.9 becomes 2000 and does not pass the threshold, while
  /// 2001.2 becomes 2001 and does.
  /// </summary>
  private static bool IsDead(Character character) => Mathf.FloorToInt(character.refs.stats.heightInMeters) > DeadHeightThreshold;
}
