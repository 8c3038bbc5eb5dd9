/*
 * Holds debug and developer switches as plain serialized fields with no behaviour of their own. No
 * field has an initializer, so every flag reads false, combatScenarioLoadedKey reads null and
 * combatScenarioLoadedSeed reads 0 unless the settings data sets them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// Debug settings: logging switches and developer tools.
    /// </summary>
    public class DataContainerSettingsDebug : DataContainerUnique
    {
        public bool allowCombatSaves;
        public bool combatScenarioInfo;
        public string combatScenarioLoadedKey;
        public int combatScenarioLoadedSeed;
        public bool debugAudioEvents;
        public bool debugOptions;
        public bool debugWeapons;
        public bool developerMode;
        public bool enableAchievement;
        public bool enableAnalytics;
        public bool enableAnalyticsInDevMode;
        public bool enableEquipmentDetailsInCombat;
        public bool enableInputRemapping;
        public bool enableVersionAnnouncementDynamic;
        public bool enableVersionDisplay;
        public bool forceDemoMode;
        public bool forceFirstTimeBoot;
        public bool forceQuickLoad;
        public bool forceWorldGeneration;
        public bool forceWorldPreservation;
        public bool log;
        public bool showSplashScreens;
    }
}
