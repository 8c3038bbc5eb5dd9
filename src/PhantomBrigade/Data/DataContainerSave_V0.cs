/*
 * Describes the oldest save layout, where one flat campaign record sits beside combat state and
 * keyed collections of units, pilots, provinces, overworld entities and actions. After
 * deserialization the root cascades the hook to every non-null child and hands each dictionary
 * entry its own key. UpgradeDataFromFormat0 reads this container and spreads the campaign fields
 * over the format 1 layout.
 */
using System;
using System.Collections.Generic;

using PhantomBrigade.Game;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// Root of a format 0 save, read by UpgradeDataFromFormat0 as the input of the upgrade chain.
    /// </summary>
    [Serializable]
    public class DataContainerSave_V0 : DataContainerUnique
    {
        // Containers
        public DataContainerSavedCampaign_V0 campaign;
        public DataContainerSavedCombat_V0 combat;
        public SortedDictionary<string, DataContainerSavedUnit> units;
        public SortedDictionary<string, DataContainerSavedPilot> pilots;

        // Overworld containers
        public SortedDictionary<string, DataContainerSavedOverworldProvince> provinces;
        public SortedDictionary<string, DataContainerSavedOverworldEntity> overworldEntities;
        public SortedDictionary<string, DataContainerSavedOverworldAction> overworldActions;
        public SortedDictionary<string, DataContainerSavedAction> combatActions;

        /// <summary>
        /// Runs the base hook first, then campaign and combat, then each collection; a null
        /// collection is skipped rather than created, so a missing section stays null after
        /// loading.
        /// </summary>
        public override void OnAfterDeserialization()
        {
            base.OnAfterDeserialization();
            if (campaign != null) campaign.OnAfterDeserialization();
            if (combat != null) combat.OnAfterDeserialization();
            if (provinces != null) foreach (var kvp in provinces) kvp.Value.OnAfterDeserialization(kvp.Key);
            if (units != null) foreach (var kvp in units) kvp.Value.OnAfterDeserialization(kvp.Key);
            if (pilots != null) foreach (var kvp in pilots) kvp.Value.OnAfterDeserialization(kvp.Key);
            if (overworldEntities != null) foreach (var kvp in overworldEntities) kvp.Value.OnAfterDeserialization(kvp.Key);
            if (overworldActions != null) foreach (var kvp in overworldActions) kvp.Value.OnAfterDeserialization(kvp.Key);
            if (combatActions != null) foreach (var kvp in combatActions) kvp.Value.OnAfterDeserialization(kvp.Key);
        }
    }

    /// <summary>
    /// Flat campaign record; the format 0 upgrade splits it into core, stats and world containers,
    /// and fields it does not copy are not carried forward.
    /// </summary>
    [Serializable]
    public class DataContainerSavedCampaign_V0 : DataContainerUnique
    {
        public string state;
        public bool worldGenerated;
        public int seed;

        public long timeInSystem;

        public float time = 0;
        public float timeScale = 0;

        public int combatLevelReached;

        public bool combatIncoming;
        public string combatScenarioKey;
        public string combatAreaKey;
        public string combatSiteNameInternal;
        
        public int pilots;
        public int units;
        public float unitsLevelAverage;
        public string province;
        public int provincesControlled;

        /// <summary>
        /// Starts as an empty list, so a save without this field still gives the upgrade a count to
        /// read.
        /// </summary>
        public List<string> squad = new List<string>();

        public float eventEvaluationCooldownShort;
        public float eventEvaluationCooldownMedium;
        public float eventEvaluationCooldownLong;
        public DataBlockSavedOverworldEvent eventInProgress;

        public HashSet<string> tutorialsActivated = new HashSet<string>();
    }

    /// <summary>
    /// Combat state used by both formats 0 and 1; the upgrade passes the same instance through
    /// unchanged.
    /// </summary>
    [Serializable]
    public class DataContainerSavedCombat_V0 : DataContainerUnique
    {
        // Turn number
        public float time;
        public int turn;

        // Current/last step
        public string stepCurrent;

        // Selected unit persistent key
        public string selectedUnit;

        public Dictionary<string, System.Collections.Generic.HashSet<int>> spawnLookup;

        // Camera focus and orientation
        public DataBlockSavedCameraState cameraState;
    }
}
