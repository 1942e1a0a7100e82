/*
 * Keeps one affliction label fixed over its stamina-bar segment. Each LateUpdate moves it to the
 * segment's position plus a vertical offset, reads the observed character's current value for that
 * status, and shows it as a rounded percentage. The label hides itself at zero. Once a component's
 * own object is inactive Unity stops calling its LateUpdate, so showing the label again depends on
 * AfflictionUIService.HandleAfflictionUpdate.
 */
using UnityEngine;
using TMPro;
using BetterInfoUI.Common;

namespace BetterInfoUI.Trackers;

public sealed class AfflictionTextTracker : MonoBehaviour
{
    private CharacterAfflictions.STATUSTYPE _statusType;
    private BarAffliction _affliction;
    private RectTransform _textRect;
    private float _verticalOffset;

    public void Initialize(BarAffliction affliction, float verticalOffset)
    {
        _affliction = affliction;
        _verticalOffset = verticalOffset;
        _textRect = GetComponent<RectTransform>();
        // The status type is read from the segment here and on every retarget, so the value shown
        // always matches the segment being followed.
        _statusType = affliction.afflictionType;
    }

    public void UpdateAffliction(BarAffliction affliction)
    {
        if (affliction == null)
        {
            return;
        }

        _affliction = affliction;
        _statusType = affliction.afflictionType;
    }

    public void UpdateWidth(float width)
    {
        if (_textRect != null)
        {
            _textRect.sizeDelta = new Vector2(width, _textRect.sizeDelta.y);
        }
    }

    private void LateUpdate()
    {
        // Unity's bool conversion is also false for destroyed objects, so the label simply stops
        // moving if its segment is destroyed.
        if (!_affliction || !_textRect)
        {
            return;
        }

        var afflictionRect = _affliction.GetComponent<RectTransform>();
        if (!afflictionRect)
        {
            return;
        }

        Vector3 barPosition = afflictionRect.position;
        // Only x and y follow the segment; the label's own z is kept.
        _textRect.position = new Vector3(
            barPosition.x,
            barPosition.y + _verticalOffset,
            _textRect.position.z
        );

        // Update text value
        float statusValue = 0f;
        if (Character.observedCharacter)
        {
            // GetCurrentStatus is scaled by 100, so 0.257 becomes 25.7, shown as "26".
            statusValue = Character.observedCharacter.refs.afflictions.GetCurrentStatus(_statusType) * 100;
        }

        // Update text if available
        if (statusValue > 0f && TryGetComponent<TextMeshProUGUI>(out var text))
        {
            string formatted = (Core.Config?.Current?.ShowPercentageSign ?? false)
                ? $"{statusValue:F0}%"
                : $"{statusValue:F0}";

            // The text is assigned only when it changes, to avoid a TextMeshPro re-layout every
            // frame.
            if (text.text != formatted)
            {
                text.text = formatted;
            }
        }

        // Visibility
        bool shouldBeActive = statusValue > 0f;
        if (gameObject.activeSelf != shouldBeActive)
        {
            gameObject.SetActive(shouldBeActive);
        }
    }
}
