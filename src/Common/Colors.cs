/*
 * Fixed UnityEngine colors for stamina levels and for each affliction status type, kept as static
 * read-only values that the display code can share.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BetterInfoUI.Common;

public static class Colors
{
    /// <summary>
    /// The three-argument Color constructor sets alpha to 1, so every color here is fully opaque.
    /// </summary>
    public static readonly Color LowStamina = new Color(1.0f, 0.3f, 0.3f);
    public static readonly Color MediumStamina = new Color(1.0f, 0.92f, 0.016f);
    public static readonly Color HighStamina = new Color(0.5f, 1.0f, 0.5f);
    /// <summary>
    /// ExtraStamina has the same RGB values as MediumStamina.
    /// </summary>
    public static readonly Color ExtraStamina = new Color(1.0f, 0.92f, 0.016f);

    /// <summary>
    /// Holds nine status types; reading an absent key through the indexer throws
    /// KeyNotFoundException, so TryGetValue suits lookups that may miss. The IReadOnlyDictionary
    /// type offers no way to add entries.
    /// </summary>
    public static readonly IReadOnlyDictionary<CharacterAfflictions.STATUSTYPE, Color> AfflictionByStatus =
        new Dictionary<CharacterAfflictions.STATUSTYPE, Color>
        {
            [CharacterAfflictions.STATUSTYPE.Injury] = new Color(1.0f, 0.3f, 0.3f),
            [CharacterAfflictions.STATUSTYPE.Hunger] = new Color(0.9f, 0.6f, 0.1f),
            [CharacterAfflictions.STATUSTYPE.Cold] = new Color(0.2f, 0.6f, 0.9f),
            [CharacterAfflictions.STATUSTYPE.Poison] = new Color(0.6f, 0.1f, 0.6f),
            [CharacterAfflictions.STATUSTYPE.Crab] = new Color(0.9f, 0.4f, 0.4f),
            [CharacterAfflictions.STATUSTYPE.Curse] = new Color(0.5f, 0.1f, 0.5f),
            [CharacterAfflictions.STATUSTYPE.Drowsy] = new Color(1.0f, 0.4f, 0.8f),
            [CharacterAfflictions.STATUSTYPE.Weight] = new Color(0.6f, 0.4f, 0.2f),
            [CharacterAfflictions.STATUSTYPE.Hot] = new Color(1.0f, 0.3f, 0.1f)
        };
}
