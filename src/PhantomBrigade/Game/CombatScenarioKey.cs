/*
 * Declares Entitas components for combat setup and outcome, units and deployment, pilots,
 * inventory and campaign progress. Each class only carries data, and other systems read and write
 * it through the generated entity and context members. A class marked Unique can exist on at most
 * one entity in its context, and the generated context accessors reach it directly rather than
 * through a group. Classes without fields act as flags, and FlagPrefix changes the name of the
 * generated flag property from its default is-prefix.
 */
using Entitas;
using Entitas.CodeGeneration.Attributes;
using PhantomBrigade.Data;
using System.Collections.Generic;

namespace PhantomBrigade.Game
{
    [Unique]
    [Persistent]
    public sealed class CombatScenarioKey : IComponent { public string s; public int seed; }

    [Unique]
    [Persistent]
    public sealed class CombatAreaKey : IComponent { public string s; }

    [Persistent]
    [Unique]
    public sealed class CombatSiteLink : IComponent { public int persistentID; }

    /// <summary>
    /// Plain class rather than a component, used as the value type at the bottom of the nested
    /// dictionaries in CombatSetupData; unitGroupSaved is stored as its own flag next to
    /// unitGroupKey and unitGroupGrade rather than being derived from them.
    /// </summary>
    public class CombatSetupStepSlot
    {
        public string spawnGroupKey;

        public bool unitGroupSaved;
        public string unitGroupKey;
        public int unitGroupGrade;
    }

	[Unique]
	[Persistent]
	public sealed class CombatSetupData : IComponent 
	{ 
        /// <summary>
        /// The field initializer means a newly constructed component starts with optional set to
        /// true unless the creating code assigns another value.
        /// </summary>
        public bool optional = true;
        public string spawnKeyPlayer;
        /// <summary>
        /// SortedDictionary keeps the string and int keys in ascending order under the default
        /// comparer, so enumerating this map yields the same order on every run regardless of
        /// insertion order.
        /// </summary>
        public SortedDictionary<string, SortedDictionary<int, CombatSetupStepSlot>> spawnsAndGroupsPerStep;
        /// <summary>
        /// Same layout as spawnsAndGroupsPerStep with one extra int level between the string key
        /// and the slot map, so reaching a slot takes a string key and two int keys.
        /// </summary>
        public SortedDictionary<string, SortedDictionary<int, SortedDictionary<int, CombatSetupStepSlot>>> spawnsAndGroupsPerState;
        /// <summary>
        /// A key that was never added is absent rather than holding zero, so reads need TryGetValue
        /// or ContainsKey to avoid a KeyNotFoundException.
        /// </summary>
        public SortedDictionary<string, int> spawnPointsUsed; 
    }

    [Persistent]
    [Unique]
    public sealed class CombatAdversaryLink : IComponent { public int persistentID; }

    [Unique]
    [Persistent]
    public sealed class CombatLoading : IComponent { }

    [Unique]
    [Persistent]
    public sealed class CombatInProgress : IComponent { }

    /// <summary>
    /// This component and the next one use a plain Dictionary and List rather than the
    /// SortedDictionary used elsewhere in this file, so their entries are not kept in key order.
    /// </summary>
    [Unique]
    [Persistent]
    public sealed class CombatScenarioStateRewardsDelayed : IComponent { public Dictionary<string, int> s; }

    [Unique]
    [Persistent]
    public sealed class CombatScenarioStateCallsDelayed : IComponent { public List<ScenarioStateCallDescription> s; }

    /// <summary>
    /// CombatResolved and CombatOutcomeProcessing carry the same two fields, so any code that
    /// builds one from the other has to copy both playerOutcome and early.
    /// </summary>
    [Persistent]
    [Unique]
    public sealed class CombatResolved : IComponent
    {
        public CombatOutcome playerOutcome;
        public bool early;
    }

    [Persistent]
    [Unique]
    public sealed class CombatOutcomeProcessing : IComponent
    {
        public CombatOutcome playerOutcome;
        public bool early;
    }

    [Persistent]
    [Unique]
    public sealed class CombatOutcomeAINotification : IComponent
    {
        public CombatOutcome playerOutcome;
        public int sitePersistentID;
    }

    [Persistent]
    public sealed class CombatParticipant : IComponent {}

    [Persistent]
    public sealed class CombatParticipantIndirect : IComponent
    {
        public string scenarioStateKey;
        public bool activated;
    }

    [Persistent]
    public sealed class ProvinceOfOrigin : IComponent { public string s; }

    [Persistent]
    public sealed class CombatUnitLevel : IComponent { public int i; }

    /// <summary>
    /// FlagPrefix("has") makes the generated flag property read hasCombatUnits instead of the
    /// default isCombatUnits.
    /// </summary>
    [Persistent]
    [FlagPrefix("has")]
    public sealed class CombatUnits : IComponent {}

    [Persistent]
    public sealed class VirtualPilotGroup : IComponent { public List<DataBlockVirtualPilots> descriptions; }

    [Persistent]
    public sealed class CombatStats : IComponent { public Dictionary<string, float> stats; }

    [Unique]
    [Persistent]
    public sealed class CombatStatsShared : IComponent { public Dictionary<string, float> stats; }

    [Persistent]
    [Unique]
    public sealed class BaseProvinceLevel : IComponent { public int level; }

    [Persistent]
    [Unique]
    public sealed class CombatLevelLast : IComponent { public int i; }

    [Persistent]
    [Unique]
    public sealed class WorkshopLevel : IComponent { public int level; }

    [Persistent]
    public sealed class UnitDeployed : IComponent {} //Shows that a unit has been deployed already

    [Persistent]
    public sealed class UnitDeploymentInfo : IComponent 
    { 
        public bool isPlayerControllable;
        public bool isAIControllable;
        public bool isVisible;
    }

    /// <summary>
    /// Rotation is stored as a Vector3 rather than a Quaternion, so code applying it to a transform
    /// has to convert it first.
    /// </summary>
    [Persistent]
    public sealed class UnitDeploymentLocation : IComponent { public UnityEngine.Vector3 position; public UnityEngine.Vector3 rotation; }

    [Persistent]
    public sealed class MovementSpeedOverride : Entitas.IComponent { public float f; }

    /// <summary>
    /// Values here are float, while InventoryWorkshopCharges below holds int values; both maps are
    /// kept in ascending key order.
    /// </summary>
    [Persistent]
    public sealed class InventoryResources : IComponent { public SortedDictionary<string, float> s; }

    [Persistent]
    public sealed class InventoryWorkshopCharges : IComponent { public SortedDictionary<string, int> s; }

    /// <summary>
    /// A HashSet ignores duplicates, so adding a livery key that is already present leaves the set
    /// unchanged.
    /// </summary>
    [Persistent]
    public sealed class InventoryLiveries : IComponent { public HashSet<string> s; }

    [Persistent]
    public sealed class BatteryLastUsed : IComponent { public float timestamp; }

    [Persistent]
    public sealed class EquipmentInventory : IComponent { }

    [Persistent]
    public sealed class PlayerBase : IComponent { }

    [Persistent]
    [Unique]
    public sealed class PlayerCombatReady : IComponent { }

    [Persistent]
    [Unique]
    public sealed class PlayerCombatReadinessChecked : IComponent { }

    [Persistent]
    [Unique]
    public sealed class PlayerCombatStats : IComponent
    {
        public float unitThreat;
        public float unitTopLevel;

        public int unitCountReady;
        public int pilotCountReady;
    }

    [Unique]
    [Persistent]
    public sealed class TimeStamps : IComponent
    {
        /// <summary>
        /// Holds one TimeStamp per string key, and assigning to an existing key replaces its
        /// earlier stamp.
        /// </summary>
        public Dictionary<string, TimeStamp> s;
    }

    [Unique]
    [Persistent]
    public sealed class TutorialsActivated : IComponent
    {
        public HashSet<string> types;
    }

    /// <summary>
    /// FlagPrefix("are") makes the generated flag property read areTutorialsAllowed.
    /// </summary>
    [Persistent]
    [Unique]
    [FlagPrefix("are")]
    public sealed class TutorialsAllowed : IComponent
    {
    }

    [Unique]
    [Persistent]
    public sealed class Renown : IComponent { public int i; }

    [Persistent]
    public sealed class HopeOnDefeat : IComponent { public int i; }

    [Persistent]
    public sealed class AccessStatus : IComponent { public int i; }

    [Persistent]
    public sealed class ProvinceTag : IComponent { }

    [Persistent]
    public sealed class ThreatRatingBase : IComponent { public int f; }

    [Persistent]
    public sealed class ThreatRatingEscalated : IComponent { public int f; }

    [Persistent]
    public sealed class UnitBarrierRepairCharges : IComponent
    {
        public float amount;
        public float max;

        public float costMultiplier;
    }

    [Persistent]
    public sealed class RepairStatus : IComponent
    {
        public bool paused;
        public float ehpNormalized;
    }

    [Persistent]
    public sealed class PilotHealth : IComponent { public float f; }

    [Persistent]
    public sealed class PilotStats : IComponent
    {
        public float healthLimit;
        public float concussionOffset;
    }

    [Persistent]
    public sealed class PilotConcussionInputs : IComponent
    {
        public float healthOrigin;
        public float concussionThreshold;
    }

    [Persistent]
    public sealed class PilotOrigin : IComponent
    {
        public string homeSettlement;
        public string homeProvince;
    }

    [Persistent]
    public sealed class PilotAppearance : IComponent { public DataBlockPilotAppearance data; }

    /// <summary>
    /// Holds a reference to a Unity Texture2D; the component neither creates nor destroys the
    /// texture, so releasing it is left to the code that assigns it.
    /// </summary>
    [Persistent]
    public sealed class PilotAppearanceRender : IComponent { public UnityEngine.Texture2D tex; }

    [Persistent]
    public sealed class PilotPersonality : IComponent { public string key; }
}
