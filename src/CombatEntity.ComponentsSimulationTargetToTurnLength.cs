/*
 * Gives CombatEntity typed accessors for a run of combat components, each stored in a fixed slot
 * numbered by CombatComponentsLookup. Value components get a getter, a has-check, and Add, Replace
 * and Remove methods. Add and Replace take an instance from CreateComponent, write the new field
 * value into it, then hand it to the Entitas base entity under the same index. Marker components
 * carry no written data and appear as one bool property whose setter adds or removes the
 * component. All state sits in the base entity's component slots, and these members only read and
 * write those slots.
 */
using Entitas;
using PhantomBrigade.Action.Components;
using PhantomBrigade.Combat.Components;
using PhantomBrigade.Combat.View;
using PhantomBrigade.Components;
using System.Collections.Generic;
using UnityEngine;

public sealed partial class CombatEntity : Entity, IAssetEntity, IAssetKeyEntity, IAssetLinkEntity, IContextLinkPersistentEntity, IDestroyedEntity, IDurationEntity, IFacingEntity, IHiddenEntity, IIdEntity, IPositionEntity, IRotationEntity, IScaleEntity, IStartTimeEntity, ITransformLinkEntity, IUnitTagEntity {
	/// <summary>
	/// ReplaceComponent on an Entitas entity also fills an empty slot, so this can set the target
	/// time for the first time. A new instance is attached on every call, even when newF equals the
	/// stored value, so a replace event is raised each time.
	/// </summary>
	public void ReplaceSimulationTargetTime(float newF) {
		var index = CombatComponentsLookup.SimulationTargetTime;
		// CreateComponent reuses an instance from the slot's component pool when one is waiting.
		// Its field may hold a stale value until the next line overwrites it.
		var component = (SimulationTargetTime)CreateComponent(index, typeof(SimulationTargetTime));
		component.f = newF;
		ReplaceComponent(index, component);
	}
	/// <summary>
	/// The Entitas base entity rejects removing a component the entity does not have, so callers
	/// check the matching has-property first when they are unsure.
	/// </summary>
	public void RemoveSimulationTargetTime() {
		RemoveComponent(CombatComponentsLookup.SimulationTargetTime);
	}

	/// <summary>
	/// The getter casts whatever sits in the slot. Reading it while hasSimulationTargetTimeScale is
	/// false fails inside GetComponent instead of returning null.
	/// </summary>
	public SimulationTargetTimeScale simulationTargetTimeScale { get { return (SimulationTargetTimeScale)GetComponent(CombatComponentsLookup.SimulationTargetTimeScale); } }
	public bool hasSimulationTargetTimeScale { get { return HasComponent(CombatComponentsLookup.SimulationTargetTimeScale); } }

	/// <summary>
	/// AddComponent expects an empty slot and fails if the entity already has this component.
	/// ReplaceSimulationTargetTimeScale handles both the empty and the filled case.
	/// </summary>
	public void AddSimulationTargetTimeScale(float newF) {
		var index = CombatComponentsLookup.SimulationTargetTimeScale;
		var component = (SimulationTargetTimeScale)CreateComponent(index, typeof(SimulationTargetTimeScale));
		component.f = newF;
		AddComponent(index, component);
	}

	/// <summary>
	/// The scale is stored exactly as passed. Zero or negative values are not rejected here, so any
	/// range rule belongs to the code that reads simulationTargetTimeScale.f.
	/// </summary>
	public void ReplaceSimulationTargetTimeScale(float newF) {
		var index = CombatComponentsLookup.SimulationTargetTimeScale;
		var component = (SimulationTargetTimeScale)CreateComponent(index, typeof(SimulationTargetTimeScale));
		component.f = newF;
		ReplaceComponent(index, component);
	}

	public void RemoveSimulationTargetTimeScale() {
		RemoveComponent(CombatComponentsLookup.SimulationTargetTimeScale);
	}

	/// <summary>
	/// SimulationTime uses the same single float field f as SimulationTargetTime and
	/// SimulationTimeScale. Each sits in its own slot, so setting one never changes the others.
	/// </summary>
	public SimulationTime simulationTime { get { return (SimulationTime)GetComponent(CombatComponentsLookup.SimulationTime); } }
	public bool hasSimulationTime { get { return HasComponent(CombatComponentsLookup.SimulationTime); } }

	public void AddSimulationTime(float newF) {
		var index = CombatComponentsLookup.SimulationTime;
		var component = (SimulationTime)CreateComponent(index, typeof(SimulationTime));
		component.f = newF;
		AddComponent(index, component);
	}

	/// <summary>
	/// To move the simulation time forward, read simulationTime.f and replace it with the sum. For
	/// example, 1.5 plus a step of 0.25 is stored as 1.75.
	/// </summary>
	public void ReplaceSimulationTime(float newF) {
		var index = CombatComponentsLookup.SimulationTime;
		var component = (SimulationTime)CreateComponent(index, typeof(SimulationTime));
		component.f = newF;
		ReplaceComponent(index, component);
	}

	public void RemoveSimulationTime() {
		RemoveComponent(CombatComponentsLookup.SimulationTime);
	}

	public SimulationTimeScale simulationTimeScale { get { return (SimulationTimeScale)GetComponent(CombatComponentsLookup.SimulationTimeScale); } }
	public bool hasSimulationTimeScale { get { return HasComponent(CombatComponentsLookup.SimulationTimeScale); } }

	/// <summary>
	/// AddSimulationTimeScale and AddSimulationTargetTimeScale write to different slots. Giving an
	/// entity a target scale does not set its current scale, and the reverse is also true.
	/// </summary>
	public void AddSimulationTimeScale(float newF) {
		var index = CombatComponentsLookup.SimulationTimeScale;
		var component = (SimulationTimeScale)CreateComponent(index, typeof(SimulationTimeScale));
		component.f = newF;
		AddComponent(index, component);
	}

	public void ReplaceSimulationTimeScale(float newF) {
		var index = CombatComponentsLookup.SimulationTimeScale;
		var component = (SimulationTimeScale)CreateComponent(index, typeof(SimulationTimeScale));
		component.f = newF;
		ReplaceComponent(index, component);
	}

	public void RemoveSimulationTimeScale() {
		RemoveComponent(CombatComponentsLookup.SimulationTimeScale);
	}

	public SourceEntity sourceEntity { get { return (SourceEntity)GetComponent(CombatComponentsLookup.SourceEntity); } }
	public bool hasSourceEntity { get { return HasComponent(CombatComponentsLookup.SourceEntity); } }

	/// <summary>
	/// SourceEntity stores an integer combat ID, not an entity reference. Whoever reads
	/// sourceEntity.combatID must resolve that ID back to an entity, and the ID may no longer match
	/// a live one.
	/// </summary>
	public void AddSourceEntity(int newCombatID) {
		var index = CombatComponentsLookup.SourceEntity;
		var component = (SourceEntity)CreateComponent(index, typeof(SourceEntity));
		component.combatID = newCombatID;
		AddComponent(index, component);
	}

	/// <summary>
	/// Replace keeps the entity in the slot's groups but attaches a new component holding the new
	/// ID. The previous ID is not kept anywhere else.
	/// </summary>
	public void ReplaceSourceEntity(int newCombatID) {
		var index = CombatComponentsLookup.SourceEntity;
		var component = (SourceEntity)CreateComponent(index, typeof(SourceEntity));
		component.combatID = newCombatID;
		ReplaceComponent(index, component);
	}

	public void RemoveSourceEntity() {
		RemoveComponent(CombatComponentsLookup.SourceEntity);
	}

	public SpawnLookupPerGroup spawnLookupPerGroup { get { return (SpawnLookupPerGroup)GetComponent(CombatComponentsLookup.SpawnLookupPerGroup); } }
	public bool hasSpawnLookupPerGroup { get { return HasComponent(CombatComponentsLookup.SpawnLookupPerGroup); } }

	/// <summary>
	/// The argument maps a string group key to a set of integer indexes and is assigned to
	/// indexesUsedPerGroup. Nothing here checks it for null or creates an empty dictionary.
	/// </summary>
	public void AddSpawnLookupPerGroup(Dictionary<string, HashSet<int>> newIndexesUsedPerGroup) {
		var index = CombatComponentsLookup.SpawnLookupPerGroup;
		var component = (SpawnLookupPerGroup)CreateComponent(index, typeof(SpawnLookupPerGroup));
		component.indexesUsedPerGroup = newIndexesUsedPerGroup;
		AddComponent(index, component);
	}

	/// <summary>
	/// Replacing attaches a component holding only the given dictionary. Groups and indexes held by
	/// the previous dictionary are not merged into it.
	/// </summary>
	public void ReplaceSpawnLookupPerGroup(Dictionary<string, HashSet<int>> newIndexesUsedPerGroup) {
		var index = CombatComponentsLookup.SpawnLookupPerGroup;
		var component = (SpawnLookupPerGroup)CreateComponent(index, typeof(SpawnLookupPerGroup));
		component.indexesUsedPerGroup = newIndexesUsedPerGroup;
		ReplaceComponent(index, component);
	}

	public void RemoveSpawnLookupPerGroup() {
		RemoveComponent(CombatComponentsLookup.SpawnLookupPerGroup);
	}

	public SpawnPoint spawnPoint { get { return (SpawnPoint)GetComponent(CombatComponentsLookup.SpawnPoint); } }
	public bool hasSpawnPoint { get { return HasComponent(CombatComponentsLookup.SpawnPoint); } }

	/// <summary>
	/// SpawnPoint holds one string in key. The string is not checked for null or empty before it is
	/// attached.
	/// </summary>
	public void AddSpawnPoint(string newKey) {
		var index = CombatComponentsLookup.SpawnPoint;
		var component = (SpawnPoint)CreateComponent(index, typeof(SpawnPoint));
		component.key = newKey;
		AddComponent(index, component);
	}

	public void ReplaceSpawnPoint(string newKey) {
		var index = CombatComponentsLookup.SpawnPoint;
		var component = (SpawnPoint)CreateComponent(index, typeof(SpawnPoint));
		component.key = newKey;
		ReplaceComponent(index, component);
	}

	public void RemoveSpawnPoint() {
		RemoveComponent(CombatComponentsLookup.SpawnPoint);
	}

	public SpawnRequest spawnRequest { get { return (SpawnRequest)GetComponent(CombatComponentsLookup.SpawnRequest); } }
	public bool hasSpawnRequest { get { return HasComponent(CombatComponentsLookup.SpawnRequest); } }

	/// <summary>
	/// SpawnRequest holds one string in pointID. The string is not checked for null or empty, and
	/// it is not matched against any spawn point's key here.
	/// </summary>
	public void AddSpawnRequest(string newPointID) {
		var index = CombatComponentsLookup.SpawnRequest;
		var component = (SpawnRequest)CreateComponent(index, typeof(SpawnRequest));
		component.pointID = newPointID;
		AddComponent(index, component);
	}

	public void ReplaceSpawnRequest(string newPointID) {
		var index = CombatComponentsLookup.SpawnRequest;
		var component = (SpawnRequest)CreateComponent(index, typeof(SpawnRequest));
		component.pointID = newPointID;
		ReplaceComponent(index, component);
	}

	public void RemoveSpawnRequest() {
		RemoveComponent(CombatComponentsLookup.SpawnRequest);
	}

	public StaggerDebuff staggerDebuff { get { return (StaggerDebuff)GetComponent(CombatComponentsLookup.StaggerDebuff); } }
	public bool hasStaggerDebuff { get { return HasComponent(CombatComponentsLookup.StaggerDebuff); } }

	/// <summary>
	/// The stagger amount is written as given, with no clamping or adding. To stack a new debuff on
	/// an existing one, read staggerDebuff.amount and call ReplaceStaggerDebuff with the sum. For
	/// example, 0.3 plus 0.2 is stored as 0.5.
	/// </summary>
	public void AddStaggerDebuff(float newAmount) {
		var index = CombatComponentsLookup.StaggerDebuff;
		var component = (StaggerDebuff)CreateComponent(index, typeof(StaggerDebuff));
		component.amount = newAmount;
		AddComponent(index, component);
	}

	public void ReplaceStaggerDebuff(float newAmount) {
		var index = CombatComponentsLookup.StaggerDebuff;
		var component = (StaggerDebuff)CreateComponent(index, typeof(StaggerDebuff));
		component.amount = newAmount;
		ReplaceComponent(index, component);
	}

	/// <summary>
	/// Removing the debuff drops the whole amount at once. To lower it partly, call
	/// ReplaceStaggerDebuff with the smaller value instead.
	/// </summary>
	public void RemoveStaggerDebuff() {
		RemoveComponent(CombatComponentsLookup.StaggerDebuff);
	}

	/// <summary>
	/// StartTime holds a single float in f, like the simulation time components, but in its own
	/// slot. It is not derived from them.
	/// </summary>
	public StartTime startTime { get { return (StartTime)GetComponent(CombatComponentsLookup.StartTime); } }
	public bool hasStartTime { get { return HasComponent(CombatComponentsLookup.StartTime); } }

	public void AddStartTime(float newF) {
		var index = CombatComponentsLookup.StartTime;
		var component = (StartTime)CreateComponent(index, typeof(StartTime));
		component.f = newF;
		AddComponent(index, component);
	}

	/// <summary>
	/// Replacing the start time does not change any duration or time-to-live stored on the entity.
	/// Each of those is a separate component.
	/// </summary>
	public void ReplaceStartTime(float newF) {
		var index = CombatComponentsLookup.StartTime;
		var component = (StartTime)CreateComponent(index, typeof(StartTime));
		component.f = newF;
		ReplaceComponent(index, component);
	}

	public void RemoveStartTime() {
		RemoveComponent(CombatComponentsLookup.StartTime);
	}

	public StateVisual stateVisual { get { return (StateVisual)GetComponent(CombatComponentsLookup.StateVisual); } }
	public bool hasStateVisual { get { return HasComponent(CombatComponentsLookup.StateVisual); } }

	/// <summary>
	/// StateVisual holds one string key, written as given without checks.
	/// </summary>
	public void AddStateVisual(string newKey) {
		var index = CombatComponentsLookup.StateVisual;
		var component = (StateVisual)CreateComponent(index, typeof(StateVisual));
		component.key = newKey;
		AddComponent(index, component);
	}

	public void ReplaceStateVisual(string newKey) {
		var index = CombatComponentsLookup.StateVisual;
		var component = (StateVisual)CreateComponent(index, typeof(StateVisual));
		component.key = newKey;
		ReplaceComponent(index, component);
	}

	public void RemoveStateVisual() {
		RemoveComponent(CombatComponentsLookup.StateVisual);
	}

	/// <summary>
	/// The setter acts only when the requested state differs from the current one. That keeps it
	/// from adding a second copy or removing a component that is not there. For example, assigning
	/// true twice adds the component once, and the second assignment does nothing.
	/// </summary>
	public bool hasTakenEnvironmentalCrashDamage {
		get { return HasComponent(CombatComponentsLookup.TakenEnvironmentalCrashDamage); }
		set {
			if (value != hasTakenEnvironmentalCrashDamage) {
				var index = CombatComponentsLookup.TakenEnvironmentalCrashDamage;
				if (value) {
					var componentPool = GetComponentPool(index);
					// A pooled instance is reused when the pool holds one. Otherwise the single
					// takenEnvironmentalCrashDamageComponent instance is attached. Nothing is
					// written into the instance here, so the same object can be attached to
					// several entities.
					var component = componentPool.Count > 0
							? componentPool.Pop()
							: takenEnvironmentalCrashDamageComponent;

					AddComponent(index, component);
				} else {
					// Removal goes through the same RemoveComponent as the value components.
					// Reading the property afterwards returns false.
					RemoveComponent(index);
				}
			}
		}
	}

	/// <summary>
	/// Uses the same toggle as hasTakenEnvironmentalCrashDamage but on the TakenUnitCrashDamage
	/// slot. The two flags are independent, so an entity may carry both or either.
	/// </summary>
	public bool hasTakenUnitCrashDamage {
		get { return HasComponent(CombatComponentsLookup.TakenUnitCrashDamage); }
		set {
			if (value != hasTakenUnitCrashDamage) {
				var index = CombatComponentsLookup.TakenUnitCrashDamage;
				if (value) {
					var componentPool = GetComponentPool(index);
					var component = componentPool.Count > 0
							? componentPool.Pop()
							: takenUnitCrashDamageComponent;

					AddComponent(index, component);
				} else {
					RemoveComponent(index);
				}
			}
		}
	}

	public TankAnimationViewComponent tankAnimationView { get { return (TankAnimationViewComponent)GetComponent(CombatComponentsLookup.TankAnimationView); } }
	public bool hasTankAnimationView { get { return HasComponent(CombatComponentsLookup.TankAnimationView); } }

	/// <summary>
	/// The component keeps the CombatTankAnimationView reference it is given. These methods do not
	/// check it for null or for a destroyed Unity object.
	/// </summary>
	public void AddTankAnimationView(CombatTankAnimationView newView) {
		var index = CombatComponentsLookup.TankAnimationView;
		var component = (TankAnimationViewComponent)CreateComponent(index, typeof(TankAnimationViewComponent));
		component.view = newView;
		AddComponent(index, component);
	}

	public void ReplaceTankAnimationView(CombatTankAnimationView newView) {
		var index = CombatComponentsLookup.TankAnimationView;
		var component = (TankAnimationViewComponent)CreateComponent(index, typeof(TankAnimationViewComponent));
		component.view = newView;
		ReplaceComponent(index, component);
	}

	public void RemoveTankAnimationView() {
		RemoveComponent(CombatComponentsLookup.TankAnimationView);
	}

	public TargetFacing targetFacing { get { return (TargetFacing)GetComponent(CombatComponentsLookup.TargetFacing); } }
	public bool hasTargetFacing { get { return HasComponent(CombatComponentsLookup.TargetFacing); } }

	/// <summary>
	/// TargetFacing stores a Vector3 in v. Vector3 is a struct, so the component holds its own
	/// copy, and later changes to the caller's variable do not reach it.
	/// </summary>
	public void AddTargetFacing(Vector3 newV) {
		var index = CombatComponentsLookup.TargetFacing;
		var component = (TargetFacing)CreateComponent(index, typeof(TargetFacing));
		component.v = newV;
		AddComponent(index, component);
	}

	/// <summary>
	/// Replacing the target facing does not rotate the entity or touch its rotation or facing
	/// components. It only changes the stored vector.
	/// </summary>
	public void ReplaceTargetFacing(Vector3 newV) {
		var index = CombatComponentsLookup.TargetFacing;
		var component = (TargetFacing)CreateComponent(index, typeof(TargetFacing));
		component.v = newV;
		ReplaceComponent(index, component);
	}

	public void RemoveTargetFacing() {
		RemoveComponent(CombatComponentsLookup.TargetFacing);
	}

	public TimeOfDay timeOfDay { get { return (TimeOfDay)GetComponent(CombatComponentsLookup.TimeOfDay); } }
	public bool hasTimeOfDay { get { return HasComponent(CombatComponentsLookup.TimeOfDay); } }

	/// <summary>
	/// TimeOfDay holds a float in f with no range check here, so any wrapping or clamping must
	/// happen in the caller.
	/// </summary>
	public void AddTimeOfDay(float newF) {
		var index = CombatComponentsLookup.TimeOfDay;
		var component = (TimeOfDay)CreateComponent(index, typeof(TimeOfDay));
		component.f = newF;
		AddComponent(index, component);
	}

	public void ReplaceTimeOfDay(float newF) {
		var index = CombatComponentsLookup.TimeOfDay;
		var component = (TimeOfDay)CreateComponent(index, typeof(TimeOfDay));
		component.f = newF;
		ReplaceComponent(index, component);
	}

	public void RemoveTimeOfDay() {
		RemoveComponent(CombatComponentsLookup.TimeOfDay);
	}

	public TimeToLive timeToLive { get { return (TimeToLive)GetComponent(CombatComponentsLookup.TimeToLive); } }
	public bool hasTimeToLive { get { return HasComponent(CombatComponentsLookup.TimeToLive); } }

	/// <summary>
	/// TimeToLive holds a float in f. Nothing here counts it down or removes the entity when it
	/// reaches zero, so it stays as written until another Replace or Remove.
	/// </summary>
	public void AddTimeToLive(float newF) {
		var index = CombatComponentsLookup.TimeToLive;
		var component = (TimeToLive)CreateComponent(index, typeof(TimeToLive));
		component.f = newF;
		AddComponent(index, component);
	}

	public void ReplaceTimeToLive(float newF) {
		var index = CombatComponentsLookup.TimeToLive;
		var component = (TimeToLive)CreateComponent(index, typeof(TimeToLive));
		component.f = newF;
		ReplaceComponent(index, component);
	}

	public void RemoveTimeToLive() {
		RemoveComponent(CombatComponentsLookup.TimeToLive);
	}

	public TotalEnemiesDestroyedThisTurn totalEnemiesDestroyedThisTurn { get { return (TotalEnemiesDestroyedThisTurn)GetComponent(CombatComponentsLookup.TotalEnemiesDestroyedThisTurn); } }
	public bool hasTotalEnemiesDestroyedThisTurn { get { return HasComponent(CombatComponentsLookup.TotalEnemiesDestroyedThisTurn); } }

	/// <summary>
	/// The count is set as a whole integer. To record one more kill, read
	/// totalEnemiesDestroyedThisTurn.i and replace it with i + 1. For example, 2 becomes 3.
	/// </summary>
	public void AddTotalEnemiesDestroyedThisTurn(int newI) {
		var index = CombatComponentsLookup.TotalEnemiesDestroyedThisTurn;
		var component = (TotalEnemiesDestroyedThisTurn)CreateComponent(index, typeof(TotalEnemiesDestroyedThisTurn));
		component.i = newI;
		AddComponent(index, component);
	}

	public void ReplaceTotalEnemiesDestroyedThisTurn(int newI) {
		var index = CombatComponentsLookup.TotalEnemiesDestroyedThisTurn;
		var component = (TotalEnemiesDestroyedThisTurn)CreateComponent(index, typeof(TotalEnemiesDestroyedThisTurn));
		component.i = newI;
		ReplaceComponent(index, component);
	}

	/// <summary>
	/// Removing the component, rather than replacing it with 0, makes
	/// hasTotalEnemiesDestroyedThisTurn false. Code that reads the count must check for it first.
	/// </summary>
	public void RemoveTotalEnemiesDestroyedThisTurn() {
		RemoveComponent(CombatComponentsLookup.TotalEnemiesDestroyedThisTurn);
	}

	/// <summary>
	/// Reading TrackedPosition is the has-check, and assigning it adds or removes the marker.
	/// Assigning false to an entity without the marker does nothing, because the guard sees no
	/// change.
	/// </summary>
	public bool TrackedPosition {
		get { return HasComponent(CombatComponentsLookup.TrackedPosition); }
		set {
			if (value != TrackedPosition) {
				var index = CombatComponentsLookup.TrackedPosition;
				if (value) {
					var componentPool = GetComponentPool(index);
					// Uses the pool first, then falls back to the single trackedPositionComponent
					// instance. This is the same reuse rule as the other markers in this class.
					var component = componentPool.Count > 0
							? componentPool.Pop()
							: trackedPositionComponent;

					AddComponent(index, component);
				} else {
					RemoveComponent(index);
				}
			}
		}
	}

	/// <summary>
	/// TrackedRotation is a marker separate from TrackedPosition and TrackedTransform. Setting it
	/// neither requires nor adds either of them.
	/// </summary>
	public bool TrackedRotation {
		get { return HasComponent(CombatComponentsLookup.TrackedRotation); }
		set {
			if (value != TrackedRotation) {
				var index = CombatComponentsLookup.TrackedRotation;
				if (value) {
					var componentPool = GetComponentPool(index);
					var component = componentPool.Count > 0
							? componentPool.Pop()
							: trackedRotationComponent;

					AddComponent(index, component);
				} else {
					RemoveComponent(index);
				}
			}
		}
	}

	public TrackedTransform trackedTransform { get { return (TrackedTransform)GetComponent(CombatComponentsLookup.TrackedTransform); } }
	public bool hasTrackedTransform { get { return HasComponent(CombatComponentsLookup.TrackedTransform); } }

	/// <summary>
	/// TrackedTransform and TransformLink both store a Unity Transform in a field named t, but in
	/// separate slots. Setting one leaves the other untouched, even when both are given the same
	/// Transform.
	/// </summary>
	public void AddTrackedTransform(Transform newT) {
		var index = CombatComponentsLookup.TrackedTransform;
		var component = (TrackedTransform)CreateComponent(index, typeof(TrackedTransform));
		component.t = newT;
		AddComponent(index, component);
	}

	public void ReplaceTrackedTransform(Transform newT) {
		var index = CombatComponentsLookup.TrackedTransform;
		var component = (TrackedTransform)CreateComponent(index, typeof(TrackedTransform));
		component.t = newT;
		ReplaceComponent(index, component);
	}

	public void RemoveTrackedTransform() {
		RemoveComponent(CombatComponentsLookup.TrackedTransform);
	}

	public TransformLink transformLink { get { return (TransformLink)GetComponent(CombatComponentsLookup.TransformLink); } }
	public bool hasTransformLink { get { return HasComponent(CombatComponentsLookup.TransformLink); } }

	/// <summary>
	/// The Transform reference is attached as given, with no null check. A Transform later
	/// destroyed by Unity stays referenced by the component until it is replaced or removed.
	/// </summary>
	public void AddTransformLink(Transform newT) {
		var index = CombatComponentsLookup.TransformLink;
		var component = (TransformLink)CreateComponent(index, typeof(TransformLink));
		component.t = newT;
		AddComponent(index, component);
	}

	public void ReplaceTransformLink(Transform newT) {
		var index = CombatComponentsLookup.TransformLink;
		var component = (TransformLink)CreateComponent(index, typeof(TransformLink));
		component.t = newT;
		ReplaceComponent(index, component);
	}

	public void RemoveTransformLink() {
		RemoveComponent(CombatComponentsLookup.TransformLink);
	}

	/// <summary>
	/// TriggerEnter, TriggerExit and TriggerStay are three separate markers. Setting one of them
	/// does not clear the others, so the code that raises them must clear the earlier ones itself.
	/// </summary>
	public bool TriggerEnter {
		get { return HasComponent(CombatComponentsLookup.TriggerEnter); }
		set {
			if (value != TriggerEnter) {
				var index = CombatComponentsLookup.TriggerEnter;
				if (value) {
					var componentPool = GetComponentPool(index);
					var component = componentPool.Count > 0
							? componentPool.Pop()
							: triggerEnterComponent;

					AddComponent(index, component);
				} else {
					RemoveComponent(index);
				}
			}
		}
	}

	public TriggerEventKey triggerEventKey { get { return (TriggerEventKey)GetComponent(CombatComponentsLookup.TriggerEventKey); } }
	public bool hasTriggerEventKey { get { return HasComponent(CombatComponentsLookup.TriggerEventKey); } }

	/// <summary>
	/// TriggerEventKey holds one string in s, written as given without checks.
	/// </summary>
	public void AddTriggerEventKey(string newS) {
		var index = CombatComponentsLookup.TriggerEventKey;
		var component = (TriggerEventKey)CreateComponent(index, typeof(TriggerEventKey));
		component.s = newS;
		AddComponent(index, component);
	}

	public void ReplaceTriggerEventKey(string newS) {
		var index = CombatComponentsLookup.TriggerEventKey;
		var component = (TriggerEventKey)CreateComponent(index, typeof(TriggerEventKey));
		component.s = newS;
		ReplaceComponent(index, component);
	}

	public void RemoveTriggerEventKey() {
		RemoveComponent(CombatComponentsLookup.TriggerEventKey);
	}

	/// <summary>
	/// Uses the same guarded toggle as TriggerEnter on the TriggerExit slot. Assigning the current
	/// value does nothing.
	/// </summary>
	public bool TriggerExit {
		get { return HasComponent(CombatComponentsLookup.TriggerExit); }
		set {
			if (value != TriggerExit) {
				var index = CombatComponentsLookup.TriggerExit;
				if (value) {
					var componentPool = GetComponentPool(index);
					var component = componentPool.Count > 0
							? componentPool.Pop()
							: triggerExitComponent;

					AddComponent(index, component);
				} else {
					RemoveComponent(index);
				}
			}
		}
	}

	public TriggerOtherCollision triggerOtherCollision { get { return (TriggerOtherCollision)GetComponent(CombatComponentsLookup.TriggerOtherCollision); } }
	public bool hasTriggerOtherCollision { get { return HasComponent(CombatComponentsLookup.TriggerOtherCollision); } }

	/// <summary>
	/// TriggerOtherCollision holds a UnityEngine.Collision in c, while TriggerOther and
	/// TriggerSource each hold a Collider in c. These are three slots, and filling one leaves the
	/// others unchanged.
	/// </summary>
	public void AddTriggerOtherCollision(Collision newC) {
		var index = CombatComponentsLookup.TriggerOtherCollision;
		var component = (TriggerOtherCollision)CreateComponent(index, typeof(TriggerOtherCollision));
		component.c = newC;
		AddComponent(index, component);
	}

	public void ReplaceTriggerOtherCollision(Collision newC) {
		var index = CombatComponentsLookup.TriggerOtherCollision;
		var component = (TriggerOtherCollision)CreateComponent(index, typeof(TriggerOtherCollision));
		component.c = newC;
		ReplaceComponent(index, component);
	}

	public void RemoveTriggerOtherCollision() {
		RemoveComponent(CombatComponentsLookup.TriggerOtherCollision);
	}

	public TriggerOther triggerOther { get { return (TriggerOther)GetComponent(CombatComponentsLookup.TriggerOther); } }
	public bool hasTriggerOther { get { return HasComponent(CombatComponentsLookup.TriggerOther); } }

	/// <summary>
	/// TriggerOther stores the Collider passed in as given, with no null check.
	/// </summary>
	public void AddTriggerOther(Collider newC) {
		var index = CombatComponentsLookup.TriggerOther;
		var component = (TriggerOther)CreateComponent(index, typeof(TriggerOther));
		component.c = newC;
		AddComponent(index, component);
	}

	public void ReplaceTriggerOther(Collider newC) {
		var index = CombatComponentsLookup.TriggerOther;
		var component = (TriggerOther)CreateComponent(index, typeof(TriggerOther));
		component.c = newC;
		ReplaceComponent(index, component);
	}

	public void RemoveTriggerOther() {
		RemoveComponent(CombatComponentsLookup.TriggerOther);
	}

	public TriggerSource triggerSource { get { return (TriggerSource)GetComponent(CombatComponentsLookup.TriggerSource); } }
	public bool hasTriggerSource { get { return HasComponent(CombatComponentsLookup.TriggerSource); } }

	/// <summary>
	/// TriggerSource uses its own slot, so an entity can hold both a source Collider and an other
	/// Collider at once, and they may even be the same object.
	/// </summary>
	public void AddTriggerSource(Collider newC) {
		var index = CombatComponentsLookup.TriggerSource;
		var component = (TriggerSource)CreateComponent(index, typeof(TriggerSource));
		component.c = newC;
		AddComponent(index, component);
	}

	public void ReplaceTriggerSource(Collider newC) {
		var index = CombatComponentsLookup.TriggerSource;
		var component = (TriggerSource)CreateComponent(index, typeof(TriggerSource));
		component.c = newC;
		ReplaceComponent(index, component);
	}

	public void RemoveTriggerSource() {
		RemoveComponent(CombatComponentsLookup.TriggerSource);
	}

	/// <summary>
	/// Uses the same guarded toggle as TriggerEnter and TriggerExit on the TriggerStay slot, again
	/// with the pool first and the single triggerStayComponent as fallback.
	/// </summary>
	public bool TriggerStay {
		get { return HasComponent(CombatComponentsLookup.TriggerStay); }
		set {
			if (value != TriggerStay) {
				var index = CombatComponentsLookup.TriggerStay;
				if (value) {
					var componentPool = GetComponentPool(index);
					var component = componentPool.Count > 0
							? componentPool.Pop()
							: triggerStayComponent;

					AddComponent(index, component);
				} else {
					RemoveComponent(index);
				}
			}
		}
	}

	public TurnLength turnLength { get { return (TurnLength)GetComponent(CombatComponentsLookup.TurnLength); } }
	public bool hasTurnLength { get { return HasComponent(CombatComponentsLookup.TurnLength); } }

	/// <summary>
	/// TurnLength stores an int in i. Zero and negative values are not rejected here.
	/// </summary>
	public void AddTurnLength(int newI) {
		var index = CombatComponentsLookup.TurnLength;
		var component = (TurnLength)CreateComponent(index, typeof(TurnLength));
		component.i = newI;
		AddComponent(index, component);
	}

	/// <summary>
	/// Replacing the turn length only swaps the stored int. Time values such as simulationTime are
	/// not rescaled to match.
	/// </summary>
	public void ReplaceTurnLength(int newI) {
		var index = CombatComponentsLookup.TurnLength;
		var component = (TurnLength)CreateComponent(index, typeof(TurnLength));
		component.i = newI;
		ReplaceComponent(index, component);
	}

	public void RemoveTurnLength() {
		RemoveComponent(CombatComponentsLookup.TurnLength);
	}

	/// <summary>
	/// Casts the UnitAnimationOverrideFixedPitch slot to its component type like the other getters,
	/// so read it only while the entity holds that component.
	/// </summary>
	public UnitAnimationOverrideFixedPitch unitAnimationOverrideFixedPitch { get { return (UnitAnimationOverrideFixedPitch)GetComponent(CombatComponentsLookup.UnitAnimationOverrideFixedPitch); } }
}
