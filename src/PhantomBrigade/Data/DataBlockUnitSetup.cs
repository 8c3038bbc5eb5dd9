/*
 * Serializable description of one unit to set up: its faction, level and preset, an optional speed
 * override, combat control and spawn settings, and optional custom internal names.
 */
using UnityEngine;
using Sirenix.OdinInspector;

namespace PhantomBrigade.Data
{
    [System.Serializable]
    public class DataBlockUnitSetup
    {
        // Primary fields
        public System.String faction = "Invaders";
        /// <summary>
        /// Defaults to true, while the unit preset reference starts null.
        /// </summary>
        public System.Boolean unitFromLibrary = true;
        public System.Int32 level = 1;
        public DataContainerUnitPreset unit;

        // Speed override
        public System.Boolean speedFromBlueprint = true;
        /// <summary>
        /// Speed comes from the blueprint by default; the override flag and value start as false
        /// and zero.
        /// </summary>
        public System.Boolean speedOverrideUsed;
        public System.Single speedOverride;

        // Combat info
        public DataBlockUnitSetupCombat combatInfo;

        public System.String pilotNameInternalCustom;
        public System.String unitNameInternalCustom;
        public System.String unitPresetName;

        // Empty constructor for serialization/interface purposes
        public DataBlockUnitSetup()
        {
        }
    }
    /// <summary>
    /// Combat control and placement: visibility, player or AI control with a planning key, and a
    /// preferred spawn given by group and index. Position and rotation are both Vector3, so
    /// rotation is stored as three values rather than a Quaternion.
    /// </summary>
    [System.Serializable]
    public class DataBlockUnitSetupCombat
    {
        public System.Boolean isVisible;
        public System.Boolean isPlayerControlled;
        public System.Boolean isAIControlled;
        public System.String aiPlanningKey;

        public System.Boolean preferredSpawnUsed;
        public System.String preferredSpawnGroup;
        public System.Int32 preferredSpawnIndex;

        public Vector3 position;
        public Vector3 rotation;
    }
}
