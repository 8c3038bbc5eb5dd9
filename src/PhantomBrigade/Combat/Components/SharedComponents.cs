using System.Collections.Generic;
using UnityEngine;
using Entitas;
using Entitas.CodeGeneration.Attributes;
using Pathfinding;
using Entitas.VisualDebugging.Unity;

namespace PhantomBrigade.Combat.Components
{
	//--------------
	//--AUDIO--BASE-
	//--------------

	[Combat, FlagPrefix(""), Unique]
	public sealed class Simulating : IComponent {}

	[Unique, Combat]
	public sealed class MusicRefreshRequired : IComponent {}

	[Unique, Combat]
	public sealed class MusicDynamic : IComponent {}

	[Unique, Combat]
	public sealed class MusicDynamicMood : IComponent {public string s;}

	[Unique, Combat]
	public sealed class MusicDynamicIntensity : IComponent {public float f;}

	[Combat, Unique]
	public sealed class MusicDynamicExecutionAllowed : IComponent {}

	[Combat, Unique]
	public sealed class MusicReactiveDisabled : IComponent {}

	/// <summary>
	/// Both counters are whole numbers and describe the reactive music state for the current turn.
	/// </summary>
	[Unique, Combat]
	public sealed class MusicReactiveStatus : IComponent {public int turn, progress;}

	[Combat, Unique]
	public sealed class MusicReactiveModifier : IComponent
	{
		/// <summary>
		/// Absolute and Relative are the two ways value can be read; the shown code does not apply
		/// either mode itself.
		/// </summary>
		public enum Mode
		{
			Absolute,
			Relative,
		}
		public Mode mode;
		public int value;
		public int numberOfTurns;
		public bool pauseEvaluation;
	}

	[Unique, Combat]
	public sealed class CombatListener : IComponent
	{
		public Vector3 position;
	}

	//--------
	//--VIEW--
	//--------

	[Combat]
	public sealed class CombatViewComponent : IComponent 
	{
		public View.CombatView view;
	}

	[Combat]
	public sealed class PuppetViewComponent : IComponent
	{
		public View.CombatPuppetView view;
	}

	[Combat]
	public sealed class ProjectionViewComponent : IComponent 
	{
		public View.ProjectedCombatView view;
	}

	[Combat]
	public sealed class MechAnimationViewComponent : IComponent 
	{
		public View.CombatMechAnimationView view;
	}

	[Combat]
	public sealed class TankAnimationViewComponent : IComponent 
	{
		public View.CombatTankAnimationView view;
	}

	//-----------
	//--SPAWNS--
	//-----------

	[Combat, Cleanup(CleanupMode.RemoveComponent)]
	public sealed class SpawnRequest : IComponent
	{
		public string pointID;
	}

	[Combat]
	public sealed class SpawnPoint : IComponent
	{
		/// <summary>
		/// PrimaryEntityIndex means each key maps to exactly one entity, so two spawn points
		/// sharing a key conflict in the generated index.
		/// </summary>
		[PrimaryEntityIndex]
		public string key;
	}

	//------------
	//--TIME--OF--
	//------------

	[Combat, Unique]
	public sealed class CurrentTurn : IComponent
	{
		public int i;
	}

	[Combat, Unique]
	public sealed class TurnLength : IComponent
	{
		public int i;
	}

	[Combat, Unique]
	public sealed class PredictionEnabled : IComponent { }

	[Combat, Unique]
	public sealed class PredictionBootable : IComponent {}

	[Combat, Unique]
	public sealed class PredictionTime : IComponent {public float f;}

	[Combat, Unique]
	public sealed class PredictionTimeTarget : IComponent {public float f;}

	/// <summary>
	/// Target time and the current SimulationTime below are separate values, so the simulation can
	/// advance toward the target over steps.
	/// </summary>
	[Combat, Unique]
	public sealed class SimulationTargetTime : IComponent {public float f;}

	[Combat, Unique]
	public sealed class SimulationStandardTimeScale : IComponent { public float f; }

	/// <summary>
	/// Target and current scale are kept apart so the live scale can move toward the target scale.
	/// </summary>
	[Combat, Unique]
	public sealed class SimulationTargetTimeScale : IComponent {public float f;}

	[Combat, Unique]
	public sealed class SimulationTimeScale : IComponent { public float f; }

	[Combat, Unique]
	public sealed class SimulationTime : IComponent
	{
		public float f;
	}

	[Combat, Unique]
	public sealed class SimulationDeltaTime : IComponent
	{
		public float f;
	}

	[Combat, Unique]
	public sealed class RealTimeAtTurnStart : IComponent
	{
		public float f;
	}

	[Combat, Unique]
	public sealed class RealTimeAtStepStart : IComponent
	{
		public float f;
	}

	//------------
	//--PHYSICS--
	//------------

	[Combat]
	public sealed class Velocity : IComponent
	{
		public Vector3 v;
	}

    [Combat]
    public sealed class VelocityVertical : IComponent
    {
		public float f;
    }

	[Combat]
	public sealed class AngularVelocity : IComponent
	{
		public Vector3 v;
	}

	[Combat]
	public sealed class AngularVelocityHistory : IComponent
	{
		/// <summary>
		/// Stored as a Vector2 pair, not a vector in space; its meaning comes from the systems that
		/// write it.
		/// </summary>
		public Vector2 range;
	}

	[Unique, Combat]
	public sealed class PhysicsStep : IComponent
	{
		public int i;
	}

	/// <summary>
	/// Step length in seconds pairs with the PhysicsStep counter, e.g. step 10 at 0.02 s gives 0.2
	/// s of simulated time.
	/// </summary>
	[Unique, Combat]
	public sealed class PhysicsStepLength : IComponent
	{
		public float f;
	}

	//--------------
	//--PATHFINDING-
	//--------------

	[Unique, Combat, DontDrawComponent]
	public sealed class PathfindingLink : IComponent
	{
		/// <summary>
		/// Holds references to scene objects, not copies; this component only stores them and does
		/// not control their lifetime.
		/// </summary>
		public AstarPath pathfinder;
		public PhantomNavGraph graph;
	}

	[Unique, Combat]
	public sealed class MapBounds : IComponent
    {
		public Bounds b;
    }

	//--------------
	//--POSITIONS---
	//--------------

	[Combat]
	public sealed class ProjectedPosition : IComponent
	{
		public Vector3 v;
	}

	[Combat]
	public sealed class ProjectedRotation : IComponent
	{
		public Quaternion q;
	}

	[Combat]
	public sealed class LocalCenterPoint : IComponent
	{
		public Vector3 v;
	}

	//--------------------------
	//--PAINTING---------------
	//--------------------------

	[Combat]
	public sealed class Painted : IComponent {}

	//-------------
	//--DAMAGING---
	//-------------

	[Combat]
	public sealed class Crashable : IComponent {}

	[Combat]
	public sealed class Crashing : IComponent {}

	[Combat]
	public sealed class Concussed : IComponent {}

	[Combat]
	public sealed class EmergencyVenting : IComponent { }

	[Combat]
	public sealed class DamageEvent : IComponent 
	{
	}

	[Combat]
	public sealed class DamageGroup : IComponent
	{
		public DamageEventGroup e;
	}

	[Combat]
	public sealed class DamageEventShielded : IComponent 
	{
	}

	[Combat]
	public sealed class DamageOptimal : IComponent { }

	[Combat]
	public sealed class DamageFromRicochet : IComponent { }

	[Combat]
	public sealed class ExecutionHistory : IComponent
	{
		public ExecutionHistoryFlags flags;
		public ExecutionHistoryValues values;
	}

	/// <summary>
	/// Plain class rather than a component: it is held by reference inside ExecutionHistory, so
	/// Clear resets it in place for every holder of that reference.
	/// </summary>
	public class ExecutionHistoryValues
	{
		public float lostIntegrity;
		public float lostBarrier;
		public float lostPilotHealth;
		public float lostStability;
		public float addedHeat;

		/// <summary>
		/// Resets every accumulated loss to zero; fields added here later must also be reset or
		/// they carry over between clears.
		/// </summary>
		public void Clear()
		{
			lostIntegrity = 0f;
			lostBarrier = 0f;
			lostPilotHealth = 0f;
			lostStability = 0f;
			addedHeat = 0f;
		}
	}

	/// <summary>
	/// Also a plain class referenced from ExecutionHistory; Clear mutates the shared instance
	/// instead of replacing it.
	/// </summary>
	public class ExecutionHistoryFlags
	{
		//used to calculate failure due to socket loss
		public bool lostSocketCore;
		public bool lostSocketSecondary;
		public bool lostSocketLeftOptional;
		public bool lostSocketRightOptional;
		public bool lostSocketLeftEquipment;
		public bool lostSocketRightEquipment;

		//stat-based failures, tuned to be performed after X actions
		public bool hadCrash;
		public bool hadReaction;
		public bool hadOverheated;
		public bool hadDetection;

		/// <summary>
		/// Every flag returns to false; a flag added to this class but not to Clear stays set
		/// across clears.
		/// </summary>
		public void Clear()
		{
			//damages or other influences upon process flow remove those flags
			lostSocketCore = false;
			lostSocketSecondary = false;
			lostSocketLeftOptional = false;
			lostSocketRightOptional = false;
			lostSocketLeftEquipment = false;
			lostSocketRightEquipment = false;

			hadCrash = false;
			hadReaction = false;
			hadOverheated = false;
			hadDetection = false;
		}
	}

	[Combat]
	public sealed class Delay : IComponent
	{
		public float f;
	}

	[Combat]
	public sealed class EventTargetEntity : IComponent
	{
		/// <summary>
		/// Entities are linked by combat id rather than by entity reference, so a lookup through
		/// the id is needed to resolve the target.
		/// </summary>
		public int combatID;
	}

	[Combat]
	public sealed class EventSourceEntity : IComponent
	{
		public int combatID;
	}

	[Combat]
	public sealed class InflictedBuildup : IComponent
	{
		public string key;
		public float amount;
	}

	[Combat]
	public sealed class InflictedDamage : IComponent
	{
		//actual amount of integrity/barrier damage
		public float f;
	}

	[Combat]
	public sealed class InflictedDamageNormalized: IComponent {}

    [Combat]
    public sealed class DamageEventInternal : IComponent { }

    [Combat]
    public sealed class DamageSplash : IComponent {}

    [Combat]
    public sealed class DamageHeat : IComponent {}

    [Combat]
    public sealed class ImpactSplash : IComponent { }

    /// <summary>
    /// Empty FlagPrefix, same as Simulating, so the generated flag uses the bare component name.
    /// </summary>
    [Combat, FlagPrefix("")]
    public sealed class ImpactSplashOnDamage : IComponent { }

	[Combat]
	public sealed class DamageDispersed: IComponent {}

	[Combat]
	public sealed class InflictedImpact : IComponent
	{
		public float f;
	}

	[Combat]
	public sealed class InflictedConcussion : IComponent
	{
		public float f;
	}

	// A tracker of projectile penetration stats/info
	[Combat]
	public sealed class ProjectilePenetrationInfo : IComponent
	{
		/// <summary>
		/// Together with unitCost and geomCost this describes the charge budget, e.g. a maximum of
		/// 3 with unitCost 1 and geomCost 1 leaves 1 charge.
		/// </summary>
		public int maxPenetrationCharges; // How many charges this projectile is allowed to have maximally from weapon data
		public int unitCost; // How many charges this penetration has cost from hitting units
		public int geomCost; // How many charges this penetration has cost from hitting geom
		public float damageScalingMultipler; // The penetrator will apply this damage multiplier when sending a damage event
		public int unitsHit;
		public float geomPenetrationDist;
		public float insideDistance;
		/// <summary>
		/// Holds a unit id only when the last hit cost a charge, as the field comment says.
		/// </summary>
		public int lastUnitHitId; // This will be set to a valid unit id if it unit cost a charge last hit
	}

	// A tracking component each unit hit event (projectile only).
	[Combat]
	public sealed class UnitHit : IComponent
	{
		public int sourcePersistentEntityId;
		public bool isCollidedEntityFriendly;
	}

	[Combat]
	public sealed class InflictedHeat : IComponent
	{
		//used to calculate entity temperature in rations
		public float f;
	}

	[Combat]
	public sealed class InflictedStagger : IComponent
	{
		public float f;
	}

	[Combat]
	public sealed class StaggerDebuff : IComponent
	{
		public float amount;
	}

	[Combat]
	public sealed class HitAnimationVector : IComponent
	{
		//world-space mod for hit animation (recoil) that's used to increase or decrease the effect
		public Vector3 v;
	}

	[Combat]
	public sealed class HitDirectionModifiers : IComponent
	{
		//used by damage unit to get limb results, including custom ones, from standard body part hit calculation
		public Dictionary<string, float> s;
	}

	[Combat]
	public sealed class RicochetChance : IComponent
	{
		//used to decide whether a hit would even be a ricochet
		public float f;
	}

	[Combat]
	public sealed class FlightInfo : IComponent
	{
		//lifetime of the projectile, used for calculating the distance accuracy falloff over time
		public float time;
		//distance from this point, used calculating the distance accuracy falloff over distance
		public float distance;
		//origin of the projectile, its starting point
		public Vector3 origin;
		//position of the projectile on the previous FixedUpdate tick
		public Vector3 positionLast;
	}

	[Combat]
	public sealed class LastDamagedTime : IComponent
	{
		//time since the unit last took damage
		public float t;
	}

	[Combat]
	public sealed class BarrierDamaged : IComponent { }

	[Combat]
	public sealed class BarrierRegenerating : IComponent { }

	//----------------
	//--LIVE--REBAKE-
	//----------------

	[Unique, Combat]
	public sealed class PathRescanRequest : IComponent {}

	[Unique, Combat]
	public sealed class UpdateAmbient: IComponent {}

	[Unique, Combat]
	public sealed class UpdateReflection: IComponent {}

    [Unique, Combat]
    public sealed class UpdateSettings: IComponent { }

    // Records how many entities per group are assigned to each spawn point
    [Unique, Combat]
    public sealed class SpawnLookupPerGroup : IComponent
    {
		/// <summary>
		/// Keyed by group name; the HashSet keeps each index only once, so adding an index a second
		/// time does not change the set.
		/// </summary>
		public Dictionary<string, HashSet<int>> indexesUsedPerGroup;
    }

    //-------------------
    //--TIME---OF---DAY-
    //-------------------

    [Unique, Combat]
	public sealed class TimeOfDay : IComponent
	{
		public float f;
	}

	//-------------------
	//--DESTRUCIBLES---
	//-------------------

	[Unique, Combat]
	public sealed class DestructionCount : IComponent
	{
		public int i;
	}

	//-------------------
	//--REWIRED----------
	//-------------------

	[Unique, Combat]
	public sealed class PlayerIdle : IComponent
	{
	}

    //----------------
    //--ENERGY BEAMS--
    //----------------

    //This component will be attached to entity with the purpose of emitting a beam
    [Combat]
    public sealed class EnergyBeamEmission : IComponent
    {
        public Vector3 startPt;
        public Vector3 tgtPt;
    }

    [Combat]
    public sealed class CreationTime : IComponent
    {
        public float f;
    }

    [Combat]
    public sealed class BeamStats : IComponent
    {
        // How far the beam tracer can travel before stopping (increases with each reflection)
        public float weaponRangeMax;

        // Aoe radius that we will use when assigning damage
        public float weaponDamageRadius;

        // Damage buildup (i.e. Kick) that is applied after each reflection
        public float weaponDamageBuildup;

        // How fast the tracer should move in world space towards weaponRangeMax
        public float weaponProjectileSpeed;

        // The limit angle on deciding whether a raycast with a surface was reflected or absorbed
        public float reflectionAngleLimit;
    }

    [Combat]
    public sealed class OwnerEntity : IComponent
    {
        public int ownerId;
    }

    [Combat]
    public sealed class EnergyBeamProjection : IComponent
    {
        public Vector3 startPt;
        public Vector3 endPt;
    }

    // A simple timer component that we use to track whether we should tick the damage for a entity
    [Combat]
    public sealed class BeamDamageTickAccumulator : IComponent
    {
        /// <summary>
        /// Accumulated time that the beam systems compare against a tick interval; the component
        /// holds only the running value.
        /// </summary>
        public float f;
    }

    [Combat]
    public sealed class BeamDamageVulnerability : IComponent
    {
        /// <summary>
        /// The stored multiplier and decay pause are only data here; the systems that read them
        /// decide how they are used.
        /// </summary>
        public float multiplier;
        public float decayPause;
    }

    // This component tracks a beam reflector like mirrors
    [Combat]
    public sealed class BeamReflector : IComponent
    {
        public int targetEntId;
        public Vector3 targetPos;
        /// <summary>
        /// A dot product value, so for unit vectors it falls between -1 and 1.
        /// </summary>
        public float angleDot;
        public int ownerId;
    }

    // This component has a list of entity ids that it's parent has created
    [Combat]
    public sealed class BeamChild : IComponent
    {
        /// <summary>
        /// A single id per component, so an entity holding this component links to exactly one
        /// child.
        /// </summary>
        public int entId;
    }

    [Combat]
    public sealed class BeamParent : IComponent
    {
        /// <summary>
        /// A generation matches a parent with the tracer wave it currently targets; entId below
        /// points back to that parent.
        /// </summary>
        public int generationId; //The generation of tracers that this parent knows the target for

        public int entId; //The parent id of this succesor tracer
    }

    // This component has a target combat id to point towards when updating a list of recipients that have been a target at least once
    [Combat]
    public sealed class BeamEmitter : IComponent
    {
        /// <summary>
        /// Holds a combat id, the same kind of id used by EventTargetEntity and EventSourceEntity.
        /// </summary>
        public int combatID;
    }

    [Unique, Combat]
    public sealed class UnlockAchievementCombat : IComponent
	{
		/// <summary>
		/// Unique list shared through the context; the component only stores the reference, so
		/// holders see the same list.
		/// </summary>
		public List<string> unlockAchievements;
    }

    [Unique, Combat]
    public sealed class AlliesOverheat: IComponent {}

    [Unique, Combat]
    public sealed class TotalEnemiesDestroyedThisTurn : IComponent
    {
        public int i;
    }
}
