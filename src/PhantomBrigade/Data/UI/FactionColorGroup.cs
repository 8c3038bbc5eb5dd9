/*
 * Serializable colour set for friendly and enemy units in normal and selected states, each
 * defaulting to opaque white.
 */
using System;
using Sirenix.OdinInspector;

using UnityEngine;

namespace PhantomBrigade.Data.UI
{
    [Serializable]
    public class FactionColorGroup
    {
        public Color friendly = UtilityColor.WithAlpha(Color.white, 1.00f);
        public Color friendlySelected = UtilityColor.WithAlpha(Color.white, 1.00f);
        public Color enemy = UtilityColor.WithAlpha(Color.white, 1.00f);
        public Color enemySelected = UtilityColor.WithAlpha(Color.white, 1.00f);
    }
}
