/*
 * Draws a numeric stamina readout on the game's stamina bar: a right-aligned main value and a
 * left-aligned bonus value under one container object parented to the bar. Each Update reads a
 * fresh StaminaModel and creates the elements if they are missing or belong to another bar. It
 * then reapplies font size and outline from the current config and writes text, color and
 * visibility. HandleBarStart and Cleanup only destroy the elements; the next Update rebuilds them.
 */
using BetterInfoUI.Common;
using static BetterInfoUI.Common.Constants;
using BetterInfoUI.Configuration;
using BetterInfoUI.Services.Game;
using BetterInfoUI.Models;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace BetterInfoUI.Services.UI;

/// <summary>
/// Отвечает за отображение и обновление процентов стамины человека
/// </summary>
public sealed class StaminaUIService
{
  private ConfigService _configService;
  private FontService _fontService;
  private const TextAlignmentOptions StaminaAlignment = TextAlignmentOptions.Right;
  private const TextAlignmentOptions ExtraAlignment = TextAlignmentOptions.Left;

  /// <summary>
  /// Дополнительные очки выносливости после получения препарата
  /// </summary>
  private TextMeshProUGUI _extraStaminaText;
  /// <summary>
  /// Выносливость
  /// </summary>
  private TextMeshProUGUI _staminaText;
  /// <summary>
  /// Parent of both texts. Its parent transform shows which StaminaBar the elements belong to, and
  /// destroying it removes both texts.
  /// </summary>
  private GameObject _container;

  public StaminaUIService(ConfigService configService, FontService fontService)
  {
    _configService = configService;
    _fontService = fontService;
  }

  public void Update(StaminaBar staminaBar)
  {
    if (
      !CharacterService.TryGetStaminaModel(
        staminaBar,
        out var staminaModel
      )
    ) { return; }

    // This only runs after the model was read, so staminaBar.staminaBar is non-null when
    // ResolveStaminaColor uses it.
    EnsureElements(staminaBar);
    if (_staminaText == null) { return; }

    var config = _configService.Current;
    // The style is reapplied on every call, so config changes take effect without a rebuild.
    ApplyTextStyle(_staminaText, config.StaminaFontSize, config.TextOutlineThickness);
    _staminaText.text = FormatValue(staminaModel.CurrentPercent, config.ShowPercentageSign);
    _staminaText.color = ResolveStaminaColor(staminaBar, staminaModel);

    if (_extraStaminaText != null)
    {
      ApplyTextStyle(_extraStaminaText, config.StaminaFontSize, config.TextOutlineThickness);
      // For example, Extra 0.25 gives an ExtraPercent of 25 and the text "  +25%". At zero or
      // below, the text is hidden.
      if (staminaModel.ExtraPercent > 0f)
      {
        _extraStaminaText.gameObject.SetActive(value: true);
        _extraStaminaText.text = config.ShowPercentageSign
          ? $"  +{staminaModel.ExtraPercent:F0}%"
          : $"  +{staminaModel.ExtraPercent:F0}";
      }
      else if (_extraStaminaText.gameObject.activeSelf)
      {
        _extraStaminaText.gameObject.SetActive(value: false);
      }
    }

    // Visibility is compared first, so SetActive is called only when it changes. The texts are
    // still updated while the container is hidden.
    if (_container != null && _container.activeSelf != staminaModel.IsVisible)
    {
      _container.SetActive(staminaModel.IsVisible);
    }
  }

  public void HandleBarStart(StaminaBar staminaBar)
  {
    if (_container == null) { return; }

    // A null bar, or a bar that is not the current parent, drops the elements, and Update then
    // rebuilds them on the new bar.
    if (staminaBar == null)
    {
      this.Cleanup();
      return;
    }

    if (_container.transform.parent != staminaBar.transform)
    {
      this.Cleanup();
    }
  }

  private void EnsureElements(StaminaBar staminaBar)
  {
    // Because of the parent check, a new StaminaBar instance causes a rebuild instead of drawing
    // on an old one.
    if (_container != null && _container.transform.parent == staminaBar.transform)
    {
      return;
    }

    this.Cleanup();
    // The font is resolved first so SetupBaseTextStyle can apply it. If Font or Material stays
    // null, the TextMeshPro defaults remain.
    _fontService.EnsureResolved();
    this._container = new GameObject(Ui.Stamina.ContainerName);
    this._container.transform.SetParent(staminaBar.transform, worldPositionStays: false);

    // Pivot (1,0) makes the main text grow leftwards from its anchored position, while the bonus
    // text's pivot (0,0) below makes it grow rightwards.
    _staminaText = CreateTextElement(
      _container.transform,
      Ui.Stamina.MainTextName,
      Ui.Stamina.MainTextSize,
      Ui.Stamina.MainTextAnchoredPosition,
      new Vector2(1f, 0f),
      StaminaAlignment
    );

    _extraStaminaText = CreateTextElement(
      _container.transform,
      Ui.Stamina.ExtraTextName,
      Ui.Stamina.ExtraTextSize,
      Ui.Stamina.ExtraTextAnchoredPosition,
      new Vector2(0f, 0f),
      ExtraAlignment
    );
    // The bonus color is set once here, while the main color is worked out again in every Update.
    _extraStaminaText.color = Colors.ExtraStamina;
  }

  private TextMeshProUGUI CreateTextElement(
    Transform parent,
    string name,
    Vector2 size,
    Vector2 anchoredPosition,
    Vector2 pivot,
    TextAlignmentOptions alignment
  )
  {
    var textObject = new GameObject(name);
    textObject.transform.SetParent(parent, worldPositionStays: false);
    var text = textObject.AddComponent<TextMeshProUGUI>();
    var rectTransform = textObject.GetComponent<RectTransform>();
    // The anchors sit at the parent's centre, so anchoredPosition is an offset from the middle of
    // the bar.
    rectTransform.anchorMin = new Vector2(0.5f, 0.5f);
    rectTransform.anchorMax = new Vector2(0.5f, 0.5f);
    rectTransform.pivot = pivot;
    rectTransform.sizeDelta = size;
    rectTransform.anchoredPosition = anchoredPosition;
    this.SetupBaseTextStyle(text, alignment);
    return text;
  }

  private void SetupBaseTextStyle(
    TextMeshProUGUI text,
    TextAlignmentOptions alignment
  )
  {
    text.alignment = alignment;
    text.textWrappingMode = TextWrappingModes.NoWrap;
    text.overflowMode = TextOverflowModes.Overflow;
    text.color = Color.white;
    text.enableAutoSizing = false;
    text.fontStyle = FontStyles.Bold;
    text.faceColor = new Color32(255, 255, 255, 255);

    if (_fontService.Font != null)
    {
      text.font = _fontService.Font;
    }

    if (_fontService.Material != null)
    {
      text.material = _fontService.Material;
    }

    // Adds a nearly opaque black shadow, offset 2 units right and 2 units down.
    var shadow = text.gameObject.AddComponent<Shadow>();
    shadow.effectColor = new Color(0f, 0f, 0f, 0.95f);
    shadow.effectDistance = new Vector2(2f, -2f);
  }

  private static void ApplyTextStyle(
    TextMeshProUGUI text,
    int fontSize,
    float outlineThickness
  )
  {
    text.fontSize = fontSize;
    text.outlineWidth = outlineThickness;
    text.outlineColor = Color.black;
  }

  /// <summary>
  /// F0 rounds to whole numbers, so 73.4 becomes "73", or "73%" with the sign.
  /// </summary>
  private static string FormatValue(float value, bool withPercent) => withPercent ? $"{value:F0}%" : $"{value:F0}";
  private static Color ResolveStaminaColor(StaminaBar staminaBar, in StaminaModel model)
  {
    var component = staminaBar.staminaBar.GetComponent<Image>();
    if (component != null)
    {
      // When the bar has an Image, the text follows its color with saturation raised by 20% and
      // value by 30%, clamped to 1. For example, s 0.5 and v 0.9 become 0.6 and 1.0.
      Color.RGBToHSV(component.color, out var h, out var s, out var v);
      return Color.HSVToRGB(h, Mathf.Clamp01(s * 1.2f), Mathf.Clamp01(v * 1.3f));
    }

    // Without an Image, the color is picked by the fill fraction. Current 0.2 of Max 1 gives
    // 20/100 = 0.2, which is below 0.25, so the result is LowStamina. A max of zero or less counts
    // as fraction 0 and also gives LowStamina.
    var fraction = model.MaxPercent <= 0f ? 0f : model.CurrentPercent / model.MaxPercent;
    return fraction < 0.25f ? Colors.LowStamina : fraction < 0.5f ? Colors.MediumStamina : Colors.HighStamina;
  }

  public void Cleanup()
  {
    if (_container != null)
    {
      // Destroying the container also removes the child texts. The references are cleared so that
      // EnsureElements builds new ones.
      Object.Destroy(_container);
    }
    this._container = null;
    this._staminaText = null;
    this._extraStaminaText = null;
  }
}
