/*
 * Static helpers that read affliction data for Character.observedCharacter. Status values always
 * come from that character's afflictions component, while a BarAffliction only supplies the type,
 * width and active state. Each method returns false and a default result when an object it needs
 * is null.
 */
using BetterInfoUI.Models;
using UnityEngine;

namespace BetterInfoUI.Services.Game;

public sealed class AfflictionService
{
  public static bool TryGetModel(BarAffliction affliction, out AfflictionModel model)
  {
    model = default;
    if (affliction == null || Character.observedCharacter == null) { return false; }

    var afflictionType = affliction.afflictionType;
    var currentStatus = Character.observedCharacter.refs.afflictions.GetCurrentStatus(afflictionType);

    model = new AfflictionModel(
      afflictionType,
      currentStatus,
      affliction.width,
      affliction.gameObject.activeSelf
    );
    return true;
  }

  public static bool TryGetValue(
    CharacterAfflictions.STATUSTYPE type,
    out float value
  )
  {
    value = 0f;
    if (Character.observedCharacter == null) { return false;}

    value = Character.observedCharacter.refs.afflictions.GetCurrentStatus(type);
    return true;
  }

  public static bool TryFindAffliction(
    StaminaBar staminaBar,
    CharacterAfflictions.STATUSTYPE type,
    out BarAffliction affliction
  )
  {
    affliction = null;
    if (staminaBar == null || staminaBar.afflictions == null) { return false; }

    // Linear scan that returns the first bar whose type matches. Any later bars of the same type
    // are ignored.
    foreach (var candidate in staminaBar.afflictions)
    {
      if (candidate.afflictionType != type) { continue; }

      affliction = candidate;
      return true;
    }

    return false;
  }
}
