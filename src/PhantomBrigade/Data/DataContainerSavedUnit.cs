using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using PhantomBrigade.Game;
using PhantomBrigade.Combat.Components;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// Post-repair state attached to a unit through repairStatus.
    /// </summary>
    public class DataBlockRepairSaved
    {
        public bool paused;
        /// <summary>
        /// Kept as a fraction rather than absolute points.
        /// </summary>
        public float ehpNormalized;
    }

    /// <summary>
    /// Saved unit record. The save collections key it by persistent name, and that key is passed to
    /// OnAfterDeserialization.
    /// </summary>
    [Serializable]
    public class DataContainerSavedUnit : DataContainer
    {
        // Unit identification data - set by id construct call
        public UnitIdentification id;
        public DataBlockIdentifiable identifiable;
        public string preset;
        public string blueprint;
        public string pilotName;
        public string faction;
        public string parentEntityName;
        public string livery;
        public bool salvageable;
        public bool wrecked = false;
        
        // Combat status
        public DataBlockSavedCombatStatus combatStatus;
        
        // Untyped post-repair status
        public DataBlockRepairSaved repairStatus;
        
        // Post-repair memory that needs to be persistent for other stuff
        public SortedDictionary<string, float> eventMemory;
        public SortedDictionary<string, CustomMemoryValue> customMemory;
         
        // Unit description data
        public Dictionary<string, DataBlockSavedPart> parts;

        /// <summary>
        /// Guarantees parts is never null after loading, so callers can enumerate or add to it
        /// without checks. A save with no parts gives an empty map.
        /// </summary>
        public override void OnAfterDeserialization(string key)
        {
            // The base runs first with the same key, before the parts map is repaired.
            base.OnAfterDeserialization(key);
            if (parts == null)
            {
                parts = new Dictionary<string, DataBlockSavedPart>();
            }
        }
    }

    /// <summary>
    /// One timed status on a unit. The start and update times and both durations are stored, so a
    /// running status can resume part way through.
    /// </summary>
    public class DataBlockSavedUnitStatusState
    {
        public string key;
        public float timeOnStart;
        public float timeOnUpdate;
        public float durationFull;
        public float durationUpdate;
    }

    /// <summary>
    /// Combat-only state of a unit. The parent step, state, activation index and group index
    /// together locate where the unit was spawned.
    /// </summary>
    [Serializable]
    public class DataBlockSavedCombatStatus
    {
        public string parentStep; // Step that created the entity
        public string parentState; // State that created the entity
        public int parentStateActivationIndex; // State activation index used to look up start position
        public int unitGroupIndex; // Index of unit in spawning state
        public bool disposable;
        public bool visible; // Is in combat at all?
        public bool playerControllable; // Is controllable by player?
        public bool aiControllable; // Is controllable by AI and should be considered for engagement?
        public string aiBehavior; // What is AI supposed to do?
        public string aiTargeting; // What is AI supposed to target - set through function dispatch;
        /// <summary>
        /// Position and rotation are Vector3 here, while DataBlockSavedUnitCompositeChild stores
        /// its rotation as a Quaternion.
        /// </summary>
        public Vector3 position; // Current position
        public Vector3 rotation; // Current rotation
        public bool deployed;
        public float arrivalTime; // when was the unit deployed into current combat?
        /// <summary>
        /// A HashSet, so repeated tags collapse into one.
        /// </summary>
        public HashSet<string> scenarioTags; // custom-provided tags applied to unit in scenario definition
        public Vector3 aiDestination;
        public DataBlockSavedUnitBarrierRepairCharges repairCharges;
        public DataBlockSavedCombatLandingDataMain landingDataMain;
        public DataBlockSavedCombatLandingDataCustom landingDataCustom;
        public DataBlockSavedCombatAnimation animation;

        // Various unit statuses
        // - intentionally freeform and not defined with an enum to make sure content creators don't need to touch the serialized container definition
        public Dictionary<string, Vector3> statusBuildups;
        /// <summary>
        /// Buildups are keyed by status name, but nothing in this list type prevents two states
        /// with the same key.
        /// </summary>
        public List<DataBlockSavedUnitStatusState> statusStates;

        public bool unitUncrewed;
        
        public UnitCompositeLink unitCompositeLink;
        public string unitCompositeDamageSender;
        public HashSet<string> unitCompositeEventsAssignedDeath;
        
        public bool unitCompositeParent;
        public UnitCompositeRoot unitCompositeRoot;
        public UnitAnimationOverrides unitAnimationOverrides;
        
        /// <summary>
        /// The child is referenced by persistent unit name, not by entity, so the link still
        /// resolves after a reload.
        /// </summary>
        public DataBlockSavedUnitCompositeChild unitCompositeChild;
        public UnitCompositeChildAnimation unitCompositeChildAnimation;
        
        /// <summary>
        /// Wrapped in a reference block so that a missing override is different from an override of
        /// zero.
        /// </summary>
        public DataBlockFloat movementSpeedOverride;
        public DataBlockFloat rotationSpeedPrimaryOverride;
    }

    /// <summary>
    /// Placement of one composite child, matched to its unit by persistent name.
    /// </summary>
    public class DataBlockSavedUnitCompositeChild
    {
        public string unitPersistentName;
        public Vector3 position;
        public Quaternion rotation;
    }

    /// <summary>
    /// Current charges and their maximum are both stored, so partial charges survive a reload.
    /// </summary>
    [Serializable]
    public class DataBlockSavedUnitBarrierRepairCharges
    {
        public float amount;
        public float max;
        public float costMultiplier;
    }
    
    /// <summary>
    /// Shared landing state. The final position and direction are saved so a landing that has
    /// started can complete in the same place.
    /// </summary>
    [Serializable]
    public class DataBlockSavedCombatLandingDataMain
    {
        public bool started;
        public Vector3 positionFinal;
        public Vector3 directionFinal;
    }

    /// <summary>
    /// Optional landing parameters for custom arrivals: start pose, duration and easing.
    /// </summary>
    [Serializable]
    public class DataBlockSavedCombatLandingDataCustom
    {
        public float duration;
        public Vector3 positionStart;
        public Vector3 directionStart;
        public bool easing;
        public bool convertToAction;
    }

    /// <summary>
    /// The animator state hash plus the playback time let the animation resume at the same point.
    /// </summary>
    [Serializable]
    public class DataBlockSavedCombatAnimation
    {
        public int stateHash;
        public float time;
    }

    // Part-independent subsystem data
    [Serializable]
    public class DataBlockSavedSubsystem
    {
        /// <summary>
        /// Stored per unit, because a part can override the global default blueprint.
        /// </summary>
        public string blueprint;            // Final subsystem used in this unit; it may differ from the global default one if a part overrides it

        public bool destroyed;              // Whether the subsystem has been taken out in combat
        public bool fused;                  // Fusing state
        public bool salvageable;            // Can be salvaged for modules

        /// <summary>
        /// This flag only stops duplicate "salvaged item" events in combat reports. Gameplay does
        /// not read it.
        /// </summary>
        public bool inventoryAdded;         // Has the subsystem been added to salvage inventory yet? Used only to keep combat report displays free of duplicate "salvaged item" events
        public bool favorite = false;

        /// <summary>
        /// Defaults to -1 when no serial has been set.
        /// </summary>
        public int serial = -1;             // Serial number used for display
        public string livery = string.Empty;    // Final livery used for visual base appearance adjustments; it may differ from the global default one if a part overrides it
    }
}
