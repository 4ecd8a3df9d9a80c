#region Using Statements
using System;
#endregion

namespace RadRiverRun
{
    /// <summary>
    /// The values that shape the bloom: which pixels glow, how far the glow spreads, and how the
    /// glow and the picture under it are mixed.
    /// </summary>
    public class BloomSettings
    {
        #region Fields

        /// <summary>
        /// A name for the preset.
        /// </summary>
        public readonly string Name;

        /// <summary>
        /// Pixels brighter than this (0 to 1) glow.
        /// </summary>
        public readonly float BloomThreshold;

        /// <summary>
        /// How far the glow spreads; the width of the Gaussian blur.
        /// </summary>
        public readonly float BlurAmount;

        /// <summary>
        /// How strongly the glow and the picture are mixed in the final image.
        /// </summary>
        public readonly float BloomIntensity;
        public readonly float BaseIntensity;

        /// <summary>
        /// The colour saturation of the glow and of the picture (0 grey, 1 unchanged).
        /// </summary>
        public readonly float BloomSaturation;
        public readonly float BaseSaturation;

        #endregion

        #region Initialization

        /// <summary>
        /// Constructs a new bloom settings preset.
        /// </summary>
        public BloomSettings(string name, float bloomThreshold, float blurAmount,
                             float bloomIntensity, float baseIntensity,
                             float bloomSaturation, float baseSaturation)
        {
            Name = name;
            BloomThreshold = bloomThreshold;
            BlurAmount = blurAmount;
            BloomIntensity = bloomIntensity;
            BaseIntensity = baseIntensity;
            BloomSaturation = bloomSaturation;
            BaseSaturation = baseSaturation;
        }

        #endregion

        #region Presets

        /// <summary>
        /// The presets. The screens use entry 6, the river look.
        /// </summary>
        public static BloomSettings[] PresetSettings =
        {
            //                Name           Thresh  Blur  Bloom  Base  BloomSat BaseSat
            new BloomSettings("Plain",        0.3f,   3,    1.0f,  1,    1.0f,    1),
            new BloomSettings("Soft",         0.0f,   2,    0.8f,  1,    1.0f,    1),
            new BloomSettings("Grey",         0.5f,   6,    1.5f,  1,    0.0f,    1),
            new BloomSettings("Vivid",        0.2f,   3,    1.2f,  1,    2.0f,    0.5f),
            new BloomSettings("Hazy",         0.1f,   8,    1.0f,  0.6f, 1.0f,    1),
            new BloomSettings("Faint",        0.6f,   2,    0.6f,  1,    1.0f,    1),
            new BloomSettings("River",        0.25f,  4,    1.25f, 1,    1.0f,    1),
        };

        #endregion
    }
}
