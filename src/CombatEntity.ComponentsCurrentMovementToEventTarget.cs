using System;
using Entitas;
using PhantomBrigade.Combat.Components;
using PhantomBrigade.Components;
using PhantomBrigade.Data;

public sealed partial class CombatEntity : Entitas.Entity, IAssetEntity, IAssetKeyEntity, IAssetLinkEntity, IContextLinkPersistentEntity, IDestroyedEntity, IDurationEntity, IFacingEntity, IHiddenEntity, IIdEntity, IPositionEntity, IRotationEntity, IScaleEntity, IStartTimeEntity, ITransformLinkEntity, IUnitTagEntity {

	/// <summary>
	/// Builds a fresh component with both fields set before handing it over, so listeners never see
	/// a half-filled position and direction pair.
	/// </summary>
	public void ReplaceCurrentMovementActionOutput(UnityEngine.Vector3 newPosition, UnityEngine.Vector3 newDirection) {
		var index = CombatComponentIDs.CurrentMovementActionOutput;
		var component = (CurrentMovementActionOutput)CreateComponent(index, typeof(CurrentMovementActionOutput));
		component.position = newPosition;
		component.direction = newDirection;
		// ReplaceComponent fits both first-time set and overwrite, so callers need no has-check
		// before calling it.
		ReplaceComponent(index, component);
	}

	public void RemoveCurrentMovementActionOutput() {
		RemoveComponent(CombatComponentIDs.CurrentMovementActionOutput);
	}

	/// <summary>
	/// Reading this getter when hasCurrentTurn is false gives no valid component, so check
	/// hasCurrentTurn first.
	/// </summary>
	public CurrentTurn currentTurn { get { return (CurrentTurn)GetComponent(CombatComponentIDs.CurrentTurn); } }

	public bool hasCurrentTurn { get { return HasComponent(CombatComponentIDs.CurrentTurn); } }

	/// <summary>
	/// Add is for an entity that does not hold CurrentTurn yet; use ReplaceCurrentTurn when it may
	/// already be there.
	/// </summary>
	public void AddCurrentTurn(int newI) {
		var index = CombatComponentIDs.CurrentTurn;
		var component = (CurrentTurn)CreateComponent(index, typeof(CurrentTurn));
		component.i = newI;
		AddComponent(index, component);
	}

	/// <summary>
	/// Replace writes the turn number whether or not the component already exists.
	/// </summary>
	public void ReplaceCurrentTurn(int newI) {
		var index = CombatComponentIDs.CurrentTurn;
		var component = (CurrentTurn)CreateComponent(index, typeof(CurrentTurn));
		component.i = newI;
		ReplaceComponent(index, component);
	}

	public void RemoveCurrentTurn() {
		RemoveComponent(CombatComponentIDs.CurrentTurn);
	}

	/// <summary>
	/// Check hasCurrentWaitAction first; the getter has no fallback when the component is absent.
	/// </summary>
	public CurrentWaitAction currentWaitAction { get { return (CurrentWaitAction)GetComponent(CombatComponentIDs.CurrentWaitAction); } }

	public bool hasCurrentWaitAction { get { return HasComponent(CombatComponentIDs.CurrentWaitAction); } }

	public void AddCurrentWaitAction(int newActionID) {
		var index = CombatComponentIDs.CurrentWaitAction;
		var component = (CurrentWaitAction)CreateComponent(index, typeof(CurrentWaitAction));
		component.actionID = newActionID;
		AddComponent(index, component);
	}

	public void ReplaceCurrentWaitAction(int newActionID) {
		var index = CombatComponentIDs.CurrentWaitAction;
		var component = (CurrentWaitAction)CreateComponent(index, typeof(CurrentWaitAction));
		component.actionID = newActionID;
		ReplaceComponent(index, component);
	}

	public void RemoveCurrentWaitAction() {
		RemoveComponent(CombatComponentIDs.CurrentWaitAction);
	}

	public bool isDamageDispersed {
		get { return HasComponent(CombatComponentIDs.DamageDispersed); }
		set {
			// Setting the flag to the state it already has is a no-op, so no duplicate add and no
			// removal of an absent component ever reaches the entity.
			if (value != isDamageDispersed) {
				var index = CombatComponentIDs.DamageDispersed;
				if (value) {
					// A flag component carries no fields, so any instance will do: a pooled one is
					// reused first, and the shared damageDispersedComponent instance is used only
					// when the pool is empty.
					var componentPool = GetComponentPool(index);
					var component = (componentPool.Count > 0)
                            ? componentPool.Pop()
                            : damageDispersedComponent;

					AddComponent(index, component);
				} else {
					// Turning the flag off removes the component, after which the getter reports
					// false.
					RemoveComponent(index);
				}
			}
		}
	}

	public bool isDamageEvent {
		get { return HasComponent(CombatComponentIDs.DamageEvent); }
		set {
			// Same guarded toggle as isDamageDispersed: only a real change adds or removes the
			// component.
			if (value != isDamageEvent) {
				var index = CombatComponentIDs.DamageEvent;
				if (value) {
					var componentPool = GetComponentPool(index);
					var component = (componentPool.Count > 0)
                            ? componentPool.Pop()
                            : damageEventComponent;

					AddComponent(index, component);
				} else {
					RemoveComponent(index);
				}
			}
		}
	}

	public bool isDamageEventInternal {
		get { return HasComponent(CombatComponentIDs.DamageEventInternal); }
		set {
			// Guarded toggle; an unchanged value never touches the entity.
			if (value != isDamageEventInternal) {
				var index = CombatComponentIDs.DamageEventInternal;
				if (value) {
					var componentPool = GetComponentPool(index);
					var component = (componentPool.Count > 0)
                            ? componentPool.Pop()
                            : damageEventInternalComponent;

					AddComponent(index, component);
				} else {
					RemoveComponent(index);
				}
			}
		}
	}

	public bool isDamageEventShielded {
		get { return HasComponent(CombatComponentIDs.DamageEventShielded); }
		set {
			// Guarded toggle; an unchanged value never touches the entity.
			if (value != isDamageEventShielded) {
				var index = CombatComponentIDs.DamageEventShielded;
				if (value) {
					var componentPool = GetComponentPool(index);
					var component = (componentPool.Count > 0)
                            ? componentPool.Pop()
                            : damageEventShieldedComponent;

					AddComponent(index, component);
				} else {
					RemoveComponent(index);
				}
			}
		}
	}

	public bool isDamageFromRicochet {
		get { return HasComponent(CombatComponentIDs.DamageFromRicochet); }
		set {
			// Guarded toggle; an unchanged value never touches the entity.
			if (value != isDamageFromRicochet) {
				var index = CombatComponentIDs.DamageFromRicochet;
				if (value) {
					var componentPool = GetComponentPool(index);
					var component = (componentPool.Count > 0)
                            ? componentPool.Pop()
                            : damageFromRicochetComponent;

					AddComponent(index, component);
				} else {
					RemoveComponent(index);
				}
			}
		}
	}

	/// <summary>
	/// Check hasDamageGroup first; the getter has no fallback when the component is absent.
	/// </summary>
	public DamageGroup damageGroup { get { return (DamageGroup)GetComponent(CombatComponentIDs.DamageGroup); } }

	public bool hasDamageGroup { get { return HasComponent(CombatComponentIDs.DamageGroup); } }

	/// <summary>
	/// The group object is stored as given, with no null check.
	/// </summary>
	public void AddDamageGroup(DamageEventGroup newE) {
		var index = CombatComponentIDs.DamageGroup;
		var component = (DamageGroup)CreateComponent(index, typeof(DamageGroup));
		component.e = newE;
		AddComponent(index, component);
	}

	public void ReplaceDamageGroup(DamageEventGroup newE) {
		var index = CombatComponentIDs.DamageGroup;
		var component = (DamageGroup)CreateComponent(index, typeof(DamageGroup));
		component.e = newE;
		ReplaceComponent(index, component);
	}

	public void RemoveDamageGroup() {
		RemoveComponent(CombatComponentIDs.DamageGroup);
	}

	public bool isDamageHeat {
		get { return HasComponent(CombatComponentIDs.DamageHeat); }
		set {
			// Guarded toggle; an unchanged value never touches the entity.
			if (value != isDamageHeat) {
				var index = CombatComponentIDs.DamageHeat;
				if (value) {
					var componentPool = GetComponentPool(index);
					var component = (componentPool.Count > 0)
                            ? componentPool.Pop()
                            : damageHeatComponent;

					AddComponent(index, component);
				} else {
					RemoveComponent(index);
				}
			}
		}
	}

	public bool isDamageOptimal {
		get { return HasComponent(CombatComponentIDs.DamageOptimal); }
		set {
			// Guarded toggle; an unchanged value never touches the entity.
			if (value != isDamageOptimal) {
				var index = CombatComponentIDs.DamageOptimal;
				if (value) {
					var componentPool = GetComponentPool(index);
					var component = (componentPool.Count > 0)
                            ? componentPool.Pop()
                            : damageOptimalComponent;

					AddComponent(index, component);
				} else {
					RemoveComponent(index);
				}
			}
		}
	}

	public bool isDamageSplash {
		get { return HasComponent(CombatComponentIDs.DamageSplash); }
		set {
			// Guarded toggle; an unchanged value never touches the entity.
			if (value != isDamageSplash) {
				var index = CombatComponentIDs.DamageSplash;
				if (value) {
					var componentPool = GetComponentPool(index);
					var component = (componentPool.Count > 0)
                            ? componentPool.Pop()
                            : damageSplashComponent;

					AddComponent(index, component);
				} else {
					RemoveComponent(index);
				}
			}
		}
	}

	public DataLinkSubsystemProjectile dataLinkSubsystemProjectile { get { return (DataLinkSubsystemProjectile)GetComponent(CombatComponentIDs.DataLinkSubsystemProjectile); } }

	public bool hasDataLinkSubsystemProjectile { get { return HasComponent(CombatComponentIDs.DataLinkSubsystemProjectile); } }

	/// <summary>
	/// The data block is stored as given, with no null check.
	/// </summary>
	public void AddDataLinkSubsystemProjectile(DataBlockSubsystemProjectile_V2 newData) {
		var index = CombatComponentIDs.DataLinkSubsystemProjectile;
		var component = (DataLinkSubsystemProjectile)CreateComponent(index, typeof(DataLinkSubsystemProjectile));
		component.data = newData;
		AddComponent(index, component);
	}

	public void ReplaceDataLinkSubsystemProjectile(DataBlockSubsystemProjectile_V2 newData) {
		var index = CombatComponentIDs.DataLinkSubsystemProjectile;
		var component = (DataLinkSubsystemProjectile)CreateComponent(index, typeof(DataLinkSubsystemProjectile));
		component.data = newData;
		ReplaceComponent(index, component);
	}

	public void RemoveDataLinkSubsystemProjectile() {
		RemoveComponent(CombatComponentIDs.DataLinkSubsystemProjectile);
	}

	public Delay delay { get { return (Delay)GetComponent(CombatComponentIDs.Delay); } }

	public bool hasDelay { get { return HasComponent(CombatComponentIDs.Delay); } }

	/// <summary>
	/// The float is stored unchecked, so zero and negative delays are accepted.
	/// </summary>
	public void AddDelay(float newF) {
		var index = CombatComponentIDs.Delay;
		var component = (Delay)CreateComponent(index, typeof(Delay));
		component.f = newF;
		AddComponent(index, component);
	}

	public void ReplaceDelay(float newF) {
		var index = CombatComponentIDs.Delay;
		var component = (Delay)CreateComponent(index, typeof(Delay));
		component.f = newF;
		ReplaceComponent(index, component);
	}

	public void RemoveDelay() {
		RemoveComponent(CombatComponentIDs.Delay);
	}

	public DependentRigidbody dependentRigidbody { get { return (DependentRigidbody)GetComponent(CombatComponentIDs.DependentRigidbody); } }

	public bool hasDependentRigidbody { get { return HasComponent(CombatComponentIDs.DependentRigidbody); } }

	/// <summary>
	/// The rigidbody reference is stored unchecked, so a null or already destroyed rigidbody is
	/// accepted.
	/// </summary>
	public void AddDependentRigidbody(UnityEngine.Rigidbody newRb) {
		var index = CombatComponentIDs.DependentRigidbody;
		var component = (DependentRigidbody)CreateComponent(index, typeof(DependentRigidbody));
		component.rb = newRb;
		AddComponent(index, component);
	}

	public void ReplaceDependentRigidbody(UnityEngine.Rigidbody newRb) {
		var index = CombatComponentIDs.DependentRigidbody;
		var component = (DependentRigidbody)CreateComponent(index, typeof(DependentRigidbody));
		component.rb = newRb;
		ReplaceComponent(index, component);
	}

	public void RemoveDependentRigidbody() {
		RemoveComponent(CombatComponentIDs.DependentRigidbody);
	}

	public bool isDestroyed {
		get { return HasComponent(CombatComponentIDs.DestroyedComponent); }
		set {
			// Destroyed is stored under index 274 rather than the run of 53 to 80, but it toggles
			// the same way as the damage flags.
			if (value != isDestroyed) {
				var index = CombatComponentIDs.DestroyedComponent;
				if (value) {
					var componentPool = GetComponentPool(index);
					var component = (componentPool.Count > 0)
                            ? componentPool.Pop()
                            : destroyedComponent;

					AddComponent(index, component);
				} else {
					RemoveComponent(index);
				}
			}
		}
	}

	public DestructionCount destructionCount { get { return (DestructionCount)GetComponent(CombatComponentIDs.DestructionCount); } }

	public bool hasDestructionCount { get { return HasComponent(CombatComponentIDs.DestructionCount); } }

	public void AddDestructionCount(int newI) {
		var index = CombatComponentIDs.DestructionCount;
		var component = (DestructionCount)CreateComponent(index, typeof(DestructionCount));
		component.i = newI;
		AddComponent(index, component);
	}

	public void ReplaceDestructionCount(int newI) {
		var index = CombatComponentIDs.DestructionCount;
		var component = (DestructionCount)CreateComponent(index, typeof(DestructionCount));
		component.i = newI;
		ReplaceComponent(index, component);
	}

	public void RemoveDestructionCount() {
		RemoveComponent(CombatComponentIDs.DestructionCount);
	}

	public DirectionActionPrimary directionActionPrimary { get { return (DirectionActionPrimary)GetComponent(CombatComponentIDs.DirectionActionPrimary); } }

	public bool hasDirectionActionPrimary { get { return HasComponent(CombatComponentIDs.DirectionActionPrimary); } }

	public void AddDirectionActionPrimary(UnityEngine.Vector3 newV) {
		var index = CombatComponentIDs.DirectionActionPrimary;
		var component = (DirectionActionPrimary)CreateComponent(index, typeof(DirectionActionPrimary));
		component.v = newV;
		AddComponent(index, component);
	}

	public void ReplaceDirectionActionPrimary(UnityEngine.Vector3 newV) {
		var index = CombatComponentIDs.DirectionActionPrimary;
		var component = (DirectionActionPrimary)CreateComponent(index, typeof(DirectionActionPrimary));
		component.v = newV;
		ReplaceComponent(index, component);
	}

	public void RemoveDirectionActionPrimary() {
		RemoveComponent(CombatComponentIDs.DirectionActionPrimary);
	}

	public DirectionActionSecondary directionActionSecondary { get { return (DirectionActionSecondary)GetComponent(CombatComponentIDs.DirectionActionSecondary); } }

	public bool hasDirectionActionSecondary { get { return HasComponent(CombatComponentIDs.DirectionActionSecondary); } }

	public void AddDirectionActionSecondary(UnityEngine.Vector3 newV) {
		var index = CombatComponentIDs.DirectionActionSecondary;
		var component = (DirectionActionSecondary)CreateComponent(index, typeof(DirectionActionSecondary));
		component.v = newV;
		AddComponent(index, component);
	}

	public void ReplaceDirectionActionSecondary(UnityEngine.Vector3 newV) {
		var index = CombatComponentIDs.DirectionActionSecondary;
		var component = (DirectionActionSecondary)CreateComponent(index, typeof(DirectionActionSecondary));
		component.v = newV;
		ReplaceComponent(index, component);
	}

	public void RemoveDirectionActionSecondary() {
		RemoveComponent(CombatComponentIDs.DirectionActionSecondary);
	}

	public DirectionTargetPrimary directionTargetPrimary { get { return (DirectionTargetPrimary)GetComponent(CombatComponentIDs.DirectionTargetPrimary); } }

	public bool hasDirectionTargetPrimary { get { return HasComponent(CombatComponentIDs.DirectionTargetPrimary); } }

	/// <summary>
	/// The direction and its countdown are set together in one component, so replacing one always
	/// means supplying both.
	/// </summary>
	public void AddDirectionTargetPrimary(UnityEngine.Vector3 newV, float newCountdown) {
		var index = CombatComponentIDs.DirectionTargetPrimary;
		var component = (DirectionTargetPrimary)CreateComponent(index, typeof(DirectionTargetPrimary));
		component.v = newV;
		component.countdown = newCountdown;
		AddComponent(index, component);
	}

	public void ReplaceDirectionTargetPrimary(UnityEngine.Vector3 newV, float newCountdown) {
		var index = CombatComponentIDs.DirectionTargetPrimary;
		var component = (DirectionTargetPrimary)CreateComponent(index, typeof(DirectionTargetPrimary));
		component.v = newV;
		component.countdown = newCountdown;
		ReplaceComponent(index, component);
	}

	public void RemoveDirectionTargetPrimary() {
		RemoveComponent(CombatComponentIDs.DirectionTargetPrimary);
	}

	public DirectionTargetSecondary directionTargetSecondary { get { return (DirectionTargetSecondary)GetComponent(CombatComponentIDs.DirectionTargetSecondary); } }

	public bool hasDirectionTargetSecondary { get { return HasComponent(CombatComponentIDs.DirectionTargetSecondary); } }

	/// <summary>
	/// Direction and countdown are always written together, the same as the primary target.
	/// </summary>
	public void AddDirectionTargetSecondary(UnityEngine.Vector3 newV, float newCountdown) {
		var index = CombatComponentIDs.DirectionTargetSecondary;
		var component = (DirectionTargetSecondary)CreateComponent(index, typeof(DirectionTargetSecondary));
		component.v = newV;
		component.countdown = newCountdown;
		AddComponent(index, component);
	}

	public void ReplaceDirectionTargetSecondary(UnityEngine.Vector3 newV, float newCountdown) {
		var index = CombatComponentIDs.DirectionTargetSecondary;
		var component = (DirectionTargetSecondary)CreateComponent(index, typeof(DirectionTargetSecondary));
		component.v = newV;
		component.countdown = newCountdown;
		ReplaceComponent(index, component);
	}

	public void RemoveDirectionTargetSecondary() {
		RemoveComponent(CombatComponentIDs.DirectionTargetSecondary);
	}

	public DirectionTargetSource directionTargetSource { get { return (DirectionTargetSource)GetComponent(CombatComponentIDs.DirectionTargetSource); } }

	public bool hasDirectionTargetSource { get { return HasComponent(CombatComponentIDs.DirectionTargetSource); } }

	/// <summary>
	/// The target is held both as a world position and as a combat ID, and the two are not checked
	/// against each other.
	/// </summary>
	public void AddDirectionTargetSource(UnityEngine.Vector3 newTargetPosition, int newTargetEntityCombatID) {
		var index = CombatComponentIDs.DirectionTargetSource;
		var component = (DirectionTargetSource)CreateComponent(index, typeof(DirectionTargetSource));
		component.targetPosition = newTargetPosition;
		component.targetEntityCombatID = newTargetEntityCombatID;
		AddComponent(index, component);
	}

	public void ReplaceDirectionTargetSource(UnityEngine.Vector3 newTargetPosition, int newTargetEntityCombatID) {
		var index = CombatComponentIDs.DirectionTargetSource;
		var component = (DirectionTargetSource)CreateComponent(index, typeof(DirectionTargetSource));
		component.targetPosition = newTargetPosition;
		component.targetEntityCombatID = newTargetEntityCombatID;
		ReplaceComponent(index, component);
	}

	public void RemoveDirectionTargetSource() {
		RemoveComponent(CombatComponentIDs.DirectionTargetSource);
	}

	public DisposalTime disposalTime { get { return (DisposalTime)GetComponent(CombatComponentIDs.DisposalTime); } }

	public bool hasDisposalTime { get { return HasComponent(CombatComponentIDs.DisposalTime); } }

	/// <summary>
	/// The float is stored unchecked; any range rule is up to the caller.
	/// </summary>
	public void AddDisposalTime(float newF) {
		var index = CombatComponentIDs.DisposalTime;
		var component = (DisposalTime)CreateComponent(index, typeof(DisposalTime));
		component.f = newF;
		AddComponent(index, component);
	}

	public void ReplaceDisposalTime(float newF) {
		var index = CombatComponentIDs.DisposalTime;
		var component = (DisposalTime)CreateComponent(index, typeof(DisposalTime));
		component.f = newF;
		ReplaceComponent(index, component);
	}

	public void RemoveDisposalTime() {
		RemoveComponent(CombatComponentIDs.DisposalTime);
	}

	/// <summary>
	/// This uses the Duration type from the action namespace, under the combat index 7.
	/// </summary>
	public PhantomBrigade.Action.Components.Duration duration { get { return (PhantomBrigade.Action.Components.Duration)GetComponent(CombatComponentIDs.Duration); } }

	public bool hasDuration { get { return HasComponent(CombatComponentIDs.Duration); } }

	/// <summary>
	/// The float is stored unchecked; zero and negative durations are accepted.
	/// </summary>
	public void AddDuration(float newF) {
		var index = CombatComponentIDs.Duration;
		var component = (PhantomBrigade.Action.Components.Duration)CreateComponent(index, typeof(PhantomBrigade.Action.Components.Duration));
		component.f = newF;
		AddComponent(index, component);
	}

	public void ReplaceDuration(float newF) {
		var index = CombatComponentIDs.Duration;
		var component = (PhantomBrigade.Action.Components.Duration)CreateComponent(index, typeof(PhantomBrigade.Action.Components.Duration));
		component.f = newF;
		ReplaceComponent(index, component);
	}

	public void RemoveDuration() {
		RemoveComponent(CombatComponentIDs.Duration);
	}

	public bool isEmergencyVenting {
		get { return HasComponent(CombatComponentIDs.EmergencyVenting); }
		set {
			// Guarded toggle; the shared emergencyVentingComponent instance is used only when the
			// pool for this index is empty.
			if (value != isEmergencyVenting) {
				var index = CombatComponentIDs.EmergencyVenting;
				if (value) {
					var componentPool = GetComponentPool(index);
					var component = (componentPool.Count > 0)
                            ? componentPool.Pop()
                            : emergencyVentingComponent;

					AddComponent(index, component);
				} else {
					RemoveComponent(index);
				}
			}
		}
	}

	public EnergyBeamEmission energyBeamEmission { get { return (EnergyBeamEmission)GetComponent(CombatComponentIDs.EnergyBeamEmission); } }

	public bool hasEnergyBeamEmission { get { return HasComponent(CombatComponentIDs.EnergyBeamEmission); } }

	/// <summary>
	/// Start and target points are written together so the beam never holds one new point beside
	/// one old point.
	/// </summary>
	public void AddEnergyBeamEmission(UnityEngine.Vector3 newStartPt, UnityEngine.Vector3 newTgtPt) {
		var index = CombatComponentIDs.EnergyBeamEmission;
		var component = (EnergyBeamEmission)CreateComponent(index, typeof(EnergyBeamEmission));
		component.startPt = newStartPt;
		component.tgtPt = newTgtPt;
		AddComponent(index, component);
	}

	public void ReplaceEnergyBeamEmission(UnityEngine.Vector3 newStartPt, UnityEngine.Vector3 newTgtPt) {
		var index = CombatComponentIDs.EnergyBeamEmission;
		var component = (EnergyBeamEmission)CreateComponent(index, typeof(EnergyBeamEmission));
		component.startPt = newStartPt;
		component.tgtPt = newTgtPt;
		ReplaceComponent(index, component);
	}

	public void RemoveEnergyBeamEmission() {
		RemoveComponent(CombatComponentIDs.EnergyBeamEmission);
	}

	public EnergyBeamProjection energyBeamProjection { get { return (EnergyBeamProjection)GetComponent(CombatComponentIDs.EnergyBeamProjection); } }

	public bool hasEnergyBeamProjection { get { return HasComponent(CombatComponentIDs.EnergyBeamProjection); } }

	/// <summary>
	/// Start and end points are written together so the projection never holds one new point beside
	/// one old point.
	/// </summary>
	public void AddEnergyBeamProjection(UnityEngine.Vector3 newStartPt, UnityEngine.Vector3 newEndPt) {
		var index = CombatComponentIDs.EnergyBeamProjection;
		var component = (EnergyBeamProjection)CreateComponent(index, typeof(EnergyBeamProjection));
		component.startPt = newStartPt;
		component.endPt = newEndPt;
		AddComponent(index, component);
	}

	public void ReplaceEnergyBeamProjection(UnityEngine.Vector3 newStartPt, UnityEngine.Vector3 newEndPt) {
		var index = CombatComponentIDs.EnergyBeamProjection;
		var component = (EnergyBeamProjection)CreateComponent(index, typeof(EnergyBeamProjection));
		component.startPt = newStartPt;
		component.endPt = newEndPt;
		ReplaceComponent(index, component);
	}

	public void RemoveEnergyBeamProjection() {
		RemoveComponent(CombatComponentIDs.EnergyBeamProjection);
	}

	public EnvironmentalCrashDamageCooldown environmentalCrashDamageCooldown { get { return (EnvironmentalCrashDamageCooldown)GetComponent(CombatComponentIDs.EnvironmentalCrashDamageCooldown); } }

	public bool hasEnvironmentalCrashDamageCooldown { get { return HasComponent(CombatComponentIDs.EnvironmentalCrashDamageCooldown); } }

	/// <summary>
	/// The cooldown value is stored unchecked; zero and negative values are accepted.
	/// </summary>
	public void AddEnvironmentalCrashDamageCooldown(float newF) {
		var index = CombatComponentIDs.EnvironmentalCrashDamageCooldown;
		var component = (EnvironmentalCrashDamageCooldown)CreateComponent(index, typeof(EnvironmentalCrashDamageCooldown));
		component.f = newF;
		AddComponent(index, component);
	}

	public void ReplaceEnvironmentalCrashDamageCooldown(float newF) {
		var index = CombatComponentIDs.EnvironmentalCrashDamageCooldown;
		var component = (EnvironmentalCrashDamageCooldown)CreateComponent(index, typeof(EnvironmentalCrashDamageCooldown));
		component.f = newF;
		ReplaceComponent(index, component);
	}

	public void RemoveEnvironmentalCrashDamageCooldown() {
		RemoveComponent(CombatComponentIDs.EnvironmentalCrashDamageCooldown);
	}

	public EventSourceEntity eventSourceEntity { get { return (EventSourceEntity)GetComponent(CombatComponentIDs.EventSourceEntity); } }

	public bool hasEventSourceEntity { get { return HasComponent(CombatComponentIDs.EventSourceEntity); } }

	/// <summary>
	/// The source is kept as a combat ID, not an entity reference, so a later lookup can fail once
	/// that entity is gone.
	/// </summary>
	public void AddEventSourceEntity(int newCombatID) {
		var index = CombatComponentIDs.EventSourceEntity;
		var component = (EventSourceEntity)CreateComponent(index, typeof(EventSourceEntity));
		component.combatID = newCombatID;
		AddComponent(index, component);
	}

	public void ReplaceEventSourceEntity(int newCombatID) {
		var index = CombatComponentIDs.EventSourceEntity;
		var component = (EventSourceEntity)CreateComponent(index, typeof(EventSourceEntity));
		component.combatID = newCombatID;
		ReplaceComponent(index, component);
	}

	public void RemoveEventSourceEntity() {
		RemoveComponent(CombatComponentIDs.EventSourceEntity);
	}

	public EventTargetEntity eventTargetEntity { get { return (EventTargetEntity)GetComponent(CombatComponentIDs.EventTargetEntity); } }

	public bool hasEventTargetEntity { get { return HasComponent(CombatComponentIDs.EventTargetEntity); } }

	/// <summary>
	/// The target is kept as a combat ID, not an entity reference, so a later lookup can fail once
	/// that entity is gone.
	/// </summary>
	public void AddEventTargetEntity(int newCombatID) {
		var index = CombatComponentIDs.EventTargetEntity;
		var component = (EventTargetEntity)CreateComponent(index, typeof(EventTargetEntity));
		component.combatID = newCombatID;
		AddComponent(index, component);
	}

	public void ReplaceEventTargetEntity(int newCombatID) {
		var index = CombatComponentIDs.EventTargetEntity;
		var component = (EventTargetEntity)CreateComponent(index, typeof(EventTargetEntity));
		component.combatID = newCombatID;
		ReplaceComponent(index, component);
	}

	public void RemoveEventTargetEntity() {
		RemoveComponent(CombatComponentIDs.EventTargetEntity);
	}

	/// <summary>
	/// This type offers only read and has-check accessors here, with no add, replace or remove.
	/// </summary>
	public ExecutionHistory executionHistory { get { return (ExecutionHistory)GetComponent(CombatComponentIDs.ExecutionHistory); } }

	public bool hasExecutionHistory { get { return HasComponent(CombatComponentIDs.ExecutionHistory); } }
}
