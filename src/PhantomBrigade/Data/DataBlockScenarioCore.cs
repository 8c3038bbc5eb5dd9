/*
 * Scenario-wide settings block covering timing, music, intro and a set of feature switches, plus
 * optional briefing, exit and weather overrides. DataContainerScenario holds it twice, as core and
 * as coreProc, the processed copy that the YAML serializer ignores.
 */
using System;
using System.Collections.Generic;
using PhantomBrigade.Functions;
using UnityEngine;

namespace PhantomBrigade.Data
{
    public class DataBlockScenarioCore
    {
        public bool timeLocked;
        public System.Single time;
        public System.Boolean loadImmediately;
        public System.Boolean musicDynamic;
        public DataBlockScenarioMusicCustom musicCustom;
        public DataBlockAreaIntro introOverride;

        /// <summary>
        /// Starts as an empty string, not null, on a freshly built block.
        /// </summary>
        public System.String stepOnStart = string.Empty;
        /// <summary>
        /// The eight ...Used switches all default to true, so each feature is on unless the data
        /// turns it off.
        /// </summary>
        public System.Boolean scalingUsed = true;
        public System.Boolean externalBranchUsed = true;
        public System.Boolean externalLevelUsed = true;
        public System.Boolean reinforcementsUsed = true;
        public System.Boolean replayUsed = true;
        public System.Boolean unitLossUsed = true;
        public System.Boolean lootingUsed = true;
        public System.Boolean introUsed = true;

        // Standard fields
        public System.Collections.Generic.List<DataBlockScenarioSlot> briefingSpawnHighlights = default;
        /// <summary>
        /// Like the highlight list above, these blocks stay null until the data supplies them, so
        /// readers must handle null.
        /// </summary>
        public System.Collections.Generic.List<DataBlockScenarioBriefingGroup> briefingGroupsInjected = default;
        public DataBlockScenarioBriefingUnitCounts briefingUnitsInjected = default;
        public System.Collections.Generic.HashSet<System.String> actionBlocklist = default;
        public DataBlockScenarioExitBehaviour customExitBehaviour = default;
        public DataBlockFloat01 weatherOverridePrecipitation = default;
        public DataBlockFloat weatherOverrideTemperature = default;

        // Empty constructor for serialization/interface purposes
        public DataBlockScenarioCore()
        {
        }
    }
    /// <summary>
    /// Music override that names a linear state by key; the key starts empty, not null.
    /// </summary>
    public class DataBlockScenarioMusicCustom
    {
        public System.String linearStateKey = string.Empty;
    }
}
