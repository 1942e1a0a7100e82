// Stand-in for the game's own classes (global namespace): the observed character with its stamina
// and statuses, the stamina bar and its status bars. Values are plain fields that the game side sets.
using System.Runtime.CompilerServices;
using UnityEngine;

public sealed class Character : MonoBehaviour
{
    public static Character observedCharacter;

    public CharacterData data = new();
    public CharacterRefs refs = new();
    public float maxStamina = 1f;

    public float GetMaxStamina() => maxStamina;

    public sealed class CharacterData
    {
        public float currentStamina;
        public float extraStamina;
        public bool fullyPassedOut;
    }

    public sealed class CharacterRefs
    {
        public CharacterAfflictions afflictions = new();
        public CharacterStats stats = new();
    }

    public sealed class CharacterStats
    {
        public float heightInMeters;
    }
}

public sealed class CharacterAfflictions
{
    public enum STATUSTYPE { Injury, Hunger, Cold, Poison, Crab, Curse, Drowsy, Weight, Hot }

    public float[] currentStatuses = new float[9];

    public float GetCurrentStatus(STATUSTYPE statusType) => currentStatuses[(int)statusType];
}

public sealed class StaminaBar : MonoBehaviour
{
    /// <summary>The bar's inner image object.</summary>
    public RectTransform staminaBar;
    public BarAffliction[] afflictions = [];

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Start() { }

    /// <summary>Each frame the bar updates its status bars.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update()
    {
        foreach (var affliction in afflictions) affliction.UpdateAffliction(this);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ChangeBar() { }
}

public sealed class BarAffliction : MonoBehaviour
{
    public CharacterAfflictions.STATUSTYPE afflictionType;
    public float width;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateAffliction(StaminaBar bar) { }
}
