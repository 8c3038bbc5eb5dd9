using System.Collections.Generic;
using UnityEngine;

namespace PhantomBrigade.Data.UI
{
    /// <summary>
    /// Reads the interface colours and the unit projection colours from the interface settings,
    /// and turns province escalation into fill amounts. A key the settings lack is reported once
    /// and drawn white.
    /// </summary>
    public static class DataHelperUI
    {
        private static readonly HashSet<string> keysReported = new HashSet<string> ();
        private static readonly UnitProjectionConfig projectionConfigFallback = new UnitProjectionConfig ();

        private static DataContainerUI data => DataLinker<DataContainerUI>.data;

        public static Color GetColor (string key)
        {
            var colors = data?.colors;
            if (!string.IsNullOrEmpty (key) && colors != null && colors.TryGetValue (key, out var color))
                return color;

            ReportMissing ("color", key);
            return Color.white;
        }

        /// <summary>
        /// A base colour in one of its states: hover, press and lock blend the main colour toward
        /// their own basis by their factors.
        /// </summary>
        public static Color GetColorNew (string key, UIColorType type = UIColorType.Main)
        {
            var colorsBase = data?.colorsBase;
            if (string.IsNullOrEmpty (key) || colorsBase == null || !colorsBase.TryGetValue (key, out var colorBase) || colorBase == null)
            {
                ReportMissing ("base color", key);
                return Color.white;
            }

            switch (type)
            {
                case UIColorType.Hover:
                    return Color.Lerp (colorBase.basisMain, colorBase.basisHover, colorBase.factorHover);
                case UIColorType.Press:
                    return Color.Lerp (colorBase.basisMain, colorBase.basisPress, colorBase.factorPress);
                case UIColorType.Lock:
                    return Color.Lerp (colorBase.basisMain, colorBase.basisLock, colorBase.factorLock);
                default:
                    return colorBase.basisMain;
            }
        }

        /// <summary>
        /// Colours shared across screens (e.g. event steps and options): a base colour when one
        /// goes by the key, otherwise a named colour.
        /// </summary>
        public static Color GetSharedColor (string key)
        {
            var colorsBase = data?.colorsBase;
            if (!string.IsNullOrEmpty (key) && colorsBase != null && colorsBase.ContainsKey (key))
                return GetColorNew (key, UIColorType.Main);
            return GetColor (key);
        }

        public static Color GetFactionColor (string key, bool friendly, bool selected = false)
        {
            var groups = data?.factionColors;
            if (string.IsNullOrEmpty (key) || groups == null || !groups.TryGetValue (key, out var group) || group == null)
            {
                ReportMissing ("faction color group", key);
                return Color.white;
            }

            if (friendly)
                return selected ? group.friendlySelected : group.friendly;
            return selected ? group.enemySelected : group.enemy;
        }

        public static Color GetFactionColor (string key, string faction, bool selected = false)
        {
            return GetFactionColor (key, CombatUIUtility.IsFactionFriendly (faction), selected);
        }

        public static Color GetFactionColorNew (bool friendly, UIColorType type = UIColorType.Main)
        {
            return GetColorNew (friendly ? "faction_friendly" : "faction_enemy", type);
        }

        public static Color GetFactionColorNew (string faction, UIColorType type = UIColorType.Main)
        {
            return GetFactionColorNew (CombatUIUtility.IsFactionFriendly (faction), type);
        }

        /// <summary>
        /// Projection colours of a unit by its faction's side, with the selected variant when the
        /// unit is selected (falling back to the plain one).
        /// </summary>
        public static UnitProjectionConfig GetProjectionConfig (string faction, bool selected)
        {
            string side = CombatUIUtility.IsFactionFriendly (faction) ? "friendly" : "enemy";
            var configs = data?.projectionConfigs;
            if (configs != null)
            {
                if (selected && configs.TryGetValue (side + "_selected", out var configSelected) && configSelected != null)
                    return configSelected;
                if (configs.TryGetValue (side, out var config) && config != null)
                    return config;
            }

            ReportMissing ("projection config", side);
            return projectionConfigFallback;
        }

        /// <summary>
        /// Projection colours shown while a unit's projection collides with something.
        /// </summary>
        public static UnitProjectionConfig GetProjectionConfigCollision ()
        {
            var configs = data?.projectionConfigs;
            if (configs != null && configs.TryGetValue ("collision", out var config) && config != null)
                return config;

            ReportMissing ("projection config", "collision");
            return projectionConfigFallback;
        }

        /// <summary>
        /// Progress of escalation from the threshold of the current level to the next one (0..1);
        /// full at the last level.
        /// </summary>
        public static float GetEscalationFillNormalized (float escalation, int escalationLevel)
        {
            var thresholds = DataShortcuts.escalation?.escalationThresholds;
            if (thresholds == null || thresholds.Count == 0)
                return 0f;

            if (escalationLevel >= thresholds.Count)
                return 1f;

            float from = escalationLevel > 0 ? thresholds[Mathf.Min (escalationLevel, thresholds.Count) - 1] : 0f;
            float to = thresholds[Mathf.Max (0, escalationLevel)];
            if (to <= from)
                return 1f;

            return Mathf.Clamp01 ((escalation - from) / (to - from));
        }

        /// <summary>
        /// Name of the sprite shown for an escalation level, one per level from 0 up to the number
        /// of thresholds; levels outside that range use the nearest one.
        /// </summary>
        public static string GetEscalationLevelIcon (int escalationLevel)
        {
            var thresholds = DataShortcuts.escalation?.escalationThresholds;
            int levelMax = thresholds != null ? thresholds.Count : 0;
            return "s_icon_escalation_" + Mathf.Clamp (escalationLevel, 0, levelMax);
        }

        private static void ReportMissing (string kind, string key)
        {
            string id = kind + ":" + key;
            if (keysReported.Add (id))
                Debug.LogWarning ($"Interface settings have no {kind} named {key}");
        }
    }
}
