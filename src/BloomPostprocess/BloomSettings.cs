/*
 * Pairs a preset name with a threshold and an intensity. PresetSettings lists three presets, and
 * BloomComponent starts from index 0, which glows from the lowest threshold (0.25) and adds the
 * glow at full intensity (1.0).
 */
using System;

namespace BloomPostprocess
{
    /// <summary>
    /// How strong the glow is: parts brighter than bloomThreshold (0..1) glow with bloomIntensity (0..1)
    /// </summary>
    public class BloomSettings
    {
        public string name;
        public float bloomThreshold;
        public float bloomIntensity;

        public BloomSettings(string name, float bloomThreshold, float bloomIntensity)
        {
            this.name = name;
            this.bloomThreshold = bloomThreshold;
            this.bloomIntensity = bloomIntensity;
        }

        public static BloomSettings[] PresetSettings =
        {
            new BloomSettings("Strong", 0.25f, 1.0f),
            new BloomSettings("Medium", 0.4f, 0.8f),
            new BloomSettings("Soft", 0.5f, 0.6f),
        };
    }
}
