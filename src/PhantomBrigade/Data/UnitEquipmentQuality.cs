/*
 * Lookup tables for equipment quality ratings: a tag prefix plus display names and colors, where
 * index i in text matches index i in colors.
 */
using PhantomBrigade.Mods;
using UnityEngine;

namespace PhantomBrigade.Data
{
    public static class UnitEquipmentQuality
    {
        public const string tagPrefix = "rating_";

        /// <summary>
        /// Five ratings, from index 0 (Training) to index 4 (Legendary).
        /// </summary>
        public static string[] text =
        {
            "Training",
            "Common", 
            "Uncommon",
            "Rare",
            "Legendary"
        };
        
        public static Color[] colors =
        {
            Color.gray, 
            Color.white,
            new Color(0.53f, 0.83f, 0.53f),
            new Color(0.53f, 0.53f, 0.83f),
            new Color(1f, 0.75f, 0.03f)
        };
    }
}
