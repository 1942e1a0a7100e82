/*
 * Draws a numeric percentage label above each affliction segment of the game's stamina bar.
 * Harmony hooks call HandleAfflictionUpdate on every affliction update, HandleBarChanged when the
 * bar changes, and HandleBarStart when a bar starts. Labels are cached per status type and live on
 * a single overlay canvas that this service owns. Each label carries an AfflictionTextTracker that
 * keeps it positioned over its segment and refreshes the value every frame. Cleanup destroys every
 * label and the canvas; the next active affliction rebuilds them.
 */
using BetterInfoUI.Common;
using BetterInfoUI.Configuration;
using BetterInfoUI.Models;
using BetterInfoUI.Services.Game;
using BetterInfoUI.Services.Infrastructure;
using BetterInfoUI.Trackers;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BetterInfoUI.Services.UI;

public sealed class AfflictionUIService
{
    private const TextAlignmentOptions AfflictionAlignment = TextAlignmentOptions.Center;

    private readonly ConfigService _configService;
    private readonly FontService _fontService;
    /// <summary>
    /// One label per status type. An entry can hold a destroyed Unity object, which EnsureText
    /// replaces.
    /// </summary>
    private readonly Dictionary<CharacterAfflictions.STATUSTYPE, TextMeshProUGUI> _texts;

    /// <summary>
    /// Created on first use by EnsureCanvas and dropped by Cleanup.
    /// </summary>
    private Canvas _canvas;

    public AfflictionUIService(ConfigService configService, FontService fontService)
    {
        _configService = configService;
        _fontService = fontService;
        _texts = new Dictionary<CharacterAfflictions.STATUSTYPE, TextMeshProUGUI>();
    }

    public void HandleAfflictionUpdate(BarAffliction affliction, StaminaBar staminaBar)
    {
        try
        {
            if (!AfflictionService.TryGetModel(affliction, out AfflictionModel model))
            {
                return;
            }

            // An inactive affliction never creates a new label, but one that already has a label
            // still runs through, so its label can be hidden.
            if (!model.IsActive && !_texts.ContainsKey(model.Type))
            {
                return;
            }

            var text = EnsureText(model.Type, affliction);
            if (text == null)
            {
                return;
            }

            PluginConfig config = _configService.Current;
            text.fontSize = config.AfflictionFontSize;
            text.outlineWidth = config.TextOutlineThickness;
            // F0 rounds to a whole number: 42.6 is shown as "43%", or "43" when the sign is turned
            // off.
            text.text = config.ShowPercentageSign
                ? $"{model.ValuePercent:F0}%"
                : $"{model.ValuePercent:F0}";
            text.color = ResolveAfflictionColor(model.Type, affliction);

            // The label is shown only while the value is above zero, so an affliction that drops
            // to 0 keeps its cached label, hidden, for later reuse.
            bool shouldBeActive = model.ValuePercent > 0f;
            if (text.gameObject.activeSelf != shouldBeActive)
            {
                text.gameObject.SetActive(shouldBeActive);
            }
        }
        catch (Exception error)
        {
            LoggerService.Error(
                $"Error updating affliction text for {affliction?.afflictionType}: {error.Message}",
                nameof(AfflictionUIService),
                _configService.Current.VerboseLogging
            );
        }
    }

    public void HandleBarChanged(StaminaBar staminaBar)
    {
        try
        {
            if (staminaBar == null || Character.observedCharacter == null)
            {
                return;
            }

            // Checks every status type, not only those the bar reports, so a newly positive
            // affliction gets its label when the bar changes instead of waiting for its own
            // update.
            foreach (CharacterAfflictions.STATUSTYPE type in Enum.GetValues(typeof(CharacterAfflictions.STATUSTYPE)))
            {
                if (!AfflictionService.TryGetValue(type, out float value) || value <= 0f)
                {
                    continue;
                }

                // Types that already have a label are skipped, since their trackers refresh them
                // every frame.
                if (_texts.ContainsKey(type))
                {
                    continue;
                }

                if (AfflictionService.TryFindAffliction(staminaBar, type, out BarAffliction affliction))
                {
                    HandleAfflictionUpdate(affliction, staminaBar);
                }
            }
        }
        catch (Exception error)
        {
            LoggerService.Error(
                $"Error processing StaminaBar.ChangeBar: {error.Message}",
                nameof(AfflictionUIService),
                _configService.Current.VerboseLogging
            );
        }
    }

    public void HandleBarStart(StaminaBar staminaBar)
    {
        // A bar without affliction segments leaves the cache alone.
        if (staminaBar?.afflictions == null || staminaBar.afflictions.Length == 0)
        {
            return;
        }

        if (_texts.Count == 0)
        {
            return;
        }

        LoggerService.Info(
            "StaminaBar.Start detected, resetting affliction UI cache",
            nameof(AfflictionUIService),
            _configService.Current.VerboseLogging
        );

        // The cached labels track the old bar's segments. Destroying them lets the next update
        // build new labels against the new bar.
        Cleanup();
    }

    public void Cleanup()
    {
        if (_texts.Count > 0)
        {
            LoggerService.Info(
                $"Cleaning up {_texts.Count} affliction text elements",
                nameof(AfflictionUIService),
                _configService.Current.VerboseLogging
            );
        }

        // The filter uses Unity's null check, which also skips objects that were already destroyed
        // along with their scene.
        foreach (var text in _texts.Values.Where(text => text != null && text.gameObject != null))
        {
            UnityEngine.Object.Destroy(text.gameObject);
        }

        _texts.Clear();

        if (_canvas != null)
        {
            UnityEngine.Object.Destroy(_canvas.gameObject);
        }

        // Set to null even when the canvas was already destroyed, so EnsureCanvas builds a new one
        // next time.
        _canvas = null;
    }

    private TextMeshProUGUI EnsureText(CharacterAfflictions.STATUSTYPE type, BarAffliction affliction)
    {
        // A cached entry that Unity has destroyed fails the existing != null test, so a new label
        // is built and overwrites it in the dictionary.
        if (_texts.TryGetValue(type, out TextMeshProUGUI existing) && existing != null)
        {
            // The reused label is pointed at the segment passed in this call, with its width
            // recalculated from that segment.
            UpdateTracker(existing, affliction);
            return existing;
        }

        _fontService.EnsureResolved();
        EnsureCanvas();

        // The VerticalOffset passed to the tracker below puts the label 22 units under the bar, in
        // the canvas's own scaled space.
        var gameObject = new GameObject($"{type}Text");
        gameObject.transform.SetParent(_canvas.transform, false);

        var text = gameObject.AddComponent<TextMeshProUGUI>();
        var rect = gameObject.GetComponent<RectTransform>();
        // Center anchors and pivot make the label's position its midpoint. The tracker then moves
        // that midpoint to the segment's position each frame.
        rect.anchorMin = new Vector2(0.5f, 0.5f);
        rect.anchorMax = new Vector2(0.5f, 0.5f);
        rect.pivot = new Vector2(0.5f, 0.5f);
        rect.sizeDelta = new Vector2(GetWidth(affliction), Constants.Ui.Affliction.TextHeight);

        SetupTextStyle(text);
        text.raycastTarget = false;

        var tracker = gameObject.AddComponent<AfflictionTextTracker>();
        tracker.Initialize(affliction, Constants.Ui.Affliction.VerticalOffset);

        _texts[type] = text;

        LoggerService.Info(
            $"Created affliction text element for {type}",
            nameof(AfflictionUIService),
            _configService.Current.VerboseLogging
        );

        return text;
    }

    private void UpdateTracker(TextMeshProUGUI text, BarAffliction affliction)
    {
        AfflictionTextTracker tracker = text.GetComponent<AfflictionTextTracker>();
        if (tracker == null)
        {
            return;
        }

        tracker.UpdateWidth(GetWidth(affliction));
        tracker.UpdateAffliction(affliction);
    }

    /// <summary>
    /// Creates only one canvas per service. It is kept across scene loads, draws as a screen
    /// overlay, and its sorting order of 100 places it above overlay canvases with a lower order.
    /// </summary>
    private void EnsureCanvas()
    {
        if (_canvas != null)
        {
            return;
        }

        var canvasObject = new GameObject(Constants.Ui.Affliction.CanvasName);
        UnityEngine.Object.DontDestroyOnLoad(canvasObject);
        _canvas = canvasObject.AddComponent<Canvas>();
        _canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        _canvas.sortingOrder = 100;

        var scaler = canvasObject.AddComponent<CanvasScaler>();
        // Scaling against the reference resolution keeps label sizes and offsets proportional on
        // any screen size.
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution = Constants.Ui.Affliction.CanvasReferenceResolution;
        scaler.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;

        canvasObject.AddComponent<GraphicRaycaster>();
        canvasObject.layer = LayerMask.NameToLayer("UI");

        LoggerService.Info(
            "Created top-level affliction canvas",
            nameof(AfflictionUIService),
            _configService.Current.VerboseLogging
        );
    }

    private void SetupTextStyle(TextMeshProUGUI text)
    {
        text.alignment = AfflictionAlignment;
        text.textWrappingMode = TextWrappingModes.NoWrap;
        text.overflowMode = TextOverflowModes.Overflow;
        text.color = Color.white;
        text.enableAutoSizing = false;
        text.fontStyle = FontStyles.Bold;
        text.faceColor = new Color32(255, 255, 255, 255);

        // The font and material stay at TextMeshPro defaults when FontService found nothing.
        if (_fontService.Font != null)
        {
            text.font = _fontService.Font;
        }

        if (_fontService.Material != null)
        {
            text.material = _fontService.Material;
        }

        var shadow = text.gameObject.AddComponent<Shadow>();
        shadow.effectColor = new Color(0f, 0f, 0f, 0.95f);
        // The shadow falls 2 units right and 2 units down, which sets the dark text off from
        // bright backgrounds.
        shadow.effectDistance = new Vector2(2f, -2f);
    }

    /// <summary>
    /// A null segment falls back to the minimum width. Otherwise the segment width is scaled by the
    /// factor, with the minimum as a floor, so narrow segments still get a readable label.
    /// </summary>
    private static float GetWidth(BarAffliction affliction)
    {
        return affliction == null
            ? Constants.Ui.Affliction.MinTextWidth
            : Mathf.Max(Constants.Ui.Affliction.MinTextWidth, affliction.width * Constants.Ui.Affliction.TextWidthFactor);
    }

    private static Color ResolveAfflictionColor(CharacterAfflictions.STATUSTYPE type, BarAffliction affliction)
    {
        // The fixed per-status table takes priority; the icon color is used only for types missing
        // from it.
        if (Colors.AfflictionByStatus.TryGetValue(type, out Color color))
        {
            return color;
        }

        var icon = affliction.GetComponentInChildren<Image>();
        if (icon == null)
        {
            return Color.white;
        }

        // Boosts the icon color: saturation is raised 20% and brightness 30%, each capped at 1.
        // For example, a brightness of 0.8 becomes 1.04, which is clamped to 1.0, and a saturation
        // of 0.5 becomes 0.6.
        Color.RGBToHSV(icon.color, out float hue, out float saturation, out float value);
        return Color.HSVToRGB(
            hue,
            Mathf.Clamp01(saturation * 1.2f),
            Mathf.Clamp01(value * 1.3f)
        );
    }
}
