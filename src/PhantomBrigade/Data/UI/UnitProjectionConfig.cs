/*
 * Serializable minimum and maximum colours for the scan and rim effects of unit projections, all
 * defaulting to opaque white.
 */
using System;
using Sirenix.OdinInspector;

using UnityEngine;

namespace PhantomBrigade.Data.UI
{
    [Serializable]
    public class UnitProjectionConfig
    {
        public Color scanColorMin = UtilityColor.WithAlpha(Color.white, 1.00f);
        public Color scanColorMax = UtilityColor.WithAlpha(Color.white, 1.00f);
        public Color rimColorMin = UtilityColor.WithAlpha(Color.white, 1.00f);
        public Color rimColorMax = UtilityColor.WithAlpha(Color.white, 1.00f);
    }
}
