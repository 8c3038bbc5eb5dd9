/*
 * Serializable per-mode combat UI settings: colour, icon name, and flags for overlay, in-world and
 * timeline use.
 */
using System;

using UnityEngine;
using Sirenix.OdinInspector;

namespace PhantomBrigade.Data.UI
{
    [Serializable]
    public class CombatUIModeConfig
    {
        public Color color;
        public string icon;
        public bool overlayUsed;
        public bool inWorld;
        public bool inTimeline;
    }
}
