/*
 * Describes the format 1 save layout, where the flat campaign record is split into metadata, core,
 * stats and world sections beside the keyed collections. The after-deserialization hook cascades
 * through every non-null section and hands each dictionary entry its key. UpgradeDataFromFormat0
 * builds this container, and UpgradeDataFromFormat1 copies its sections into the current save
 * container.
 */
using System;
using System.Collections.Generic;

using PhantomBrigade.Game;

namespace PhantomBrigade.Data
{
    [Serializable]
    public class DataContainerSave_V1 : DataContainerUnique
    {
        // Containers
        public DataContainerSavedMetadata metadata;
        public DataContainerSavedCore core;
        public DataContainerSavedStats stats;
        public DataContainerSavedWorld world;
        /// <summary>
        /// Uses the format 0 combat type, so the first upgrade can assign the old combat state
        /// directly.
        /// </summary>
        public DataContainerSavedCombat_V0 combat;
        public SortedDictionary<string, DataContainerSavedUnit> units;
        public SortedDictionary<string, DataContainerSavedPilot> pilots;

        // Overworld containers
        public SortedDictionary<string, DataContainerSavedOverworldProvince> provinces;
        public SortedDictionary<string, DataContainerSavedOverworldEntity> overworldEntities;
        public SortedDictionary<string, DataContainerSavedOverworldAction> overworldActions;
        public SortedDictionary<string, DataContainerSavedAction> combatActions;

        /// <summary>
        /// Same order as format 0, with metadata, core, stats and world taking the place of the
        /// campaign record; null sections are skipped.
        /// </summary>
        public override void OnAfterDeserialization()
        {
            base.OnAfterDeserialization();
            if (metadata != null) metadata.OnAfterDeserialization();
            if (core != null) core.OnAfterDeserialization();
            if (stats != null) stats.OnAfterDeserialization();
            if (world != null) world.OnAfterDeserialization();
            if (combat != null) combat.OnAfterDeserialization();
            if (provinces != null) foreach (var kvp in provinces) kvp.Value.OnAfterDeserialization(kvp.Key);
            if (units != null) foreach (var kvp in units) kvp.Value.OnAfterDeserialization(kvp.Key);
            if (pilots != null) foreach (var kvp in pilots) kvp.Value.OnAfterDeserialization(kvp.Key);
            if (overworldEntities != null) foreach (var kvp in overworldEntities) kvp.Value.OnAfterDeserialization(kvp.Key);
            if (overworldActions != null) foreach (var kvp in overworldActions) kvp.Value.OnAfterDeserialization(kvp.Key);
            if (combatActions != null) foreach (var kvp in combatActions) kvp.Value.OnAfterDeserialization(kvp.Key);
        }
    }
}
