/*
 * Immutable stamina snapshot read by StaminaUIService. The percent properties only multiply by
 * 100; for example, Current 0.42 gives a CurrentPercent of 42.
 */
namespace BetterInfoUI.Models;

public readonly struct StaminaModel(float current, float extra, float max, bool isVisible)
{
  public float Current { get; } = current;
  public float Extra { get; } = extra;
  public float Max { get; } = max;
  public bool IsVisible { get; } = isVisible;

  /// <summary>
  /// Процентное значение выносливости для отображения
  /// </summary>
  public float CurrentPercent => Current * 100f;
  public float ExtraPercent => Extra * 100f;
  public float MaxPercent => Max * 100f;
}
