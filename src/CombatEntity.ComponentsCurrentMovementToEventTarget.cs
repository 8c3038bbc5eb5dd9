/*
 * Gives CombatEntity typed access to combat components held in Entitas slots: movement output,
 * turn and wait state, damage markers, direction targets, beam points, timers and event links.
 * Data components share one shape. A getter casts GetComponent, and a has-check tests the slot.
 * Add and Replace take an instance from CreateComponent, fill its fields and pass it to
 * AddComponent or ReplaceComponent, and Remove clears the slot. Marker components are bool
 * properties whose setter adds or removes a field-less instance. Every member finds its slot
 * through a CombatComponentsLookup index, so that index decides which component each read and
 * write touches.
 */
using System;
using Entitas;
using PhantomBrigade.Combat.Components;
using PhantomBrigade.Components;
using PhantomBrigade.Data;

public sealed partial class CombatEntity : Entitas.Entity, IAssetEntity, IAssetKeyEntity, IAssetLinkEntity, IContextLinkPersistentEntity, IDestroyedEntity, IDurationEntity, IFacingEntity, IHiddenEntity, IIdEntity, IPositionEntity, IRotationEntity, IScaleEntity, IStartTimeEntity, ITransformLinkEntity, IUnitTagEntity {

	/// <summary>
	/// Position and direction are always written as a pair. ReplaceComponent adds the component
	/// when the entity has none and otherwise puts this instance in place of the current one, so
	/// this call serves both the first write and every later update.
	/// </summary>
	public void ReplaceCurrentMovementActionOutput(UnityEngine.Vector3 newPosition, UnityEngine.Vector3 newDirection) {
		var index = CombatComponentsLookup.CurrentMovementActionOutput;
		// CreateComponent hands back a pooled instance when one is free, so the fields assigned
		// next carry the new values and any field left unassigned keeps whatever that instance
		// held before.
		var component = (CurrentMovementActionOutput)CreateComponent(index, typeof(CurrentMovementActionOutput));
		component.position = newPosition;
		component.direction = newDirection;
		ReplaceComponent(index, component);
	}

	/// <summary>
	/// Entitas throws when the slot is empty, so callers need to know the component is present
	/// before removing it.
	/// </summary>
	public void RemoveCurrentMovementActionOutput() {
		RemoveComponent(CombatComponentsLookup.CurrentMovementActionOutput);
	}

	/// <summary>
	/// GetComponent throws rather than returning null when the slot is empty, so test
	/// hasCurrentTurn before reading this.
	/// </summary>
	public CurrentTurn currentTurn { get { return (CurrentTurn)GetComponent(CombatComponentsLookup.CurrentTurn); } }

	public bool hasCurrentTurn { get { return HasComponent(CombatComponentsLookup.CurrentTurn); } }

	/// <summary>
	/// AddComponent throws if the entity already has a CurrentTurn. For example, AddCurrentTurn(3)
	/// followed by AddCurrentTurn(4) fails, whereas ReplaceCurrentTurn(4) leaves i at 4.
	/// </summary>
	public void AddCurrentTurn(int newI) {
		var index = CombatComponentsLookup.CurrentTurn;
		var component = (CurrentTurn)CreateComponent(index, typeof(CurrentTurn));
		component.i = newI;
		AddComponent(index, component);
	}

	/// <summary>
	/// The replaced instance goes back to the component pool and may be handed out again by
	/// CreateComponent, so a reference to the old currentTurn taken before this call should not be
	/// kept.
	/// </summary>
	public void ReplaceCurrentTurn(int newI) {
		var index = CombatComponentsLookup.CurrentTurn;
		var component = (CurrentTurn)CreateComponent(index, typeof(CurrentTurn));
		component.i = newI;
		ReplaceComponent(index, component);
	}

	/// <summary>
	/// Removal returns the instance to its pool and notifies the context, so groups that match
	/// CurrentTurn drop this entity.
	/// </summary>
	public void RemoveCurrentTurn() {
		RemoveComponent(CombatComponentsLookup.CurrentTurn);
	}

	public CurrentWaitAction currentWaitAction { get { return (CurrentWaitAction)GetComponent(CombatComponentsLookup.CurrentWaitAction); } }

	public bool hasCurrentWaitAction { get { return HasComponent(CombatComponentsLookup.CurrentWaitAction); } }

	/// <summary>
	/// Only the action's integer ID is stored. Add fails if a wait action is already set, so use
	/// ReplaceCurrentWaitAction when that may be the case.
	/// </summary>
	public void AddCurrentWaitAction(int newActionID) {
		var index = CombatComponentsLookup.CurrentWaitAction;
		var component = (CurrentWaitAction)CreateComponent(index, typeof(CurrentWaitAction));
		component.actionID = newActionID;
		AddComponent(index, component);
	}

	/// <summary>
	/// Works whether or not a wait action is present, and overwrites actionID with the new value.
	/// </summary>
	public void ReplaceCurrentWaitAction(int newActionID) {
		var index = CombatComponentsLookup.CurrentWaitAction;
		var component = (CurrentWaitAction)CreateComponent(index, typeof(CurrentWaitAction));
		component.actionID = newActionID;
		ReplaceComponent(index, component);
	}

	public void RemoveCurrentWaitAction() {
		RemoveComponent(CombatComponentsLookup.CurrentWaitAction);
	}

	/// <summary>
	/// Exposes the DamageDispersed marker as a bool. Reading checks the slot, writing true attaches
	/// a field-less component and writing false removes it.
	/// </summary>
	public bool isDamageDispersed {
		get { return HasComponent(CombatComponentsLookup.DamageDispersed); }
		set {
			// The early comparison turns repeated writes into no-ops. Without it, setting true
			// twice would call AddComponent on an occupied slot and setting false on a clear
			// entity would call RemoveComponent on an empty one, and Entitas throws in both cases.
			if (value != isDamageDispersed) {
				var index = CombatComponentsLookup.DamageDispersed;
				if (value) {
					// A pooled instance is preferred. When the pool is empty the
					// damageDispersedComponent instance is attached instead, which works because
					// the setter writes no fields, so one instance can sit on many entities at
					// once.
					var componentPool = GetComponentPool(index);
					var component = (componentPool.Count > 0)
                            ? componentPool.Pop()
                            : damageDispersedComponent;

					AddComponent(index, component);
				} else {
					// Only reached when the flag is currently set, so RemoveComponent always finds
					// a component here.
					RemoveComponent(index);
				}
			}
		}
	}

	/// <summary>
	/// Same marker pattern as isDamageDispersed. For example, with the flag already on, writing
	/// true again leaves the entity and its groups untouched.
	/// </summary>
	public bool isDamageEvent {
		get { return HasComponent(CombatComponentsLookup.DamageEvent); }
		set {
			if (value != isDamageEvent) {
				var index = CombatComponentsLookup.DamageEvent;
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

	/// <summary>
	/// DamageEventInternal has its own slot, so it is set independently of isDamageEvent and both
	/// may be on at the same time.
	/// </summary>
	public bool isDamageEventInternal {
		get { return HasComponent(CombatComponentsLookup.DamageEventInternal); }
		set {
			if (value != isDamageEventInternal) {
				var index = CombatComponentsLookup.DamageEventInternal;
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

	/// <summary>
	/// The setter touches only the DamageEventShielded slot, so clearing it leaves isDamageEvent
	/// and the other damage markers as they were.
	/// </summary>
	public bool isDamageEventShielded {
		get { return HasComponent(CombatComponentsLookup.DamageEventShielded); }
		set {
			if (value != isDamageEventShielded) {
				var index = CombatComponentsLookup.DamageEventShielded;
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

	/// <summary>
	/// Marker for DamageFromRicochet, with the same compare-then-add-or-remove setter.
	/// </summary>
	public bool isDamageFromRicochet {
		get { return HasComponent(CombatComponentsLookup.DamageFromRicochet); }
		set {
			if (value != isDamageFromRicochet) {
				var index = CombatComponentsLookup.DamageFromRicochet;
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
	/// Returns the DamageGroup component, which wraps a DamageEventGroup in field e. Check
	/// hasDamageGroup first because reading an empty slot throws.
	/// </summary>
	public DamageGroup damageGroup { get { return (DamageGroup)GetComponent(CombatComponentsLookup.DamageGroup); } }

	public bool hasDamageGroup { get { return HasComponent(CombatComponentsLookup.DamageGroup); } }

	/// <summary>
	/// Use only on an entity without a DamageGroup. ReplaceDamageGroup covers both the empty and
	/// the occupied case.
	/// </summary>
	public void AddDamageGroup(DamageEventGroup newE) {
		var index = CombatComponentsLookup.DamageGroup;
		var component = (DamageGroup)CreateComponent(index, typeof(DamageGroup));
		component.e = newE;
		AddComponent(index, component);
	}

	/// <summary>
	/// Stores newE in a fresh or pooled component and swaps it in, so readers of damageGroup.e see
	/// the new group after this call.
	/// </summary>
	public void ReplaceDamageGroup(DamageEventGroup newE) {
		var index = CombatComponentsLookup.DamageGroup;
		var component = (DamageGroup)CreateComponent(index, typeof(DamageGroup));
		component.e = newE;
		ReplaceComponent(index, component);
	}

	public void RemoveDamageGroup() {
		RemoveComponent(CombatComponentsLookup.DamageGroup);
	}

	/// <summary>
	/// Marker for DamageHeat. As with the other markers, writing the value it already has does
	/// nothing.
	/// </summary>
	public bool isDamageHeat {
		get { return HasComponent(CombatComponentsLookup.DamageHeat); }
		set {
			if (value != isDamageHeat) {
				var index = CombatComponentsLookup.DamageHeat;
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

	/// <summary>
	/// Marker for DamageOptimal. A true write pops a pooled instance first and falls back to
	/// damageOptimalComponent.
	/// </summary>
	public bool isDamageOptimal {
		get { return HasComponent(CombatComponentsLookup.DamageOptimal); }
		set {
			if (value != isDamageOptimal) {
				var index = CombatComponentsLookup.DamageOptimal;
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

	/// <summary>
	/// Marker for DamageSplash, independent of the other damage markers because each uses its own
	/// lookup index.
	/// </summary>
	public bool isDamageSplash {
		get { return HasComponent(CombatComponentsLookup.DamageSplash); }
		set {
			if (value != isDamageSplash) {
				var index = CombatComponentsLookup.DamageSplash;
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

	/// <summary>
	/// Links the entity to a DataBlockSubsystemProjectile_V2 through the data field. Test
	/// hasDataLinkSubsystemProjectile before reading.
	/// </summary>
	public DataLinkSubsystemProjectile dataLinkSubsystemProjectile { get { return (DataLinkSubsystemProjectile)GetComponent(CombatComponentsLookup.DataLinkSubsystemProjectile); } }

	public bool hasDataLinkSubsystemProjectile { get { return HasComponent(CombatComponentsLookup.DataLinkSubsystemProjectile); } }

	public void AddDataLinkSubsystemProjectile(DataBlockSubsystemProjectile_V2 newData) {
		var index = CombatComponentsLookup.DataLinkSubsystemProjectile;
		var component = (DataLinkSubsystemProjectile)CreateComponent(index, typeof(DataLinkSubsystemProjectile));
		component.data = newData;
		AddComponent(index, component);
	}

	/// <summary>
	/// Replacing points data at the new block and returns the previous component instance to the
	/// pool.
	/// </summary>
	public void ReplaceDataLinkSubsystemProjectile(DataBlockSubsystemProjectile_V2 newData) {
		var index = CombatComponentsLookup.DataLinkSubsystemProjectile;
		var component = (DataLinkSubsystemProjectile)CreateComponent(index, typeof(DataLinkSubsystemProjectile));
		component.data = newData;
		ReplaceComponent(index, component);
	}

	public void RemoveDataLinkSubsystemProjectile() {
		RemoveComponent(CombatComponentsLookup.DataLinkSubsystemProjectile);
	}

	public Delay delay { get { return (Delay)GetComponent(CombatComponentsLookup.Delay); } }

	public bool hasDelay { get { return HasComponent(CombatComponentsLookup.Delay); } }

	/// <summary>
	/// Delay holds a single float f. Add throws if a Delay is already present, so a delay that gets
	/// refreshed should go through ReplaceDelay.
	/// </summary>
	public void AddDelay(float newF) {
		var index = CombatComponentsLookup.Delay;
		var component = (Delay)CreateComponent(index, typeof(Delay));
		component.f = newF;
		AddComponent(index, component);
	}

	public void ReplaceDelay(float newF) {
		var index = CombatComponentsLookup.Delay;
		var component = (Delay)CreateComponent(index, typeof(Delay));
		component.f = newF;
		ReplaceComponent(index, component);
	}

	public void RemoveDelay() {
		RemoveComponent(CombatComponentsLookup.Delay);
	}

	/// <summary>
	/// The rb field holds a UnityEngine.Rigidbody. A Unity object destroyed after being linked
	/// compares equal to null, so check rb itself as well as hasDependentRigidbody.
	/// </summary>
	public DependentRigidbody dependentRigidbody { get { return (DependentRigidbody)GetComponent(CombatComponentsLookup.DependentRigidbody); } }

	public bool hasDependentRigidbody { get { return HasComponent(CombatComponentsLookup.DependentRigidbody); } }

	public void AddDependentRigidbody(UnityEngine.Rigidbody newRb) {
		var index = CombatComponentsLookup.DependentRigidbody;
		var component = (DependentRigidbody)CreateComponent(index, typeof(DependentRigidbody));
		component.rb = newRb;
		AddComponent(index, component);
	}

	public void ReplaceDependentRigidbody(UnityEngine.Rigidbody newRb) {
		var index = CombatComponentsLookup.DependentRigidbody;
		var component = (DependentRigidbody)CreateComponent(index, typeof(DependentRigidbody));
		component.rb = newRb;
		ReplaceComponent(index, component);
	}

	public void RemoveDependentRigidbody() {
		RemoveComponent(CombatComponentsLookup.DependentRigidbody);
	}

	/// <summary>
	/// Marker for Destroyed. Setting true on an entity already marked does nothing, and the true
	/// branch reuses destroyedComponent when the pool is empty.
	/// </summary>
	public bool isDestroyed {
		get { return HasComponent(CombatComponentsLookup.Destroyed); }
		set {
			if (value != isDestroyed) {
				var index = CombatComponentsLookup.Destroyed;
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

	public DestructionCount destructionCount { get { return (DestructionCount)GetComponent(CombatComponentsLookup.DestructionCount); } }

	public bool hasDestructionCount { get { return HasComponent(CombatComponentsLookup.DestructionCount); } }

	/// <summary>
	/// DestructionCount keeps one int i. To raise it, call
	/// ReplaceDestructionCount(destructionCount.i + 1) rather than a second Add, which would throw.
	/// </summary>
	public void AddDestructionCount(int newI) {
		var index = CombatComponentsLookup.DestructionCount;
		var component = (DestructionCount)CreateComponent(index, typeof(DestructionCount));
		component.i = newI;
		AddComponent(index, component);
	}

	/// <summary>
	/// Writing destructionCount.i directly would skip the replace notification that
	/// ReplaceComponent sends to groups, so changes should come through here.
	/// </summary>
	public void ReplaceDestructionCount(int newI) {
		var index = CombatComponentsLookup.DestructionCount;
		var component = (DestructionCount)CreateComponent(index, typeof(DestructionCount));
		component.i = newI;
		ReplaceComponent(index, component);
	}

	public void RemoveDestructionCount() {
		RemoveComponent(CombatComponentsLookup.DestructionCount);
	}

	public DirectionActionPrimary directionActionPrimary { get { return (DirectionActionPrimary)GetComponent(CombatComponentsLookup.DirectionActionPrimary); } }

	public bool hasDirectionActionPrimary { get { return HasComponent(CombatComponentsLookup.DirectionActionPrimary); } }

	/// <summary>
	/// Primary and secondary action directions live in separate slots, so each can be added,
	/// replaced or removed without affecting the other.
	/// </summary>
	public void AddDirectionActionPrimary(UnityEngine.Vector3 newV) {
		var index = CombatComponentsLookup.DirectionActionPrimary;
		var component = (DirectionActionPrimary)CreateComponent(index, typeof(DirectionActionPrimary));
		component.v = newV;
		AddComponent(index, component);
	}

	public void ReplaceDirectionActionPrimary(UnityEngine.Vector3 newV) {
		var index = CombatComponentsLookup.DirectionActionPrimary;
		var component = (DirectionActionPrimary)CreateComponent(index, typeof(DirectionActionPrimary));
		component.v = newV;
		ReplaceComponent(index, component);
	}

	public void RemoveDirectionActionPrimary() {
		RemoveComponent(CombatComponentsLookup.DirectionActionPrimary);
	}

	public DirectionActionSecondary directionActionSecondary { get { return (DirectionActionSecondary)GetComponent(CombatComponentsLookup.DirectionActionSecondary); } }

	public bool hasDirectionActionSecondary { get { return HasComponent(CombatComponentsLookup.DirectionActionSecondary); } }

	public void AddDirectionActionSecondary(UnityEngine.Vector3 newV) {
		var index = CombatComponentsLookup.DirectionActionSecondary;
		var component = (DirectionActionSecondary)CreateComponent(index, typeof(DirectionActionSecondary));
		component.v = newV;
		AddComponent(index, component);
	}

	public void ReplaceDirectionActionSecondary(UnityEngine.Vector3 newV) {
		var index = CombatComponentsLookup.DirectionActionSecondary;
		var component = (DirectionActionSecondary)CreateComponent(index, typeof(DirectionActionSecondary));
		component.v = newV;
		ReplaceComponent(index, component);
	}

	public void RemoveDirectionActionSecondary() {
		RemoveComponent(CombatComponentsLookup.DirectionActionSecondary);
	}

	public DirectionTargetPrimary directionTargetPrimary { get { return (DirectionTargetPrimary)GetComponent(CombatComponentsLookup.DirectionTargetPrimary); } }

	public bool hasDirectionTargetPrimary { get { return HasComponent(CombatComponentsLookup.DirectionTargetPrimary); } }

	/// <summary>
	/// v and countdown are set together. To change only the countdown, pass the current vector
	/// back: ReplaceDirectionTargetPrimary(directionTargetPrimary.v, 0.5f) keeps v and sets
	/// countdown to 0.5.
	/// </summary>
	public void AddDirectionTargetPrimary(UnityEngine.Vector3 newV, float newCountdown) {
		var index = CombatComponentsLookup.DirectionTargetPrimary;
		var component = (DirectionTargetPrimary)CreateComponent(index, typeof(DirectionTargetPrimary));
		component.v = newV;
		component.countdown = newCountdown;
		AddComponent(index, component);
	}

	public void ReplaceDirectionTargetPrimary(UnityEngine.Vector3 newV, float newCountdown) {
		var index = CombatComponentsLookup.DirectionTargetPrimary;
		var component = (DirectionTargetPrimary)CreateComponent(index, typeof(DirectionTargetPrimary));
		component.v = newV;
		component.countdown = newCountdown;
		ReplaceComponent(index, component);
	}

	public void RemoveDirectionTargetPrimary() {
		RemoveComponent(CombatComponentsLookup.DirectionTargetPrimary);
	}

	public DirectionTargetSecondary directionTargetSecondary { get { return (DirectionTargetSecondary)GetComponent(CombatComponentsLookup.DirectionTargetSecondary); } }

	public bool hasDirectionTargetSecondary { get { return HasComponent(CombatComponentsLookup.DirectionTargetSecondary); } }

	/// <summary>
	/// Mirrors the primary target in its own slot, and both v and countdown must be supplied on
	/// every Add or Replace.
	/// </summary>
	public void AddDirectionTargetSecondary(UnityEngine.Vector3 newV, float newCountdown) {
		var index = CombatComponentsLookup.DirectionTargetSecondary;
		var component = (DirectionTargetSecondary)CreateComponent(index, typeof(DirectionTargetSecondary));
		component.v = newV;
		component.countdown = newCountdown;
		AddComponent(index, component);
	}

	public void ReplaceDirectionTargetSecondary(UnityEngine.Vector3 newV, float newCountdown) {
		var index = CombatComponentsLookup.DirectionTargetSecondary;
		var component = (DirectionTargetSecondary)CreateComponent(index, typeof(DirectionTargetSecondary));
		component.v = newV;
		component.countdown = newCountdown;
		ReplaceComponent(index, component);
	}

	public void RemoveDirectionTargetSecondary() {
		RemoveComponent(CombatComponentsLookup.DirectionTargetSecondary);
	}

	public DirectionTargetSource directionTargetSource { get { return (DirectionTargetSource)GetComponent(CombatComponentsLookup.DirectionTargetSource); } }

	public bool hasDirectionTargetSource { get { return HasComponent(CombatComponentsLookup.DirectionTargetSource); } }

	/// <summary>
	/// Records a target as both a world position and an integer combat ID. The two arguments are
	/// stored side by side with no check that they agree.
	/// </summary>
	public void AddDirectionTargetSource(UnityEngine.Vector3 newTargetPosition, int newTargetEntityCombatID) {
		var index = CombatComponentsLookup.DirectionTargetSource;
		var component = (DirectionTargetSource)CreateComponent(index, typeof(DirectionTargetSource));
		component.targetPosition = newTargetPosition;
		component.targetEntityCombatID = newTargetEntityCombatID;
		AddComponent(index, component);
	}

	public void ReplaceDirectionTargetSource(UnityEngine.Vector3 newTargetPosition, int newTargetEntityCombatID) {
		var index = CombatComponentsLookup.DirectionTargetSource;
		var component = (DirectionTargetSource)CreateComponent(index, typeof(DirectionTargetSource));
		component.targetPosition = newTargetPosition;
		component.targetEntityCombatID = newTargetEntityCombatID;
		ReplaceComponent(index, component);
	}

	public void RemoveDirectionTargetSource() {
		RemoveComponent(CombatComponentsLookup.DirectionTargetSource);
	}

	/// <summary>
	/// DisposalTime keeps one float f in its own slot, separate from Duration and Delay.
	/// </summary>
	public DisposalTime disposalTime { get { return (DisposalTime)GetComponent(CombatComponentsLookup.DisposalTime); } }

	public bool hasDisposalTime { get { return HasComponent(CombatComponentsLookup.DisposalTime); } }

	public void AddDisposalTime(float newF) {
		var index = CombatComponentsLookup.DisposalTime;
		var component = (DisposalTime)CreateComponent(index, typeof(DisposalTime));
		component.f = newF;
		AddComponent(index, component);
	}

	public void ReplaceDisposalTime(float newF) {
		var index = CombatComponentsLookup.DisposalTime;
		var component = (DisposalTime)CreateComponent(index, typeof(DisposalTime));
		component.f = newF;
		ReplaceComponent(index, component);
	}

	public void RemoveDisposalTime() {
		RemoveComponent(CombatComponentsLookup.DisposalTime);
	}

	/// <summary>
	/// The Duration type is written in full because PhantomBrigade.Action.Components is not among
	/// this file's using directives.
	/// </summary>
	public PhantomBrigade.Action.Components.Duration duration { get { return (PhantomBrigade.Action.Components.Duration)GetComponent(CombatComponentsLookup.Duration); } }

	public bool hasDuration { get { return HasComponent(CombatComponentsLookup.Duration); } }

	public void AddDuration(float newF) {
		var index = CombatComponentsLookup.Duration;
		var component = (PhantomBrigade.Action.Components.Duration)CreateComponent(index, typeof(PhantomBrigade.Action.Components.Duration));
		component.f = newF;
		AddComponent(index, component);
	}

	public void ReplaceDuration(float newF) {
		var index = CombatComponentsLookup.Duration;
		var component = (PhantomBrigade.Action.Components.Duration)CreateComponent(index, typeof(PhantomBrigade.Action.Components.Duration));
		component.f = newF;
		ReplaceComponent(index, component);
	}

	public void RemoveDuration() {
		RemoveComponent(CombatComponentsLookup.Duration);
	}

	/// <summary>
	/// Marker for EmergencyVenting, using the same compare-then-add-or-remove setter as the damage
	/// markers.
	/// </summary>
	public bool isEmergencyVenting {
		get { return HasComponent(CombatComponentsLookup.EmergencyVenting); }
		set {
			if (value != isEmergencyVenting) {
				var index = CombatComponentsLookup.EmergencyVenting;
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

	public EnergyBeamEmission energyBeamEmission { get { return (EnergyBeamEmission)GetComponent(CombatComponentsLookup.EnergyBeamEmission); } }

	public bool hasEnergyBeamEmission { get { return HasComponent(CombatComponentsLookup.EnergyBeamEmission); } }

	/// <summary>
	/// Emission stores a start and a target point, while EnergyBeamProjection below stores a start
	/// and an end point in a separate slot, so updating one does not change the other.
	/// </summary>
	public void AddEnergyBeamEmission(UnityEngine.Vector3 newStartPt, UnityEngine.Vector3 newTgtPt) {
		var index = CombatComponentsLookup.EnergyBeamEmission;
		var component = (EnergyBeamEmission)CreateComponent(index, typeof(EnergyBeamEmission));
		component.startPt = newStartPt;
		component.tgtPt = newTgtPt;
		AddComponent(index, component);
	}

	public void ReplaceEnergyBeamEmission(UnityEngine.Vector3 newStartPt, UnityEngine.Vector3 newTgtPt) {
		var index = CombatComponentsLookup.EnergyBeamEmission;
		var component = (EnergyBeamEmission)CreateComponent(index, typeof(EnergyBeamEmission));
		component.startPt = newStartPt;
		component.tgtPt = newTgtPt;
		ReplaceComponent(index, component);
	}

	public void RemoveEnergyBeamEmission() {
		RemoveComponent(CombatComponentsLookup.EnergyBeamEmission);
	}

	public EnergyBeamProjection energyBeamProjection { get { return (EnergyBeamProjection)GetComponent(CombatComponentsLookup.EnergyBeamProjection); } }

	public bool hasEnergyBeamProjection { get { return HasComponent(CombatComponentsLookup.EnergyBeamProjection); } }

	public void AddEnergyBeamProjection(UnityEngine.Vector3 newStartPt, UnityEngine.Vector3 newEndPt) {
		var index = CombatComponentsLookup.EnergyBeamProjection;
		var component = (EnergyBeamProjection)CreateComponent(index, typeof(EnergyBeamProjection));
		component.startPt = newStartPt;
		component.endPt = newEndPt;
		AddComponent(index, component);
	}

	public void ReplaceEnergyBeamProjection(UnityEngine.Vector3 newStartPt, UnityEngine.Vector3 newEndPt) {
		var index = CombatComponentsLookup.EnergyBeamProjection;
		var component = (EnergyBeamProjection)CreateComponent(index, typeof(EnergyBeamProjection));
		component.startPt = newStartPt;
		component.endPt = newEndPt;
		ReplaceComponent(index, component);
	}

	public void RemoveEnergyBeamProjection() {
		RemoveComponent(CombatComponentsLookup.EnergyBeamProjection);
	}

	/// <summary>
	/// Holds a float cooldown f. Replace it with a new value rather than mutating f, so that the
	/// entity's replace notification fires.
	/// </summary>
	public EnvironmentalCrashDamageCooldown environmentalCrashDamageCooldown { get { return (EnvironmentalCrashDamageCooldown)GetComponent(CombatComponentsLookup.EnvironmentalCrashDamageCooldown); } }

	public bool hasEnvironmentalCrashDamageCooldown { get { return HasComponent(CombatComponentsLookup.EnvironmentalCrashDamageCooldown); } }

	public void AddEnvironmentalCrashDamageCooldown(float newF) {
		var index = CombatComponentsLookup.EnvironmentalCrashDamageCooldown;
		var component = (EnvironmentalCrashDamageCooldown)CreateComponent(index, typeof(EnvironmentalCrashDamageCooldown));
		component.f = newF;
		AddComponent(index, component);
	}

	public void ReplaceEnvironmentalCrashDamageCooldown(float newF) {
		var index = CombatComponentsLookup.EnvironmentalCrashDamageCooldown;
		var component = (EnvironmentalCrashDamageCooldown)CreateComponent(index, typeof(EnvironmentalCrashDamageCooldown));
		component.f = newF;
		ReplaceComponent(index, component);
	}

	public void RemoveEnvironmentalCrashDamageCooldown() {
		RemoveComponent(CombatComponentsLookup.EnvironmentalCrashDamageCooldown);
	}

	public EventSourceEntity eventSourceEntity { get { return (EventSourceEntity)GetComponent(CombatComponentsLookup.EventSourceEntity); } }

	public bool hasEventSourceEntity { get { return HasComponent(CombatComponentsLookup.EventSourceEntity); } }

	/// <summary>
	/// Stores the source as an integer combatID, not as an entity reference, so the source entity
	/// has to be resolved from that ID when it is needed.
	/// </summary>
	public void AddEventSourceEntity(int newCombatID) {
		var index = CombatComponentsLookup.EventSourceEntity;
		var component = (EventSourceEntity)CreateComponent(index, typeof(EventSourceEntity));
		component.combatID = newCombatID;
		AddComponent(index, component);
	}

	public void ReplaceEventSourceEntity(int newCombatID) {
		var index = CombatComponentsLookup.EventSourceEntity;
		var component = (EventSourceEntity)CreateComponent(index, typeof(EventSourceEntity));
		component.combatID = newCombatID;
		ReplaceComponent(index, component);
	}

	public void RemoveEventSourceEntity() {
		RemoveComponent(CombatComponentsLookup.EventSourceEntity);
	}

	public EventTargetEntity eventTargetEntity { get { return (EventTargetEntity)GetComponent(CombatComponentsLookup.EventTargetEntity); } }

	public bool hasEventTargetEntity { get { return HasComponent(CombatComponentsLookup.EventTargetEntity); } }

	/// <summary>
	/// Target counterpart of EventSourceEntity, also an integer combatID in its own slot, so one
	/// entity can carry both a source and a target.
	/// </summary>
	public void AddEventTargetEntity(int newCombatID) {
		var index = CombatComponentsLookup.EventTargetEntity;
		var component = (EventTargetEntity)CreateComponent(index, typeof(EventTargetEntity));
		component.combatID = newCombatID;
		AddComponent(index, component);
	}

	public void ReplaceEventTargetEntity(int newCombatID) {
		var index = CombatComponentsLookup.EventTargetEntity;
		var component = (EventTargetEntity)CreateComponent(index, typeof(EventTargetEntity));
		component.combatID = newCombatID;
		ReplaceComponent(index, component);
	}

	public void RemoveEventTargetEntity() {
		RemoveComponent(CombatComponentsLookup.EventTargetEntity);
	}

	/// <summary>
	/// Reading throws when no ExecutionHistory is attached, so test hasExecutionHistory first.
	/// </summary>
	public ExecutionHistory executionHistory { get { return (ExecutionHistory)GetComponent(CombatComponentsLookup.ExecutionHistory); } }

	public bool hasExecutionHistory { get { return HasComponent(CombatComponentsLookup.ExecutionHistory); } }
}
