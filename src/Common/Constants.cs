/*
 * Groups fixed values in nested static classes: object names, sizes and anchored positions for the
 * stamina text; layout numbers and a reference resolution for the affliction text canvas; and the
 * config file name, format version and font size and outline thickness bounds. The Vector2 fields
 * are static readonly rather than const because a C# const cannot hold a struct such as Vector2.
 */
using System;
using UnityEngine;

namespace BetterInfoUI.Common;

public static class Constants
{
    public static class Ui
    {
        public static class Stamina
        {
            public const string ContainerName = "StaminaTextContainer";
            public const string MainTextName = "StaminaText";
            public const string ExtraTextName = "ExtraStaminaText";

            public static readonly Vector2 MainTextSize = new(60f, 30f);
            public static readonly Vector2 ExtraTextSize = new(60f, 30f);
            public static readonly Vector2 MainTextAnchoredPosition = new(20f, 22f);
            public static readonly Vector2 ExtraTextAnchoredPosition = new(24f, 22f);
        }

        public static class Affliction
        {
            public const string CanvasName = "AfflictionTextCanvas";
            public const float MinTextWidth = 40f;
            public const float TextWidthFactor = 0.8f;
            public const float VerticalOffset = -22f;
            public const float TextHeight = 24f;
            public static readonly Vector2 CanvasReferenceResolution = new(1920f, 1080f);
        }
    }

    public static class Config
    {
        public const string FileName = "config.json";
        public const int Version = 1;
        /// <summary>
        /// Each Min/Max pair gives the lower and upper bound of one setting: font size 10 to 32 and
        /// outline thickness 0.1 to 0.3.
        /// </summary>
        public const int MinFontSize = 10;
        public const int MaxFontSize = 32;
        public const float MinOutlineThickness = 0.1f;
        public const float MaxOutlineThickness = 0.3f;
    }
}
