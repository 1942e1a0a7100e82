/*
 * Immutable snapshot of one affliction bar: its status type, the observed character's current
 * status value, the bar width and whether the bar's object is active. ValuePercent only scales
 * Value by 100, so 0.35 reads as 35.
 */
namespace BetterInfoUI.Models;

public readonly struct AfflictionModel(
  CharacterAfflictions.STATUSTYPE type,
  float value,
  float width,
  bool isActive
)
{
  public CharacterAfflictions.STATUSTYPE Type { get; } = type;
  public float Value { get; } = value;
  public float Width { get; } = width;
  public bool IsActive { get; } = isActive;

  /// <summary>
  /// Процентное значение болезни для отображения
  /// </summary>
  public float ValuePercent => Value * 100f;
}
