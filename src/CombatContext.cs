/*
 * Keeps combat-wide singleton state in an Entitas context, where each piece of state is a
 * component carried by its own entity and found through a group. Flag components are read and
 * toggled through bool properties that create or destroy a dedicated holder entity. Value
 * components get a has check, a getter that reads straight off the holder, Set that throws if a
 * holder already exists, Replace that creates or updates, and Remove that destroys the holder.
 * Each lookup runs GetGroup with a matcher and then GetSingleEntity, so all of it depends on at
 * most one entity carrying each of these components. Reads and removals dereference the holder
 * directly, so callers test the has or is member first.
 */
using System;
using Entitas;
using UnityEngine;

/// <summary>
/// Uses CombatEntity as the entity type of the library's generic context, so CreateEntity and every
/// group lookup below hand back CombatEntity without casts. Apart from the constructor, the members
/// come in two shapes: a flag holder with a bool property, or a value holder with has, getter, Set,
/// Replace and Remove.
/// </summary>
public sealed class CombatContext : Entitas.Context<CombatEntity> {
    /// <summary>
    /// Passes 285 as the total component count and 0 as the first creation index. The library
    /// checks that count against the length of the component name list in the ContextInfo, so
    /// changing the components in CombatComponentsLookup without changing 285 throws during
    /// construction. The ContextInfo names the context "Combat" for error messages and tooling.
    /// Each entity gets a SafeAERC, which records which owners retain it rather than keeping only a
    /// count. The last lambda builds new CombatEntity objects when the context has no destroyed
    /// entity to reuse.
    /// </summary>
    public CombatContext()
        : base(285, 0, 
            new Entitas.ContextInfo(
                "Combat",
                CombatComponentsLookup.componentNames,
                CombatComponentsLookup.componentTypes
            ),
            (Entitas.IEntity entity) => new Entitas.SafeAERC(entity),
            () => new CombatEntity()
        ) {
    }

	/// <summary>
	/// GetGroup returns the context's cached group for this matcher, so repeated calls do not
	/// rebuild it. GetSingleEntity returns null for an empty group and throws when two or more
	/// entities carry AlliesOverheat, which is why the setter below never creates a second holder.
	/// </summary>
	public CombatEntity alliesOverheatEntity { get {
			return GetGroup(CombatMatcher.AlliesOverheat).GetSingleEntity();
		}
	}

	/// <summary>
	/// The flag has no stored field: its value is whether a holder entity exists, and it is worked
	/// out again from the group on every read.
	/// </summary>
	public bool isAlliesOverheat {
		get {
			return alliesOverheatEntity != null;
		}
		set {
			var entity = alliesOverheatEntity;
			// Acts only when the requested value differs from the current state. With no holder,
			// true gives true != false and creates one, while false gives false != false and
			// returns. With a holder, true is a no-op and false destroys it. Setting the same
			// value twice therefore never yields two holders.
			if (value != (entity != null)) {
				if (value) {
					// A brand-new entity is created for the flag instead of reusing any other
					// entity, so the holder carries nothing else unless a caller adds it.
					CreateEntity().isAlliesOverheat = true;
				} else {
					// Destroy removes every component on the holder, not just the flag, so
					// anything else a caller attached to this entity is lost when the flag is
					// cleared.
					entity.Destroy();
				}
			}
		}
	}

	/// <summary>
	/// Single-holder lookup for CombatFinishRequest. It returns null when no entity carries it and
	/// throws from GetSingleEntity if two do.
	/// </summary>
	public CombatEntity combatFinishRequestEntity { get {
			return GetGroup(CombatMatcher.CombatFinishRequest).GetSingleEntity();
		}
	}

	/// <summary>
	/// Setting false destroys the holder, so later reads return false until something sets true
	/// again.
	/// </summary>
	public bool isCombatFinishRequest {
		get {
			return combatFinishRequestEntity != null;
		}
		set {
			var entity = combatFinishRequestEntity;
			// True when a holder already exists and false when none exists both return without
			// touching the context, so callers can set the flag freely without checking it first.
			if (value != (entity != null)) {
				if (value) {
					CreateEntity().isCombatFinishRequest = true;
				} else {
					entity.Destroy();
				}
			}
		}
	}

	/// <summary>
	/// Holder lookup for CombatListener. Every listener member below goes through it, so each of
	/// them queries the group again.
	/// </summary>
	public CombatEntity combatListenerEntity { get {
			return GetGroup(CombatMatcher.CombatListener).GetSingleEntity();
		}
	}

	/// <summary>
	/// Reads the component straight off the holder, so with no CombatListener entity this throws a
	/// NullReferenceException; test hasCombatListener first.
	/// </summary>
	public PhantomBrigade.Combat.Components.CombatListener combatListener { get { return combatListenerEntity.combatListener; } }
	/// <summary>
	/// The presence check that the value getter and Replace depend on. It costs one group lookup
	/// per call.
	/// </summary>
	public bool hasCombatListener { get { return combatListenerEntity != null; } }

	/// <summary>
	/// Creates a fresh holder for the position and returns it so callers can add more components to
	/// it. It throws an EntitasException when a holder already exists, which keeps GetSingleEntity
	/// from ever seeing two. Vector3 is a struct, so the component gets its own copy of the
	/// caller's position.
	/// </summary>
	public CombatEntity SetCombatListener(UnityEngine.Vector3 newPosition) {
		if (hasCombatListener) {
			throw new EntitasException("Could not set CombatListener!\n" + this + " already has an entity with PhantomBrigade.Combat.Components.CombatListener!",
				"You should check if the context already has a combatListenerEntity before setting it or use context.ReplaceCombatListener().");
		}
		var entity = CreateEntity();
		entity.AddCombatListener(newPosition);
		return entity;
	}

	/// <summary>
	/// Upserts the position. With no holder it falls through to SetCombatListener, whose duplicate
	/// check cannot trip because the holder was just found missing. Otherwise the existing entity
	/// keeps its identity and only its component is replaced. No equality check is made, so passing
	/// the current position still reaches the entity's replace.
	/// </summary>
	public void ReplaceCombatListener(UnityEngine.Vector3 newPosition) {
		var entity = combatListenerEntity;
		if (entity == null) {
			entity = SetCombatListener(newPosition);
		} else {
			entity.ReplaceCombatListener(newPosition);
		}
	}

	/// <summary>
	/// Destroys the holder entity itself. With no holder, combatListenerEntity is null and this
	/// throws a NullReferenceException, so call it only while hasCombatListener is true.
	/// </summary>
	public void RemoveCombatListener() {
		combatListenerEntity.Destroy();
	}

	/// <summary>
	/// Holder lookup for CurrentTurn, shared by every turn member below.
	/// </summary>
	public CombatEntity currentTurnEntity { get {
			return GetGroup(CombatMatcher.CurrentTurn).GetSingleEntity();
		}
	}

	/// <summary>
	/// Returns the component rather than the int; the number sits inside it. Throws a
	/// NullReferenceException before any turn holder exists.
	/// </summary>
	public PhantomBrigade.Combat.Components.CurrentTurn currentTurn { get { return currentTurnEntity.currentTurn; } }
	public bool hasCurrentTurn { get { return currentTurnEntity != null; } }

	/// <summary>
	/// Example: on an empty context, SetCurrentTurn(1) creates the holder. A second call,
	/// SetCurrentTurn(2), then throws, while ReplaceCurrentTurn(2) would update the same holder in
	/// place.
	/// </summary>
	public CombatEntity SetCurrentTurn(int newI) {
		if (hasCurrentTurn) {
			throw new EntitasException("Could not set CurrentTurn!\n" + this + " already has an entity with PhantomBrigade.Combat.Components.CurrentTurn!",
				"You should check if the context already has a currentTurnEntity before setting it or use context.ReplaceCurrentTurn().");
		}
		var entity = CreateEntity();
		entity.AddCurrentTurn(newI);
		return entity;
	}

	/// <summary>
	/// Trace: with no holder, ReplaceCurrentTurn(0) creates one through SetCurrentTurn(0). A later
	/// ReplaceCurrentTurn(1) finds that holder and replaces its component, so the context still has
	/// one turn holder. Negative or repeated values pass through unchecked.
	/// </summary>
	public void ReplaceCurrentTurn(int newI) {
		var entity = currentTurnEntity;
		if (entity == null) {
			entity = SetCurrentTurn(newI);
		} else {
			entity.ReplaceCurrentTurn(newI);
		}
	}

	/// <summary>
	/// Destroying the holder makes hasCurrentTurn false and makes the currentTurn getter throw
	/// until Set or Replace runs again.
	/// </summary>
	public void RemoveCurrentTurn() {
		currentTurnEntity.Destroy();
	}

	public CombatEntity destructionCountEntity { get {
			return GetGroup(CombatMatcher.DestructionCount).GetSingleEntity();
		}
	}

	/// <summary>
	/// Throws a NullReferenceException when no DestructionCount holder exists; hasDestructionCount
	/// guards it.
	/// </summary>
	public PhantomBrigade.Combat.Components.DestructionCount destructionCount { get { return destructionCountEntity.destructionCount; } }
	public bool hasDestructionCount { get { return destructionCountEntity != null; } }

	/// <summary>
	/// Starts the count on a new holder. It throws if one already exists, so a reset to a value
	/// such as 0 belongs in ReplaceDestructionCount instead.
	/// </summary>
	public CombatEntity SetDestructionCount(int newI) {
		if (hasDestructionCount) {
			throw new EntitasException("Could not set DestructionCount!\n" + this + " already has an entity with PhantomBrigade.Combat.Components.DestructionCount!",
				"You should check if the context already has a destructionCountEntity before setting it or use context.ReplaceDestructionCount().");
		}
		var entity = CreateEntity();
		entity.AddDestructionCount(newI);
		return entity;
	}

	/// <summary>
	/// Stores only the int it is given. To add to the count, read the current value from
	/// destructionCount and pass the sum here: a read of 4 becomes ReplaceDestructionCount(5).
	/// </summary>
	public void ReplaceDestructionCount(int newI) {
		var entity = destructionCountEntity;
		if (entity == null) {
			entity = SetDestructionCount(newI);
		} else {
			entity.ReplaceDestructionCount(newI);
		}
	}

	/// <summary>
	/// Throws a NullReferenceException if the count was never set or has already been removed.
	/// </summary>
	public void RemoveDestructionCount() {
		destructionCountEntity.Destroy();
	}

	/// <summary>
	/// Holder lookup for MapBounds. It stays null until SetMapBounds or ReplaceMapBounds has run.
	/// </summary>
	public CombatEntity mapBoundsEntity { get {
			return GetGroup(CombatMatcher.MapBounds).GetSingleEntity();
		}
	}

	/// <summary>
	/// Throws a NullReferenceException when no bounds holder exists, so any code that reads the map
	/// bounds before they are set must check hasMapBounds.
	/// </summary>
	public PhantomBrigade.Combat.Components.MapBounds mapBounds { get { return mapBoundsEntity.mapBounds; } }
	public bool hasMapBounds { get { return mapBoundsEntity != null; } }

	/// <summary>
	/// Creates the one bounds holder. Bounds is a UnityEngine struct passed by value, so later
	/// edits to the caller's Bounds do not change what the component received.
	/// </summary>
	public CombatEntity SetMapBounds(UnityEngine.Bounds newB) {
		if (hasMapBounds) {
			throw new EntitasException("Could not set MapBounds!\n" + this + " already has an entity with PhantomBrigade.Combat.Components.MapBounds!",
				"You should check if the context already has a mapBoundsEntity before setting it or use context.ReplaceMapBounds().");
		}
		var entity = CreateEntity();
		entity.AddMapBounds(newB);
		return entity;
	}

	/// <summary>
	/// Swaps in the whole Bounds value. To grow or move the current bounds, copy them out of
	/// mapBounds, change the copy, and pass it back here.
	/// </summary>
	public void ReplaceMapBounds(UnityEngine.Bounds newB) {
		var entity = mapBoundsEntity;
		if (entity == null) {
			entity = SetMapBounds(newB);
		} else {
			entity.ReplaceMapBounds(newB);
		}
	}

	/// <summary>
	/// Destroys the bounds holder and throws a NullReferenceException when none exists.
	/// </summary>
	public void RemoveMapBounds() {
		mapBoundsEntity.Destroy();
	}

	public CombatEntity musicDynamicEntity { get {
			return GetGroup(CombatMatcher.MusicDynamic).GetSingleEntity();
		}
	}

	/// <summary>
	/// True creates a holder only when none exists; false destroys an existing one and otherwise
	/// does nothing.
	/// </summary>
	public bool isMusicDynamic {
		get {
			return musicDynamicEntity != null;
		}
		set {
			var entity = musicDynamicEntity;
			// Same change test as the other flags: the body runs only when the wanted value and
			// the presence of a holder disagree.
			if (value != (entity != null)) {
				if (value) {
					CreateEntity().isMusicDynamic = true;
				} else {
					entity.Destroy();
				}
			}
		}
	}

	public CombatEntity musicDynamicExecutionAllowedEntity { get {
			return GetGroup(CombatMatcher.MusicDynamicExecutionAllowed).GetSingleEntity();
		}
	}

	/// <summary>
	/// Independent of MusicDynamic: each flag has its own holder entity, so setting one never
	/// creates or destroys the other.
	/// </summary>
	public bool isMusicDynamicExecutionAllowed {
		get {
			return musicDynamicExecutionAllowedEntity != null;
		}
		set {
			var entity = musicDynamicExecutionAllowedEntity;
			// With a holder present, setting true compares true != true, skips the body, and
			// leaves that holder and anything on it untouched.
			if (value != (entity != null)) {
				if (value) {
					CreateEntity().isMusicDynamicExecutionAllowed = true;
				} else {
					entity.Destroy();
				}
			}
		}
	}

	/// <summary>
	/// Holder lookup for MusicDynamicIntensity. The getter below depends on it being non-null.
	/// </summary>
	public CombatEntity musicDynamicIntensityEntity { get {
			return GetGroup(CombatMatcher.MusicDynamicIntensity).GetSingleEntity();
		}
	}

	/// <summary>
	/// Throws a NullReferenceException if no intensity has been set yet.
	/// </summary>
	public PhantomBrigade.Combat.Components.MusicDynamicIntensity musicDynamicIntensity { get { return musicDynamicIntensityEntity.musicDynamicIntensity; } }
	public bool hasMusicDynamicIntensity { get { return musicDynamicIntensityEntity != null; } }

	/// <summary>
	/// Stores the float as given. No clamping or range check happens here, so any limits must be
	/// kept by the caller.
	/// </summary>
	public CombatEntity SetMusicDynamicIntensity(float newF) {
		if (hasMusicDynamicIntensity) {
			throw new EntitasException("Could not set MusicDynamicIntensity!\n" + this + " already has an entity with PhantomBrigade.Combat.Components.MusicDynamicIntensity!",
				"You should check if the context already has a musicDynamicIntensityEntity before setting it or use context.ReplaceMusicDynamicIntensity().");
		}
		var entity = CreateEntity();
		entity.AddMusicDynamicIntensity(newF);
		return entity;
	}

	/// <summary>
	/// Upsert for the intensity. Calling ReplaceMusicDynamicIntensity(0.5f) twice in a row reaches
	/// the entity's replace both times, since no equality check is made here.
	/// </summary>
	public void ReplaceMusicDynamicIntensity(float newF) {
		var entity = musicDynamicIntensityEntity;
		if (entity == null) {
			entity = SetMusicDynamicIntensity(newF);
		} else {
			entity.ReplaceMusicDynamicIntensity(newF);
		}
	}

	/// <summary>
	/// Destroys the intensity holder; with none present this throws a NullReferenceException.
	/// </summary>
	public void RemoveMusicDynamicIntensity() {
		musicDynamicIntensityEntity.Destroy();
	}

	public CombatEntity musicDynamicMoodEntity { get {
			return GetGroup(CombatMatcher.MusicDynamicMood).GetSingleEntity();
		}
	}

	/// <summary>
	/// Throws a NullReferenceException when no mood holder exists.
	/// </summary>
	public PhantomBrigade.Combat.Components.MusicDynamicMood musicDynamicMood { get { return musicDynamicMoodEntity.musicDynamicMood; } }
	public bool hasMusicDynamicMood { get { return musicDynamicMoodEntity != null; } }

	/// <summary>
	/// Passes the string on as given; this method makes no null or empty check of its own.
	/// </summary>
	public CombatEntity SetMusicDynamicMood(System.String newS) {
		if (hasMusicDynamicMood) {
			throw new EntitasException("Could not set MusicDynamicMood!\n" + this + " already has an entity with PhantomBrigade.Combat.Components.MusicDynamicMood!",
				"You should check if the context already has a musicDynamicMoodEntity before setting it or use context.ReplaceMusicDynamicMood().");
		}
		var entity = CreateEntity();
		entity.AddMusicDynamicMood(newS);
		return entity;
	}

	/// <summary>
	/// Changing the mood goes through here rather than through Set, which throws once a mood holder
	/// exists.
	/// </summary>
	public void ReplaceMusicDynamicMood(System.String newS) {
		var entity = musicDynamicMoodEntity;
		if (entity == null) {
			entity = SetMusicDynamicMood(newS);
		} else {
			entity.ReplaceMusicDynamicMood(newS);
		}
	}

	/// <summary>
	/// Destroys the mood holder. It throws a NullReferenceException if no mood was ever set.
	/// </summary>
	public void RemoveMusicDynamicMood() {
		musicDynamicMoodEntity.Destroy();
	}

	public CombatEntity musicReactiveDisabledEntity { get {
			return GetGroup(CombatMatcher.MusicReactiveDisabled).GetSingleEntity();
		}
	}

	/// <summary>
	/// Like the other flags, true means a holder entity exists; the flag and its holder come and go
	/// together.
	/// </summary>
	public bool isMusicReactiveDisabled {
		get {
			return musicReactiveDisabledEntity != null;
		}
		set {
			var entity = musicReactiveDisabledEntity;
			// False with no holder and true with a holder both leave the context unchanged.
			if (value != (entity != null)) {
				if (value) {
					CreateEntity().isMusicReactiveDisabled = true;
				} else {
					entity.Destroy();
				}
			}
		}
	}

	public CombatEntity musicReactiveModifierEntity { get {
			return GetGroup(CombatMatcher.MusicReactiveModifier).GetSingleEntity();
		}
	}

	/// <summary>
	/// Throws a NullReferenceException when no modifier holder exists.
	/// </summary>
	public PhantomBrigade.Combat.Components.MusicReactiveModifier musicReactiveModifier { get { return musicReactiveModifierEntity.musicReactiveModifier; } }
	public bool hasMusicReactiveModifier { get { return musicReactiveModifierEntity != null; } }

	/// <summary>
	/// Takes all four fields at once. Set throws if a modifier holder already exists, whether or
	/// not the new values differ.
	/// </summary>
	public CombatEntity SetMusicReactiveModifier(PhantomBrigade.Combat.Components.MusicReactiveModifier.Mode newMode, int newValue, int newNumberOfTurns, bool newPauseEvaluation) {
		if (hasMusicReactiveModifier) {
			throw new EntitasException("Could not set MusicReactiveModifier!\n" + this + " already has an entity with PhantomBrigade.Combat.Components.MusicReactiveModifier!",
				"You should check if the context already has a musicReactiveModifierEntity before setting it or use context.ReplaceMusicReactiveModifier().");
		}
		var entity = CreateEntity();
		entity.AddMusicReactiveModifier(newMode, newValue, newNumberOfTurns, newPauseEvaluation);
		return entity;
	}

	/// <summary>
	/// Replaces all four fields together. To change only one, read the others from
	/// musicReactiveModifier and pass them back, or they are overwritten with whatever is passed
	/// here.
	/// </summary>
	public void ReplaceMusicReactiveModifier(PhantomBrigade.Combat.Components.MusicReactiveModifier.Mode newMode, int newValue, int newNumberOfTurns, bool newPauseEvaluation) {
		var entity = musicReactiveModifierEntity;
		if (entity == null) {
			entity = SetMusicReactiveModifier(newMode, newValue, newNumberOfTurns, newPauseEvaluation);
		} else {
			entity.ReplaceMusicReactiveModifier(newMode, newValue, newNumberOfTurns, newPauseEvaluation);
		}
	}

	/// <summary>
	/// Destroys the modifier holder and every component on it; with none present this throws a
	/// NullReferenceException.
	/// </summary>
	public void RemoveMusicReactiveModifier() {
		musicReactiveModifierEntity.Destroy();
	}

	public CombatEntity musicReactiveStatusEntity { get {
			return GetGroup(CombatMatcher.MusicReactiveStatus).GetSingleEntity();
		}
	}

	/// <summary>
	/// Throws a NullReferenceException when no status holder exists.
	/// </summary>
	public PhantomBrigade.Combat.Components.MusicReactiveStatus musicReactiveStatus { get { return musicReactiveStatusEntity.musicReactiveStatus; } }
	public bool hasMusicReactiveStatus { get { return musicReactiveStatusEntity != null; } }

	/// <summary>
	/// Turn and progress are written together into one component on one holder, so they are always
	/// set as a pair. It throws if a status holder exists.
	/// </summary>
	public CombatEntity SetMusicReactiveStatus(int newTurn, int newProgress) {
		if (hasMusicReactiveStatus) {
			throw new EntitasException("Could not set MusicReactiveStatus!\n" + this + " already has an entity with PhantomBrigade.Combat.Components.MusicReactiveStatus!",
				"You should check if the context already has a musicReactiveStatusEntity before setting it or use context.ReplaceMusicReactiveStatus().");
		}
		var entity = CreateEntity();
		entity.AddMusicReactiveStatus(newTurn, newProgress);
		return entity;
	}

	/// <summary>
	/// Upsert of both ints. With a holder at turn 2, ReplaceMusicReactiveStatus(3, 0) updates that
	/// holder; with none, it creates one through SetMusicReactiveStatus.
	/// </summary>
	public void ReplaceMusicReactiveStatus(int newTurn, int newProgress) {
		var entity = musicReactiveStatusEntity;
		if (entity == null) {
			entity = SetMusicReactiveStatus(newTurn, newProgress);
		} else {
			entity.ReplaceMusicReactiveStatus(newTurn, newProgress);
		}
	}

	/// <summary>
	/// Destroys the status holder; with none present this throws a NullReferenceException.
	/// </summary>
	public void RemoveMusicReactiveStatus() {
		musicReactiveStatusEntity.Destroy();
	}

	public CombatEntity musicRefreshRequiredEntity { get {
			return GetGroup(CombatMatcher.MusicRefreshRequired).GetSingleEntity();
		}
	}

	/// <summary>
	/// Reads true while a holder entity exists; setting false removes that holder again.
	/// </summary>
	public bool isMusicRefreshRequired {
		get {
			return musicRefreshRequiredEntity != null;
		}
		set {
			var entity = musicRefreshRequiredEntity;
			// Toggles only on change: setting true while the flag is already set leaves a single
			// holder rather than creating another.
			if (value != (entity != null)) {
				if (value) {
					CreateEntity().isMusicRefreshRequired = true;
				} else {
					entity.Destroy();
				}
			}
		}
	}

	public CombatEntity pathRescanRequestEntity { get {
			return GetGroup(CombatMatcher.PathRescanRequest).GetSingleEntity();
		}
	}

	/// <summary>
	/// Presence of a holder is the flag. Setting false destroys that holder, so code that sets it
	/// again gets a new entity.
	/// </summary>
	public bool isPathRescanRequest {
		get {
			return pathRescanRequestEntity != null;
		}
		set {
			var entity = pathRescanRequestEntity;
			// Same change test as the other flags, so repeated true writes keep exactly one
			// holder.
			if (value != (entity != null)) {
				if (value) {
					CreateEntity().isPathRescanRequest = true;
				} else {
					entity.Destroy();
				}
			}
		}
	}

	public CombatEntity pathfindingLinkEntity { get {
			return GetGroup(CombatMatcher.PathfindingLink).GetSingleEntity();
		}
	}

	/// <summary>
	/// Throws a NullReferenceException when no link holder exists.
	/// </summary>
	public PhantomBrigade.Combat.Components.PathfindingLink pathfindingLink { get { return pathfindingLinkEntity.pathfindingLink; } }
	public bool hasPathfindingLink { get { return pathfindingLinkEntity != null; } }

	/// <summary>
	/// Stores the pathfinder and graph references side by side on a new holder and throws when a
	/// link holder already exists. Neither reference is null-checked in this method.
	/// </summary>
	public CombatEntity SetPathfindingLink(AstarPath newPathfinder, Pathfinding.PhantomNavGraph newGraph) {
		if (hasPathfindingLink) {
			throw new EntitasException("Could not set PathfindingLink!\n" + this + " already has an entity with PhantomBrigade.Combat.Components.PathfindingLink!",
				"You should check if the context already has a pathfindingLinkEntity before setting it or use context.ReplacePathfindingLink().");
		}
		var entity = CreateEntity();
		entity.AddPathfindingLink(newPathfinder, newGraph);
		return entity;
	}

	/// <summary>
	/// Both references are replaced together, so updating only the graph still needs the current
	/// pathfinder passed back in.
	/// </summary>
	public void ReplacePathfindingLink(AstarPath newPathfinder, Pathfinding.PhantomNavGraph newGraph) {
		var entity = pathfindingLinkEntity;
		if (entity == null) {
			entity = SetPathfindingLink(newPathfinder, newGraph);
		} else {
			entity.ReplacePathfindingLink(newPathfinder, newGraph);
		}
	}

	/// <summary>
	/// Destroys only the holder entity, with the component on it; with no holder this throws a
	/// NullReferenceException.
	/// </summary>
	public void RemovePathfindingLink() {
		pathfindingLinkEntity.Destroy();
	}

	public CombatEntity physicsStepEntity { get {
			return GetGroup(CombatMatcher.PhysicsStep).GetSingleEntity();
		}
	}

	/// <summary>
	/// Throws a NullReferenceException when no PhysicsStep holder exists.
	/// </summary>
	public PhantomBrigade.Combat.Components.PhysicsStep physicsStep { get { return physicsStepEntity.physicsStep; } }
	public bool hasPhysicsStep { get { return physicsStepEntity != null; } }

	/// <summary>
	/// Example: SetPhysicsStep(0) on an empty context creates the holder; advancing afterwards goes
	/// through ReplacePhysicsStep, for example ReplacePhysicsStep(1).
	/// </summary>
	public CombatEntity SetPhysicsStep(int newI) {
		if (hasPhysicsStep) {
			throw new EntitasException("Could not set PhysicsStep!\n" + this + " already has an entity with PhantomBrigade.Combat.Components.PhysicsStep!",
				"You should check if the context already has a physicsStepEntity before setting it or use context.ReplacePhysicsStep().");
		}
		var entity = CreateEntity();
		entity.AddPhysicsStep(newI);
		return entity;
	}

	/// <summary>
	/// No ordering or overflow check is made: the int is passed on as is, so a step smaller than
	/// the current one is accepted.
	/// </summary>
	public void ReplacePhysicsStep(int newI) {
		var entity = physicsStepEntity;
		if (entity == null) {
			entity = SetPhysicsStep(newI);
		} else {
			entity.ReplacePhysicsStep(newI);
		}
	}

	public void RemovePhysicsStep() {
		physicsStepEntity.Destroy();
	}

	public CombatEntity physicsStepLengthEntity { get {
			return GetGroup(CombatMatcher.PhysicsStepLength).GetSingleEntity();
		}
	}

	public PhantomBrigade.Combat.Components.PhysicsStepLength physicsStepLength { get { return physicsStepLengthEntity.physicsStepLength; } }
	public bool hasPhysicsStepLength { get { return physicsStepLengthEntity != null; } }

	/// <summary>
	/// A separate component with its own holder from PhysicsStep. Setting one leaves the other
	/// absent unless it is set as well.
	/// </summary>
	public CombatEntity SetPhysicsStepLength(float newF) {
		if (hasPhysicsStepLength) {
			throw new EntitasException("Could not set PhysicsStepLength!\n" + this + " already has an entity with PhantomBrigade.Combat.Components.PhysicsStepLength!",
				"You should check if the context already has a physicsStepLengthEntity before setting it or use context.ReplacePhysicsStepLength().");
		}
		var entity = CreateEntity();
		entity.AddPhysicsStepLength(newF);
		return entity;
	}

	/// <summary>
	/// Upsert for the step length. With no holder this creates one; otherwise only the component on
	/// the existing holder changes.
	/// </summary>
	public void ReplacePhysicsStepLength(float newF) {
		var entity = physicsStepLengthEntity;
		if (entity == null) {
			entity = SetPhysicsStepLength(newF);
		} else {
			entity.ReplacePhysicsStepLength(newF);
		}
	}

	public void RemovePhysicsStepLength() {
		physicsStepLengthEntity.Destroy();
	}

	public CombatEntity playerIdleEntity { get {
			return GetGroup(CombatMatcher.PlayerIdle).GetSingleEntity();
		}
	}

	/// <summary>
	/// Reads true while an idle holder exists; writes create or destroy that holder only when the
	/// value changes.
	/// </summary>
	public bool isPlayerIdle {
		get {
			return playerIdleEntity != null;
		}
		set {
			var entity = playerIdleEntity;
			// Setting false with no holder present returns at once, so clearing an idle state that
			// was never set is harmless.
			if (value != (entity != null)) {
				if (value) {
					CreateEntity().isPlayerIdle = true;
				} else {
					entity.Destroy();
				}
			}
		}
	}

	public CombatEntity predictionBootableEntity { get {
			return GetGroup(CombatMatcher.PredictionBootable).GetSingleEntity();
		}
	}

	/// <summary>
	/// PredictionBootable and PredictionEnabled are separate flags with separate holders; neither
	/// setter reads or changes the other.
	/// </summary>
	public bool isPredictionBootable {
		get {
			return predictionBootableEntity != null;
		}
		set {
			var entity = predictionBootableEntity;
			if (value != (entity != null)) {
				if (value) {
					CreateEntity().isPredictionBootable = true;
				} else {
					entity.Destroy();
				}
			}
		}
	}

	public CombatEntity predictionEnabledEntity { get {
			return GetGroup(CombatMatcher.PredictionEnabled).GetSingleEntity();
		}
	}

	/// <summary>
	/// Independent of PredictionBootable: this flag can be true while that one is false, and the
	/// reverse.
	/// </summary>
	public bool isPredictionEnabled {
		get {
			return predictionEnabledEntity != null;
		}
		set {
			var entity = predictionEnabledEntity;
			// Only a change of value creates or destroys the holder.
			if (value != (entity != null)) {
				if (value) {
					CreateEntity().isPredictionEnabled = true;
				} else {
					entity.Destroy();
				}
			}
		}
	}

	public CombatEntity predictionTimeEntity { get {
			return GetGroup(CombatMatcher.PredictionTime).GetSingleEntity();
		}
	}

	/// <summary>
	/// Throws a NullReferenceException when no PredictionTime holder exists.
	/// </summary>
	public PhantomBrigade.Combat.Components.PredictionTime predictionTime { get { return predictionTimeEntity.predictionTime; } }
	public bool hasPredictionTime { get { return predictionTimeEntity != null; } }

	/// <summary>
	/// Creates the holder for the float and throws if one exists. The value is not checked against
	/// PredictionTimeTarget or any range.
	/// </summary>
	public CombatEntity SetPredictionTime(float newF) {
		if (hasPredictionTime) {
			throw new EntitasException("Could not set PredictionTime!\n" + this + " already has an entity with PhantomBrigade.Combat.Components.PredictionTime!",
				"You should check if the context already has a predictionTimeEntity before setting it or use context.ReplacePredictionTime().");
		}
		var entity = CreateEntity();
		entity.AddPredictionTime(newF);
		return entity;
	}

	/// <summary>
	/// Upsert for PredictionTime. Repeated calls keep updating the same holder entity instead of
	/// creating new ones.
	/// </summary>
	public void ReplacePredictionTime(float newF) {
		var entity = predictionTimeEntity;
		if (entity == null) {
			entity = SetPredictionTime(newF);
		} else {
			entity.ReplacePredictionTime(newF);
		}
	}

	public void RemovePredictionTime() {
		predictionTimeEntity.Destroy();
	}

	public CombatEntity predictionTimeTargetEntity { get {
			return GetGroup(CombatMatcher.PredictionTimeTarget).GetSingleEntity();
		}
	}

	/// <summary>
	/// Distinct from PredictionTime: each float has its own holder, so both exist only if both have
	/// been set.
	/// </summary>
	public PhantomBrigade.Combat.Components.PredictionTimeTarget predictionTimeTarget { get { return predictionTimeTargetEntity.predictionTimeTarget; } }
	public bool hasPredictionTimeTarget { get { return predictionTimeTargetEntity != null; } }

	/// <summary>
	/// Throws when a target holder already exists. Use ReplacePredictionTimeTarget to change an
	/// existing target.
	/// </summary>
	public CombatEntity SetPredictionTimeTarget(float newF) {
		if (hasPredictionTimeTarget) {
			throw new EntitasException("Could not set PredictionTimeTarget!\n" + this + " already has an entity with PhantomBrigade.Combat.Components.PredictionTimeTarget!",
				"You should check if the context already has a predictionTimeTargetEntity before setting it or use context.ReplacePredictionTimeTarget().");
		}
		var entity = CreateEntity();
		entity.AddPredictionTimeTarget(newF);
		return entity;
	}

	/// <summary>
	/// With no holder this creates one through SetPredictionTimeTarget; otherwise it replaces the
	/// component on the existing holder.
	/// </summary>
	public void ReplacePredictionTimeTarget(float newF) {
		var entity = predictionTimeTargetEntity;
		if (entity == null) {
			entity = SetPredictionTimeTarget(newF);
		} else {
			entity.ReplacePredictionTimeTarget(newF);
		}
	}

	public void RemovePredictionTimeTarget() {
		predictionTimeTargetEntity.Destroy();
	}

	public CombatEntity realTimeAtStepStartEntity { get {
			return GetGroup(CombatMatcher.RealTimeAtStepStart).GetSingleEntity();
		}
	}

	/// <summary>
	/// Throws a NullReferenceException before any step-start time has been stored.
	/// </summary>
	public PhantomBrigade.Combat.Components.RealTimeAtStepStart realTimeAtStepStart { get { return realTimeAtStepStartEntity.realTimeAtStepStart; } }
	public bool hasRealTimeAtStepStart { get { return realTimeAtStepStartEntity != null; } }

	/// <summary>
	/// Records the float on a new holder. It throws if a step-start holder exists, so per-step
	/// updates belong in ReplaceRealTimeAtStepStart.
	/// </summary>
	public CombatEntity SetRealTimeAtStepStart(float newF) {
		if (hasRealTimeAtStepStart) {
			throw new EntitasException("Could not set RealTimeAtStepStart!\n" + this + " already has an entity with PhantomBrigade.Combat.Components.RealTimeAtStepStart!",
				"You should check if the context already has a realTimeAtStepStartEntity before setting it or use context.ReplaceRealTimeAtStepStart().");
		}
		var entity = CreateEntity();
		entity.AddRealTimeAtStepStart(newF);
		return entity;
	}

	/// <summary>
	/// Upsert: the first call creates the holder and later calls replace its component, so there is
	/// one step-start holder at most.
	/// </summary>
	public void ReplaceRealTimeAtStepStart(float newF) {
		var entity = realTimeAtStepStartEntity;
		if (entity == null) {
			entity = SetRealTimeAtStepStart(newF);
		} else {
			entity.ReplaceRealTimeAtStepStart(newF);
		}
	}

	public void RemoveRealTimeAtStepStart() {
		realTimeAtStepStartEntity.Destroy();
	}

	public CombatEntity realTimeAtTurnStartEntity { get {
			return GetGroup(CombatMatcher.RealTimeAtTurnStart).GetSingleEntity();
		}
	}

	/// <summary>
	/// Throws a NullReferenceException before any turn-start time has been stored.
	/// </summary>
	public PhantomBrigade.Combat.Components.RealTimeAtTurnStart realTimeAtTurnStart { get { return realTimeAtTurnStartEntity.realTimeAtTurnStart; } }
	public bool hasRealTimeAtTurnStart { get { return realTimeAtTurnStartEntity != null; } }

	/// <summary>
	/// Separate from RealTimeAtStepStart; the two floats live on different holders and are set
	/// independently.
	/// </summary>
	public CombatEntity SetRealTimeAtTurnStart(float newF) {
		if (hasRealTimeAtTurnStart) {
			throw new EntitasException("Could not set RealTimeAtTurnStart!\n" + this + " already has an entity with PhantomBrigade.Combat.Components.RealTimeAtTurnStart!",
				"You should check if the context already has a realTimeAtTurnStartEntity before setting it or use context.ReplaceRealTimeAtTurnStart().");
		}
		var entity = CreateEntity();
		entity.AddRealTimeAtTurnStart(newF);
		return entity;
	}

	/// <summary>
	/// Upsert for the turn-start time; the holder keeps its identity across replacements.
	/// </summary>
	public void ReplaceRealTimeAtTurnStart(float newF) {
		var entity = realTimeAtTurnStartEntity;
		if (entity == null) {
			entity = SetRealTimeAtTurnStart(newF);
		} else {
			entity.ReplaceRealTimeAtTurnStart(newF);
		}
	}

	public void RemoveRealTimeAtTurnStart() {
		realTimeAtTurnStartEntity.Destroy();
	}

	public CombatEntity scenarioActivatedEntity { get {
			return GetGroup(CombatMatcher.ScenarioActivated).GetSingleEntity();
		}
	}

	/// <summary>
	/// Reads true while a holder exists; the value is recomputed from the group each time.
	/// </summary>
	public bool isScenarioActivated {
		get {
			return scenarioActivatedEntity != null;
		}
		set {
			var entity = scenarioActivatedEntity;
			// With no holder, setting true creates one; with a holder, setting false destroys it
			// along with anything else on it.
			if (value != (entity != null)) {
				if (value) {
					CreateEntity().isScenarioActivated = true;
				} else {
					entity.Destroy();
				}
			}
		}
	}

	public CombatEntity scenarioAllowingExecutionEntity { get {
			return GetGroup(CombatMatcher.ScenarioAllowingExecution).GetSingleEntity();
		}
	}

	/// <summary>
	/// Its own holder, separate from ScenarioActivated; setting one flag does not imply the other.
	/// </summary>
	public bool isScenarioAllowingExecution {
		get {
			return scenarioAllowingExecutionEntity != null;
		}
		set {
			var entity = scenarioAllowingExecutionEntity;
			if (value != (entity != null)) {
				if (value) {
					CreateEntity().isScenarioAllowingExecution = true;
				} else {
					entity.Destroy();
				}
			}
		}
	}

	public CombatEntity scenarioIntroInProgressEntity { get {
			return GetGroup(CombatMatcher.ScenarioIntroInProgress).GetSingleEntity();
		}
	}

	/// <summary>
	/// Cleared by setting false, which destroys the holder; a later true creates a new entity
	/// rather than reviving the old one.
	/// </summary>
	public bool isScenarioIntroInProgress {
		get {
			return scenarioIntroInProgressEntity != null;
		}
		set {
			var entity = scenarioIntroInProgressEntity;
			if (value != (entity != null)) {
				if (value) {
					CreateEntity().isScenarioIntroInProgress = true;
				} else {
					entity.Destroy();
				}
			}
		}
	}

	public CombatEntity scenarioMemoryDisplayedEntity { get {
			return GetGroup(CombatMatcher.ScenarioMemoryDisplayed).GetSingleEntity();
		}
	}

	/// <summary>
	/// Throws a NullReferenceException when no holder for the displayed set exists.
	/// </summary>
	public PhantomBrigade.Combat.Components.ScenarioMemoryDisplayed scenarioMemoryDisplayed { get { return scenarioMemoryDisplayedEntity.scenarioMemoryDisplayed; } }
	public bool hasScenarioMemoryDisplayed { get { return scenarioMemoryDisplayedEntity != null; } }

	/// <summary>
	/// Hands the caller's set to the new holder without copying it in this method. It throws if a
	/// holder already exists.
	/// </summary>
	public CombatEntity SetScenarioMemoryDisplayed(System.Collections.Generic.HashSet<string> newS) {
		if (hasScenarioMemoryDisplayed) {
			throw new EntitasException("Could not set ScenarioMemoryDisplayed!\n" + this + " already has an entity with PhantomBrigade.Combat.Components.ScenarioMemoryDisplayed!",
				"You should check if the context already has a scenarioMemoryDisplayedEntity before setting it or use context.ReplaceScenarioMemoryDisplayed().");
		}
		var entity = CreateEntity();
		entity.AddScenarioMemoryDisplayed(newS);
		return entity;
	}

	/// <summary>
	/// Replacing with the same set instance still reaches the entity's replace, since no equality
	/// check is made here.
	/// </summary>
	public void ReplaceScenarioMemoryDisplayed(System.Collections.Generic.HashSet<string> newS) {
		var entity = scenarioMemoryDisplayedEntity;
		if (entity == null) {
			entity = SetScenarioMemoryDisplayed(newS);
		} else {
			entity.ReplaceScenarioMemoryDisplayed(newS);
		}
	}

	public void RemoveScenarioMemoryDisplayed() {
		scenarioMemoryDisplayedEntity.Destroy();
	}

	public CombatEntity scenarioPlaybackQueueAudioEventEntity { get {
			return GetGroup(CombatMatcher.ScenarioPlaybackQueueAudioEvent).GetSingleEntity();
		}
	}

	/// <summary>
	/// Throws a NullReferenceException when no audio event queue holder exists.
	/// </summary>
	public PhantomBrigade.Combat.Components.ScenarioPlaybackQueueAudioEvent scenarioPlaybackQueueAudioEvent { get { return scenarioPlaybackQueueAudioEventEntity.scenarioPlaybackQueueAudioEvent; } }
	public bool hasScenarioPlaybackQueueAudioEvent { get { return scenarioPlaybackQueueAudioEventEntity != null; } }

	/// <summary>
	/// Passes the caller's list to a new holder without copying it here and throws if an event
	/// queue holder already exists.
	/// </summary>
	public CombatEntity SetScenarioPlaybackQueueAudioEvent(System.Collections.Generic.List<PhantomBrigade.Data.DataBlockScenarioAudioEvent> newQueue) {
		if (hasScenarioPlaybackQueueAudioEvent) {
			throw new EntitasException("Could not set ScenarioPlaybackQueueAudioEvent!\n" + this + " already has an entity with PhantomBrigade.Combat.Components.ScenarioPlaybackQueueAudioEvent!",
				"You should check if the context already has a scenarioPlaybackQueueAudioEventEntity before setting it or use context.ReplaceScenarioPlaybackQueueAudioEvent().");
		}
		var entity = CreateEntity();
		entity.AddScenarioPlaybackQueueAudioEvent(newQueue);
		return entity;
	}

	/// <summary>
	/// Swaps in a whole new list. To append one event, read the current list from
	/// scenarioPlaybackQueueAudioEvent and pass a changed list back.
	/// </summary>
	public void ReplaceScenarioPlaybackQueueAudioEvent(System.Collections.Generic.List<PhantomBrigade.Data.DataBlockScenarioAudioEvent> newQueue) {
		var entity = scenarioPlaybackQueueAudioEventEntity;
		if (entity == null) {
			entity = SetScenarioPlaybackQueueAudioEvent(newQueue);
		} else {
			entity.ReplaceScenarioPlaybackQueueAudioEvent(newQueue);
		}
	}

	/// <summary>
	/// Destroys the event queue holder; with none present this throws a NullReferenceException.
	/// </summary>
	public void RemoveScenarioPlaybackQueueAudioEvent() {
		scenarioPlaybackQueueAudioEventEntity.Destroy();
	}

	public CombatEntity scenarioPlaybackQueueAudioStateEntity { get {
			return GetGroup(CombatMatcher.ScenarioPlaybackQueueAudioState).GetSingleEntity();
		}
	}

	public PhantomBrigade.Combat.Components.ScenarioPlaybackQueueAudioState scenarioPlaybackQueueAudioState { get { return scenarioPlaybackQueueAudioStateEntity.scenarioPlaybackQueueAudioState; } }
	public bool hasScenarioPlaybackQueueAudioState { get { return scenarioPlaybackQueueAudioStateEntity != null; } }

	/// <summary>
	/// Same shape as the event queue, but the audio state queue has its own component and holder,
	/// so the two queues are set and removed independently.
	/// </summary>
	public CombatEntity SetScenarioPlaybackQueueAudioState(System.Collections.Generic.List<PhantomBrigade.Data.DataBlockScenarioAudioState> newQueue) {
		if (hasScenarioPlaybackQueueAudioState) {
			throw new EntitasException("Could not set ScenarioPlaybackQueueAudioState!\n" + this + " already has an entity with PhantomBrigade.Combat.Components.ScenarioPlaybackQueueAudioState!",
				"You should check if the context already has a scenarioPlaybackQueueAudioStateEntity before setting it or use context.ReplaceScenarioPlaybackQueueAudioState().");
		}
		var entity = CreateEntity();
		entity.AddScenarioPlaybackQueueAudioState(newQueue);
		return entity;
	}

	/// <summary>
	/// Upsert for the state queue. With no holder it creates one; otherwise it replaces the list on
	/// the existing holder.
	/// </summary>
	public void ReplaceScenarioPlaybackQueueAudioState(System.Collections.Generic.List<PhantomBrigade.Data.DataBlockScenarioAudioState> newQueue) {
		var entity = scenarioPlaybackQueueAudioStateEntity;
		if (entity == null) {
			entity = SetScenarioPlaybackQueueAudioState(newQueue);
		} else {
			entity.ReplaceScenarioPlaybackQueueAudioState(newQueue);
		}
	}

	public void RemoveScenarioPlaybackQueueAudioState() {
		scenarioPlaybackQueueAudioStateEntity.Destroy();
	}

	public CombatEntity scenarioPlaybackQueueAudioSyncEntity { get {
			return GetGroup(CombatMatcher.ScenarioPlaybackQueueAudioSync).GetSingleEntity();
		}
	}

	public PhantomBrigade.Combat.Components.ScenarioPlaybackQueueAudioSync scenarioPlaybackQueueAudioSync { get { return scenarioPlaybackQueueAudioSyncEntity.scenarioPlaybackQueueAudioSync; } }
	public bool hasScenarioPlaybackQueueAudioSync { get { return scenarioPlaybackQueueAudioSyncEntity != null; } }

	/// <summary>
	/// The sync queue is a third independent holder. Set throws if it already exists, no matter
	/// what the other queues hold.
	/// </summary>
	public CombatEntity SetScenarioPlaybackQueueAudioSync(System.Collections.Generic.List<PhantomBrigade.Data.DataBlockScenarioAudioSync> newQueue) {
		if (hasScenarioPlaybackQueueAudioSync) {
			throw new EntitasException("Could not set ScenarioPlaybackQueueAudioSync!\n" + this + " already has an entity with PhantomBrigade.Combat.Components.ScenarioPlaybackQueueAudioSync!",
				"You should check if the context already has a scenarioPlaybackQueueAudioSyncEntity before setting it or use context.ReplaceScenarioPlaybackQueueAudioSync().");
		}
		var entity = CreateEntity();
		entity.AddScenarioPlaybackQueueAudioSync(newQueue);
		return entity;
	}

	/// <summary>
	/// Upsert for the sync queue; an empty list is passed on like any other.
	/// </summary>
	public void ReplaceScenarioPlaybackQueueAudioSync(System.Collections.Generic.List<PhantomBrigade.Data.DataBlockScenarioAudioSync> newQueue) {
		var entity = scenarioPlaybackQueueAudioSyncEntity;
		if (entity == null) {
			entity = SetScenarioPlaybackQueueAudioSync(newQueue);
		} else {
			entity.ReplaceScenarioPlaybackQueueAudioSync(newQueue);
		}
	}

	public void RemoveScenarioPlaybackQueueAudioSync() {
		scenarioPlaybackQueueAudioSyncEntity.Destroy();
	}

	public CombatEntity scenarioPlaybackQueueCommsEntity { get {
			return GetGroup(CombatMatcher.ScenarioPlaybackQueueComms).GetSingleEntity();
		}
	}

	public PhantomBrigade.Combat.Components.ScenarioPlaybackQueueComms scenarioPlaybackQueueComms { get { return scenarioPlaybackQueueCommsEntity.scenarioPlaybackQueueComms; } }
	public bool hasScenarioPlaybackQueueComms { get { return scenarioPlaybackQueueCommsEntity != null; } }

	/// <summary>
	/// The comms queue holds ScenarioScheduledComms entries rather than data blocks, but it follows
	/// the same single-holder rule and throws if a holder exists.
	/// </summary>
	public CombatEntity SetScenarioPlaybackQueueComms(System.Collections.Generic.List<PhantomBrigade.Combat.Components.ScenarioScheduledComms> newQueue) {
		if (hasScenarioPlaybackQueueComms) {
			throw new EntitasException("Could not set ScenarioPlaybackQueueComms!\n" + this + " already has an entity with PhantomBrigade.Combat.Components.ScenarioPlaybackQueueComms!",
				"You should check if the context already has a scenarioPlaybackQueueCommsEntity before setting it or use context.ReplaceScenarioPlaybackQueueComms().");
		}
		var entity = CreateEntity();
		entity.AddScenarioPlaybackQueueComms(newQueue);
		return entity;
	}

	/// <summary>
	/// Upsert for the comms queue; the holder keeps its identity across replacements.
	/// </summary>
	public void ReplaceScenarioPlaybackQueueComms(System.Collections.Generic.List<PhantomBrigade.Combat.Components.ScenarioScheduledComms> newQueue) {
		var entity = scenarioPlaybackQueueCommsEntity;
		if (entity == null) {
			entity = SetScenarioPlaybackQueueComms(newQueue);
		} else {
			entity.ReplaceScenarioPlaybackQueueComms(newQueue);
		}
	}

	public void RemoveScenarioPlaybackQueueComms() {
		scenarioPlaybackQueueCommsEntity.Destroy();
	}

	public CombatEntity scenarioStateLocationsEntity { get {
			return GetGroup(CombatMatcher.ScenarioStateLocations).GetSingleEntity();
		}
	}

	/// <summary>
	/// Throws a NullReferenceException when no locations holder exists.
	/// </summary>
	public PhantomBrigade.Combat.Components.ScenarioStateLocations scenarioStateLocations { get { return scenarioStateLocationsEntity.scenarioStateLocations; } }
	public bool hasScenarioStateLocations { get { return scenarioStateLocationsEntity != null; } }

	/// <summary>
	/// A SortedDictionary iterates in key order, so readers of this map see string keys in sorted
	/// order. Set throws if a locations holder already exists.
	/// </summary>
	public CombatEntity SetScenarioStateLocations(System.Collections.Generic.SortedDictionary<System.String, System.String> newS) {
		if (hasScenarioStateLocations) {
			throw new EntitasException("Could not set ScenarioStateLocations!\n" + this + " already has an entity with PhantomBrigade.Combat.Components.ScenarioStateLocations!",
				"You should check if the context already has a scenarioStateLocationsEntity before setting it or use context.ReplaceScenarioStateLocations().");
		}
		var entity = CreateEntity();
		entity.AddScenarioStateLocations(newS);
		return entity;
	}

	/// <summary>
	/// Upsert for the locations map; passing the same map instance still triggers the entity's
	/// replace.
	/// </summary>
	public void ReplaceScenarioStateLocations(System.Collections.Generic.SortedDictionary<System.String, System.String> newS) {
		var entity = scenarioStateLocationsEntity;
		if (entity == null) {
			entity = SetScenarioStateLocations(newS);
		} else {
			entity.ReplaceScenarioStateLocations(newS);
		}
	}

	public void RemoveScenarioStateLocations() {
		scenarioStateLocationsEntity.Destroy();
	}

	public CombatEntity scenarioStateRefreshEntity { get {
			return GetGroup(CombatMatcher.ScenarioStateRefresh).GetSingleEntity();
		}
	}

	/// <summary>
	/// Throws a NullReferenceException when no refresh holder exists.
	/// </summary>
	public PhantomBrigade.Combat.Components.ScenarioStateRefresh scenarioStateRefresh { get { return scenarioStateRefreshEntity.scenarioStateRefresh; } }
	public bool hasScenarioStateRefresh { get { return scenarioStateRefreshEntity != null; } }

	/// <summary>
	/// Stores the int as given, with no range or value check, and throws when a refresh holder
	/// already exists.
	/// </summary>
	public CombatEntity SetScenarioStateRefresh(int newContexts) {
		if (hasScenarioStateRefresh) {
			throw new EntitasException("Could not set ScenarioStateRefresh!\n" + this + " already has an entity with PhantomBrigade.Combat.Components.ScenarioStateRefresh!",
				"You should check if the context already has a scenarioStateRefreshEntity before setting it or use context.ReplaceScenarioStateRefresh().");
		}
		var entity = CreateEntity();
		entity.AddScenarioStateRefresh(newContexts);
		return entity;
	}

	/// <summary>
	/// Upsert for the refresh value. With no holder this creates one; otherwise only the component
	/// changes.
	/// </summary>
	public void ReplaceScenarioStateRefresh(int newContexts) {
		var entity = scenarioStateRefreshEntity;
		if (entity == null) {
			entity = SetScenarioStateRefresh(newContexts);
		} else {
			entity.ReplaceScenarioStateRefresh(newContexts);
		}
	}

	/// <summary>
	/// Destroys the refresh holder; with none present this throws a NullReferenceException.
	/// </summary>
	public void RemoveScenarioStateRefresh() {
		scenarioStateRefreshEntity.Destroy();
	}

	public CombatEntity scenarioStateScopeEntity { get {
			return GetGroup(CombatMatcher.ScenarioStateScope).GetSingleEntity();
		}
	}

	/// <summary>
	/// Throws a NullReferenceException when no scope holder exists.
	/// </summary>
	public PhantomBrigade.Combat.Components.ScenarioStateScope scenarioStateScope { get { return scenarioStateScopeEntity.scenarioStateScope; } }
	public bool hasScenarioStateScope { get { return scenarioStateScopeEntity != null; } }

	/// <summary>
	/// Passes the caller's dictionary to a new holder and throws if a scope holder already exists.
	/// </summary>
	public CombatEntity SetScenarioStateScope(System.Collections.Generic.Dictionary<System.String,PhantomBrigade.Combat.Components.ScenarioStateScopeMetadata> newS) {
		if (hasScenarioStateScope) {
			throw new EntitasException("Could not set ScenarioStateScope!\n" + this + " already has an entity with PhantomBrigade.Combat.Components.ScenarioStateScope!",
				"You should check if the context already has a scenarioStateScopeEntity before setting it or use context.ReplaceScenarioStateScope().");
		}
		var entity = CreateEntity();
		entity.AddScenarioStateScope(newS);
		return entity;
	}

	/// <summary>
	/// ScenarioStateScope and ScenarioStateScopeLast take the same dictionary type but are separate
	/// components, so replacing one leaves the other as it was.
	/// </summary>
	public void ReplaceScenarioStateScope(System.Collections.Generic.Dictionary<System.String,PhantomBrigade.Combat.Components.ScenarioStateScopeMetadata> newS) {
		var entity = scenarioStateScopeEntity;
		if (entity == null) {
			entity = SetScenarioStateScope(newS);
		} else {
			entity.ReplaceScenarioStateScope(newS);
		}
	}

	public void RemoveScenarioStateScope() {
		scenarioStateScopeEntity.Destroy();
	}

	public CombatEntity scenarioStateScopeLastEntity { get {
			return GetGroup(CombatMatcher.ScenarioStateScopeLast).GetSingleEntity();
		}
	}

	/// <summary>
	/// Throws a NullReferenceException when no ScenarioStateScopeLast holder exists.
	/// </summary>
	public PhantomBrigade.Combat.Components.ScenarioStateScopeLast scenarioStateScopeLast { get { return scenarioStateScopeLastEntity.scenarioStateScopeLast; } }
	public bool hasScenarioStateScopeLast { get { return scenarioStateScopeLastEntity != null; } }

	/// <summary>
	/// Creates the holder for ScenarioStateScopeLast, independent of ScenarioStateScope, and throws
	/// if one already exists.
	/// </summary>
	public CombatEntity SetScenarioStateScopeLast(System.Collections.Generic.Dictionary<System.String,PhantomBrigade.Combat.Components.ScenarioStateScopeMetadata> newS) {
		if (hasScenarioStateScopeLast) {
			throw new EntitasException("Could not set ScenarioStateScopeLast!\n" + this + " already has an entity with PhantomBrigade.Combat.Components.ScenarioStateScopeLast!",
				"You should check if the context already has a scenarioStateScopeLastEntity before setting it or use context.ReplaceScenarioStateScopeLast().");
		}
		var entity = CreateEntity();
		entity.AddScenarioStateScopeLast(newS);
		return entity;
	}

	/// <summary>
	/// Upsert for ScenarioStateScopeLast; with no holder this creates one through
	/// SetScenarioStateScopeLast.
	/// </summary>
	public void ReplaceScenarioStateScopeLast(System.Collections.Generic.Dictionary<System.String,PhantomBrigade.Combat.Components.ScenarioStateScopeMetadata> newS) {
		var entity = scenarioStateScopeLastEntity;
		if (entity == null) {
			entity = SetScenarioStateScopeLast(newS);
		} else {
			entity.ReplaceScenarioStateScopeLast(newS);
		}
	}

	public void RemoveScenarioStateScopeLast() {
		scenarioStateScopeLastEntity.Destroy();
	}

	public CombatEntity scenarioStateTriggerCountsEntity { get {
			return GetGroup(CombatMatcher.ScenarioStateTriggerCounts).GetSingleEntity();
		}
	}

	/// <summary>
	/// Throws a NullReferenceException when no trigger count holder exists.
	/// </summary>
	public PhantomBrigade.Combat.Components.ScenarioStateTriggerCounts scenarioStateTriggerCounts { get { return scenarioStateTriggerCountsEntity.scenarioStateTriggerCounts; } }
	public bool hasScenarioStateTriggerCounts { get { return scenarioStateTriggerCountsEntity != null; } }

	/// <summary>
	/// The string keys map to int counts, kept in key order by the SortedDictionary. Set throws if
	/// a holder already exists.
	/// </summary>
	public CombatEntity SetScenarioStateTriggerCounts(System.Collections.Generic.SortedDictionary<System.String, System.Int32> newS) {
		if (hasScenarioStateTriggerCounts) {
			throw new EntitasException("Could not set ScenarioStateTriggerCounts!\n" + this + " already has an entity with PhantomBrigade.Combat.Components.ScenarioStateTriggerCounts!",
				"You should check if the context already has a scenarioStateTriggerCountsEntity before setting it or use context.ReplaceScenarioStateTriggerCounts().");
		}
		var entity = CreateEntity();
		entity.AddScenarioStateTriggerCounts(newS);
		return entity;
	}

	/// <summary>
	/// Stores whatever map is passed. Raising one count means changing the map and calling this,
	/// which reaches the entity's replace even with the same instance.
	/// </summary>
	public void ReplaceScenarioStateTriggerCounts(System.Collections.Generic.SortedDictionary<System.String, System.Int32> newS) {
		var entity = scenarioStateTriggerCountsEntity;
		if (entity == null) {
			entity = SetScenarioStateTriggerCounts(newS);
		} else {
			entity.ReplaceScenarioStateTriggerCounts(newS);
		}
	}

	public void RemoveScenarioStateTriggerCounts() {
		scenarioStateTriggerCountsEntity.Destroy();
	}

	public CombatEntity scenarioStateValuesEntity { get {
			return GetGroup(CombatMatcher.ScenarioStateValues).GetSingleEntity();
		}
	}

	/// <summary>
	/// Throws a NullReferenceException when no ScenarioStateValues holder exists.
	/// </summary>
	public PhantomBrigade.Combat.Components.ScenarioStateValues scenarioStateValues { get { return scenarioStateValuesEntity.scenarioStateValues; } }
	public bool hasScenarioStateValues { get { return scenarioStateValuesEntity != null; } }

	/// <summary>
	/// String keys map to bools in a SortedDictionary. Set throws if a ScenarioStateValues holder
	/// exists.
	/// </summary>
	public CombatEntity SetScenarioStateValues(System.Collections.Generic.SortedDictionary<System.String, System.Boolean> newS) {
		if (hasScenarioStateValues) {
			throw new EntitasException("Could not set ScenarioStateValues!\n" + this + " already has an entity with PhantomBrigade.Combat.Components.ScenarioStateValues!",
				"You should check if the context already has a scenarioStateValuesEntity before setting it or use context.ReplaceScenarioStateValues().");
		}
		var entity = CreateEntity();
		entity.AddScenarioStateValues(newS);
		return entity;
	}

	/// <summary>
	/// Upsert for ScenarioStateValues. It does not touch ScenarioStateValuesLast, which has its own
	/// holder.
	/// </summary>
	public void ReplaceScenarioStateValues(System.Collections.Generic.SortedDictionary<System.String, System.Boolean> newS) {
		var entity = scenarioStateValuesEntity;
		if (entity == null) {
			entity = SetScenarioStateValues(newS);
		} else {
			entity.ReplaceScenarioStateValues(newS);
		}
	}

	public void RemoveScenarioStateValues() {
		scenarioStateValuesEntity.Destroy();
	}

	public CombatEntity scenarioStateValuesLastEntity { get {
			return GetGroup(CombatMatcher.ScenarioStateValuesLast).GetSingleEntity();
		}
	}

	/// <summary>
	/// Throws a NullReferenceException when no ScenarioStateValuesLast holder exists.
	/// </summary>
	public PhantomBrigade.Combat.Components.ScenarioStateValuesLast scenarioStateValuesLast { get { return scenarioStateValuesLastEntity.scenarioStateValuesLast; } }
	public bool hasScenarioStateValuesLast { get { return scenarioStateValuesLastEntity != null; } }

	/// <summary>
	/// Same key and value types as ScenarioStateValues but a different component and holder. It
	/// throws if its own holder already exists.
	/// </summary>
	public CombatEntity SetScenarioStateValuesLast(System.Collections.Generic.SortedDictionary<System.String, System.Boolean> newS) {
		if (hasScenarioStateValuesLast) {
			throw new EntitasException("Could not set ScenarioStateValuesLast!\n" + this + " already has an entity with PhantomBrigade.Combat.Components.ScenarioStateValuesLast!",
				"You should check if the context already has a scenarioStateValuesLastEntity before setting it or use context.ReplaceScenarioStateValuesLast().");
		}
		var entity = CreateEntity();
		entity.AddScenarioStateValuesLast(newS);
		return entity;
	}

	/// <summary>
	/// Upsert for ScenarioStateValuesLast; its holder is found and replaced independently of
	/// ScenarioStateValues.
	/// </summary>
	public void ReplaceScenarioStateValuesLast(System.Collections.Generic.SortedDictionary<System.String, System.Boolean> newS) {
		var entity = scenarioStateValuesLastEntity;
		if (entity == null) {
			entity = SetScenarioStateValuesLast(newS);
		} else {
			entity.ReplaceScenarioStateValuesLast(newS);
		}
	}

	public void RemoveScenarioStateValuesLast() {
		scenarioStateValuesLastEntity.Destroy();
	}

	public CombatEntity scenarioStateVisualsEntity { get {
			return GetGroup(CombatMatcher.ScenarioStateVisuals).GetSingleEntity();
		}
	}

	/// <summary>
	/// Throws a NullReferenceException when no visuals holder exists.
	/// </summary>
	public PhantomBrigade.Combat.Components.ScenarioStateVisuals scenarioStateVisuals { get { return scenarioStateVisualsEntity.scenarioStateVisuals; } }
	public bool hasScenarioStateVisuals { get { return scenarioStateVisualsEntity != null; } }

	/// <summary>
	/// String keys map to int values in key order. Set throws if a visuals holder already exists.
	/// </summary>
	public CombatEntity SetScenarioStateVisuals(System.Collections.Generic.SortedDictionary<System.String, System.Int32> newCombatIDs) {
		if (hasScenarioStateVisuals) {
			throw new EntitasException("Could not set ScenarioStateVisuals!\n" + this + " already has an entity with PhantomBrigade.Combat.Components.ScenarioStateVisuals!",
				"You should check if the context already has a scenarioStateVisualsEntity before setting it or use context.ReplaceScenarioStateVisuals().");
		}
		var entity = CreateEntity();
		entity.AddScenarioStateVisuals(newCombatIDs);
		return entity;
	}

	/// <summary>
	/// Upsert for the visuals map; the holder entity stays the same across replacements.
	/// </summary>
	public void ReplaceScenarioStateVisuals(System.Collections.Generic.SortedDictionary<System.String, System.Int32> newCombatIDs) {
		var entity = scenarioStateVisualsEntity;
		if (entity == null) {
			entity = SetScenarioStateVisuals(newCombatIDs);
		} else {
			entity.ReplaceScenarioStateVisuals(newCombatIDs);
		}
	}

	public void RemoveScenarioStateVisuals() {
		scenarioStateVisualsEntity.Destroy();
	}

	public CombatEntity scenarioStateVolumeEntity { get {
			return GetGroup(CombatMatcher.ScenarioStateVolume).GetSingleEntity();
		}
	}

	/// <summary>
	/// Throws a NullReferenceException when no volume holder exists.
	/// </summary>
	public PhantomBrigade.Combat.Components.ScenarioStateVolume scenarioStateVolume { get { return scenarioStateVolumeEntity.scenarioStateVolume; } }
	public bool hasScenarioStateVolume { get { return scenarioStateVolumeEntity != null; } }

	/// <summary>
	/// Creates the volume holder from a string-to-string SortedDictionary and throws if one exists.
	/// </summary>
	public CombatEntity SetScenarioStateVolume(System.Collections.Generic.SortedDictionary<System.String, System.String> newS) {
		if (hasScenarioStateVolume) {
			throw new EntitasException("Could not set ScenarioStateVolume!\n" + this + " already has an entity with PhantomBrigade.Combat.Components.ScenarioStateVolume!",
				"You should check if the context already has a scenarioStateVolumeEntity before setting it or use context.ReplaceScenarioStateVolume().");
		}
		var entity = CreateEntity();
		entity.AddScenarioStateVolume(newS);
		return entity;
	}

	/// <summary>
	/// Upsert for the volume map; passing the same instance still goes through the entity's
	/// replace.
	/// </summary>
	public void ReplaceScenarioStateVolume(System.Collections.Generic.SortedDictionary<System.String, System.String> newS) {
		var entity = scenarioStateVolumeEntity;
		if (entity == null) {
			entity = SetScenarioStateVolume(newS);
		} else {
			entity.ReplaceScenarioStateVolume(newS);
		}
	}

	public void RemoveScenarioStateVolume() {
		scenarioStateVolumeEntity.Destroy();
	}

	public CombatEntity scenarioStepCurrentEntity { get {
			return GetGroup(CombatMatcher.ScenarioStepCurrent).GetSingleEntity();
		}
	}

	/// <summary>
	/// Throws a NullReferenceException when no current step holder exists.
	/// </summary>
	public PhantomBrigade.Combat.Components.ScenarioStepCurrent scenarioStepCurrent { get { return scenarioStepCurrentEntity.scenarioStepCurrent; } }
	public bool hasScenarioStepCurrent { get { return scenarioStepCurrentEntity != null; } }

	/// <summary>
	/// Passes the string on without a null or empty check here and throws if a current step holder
	/// exists.
	/// </summary>
	public CombatEntity SetScenarioStepCurrent(System.String newS) {
		if (hasScenarioStepCurrent) {
			throw new EntitasException("Could not set ScenarioStepCurrent!\n" + this + " already has an entity with PhantomBrigade.Combat.Components.ScenarioStepCurrent!",
				"You should check if the context already has a scenarioStepCurrentEntity before setting it or use context.ReplaceScenarioStepCurrent().");
		}
		var entity = CreateEntity();
		entity.AddScenarioStepCurrent(newS);
		return entity;
	}

	/// <summary>
	/// Moving to another step goes through here. With no holder it creates one; otherwise it
	/// replaces the string on the existing holder.
	/// </summary>
	public void ReplaceScenarioStepCurrent(System.String newS) {
		var entity = scenarioStepCurrentEntity;
		if (entity == null) {
			entity = SetScenarioStepCurrent(newS);
		} else {
			entity.ReplaceScenarioStepCurrent(newS);
		}
	}

	/// <summary>
	/// Destroys the current step holder, so hasScenarioStepCurrent reads false afterwards; with
	/// none present this throws a NullReferenceException.
	/// </summary>
	public void RemoveScenarioStepCurrent() {
		scenarioStepCurrentEntity.Destroy();
	}

	public CombatEntity scenarioStepsStartInfoEntity { get {
			return GetGroup(CombatMatcher.ScenarioStepsStartInfo).GetSingleEntity();
		}
	}

	/// <summary>
	/// Throws a NullReferenceException when no start info holder exists.
	/// </summary>
	public PhantomBrigade.Combat.Components.ScenarioStepsStartInfo scenarioStepsStartInfo { get { return scenarioStepsStartInfoEntity.scenarioStepsStartInfo; } }
	public bool hasScenarioStepsStartInfo { get { return scenarioStepsStartInfoEntity != null; } }

	/// <summary>
	/// The lookup maps string keys to ScenarioStepStartInfo values. Set throws if a start info
	/// holder exists.
	/// </summary>
	public CombatEntity SetScenarioStepsStartInfo(System.Collections.Generic.Dictionary<System.String,PhantomBrigade.Combat.Components.ScenarioStepStartInfo> newLookup) {
		if (hasScenarioStepsStartInfo) {
			throw new EntitasException("Could not set ScenarioStepsStartInfo!\n" + this + " already has an entity with PhantomBrigade.Combat.Components.ScenarioStepsStartInfo!",
				"You should check if the context already has a scenarioStepsStartInfoEntity before setting it or use context.ReplaceScenarioStepsStartInfo().");
		}
		var entity = CreateEntity();
		entity.AddScenarioStepsStartInfo(newLookup);
		return entity;
	}

	/// <summary>
	/// Upsert for the start info lookup; it replaces the whole dictionary rather than merging
	/// entries.
	/// </summary>
	public void ReplaceScenarioStepsStartInfo(System.Collections.Generic.Dictionary<System.String,PhantomBrigade.Combat.Components.ScenarioStepStartInfo> newLookup) {
		var entity = scenarioStepsStartInfoEntity;
		if (entity == null) {
			entity = SetScenarioStepsStartInfo(newLookup);
		} else {
			entity.ReplaceScenarioStepsStartInfo(newLookup);
		}
	}

	public void RemoveScenarioStepsStartInfo() {
		scenarioStepsStartInfoEntity.Destroy();
	}

	public CombatEntity scenarioTransitionClearedEntity { get {
			return GetGroup(CombatMatcher.ScenarioTransitionCleared).GetSingleEntity();
		}
	}

	/// <summary>
	/// Throws a NullReferenceException when no cleared holder exists.
	/// </summary>
	public PhantomBrigade.Combat.Components.ScenarioTransitionCleared scenarioTransitionCleared { get { return scenarioTransitionClearedEntity.scenarioTransitionCleared; } }
	public bool hasScenarioTransitionCleared { get { return scenarioTransitionClearedEntity != null; } }

	/// <summary>
	/// Stores a single string on a new holder and throws if one exists. This method does not check
	/// the string.
	/// </summary>
	public CombatEntity SetScenarioTransitionCleared(System.String newS) {
		if (hasScenarioTransitionCleared) {
			throw new EntitasException("Could not set ScenarioTransitionCleared!\n" + this + " already has an entity with PhantomBrigade.Combat.Components.ScenarioTransitionCleared!",
				"You should check if the context already has a scenarioTransitionClearedEntity before setting it or use context.ReplaceScenarioTransitionCleared().");
		}
		var entity = CreateEntity();
		entity.AddScenarioTransitionCleared(newS);
		return entity;
	}

	/// <summary>
	/// Upsert for the cleared string; the same holder is reused while it exists.
	/// </summary>
	public void ReplaceScenarioTransitionCleared(System.String newS) {
		var entity = scenarioTransitionClearedEntity;
		if (entity == null) {
			entity = SetScenarioTransitionCleared(newS);
		} else {
			entity.ReplaceScenarioTransitionCleared(newS);
		}
	}

	public void RemoveScenarioTransitionCleared() {
		scenarioTransitionClearedEntity.Destroy();
	}

	public CombatEntity scenarioTransitionRefreshEntity { get {
			return GetGroup(CombatMatcher.ScenarioTransitionRefresh).GetSingleEntity();
		}
	}

	/// <summary>
	/// A flag, unlike the string-valued ScenarioTransitionCleared above; the two have separate
	/// holders.
	/// </summary>
	public bool isScenarioTransitionRefresh {
		get {
			return scenarioTransitionRefreshEntity != null;
		}
		set {
			var entity = scenarioTransitionRefreshEntity;
			// Creates or destroys the holder only when the wanted value differs from the current
			// presence.
			if (value != (entity != null)) {
				if (value) {
					CreateEntity().isScenarioTransitionRefresh = true;
				} else {
					entity.Destroy();
				}
			}
		}
	}

	public CombatEntity scenarioUnitLookupEntity { get {
			return GetGroup(CombatMatcher.ScenarioUnitLookup).GetSingleEntity();
		}
	}

	/// <summary>
	/// Throws a NullReferenceException when no unit lookup holder exists.
	/// </summary>
	public PhantomBrigade.Combat.Components.ScenarioUnitLookup scenarioUnitLookup { get { return scenarioUnitLookupEntity.scenarioUnitLookup; } }
	public bool hasScenarioUnitLookup { get { return scenarioUnitLookupEntity != null; } }

	/// <summary>
	/// Three levels: a string key maps to a dictionary whose int keys map to lists of ints. The
	/// whole structure is handed to a new holder, and Set throws if one exists.
	/// </summary>
	public CombatEntity SetScenarioUnitLookup(System.Collections.Generic.Dictionary<System.String,System.Collections.Generic.Dictionary<System.Int32,System.Collections.Generic.List<System.Int32>>> newStepsToSlots) {
		if (hasScenarioUnitLookup) {
			throw new EntitasException("Could not set ScenarioUnitLookup!\n" + this + " already has an entity with PhantomBrigade.Combat.Components.ScenarioUnitLookup!",
				"You should check if the context already has a scenarioUnitLookupEntity before setting it or use context.ReplaceScenarioUnitLookup().");
		}
		var entity = CreateEntity();
		entity.AddScenarioUnitLookup(newStepsToSlots);
		return entity;
	}

	/// <summary>
	/// Replaces the whole nested lookup at once. Changing one inner list means passing the full
	/// outer dictionary back.
	/// </summary>
	public void ReplaceScenarioUnitLookup(System.Collections.Generic.Dictionary<System.String,System.Collections.Generic.Dictionary<System.Int32,System.Collections.Generic.List<System.Int32>>> newStepsToSlots) {
		var entity = scenarioUnitLookupEntity;
		if (entity == null) {
			entity = SetScenarioUnitLookup(newStepsToSlots);
		} else {
			entity.ReplaceScenarioUnitLookup(newStepsToSlots);
		}
	}

	public void RemoveScenarioUnitLookup() {
		scenarioUnitLookupEntity.Destroy();
	}

	public CombatEntity scenarioUnitLookupStatesEntity { get {
			return GetGroup(CombatMatcher.ScenarioUnitLookupStates).GetSingleEntity();
		}
	}

	/// <summary>
	/// Throws a NullReferenceException when no ScenarioUnitLookupStates holder exists.
	/// </summary>
	public PhantomBrigade.Combat.Components.ScenarioUnitLookupStates scenarioUnitLookupStates { get { return scenarioUnitLookupStatesEntity.scenarioUnitLookupStates; } }
	public bool hasScenarioUnitLookupStates { get { return scenarioUnitLookupStatesEntity != null; } }

	/// <summary>
	/// A string key maps to a dictionary of int keys to UnitGroupsPerStateActivation values. Set
	/// throws if a holder already exists.
	/// </summary>
	public CombatEntity SetScenarioUnitLookupStates(System.Collections.Generic.Dictionary<System.String,System.Collections.Generic.Dictionary<System.Int32,PhantomBrigade.Combat.Components.UnitGroupsPerStateActivation>> newStatesToActivationsToSlots) {
		if (hasScenarioUnitLookupStates) {
			throw new EntitasException("Could not set ScenarioUnitLookupStates!\n" + this + " already has an entity with PhantomBrigade.Combat.Components.ScenarioUnitLookupStates!",
				"You should check if the context already has a scenarioUnitLookupStatesEntity before setting it or use context.ReplaceScenarioUnitLookupStates().");
		}
		var entity = CreateEntity();
		entity.AddScenarioUnitLookupStates(newStatesToActivationsToSlots);
		return entity;
	}

	/// <summary>
	/// Upsert for ScenarioUnitLookupStates. It is independent of ScenarioUnitLookup, so updating
	/// one leaves the other unchanged.
	/// </summary>
	public void ReplaceScenarioUnitLookupStates(System.Collections.Generic.Dictionary<System.String,System.Collections.Generic.Dictionary<System.Int32,PhantomBrigade.Combat.Components.UnitGroupsPerStateActivation>> newStatesToActivationsToSlots) {
		var entity = scenarioUnitLookupStatesEntity;
		if (entity == null) {
			entity = SetScenarioUnitLookupStates(newStatesToActivationsToSlots);
		} else {
			entity.ReplaceScenarioUnitLookupStates(newStatesToActivationsToSlots);
		}
	}

	public void RemoveScenarioUnitLookupStates() {
		scenarioUnitLookupStatesEntity.Destroy();
	}

	public CombatEntity scenarioUnitTagsDisplayedEntity { get {
			return GetGroup(CombatMatcher.ScenarioUnitTagsDisplayed).GetSingleEntity();
		}
	}

	/// <summary>
	/// Throws a NullReferenceException when no ScenarioUnitTagsDisplayed holder exists.
	/// </summary>
	public PhantomBrigade.Combat.Components.ScenarioUnitTagsDisplayed scenarioUnitTagsDisplayed { get { return scenarioUnitTagsDisplayedEntity.scenarioUnitTagsDisplayed; } }
	public bool hasScenarioUnitTagsDisplayed { get { return scenarioUnitTagsDisplayedEntity != null; } }

	/// <summary>
	/// Same HashSet type as ScenarioMemoryDisplayed, but a separate component; the set passed here
	/// goes only to this holder.
	/// </summary>
	public CombatEntity SetScenarioUnitTagsDisplayed(System.Collections.Generic.HashSet<string> newS) {
		if (hasScenarioUnitTagsDisplayed) {
			throw new EntitasException("Could not set ScenarioUnitTagsDisplayed!\n" + this + " already has an entity with PhantomBrigade.Combat.Components.ScenarioUnitTagsDisplayed!",
				"You should check if the context already has a scenarioUnitTagsDisplayedEntity before setting it or use context.ReplaceScenarioUnitTagsDisplayed().");
		}
		var entity = CreateEntity();
		entity.AddScenarioUnitTagsDisplayed(newS);
		return entity;
	}

	/// <summary>
	/// Upsert for the displayed tag set; it reaches the entity's replace even when the same set is
	/// passed again.
	/// </summary>
	public void ReplaceScenarioUnitTagsDisplayed(System.Collections.Generic.HashSet<string> newS) {
		var entity = scenarioUnitTagsDisplayedEntity;
		if (entity == null) {
			entity = SetScenarioUnitTagsDisplayed(newS);
		} else {
			entity.ReplaceScenarioUnitTagsDisplayed(newS);
		}
	}

	public void RemoveScenarioUnitTagsDisplayed() {
		scenarioUnitTagsDisplayedEntity.Destroy();
	}

	public CombatEntity sensorEntity { get {
			return GetGroup(CombatMatcher.Sensor).GetSingleEntity();
		}
	}

	/// <summary>
	/// Throws a NullReferenceException when no sensor holder exists.
	/// </summary>
	public PhantomBrigade.Combat.Components.Sensor sensor { get { return sensorEntity.sensor; } }
	public bool hasSensor { get { return sensorEntity != null; } }

	/// <summary>
	/// The Vector3 is copied into the component because it is a struct. Set throws if a sensor
	/// holder exists, which keeps the one-holder rule for GetSingleEntity.
	/// </summary>
	public CombatEntity SetSensor(UnityEngine.Vector3 newPosition) {
		if (hasSensor) {
			throw new EntitasException("Could not set Sensor!\n" + this + " already has an entity with PhantomBrigade.Combat.Components.Sensor!",
				"You should check if the context already has a sensorEntity before setting it or use context.ReplaceSensor().");
		}
		var entity = CreateEntity();
		entity.AddSensor(newPosition);
		return entity;
	}

	/// <summary>
	/// Upsert for the sensor position. Independent of CombatListener, although both components
	/// store a Vector3.
	/// </summary>
	public void ReplaceSensor(UnityEngine.Vector3 newPosition) {
		var entity = sensorEntity;
		if (entity == null) {
			entity = SetSensor(newPosition);
		} else {
			entity.ReplaceSensor(newPosition);
		}
	}

	public void RemoveSensor() {
		sensorEntity.Destroy();
	}

	public CombatEntity simulatingEntity { get {
			return GetGroup(CombatMatcher.Simulating).GetSingleEntity();
		}
	}

	/// <summary>
	/// Named Simulating without the is prefix the other flags use, but it behaves the same way:
	/// true while a holder exists.
	/// </summary>
	public bool Simulating {
		get {
			return simulatingEntity != null;
		}
		set {
			var entity = simulatingEntity;
			// True with no holder creates one, false with a holder destroys it, and matching
			// values return without change.
			if (value != (entity != null)) {
				if (value) {
					CreateEntity().Simulating = true;
				} else {
					entity.Destroy();
				}
			}
		}
	}

	public CombatEntity simulationDeltaTimeEntity { get {
			return GetGroup(CombatMatcher.SimulationDeltaTime).GetSingleEntity();
		}
	}

	/// <summary>
	/// Throws a NullReferenceException when no delta time holder exists.
	/// </summary>
	public PhantomBrigade.Combat.Components.SimulationDeltaTime simulationDeltaTime { get { return simulationDeltaTimeEntity.simulationDeltaTime; } }
	public bool hasSimulationDeltaTime { get { return simulationDeltaTimeEntity != null; } }

	/// <summary>
	/// Stores the float as given; zero or negative values are not rejected here. It throws if a
	/// delta time holder exists.
	/// </summary>
	public CombatEntity SetSimulationDeltaTime(float newF) {
		if (hasSimulationDeltaTime) {
			throw new EntitasException("Could not set SimulationDeltaTime!\n" + this + " already has an entity with PhantomBrigade.Combat.Components.SimulationDeltaTime!",
				"You should check if the context already has a simulationDeltaTimeEntity before setting it or use context.ReplaceSimulationDeltaTime().");
		}
		var entity = CreateEntity();
		entity.AddSimulationDeltaTime(newF);
		return entity;
	}

	/// <summary>
	/// Upsert for the delta time; each call after the first replaces the component on the one
	/// holder.
	/// </summary>
	public void ReplaceSimulationDeltaTime(float newF) {
		var entity = simulationDeltaTimeEntity;
		if (entity == null) {
			entity = SetSimulationDeltaTime(newF);
		} else {
			entity.ReplaceSimulationDeltaTime(newF);
		}
	}

	public void RemoveSimulationDeltaTime() {
		simulationDeltaTimeEntity.Destroy();
	}

	public CombatEntity simulationStandardTimeScaleEntity { get {
			return GetGroup(CombatMatcher.SimulationStandardTimeScale).GetSingleEntity();
		}
	}

	/// <summary>
	/// Throws a NullReferenceException when no standard time scale holder exists.
	/// </summary>
	public PhantomBrigade.Combat.Components.SimulationStandardTimeScale simulationStandardTimeScale { get { return simulationStandardTimeScaleEntity.simulationStandardTimeScale; } }
	public bool hasSimulationStandardTimeScale { get { return simulationStandardTimeScaleEntity != null; } }

	/// <summary>
	/// Creates the holder for the standard time scale; it is separate from SimulationTimeScale and
	/// SimulationTargetTimeScale.
	/// </summary>
	public CombatEntity SetSimulationStandardTimeScale(float newF) {
		if (hasSimulationStandardTimeScale) {
			throw new EntitasException("Could not set SimulationStandardTimeScale!\n" + this + " already has an entity with PhantomBrigade.Combat.Components.SimulationStandardTimeScale!",
				"You should check if the context already has a simulationStandardTimeScaleEntity before setting it or use context.ReplaceSimulationStandardTimeScale().");
		}
		var entity = CreateEntity();
		entity.AddSimulationStandardTimeScale(newF);
		return entity;
	}

	/// <summary>
	/// Upsert for the standard time scale; the value is not compared against the other scales.
	/// </summary>
	public void ReplaceSimulationStandardTimeScale(float newF) {
		var entity = simulationStandardTimeScaleEntity;
		if (entity == null) {
			entity = SetSimulationStandardTimeScale(newF);
		} else {
			entity.ReplaceSimulationStandardTimeScale(newF);
		}
	}

	public void RemoveSimulationStandardTimeScale() {
		simulationStandardTimeScaleEntity.Destroy();
	}

	public CombatEntity simulationTargetTimeEntity { get {
			return GetGroup(CombatMatcher.SimulationTargetTime).GetSingleEntity();
		}
	}

	/// <summary>
	/// Throws a NullReferenceException when no target time holder exists.
	/// </summary>
	public PhantomBrigade.Combat.Components.SimulationTargetTime simulationTargetTime { get { return simulationTargetTimeEntity.simulationTargetTime; } }
	public bool hasSimulationTargetTime { get { return simulationTargetTimeEntity != null; } }

	/// <summary>
	/// Stores the target time on a new holder and throws if one exists. Nothing here compares it
	/// with SimulationTime.
	/// </summary>
	public CombatEntity SetSimulationTargetTime(float newF) {
		if (hasSimulationTargetTime) {
			throw new EntitasException("Could not set SimulationTargetTime!\n" + this + " already has an entity with PhantomBrigade.Combat.Components.SimulationTargetTime!",
				"You should check if the context already has a simulationTargetTimeEntity before setting it or use context.ReplaceSimulationTargetTime().");
		}
		var entity = CreateEntity();
		entity.AddSimulationTargetTime(newF);
		return entity;
	}

	/// <summary>
	/// Upsert for the target time; one holder entity at most.
	/// </summary>
	public void ReplaceSimulationTargetTime(float newF) {
		var entity = simulationTargetTimeEntity;
		if (entity == null) {
			entity = SetSimulationTargetTime(newF);
		} else {
			entity.ReplaceSimulationTargetTime(newF);
		}
	}

	public void RemoveSimulationTargetTime() {
		simulationTargetTimeEntity.Destroy();
	}

	public CombatEntity simulationTargetTimeScaleEntity { get {
			return GetGroup(CombatMatcher.SimulationTargetTimeScale).GetSingleEntity();
		}
	}

	/// <summary>
	/// Throws a NullReferenceException when no target time scale holder exists.
	/// </summary>
	public PhantomBrigade.Combat.Components.SimulationTargetTimeScale simulationTargetTimeScale { get { return simulationTargetTimeScaleEntity.simulationTargetTimeScale; } }
	public bool hasSimulationTargetTimeScale { get { return simulationTargetTimeScaleEntity != null; } }

	/// <summary>
	/// Creates the target scale holder, distinct from the current scale in SimulationTimeScale, and
	/// throws if one exists.
	/// </summary>
	public CombatEntity SetSimulationTargetTimeScale(float newF) {
		if (hasSimulationTargetTimeScale) {
			throw new EntitasException("Could not set SimulationTargetTimeScale!\n" + this + " already has an entity with PhantomBrigade.Combat.Components.SimulationTargetTimeScale!",
				"You should check if the context already has a simulationTargetTimeScaleEntity before setting it or use context.ReplaceSimulationTargetTimeScale().");
		}
		var entity = CreateEntity();
		entity.AddSimulationTargetTimeScale(newF);
		return entity;
	}

	/// <summary>
	/// Upsert for the target scale; the current scale is left to its own Replace method.
	/// </summary>
	public void ReplaceSimulationTargetTimeScale(float newF) {
		var entity = simulationTargetTimeScaleEntity;
		if (entity == null) {
			entity = SetSimulationTargetTimeScale(newF);
		} else {
			entity.ReplaceSimulationTargetTimeScale(newF);
		}
	}

	public void RemoveSimulationTargetTimeScale() {
		simulationTargetTimeScaleEntity.Destroy();
	}

	public CombatEntity simulationTimeEntity { get {
			return GetGroup(CombatMatcher.SimulationTime).GetSingleEntity();
		}
	}

	/// <summary>
	/// Throws a NullReferenceException when no simulation time holder exists.
	/// </summary>
	public PhantomBrigade.Combat.Components.SimulationTime simulationTime { get { return simulationTimeEntity.simulationTime; } }
	public bool hasSimulationTime { get { return simulationTimeEntity != null; } }

	/// <summary>
	/// Starts the simulation time on a new holder. A second Set throws, so advancing time goes
	/// through ReplaceSimulationTime.
	/// </summary>
	public CombatEntity SetSimulationTime(float newF) {
		if (hasSimulationTime) {
			throw new EntitasException("Could not set SimulationTime!\n" + this + " already has an entity with PhantomBrigade.Combat.Components.SimulationTime!",
				"You should check if the context already has a simulationTimeEntity before setting it or use context.ReplaceSimulationTime().");
		}
		var entity = CreateEntity();
		entity.AddSimulationTime(newF);
		return entity;
	}

	/// <summary>
	/// Trace: with the holder at 1.0, ReplaceSimulationTime(1.5f) replaces that component; with no
	/// holder the same call creates one through SetSimulationTime.
	/// </summary>
	public void ReplaceSimulationTime(float newF) {
		var entity = simulationTimeEntity;
		if (entity == null) {
			entity = SetSimulationTime(newF);
		} else {
			entity.ReplaceSimulationTime(newF);
		}
	}

	public void RemoveSimulationTime() {
		simulationTimeEntity.Destroy();
	}

	public CombatEntity simulationTimeScaleEntity { get {
			return GetGroup(CombatMatcher.SimulationTimeScale).GetSingleEntity();
		}
	}

	/// <summary>
	/// Throws a NullReferenceException when no current time scale holder exists.
	/// </summary>
	public PhantomBrigade.Combat.Components.SimulationTimeScale simulationTimeScale { get { return simulationTimeScaleEntity.simulationTimeScale; } }
	public bool hasSimulationTimeScale { get { return simulationTimeScaleEntity != null; } }

	/// <summary>
	/// Stores the current scale as given, zero included, and throws if a holder exists.
	/// </summary>
	public CombatEntity SetSimulationTimeScale(float newF) {
		if (hasSimulationTimeScale) {
			throw new EntitasException("Could not set SimulationTimeScale!\n" + this + " already has an entity with PhantomBrigade.Combat.Components.SimulationTimeScale!",
				"You should check if the context already has a simulationTimeScaleEntity before setting it or use context.ReplaceSimulationTimeScale().");
		}
		var entity = CreateEntity();
		entity.AddSimulationTimeScale(newF);
		return entity;
	}

	/// <summary>
	/// Upsert for the current scale; each call reaches the entity's replace even when the scale has
	/// not changed.
	/// </summary>
	public void ReplaceSimulationTimeScale(float newF) {
		var entity = simulationTimeScaleEntity;
		if (entity == null) {
			entity = SetSimulationTimeScale(newF);
		} else {
			entity.ReplaceSimulationTimeScale(newF);
		}
	}

	public void RemoveSimulationTimeScale() {
		simulationTimeScaleEntity.Destroy();
	}

	public CombatEntity spawnLookupPerGroupEntity { get {
			return GetGroup(CombatMatcher.SpawnLookupPerGroup).GetSingleEntity();
		}
	}

	/// <summary>
	/// Throws a NullReferenceException when no spawn lookup holder exists.
	/// </summary>
	public PhantomBrigade.Combat.Components.SpawnLookupPerGroup spawnLookupPerGroup { get { return spawnLookupPerGroupEntity.spawnLookupPerGroup; } }
	public bool hasSpawnLookupPerGroup { get { return spawnLookupPerGroupEntity != null; } }

	/// <summary>
	/// String keys map to sets of ints. The caller's dictionary is passed to a new holder, and Set
	/// throws if one exists.
	/// </summary>
	public CombatEntity SetSpawnLookupPerGroup(System.Collections.Generic.Dictionary<System.String, System.Collections.Generic.HashSet<System.Int32>> newIndexesUsedPerGroup) {
		if (hasSpawnLookupPerGroup) {
			throw new EntitasException("Could not set SpawnLookupPerGroup!\n" + this + " already has an entity with PhantomBrigade.Combat.Components.SpawnLookupPerGroup!",
				"You should check if the context already has a spawnLookupPerGroupEntity before setting it or use context.ReplaceSpawnLookupPerGroup().");
		}
		var entity = CreateEntity();
		entity.AddSpawnLookupPerGroup(newIndexesUsedPerGroup);
		return entity;
	}

	/// <summary>
	/// Replaces the whole lookup; adding one index to one set means passing the full dictionary
	/// back.
	/// </summary>
	public void ReplaceSpawnLookupPerGroup(System.Collections.Generic.Dictionary<System.String, System.Collections.Generic.HashSet<System.Int32>> newIndexesUsedPerGroup) {
		var entity = spawnLookupPerGroupEntity;
		if (entity == null) {
			entity = SetSpawnLookupPerGroup(newIndexesUsedPerGroup);
		} else {
			entity.ReplaceSpawnLookupPerGroup(newIndexesUsedPerGroup);
		}
	}

	public void RemoveSpawnLookupPerGroup() {
		spawnLookupPerGroupEntity.Destroy();
	}

	public CombatEntity timeOfDayEntity { get {
			return GetGroup(CombatMatcher.TimeOfDay).GetSingleEntity();
		}
	}

	/// <summary>
	/// Throws a NullReferenceException when no time of day holder exists.
	/// </summary>
	public PhantomBrigade.Combat.Components.TimeOfDay timeOfDay { get { return timeOfDayEntity.timeOfDay; } }
	public bool hasTimeOfDay { get { return timeOfDayEntity != null; } }

	/// <summary>
	/// Stores the float without a range check and throws when a time of day holder exists.
	/// </summary>
	public CombatEntity SetTimeOfDay(float newF) {
		if (hasTimeOfDay) {
			throw new EntitasException("Could not set TimeOfDay!\n" + this + " already has an entity with PhantomBrigade.Combat.Components.TimeOfDay!",
				"You should check if the context already has a timeOfDayEntity before setting it or use context.ReplaceTimeOfDay().");
		}
		var entity = CreateEntity();
		entity.AddTimeOfDay(newF);
		return entity;
	}

	/// <summary>
	/// Upsert for the time of day; the holder keeps its identity across replacements.
	/// </summary>
	public void ReplaceTimeOfDay(float newF) {
		var entity = timeOfDayEntity;
		if (entity == null) {
			entity = SetTimeOfDay(newF);
		} else {
			entity.ReplaceTimeOfDay(newF);
		}
	}

	public void RemoveTimeOfDay() {
		timeOfDayEntity.Destroy();
	}

	public CombatEntity totalEnemiesDestroyedThisTurnEntity { get {
			return GetGroup(CombatMatcher.TotalEnemiesDestroyedThisTurn).GetSingleEntity();
		}
	}

	/// <summary>
	/// Throws a NullReferenceException when no per-turn count holder exists.
	/// </summary>
	public PhantomBrigade.Combat.Components.TotalEnemiesDestroyedThisTurn totalEnemiesDestroyedThisTurn { get { return totalEnemiesDestroyedThisTurnEntity.totalEnemiesDestroyedThisTurn; } }
	public bool hasTotalEnemiesDestroyedThisTurn { get { return totalEnemiesDestroyedThisTurnEntity != null; } }

	/// <summary>
	/// Creates the count holder and throws if one exists; a reset between turns goes through
	/// ReplaceTotalEnemiesDestroyedThisTurn, for example with 0.
	/// </summary>
	public CombatEntity SetTotalEnemiesDestroyedThisTurn(int newI) {
		if (hasTotalEnemiesDestroyedThisTurn) {
			throw new EntitasException("Could not set TotalEnemiesDestroyedThisTurn!\n" + this + " already has an entity with PhantomBrigade.Combat.Components.TotalEnemiesDestroyedThisTurn!",
				"You should check if the context already has a totalEnemiesDestroyedThisTurnEntity before setting it or use context.ReplaceTotalEnemiesDestroyedThisTurn().");
		}
		var entity = CreateEntity();
		entity.AddTotalEnemiesDestroyedThisTurn(newI);
		return entity;
	}

	/// <summary>
	/// Stores the given int only. Adding one destruction means reading the current count and
	/// passing count + 1, so 2 becomes ReplaceTotalEnemiesDestroyedThisTurn(3).
	/// </summary>
	public void ReplaceTotalEnemiesDestroyedThisTurn(int newI) {
		var entity = totalEnemiesDestroyedThisTurnEntity;
		if (entity == null) {
			entity = SetTotalEnemiesDestroyedThisTurn(newI);
		} else {
			entity.ReplaceTotalEnemiesDestroyedThisTurn(newI);
		}
	}

	public void RemoveTotalEnemiesDestroyedThisTurn() {
		totalEnemiesDestroyedThisTurnEntity.Destroy();
	}

	public CombatEntity turnLengthEntity { get {
			return GetGroup(CombatMatcher.TurnLength).GetSingleEntity();
		}
	}

	/// <summary>
	/// Throws a NullReferenceException when no turn length holder exists.
	/// </summary>
	public PhantomBrigade.Combat.Components.TurnLength turnLength { get { return turnLengthEntity.turnLength; } }
	public bool hasTurnLength { get { return turnLengthEntity != null; } }

	/// <summary>
	/// Stores the int as given, zero and negative values included, and throws when a turn length
	/// holder exists.
	/// </summary>
	public CombatEntity SetTurnLength(int newI) {
		if (hasTurnLength) {
			throw new EntitasException("Could not set TurnLength!\n" + this + " already has an entity with PhantomBrigade.Combat.Components.TurnLength!",
				"You should check if the context already has a turnLengthEntity before setting it or use context.ReplaceTurnLength().");
		}
		var entity = CreateEntity();
		entity.AddTurnLength(newI);
		return entity;
	}

	/// <summary>
	/// Upsert for the turn length; one holder at most, whatever the value.
	/// </summary>
	public void ReplaceTurnLength(int newI) {
		var entity = turnLengthEntity;
		if (entity == null) {
			entity = SetTurnLength(newI);
		} else {
			entity.ReplaceTurnLength(newI);
		}
	}

	public void RemoveTurnLength() {
		turnLengthEntity.Destroy();
	}

	public CombatEntity unitSelectedEntity { get {
			return GetGroup(CombatMatcher.UnitSelected).GetSingleEntity();
		}
	}

	/// <summary>
	/// Throws a NullReferenceException when no unit is selected, since the holder is then null.
	/// </summary>
	public PhantomBrigade.Combat.Components.UnitSelected unitSelected { get { return unitSelectedEntity.unitSelected; } }
	public bool hasUnitSelected { get { return unitSelectedEntity != null; } }

	/// <summary>
	/// Only one selection can exist because of the one-holder rule; selecting again must go through
	/// ReplaceUnitSelected, or this throws.
	/// </summary>
	public CombatEntity SetUnitSelected(int newId) {
		if (hasUnitSelected) {
			throw new EntitasException("Could not set UnitSelected!\n" + this + " already has an entity with PhantomBrigade.Combat.Components.UnitSelected!",
				"You should check if the context already has a unitSelectedEntity before setting it or use context.ReplaceUnitSelected().");
		}
		var entity = CreateEntity();
		entity.AddUnitSelected(newId);
		return entity;
	}

	/// <summary>
	/// Moves the selection to another id. With no selection it creates the holder; otherwise it
	/// replaces the id in place.
	/// </summary>
	public void ReplaceUnitSelected(int newId) {
		var entity = unitSelectedEntity;
		if (entity == null) {
			entity = SetUnitSelected(newId);
		} else {
			entity.ReplaceUnitSelected(newId);
		}
	}

	/// <summary>
	/// Clears the selection by destroying the holder; with no selection this throws a
	/// NullReferenceException.
	/// </summary>
	public void RemoveUnitSelected() {
		unitSelectedEntity.Destroy();
	}

	public CombatEntity unitTargetedEntity { get {
			return GetGroup(CombatMatcher.UnitTargeted).GetSingleEntity();
		}
	}

	/// <summary>
	/// Throws a NullReferenceException when no unit is targeted.
	/// </summary>
	public PhantomBrigade.Combat.Components.UnitTargeted unitTargeted { get { return unitTargetedEntity.unitTargeted; } }
	public bool hasUnitTargeted { get { return unitTargetedEntity != null; } }

	/// <summary>
	/// Separate from UnitSelected, so a selected id and a targeted id can both be set, and Set
	/// throws only if a target holder already exists.
	/// </summary>
	public CombatEntity SetUnitTargeted(int newId) {
		if (hasUnitTargeted) {
			throw new EntitasException("Could not set UnitTargeted!\n" + this + " already has an entity with PhantomBrigade.Combat.Components.UnitTargeted!",
				"You should check if the context already has a unitTargetedEntity before setting it or use context.ReplaceUnitTargeted().");
		}
		var entity = CreateEntity();
		entity.AddUnitTargeted(newId);
		return entity;
	}

	/// <summary>
	/// Upsert for the targeted id; it does not compare it with the selected id.
	/// </summary>
	public void ReplaceUnitTargeted(int newId) {
		var entity = unitTargetedEntity;
		if (entity == null) {
			entity = SetUnitTargeted(newId);
		} else {
			entity.ReplaceUnitTargeted(newId);
		}
	}

	public void RemoveUnitTargeted() {
		unitTargetedEntity.Destroy();
	}

	public CombatEntity unlockAchievementCombatEntity { get {
			return GetGroup(CombatMatcher.UnlockAchievementCombat).GetSingleEntity();
		}
	}

	public PhantomBrigade.Combat.Components.UnlockAchievementCombat unlockAchievementCombat { get { return unlockAchievementCombatEntity.unlockAchievementCombat; } }
	public bool hasUnlockAchievementCombat { get { return unlockAchievementCombatEntity != null; } }

	/// <summary>
	/// Passes the caller's list of strings to a new holder and throws if one exists.
	/// </summary>
	public CombatEntity SetUnlockAchievementCombat(System.Collections.Generic.List<System.String> newUnlockAchievements) {
		if (hasUnlockAchievementCombat) {
			throw new EntitasException("Could not set UnlockAchievementCombat!\n" + this + " already has an entity with PhantomBrigade.Combat.Components.UnlockAchievementCombat!",
				"You should check if the context already has a unlockAchievementCombatEntity before setting it or use context.ReplaceUnlockAchievementCombat().");
		}
		var entity = CreateEntity();
		entity.AddUnlockAchievementCombat(newUnlockAchievements);
		return entity;
	}

	/// <summary>
	/// Replaces the whole list; adding one entry means passing the full list back through here.
	/// </summary>
	public void ReplaceUnlockAchievementCombat(System.Collections.Generic.List<System.String> newUnlockAchievements) {
		var entity = unlockAchievementCombatEntity;
		if (entity == null) {
			entity = SetUnlockAchievementCombat(newUnlockAchievements);
		} else {
			entity.ReplaceUnlockAchievementCombat(newUnlockAchievements);
		}
	}

	public void RemoveUnlockAchievementCombat() {
		unlockAchievementCombatEntity.Destroy();
	}

	public CombatEntity updateAmbientEntity { get {
			return GetGroup(CombatMatcher.UpdateAmbient).GetSingleEntity();
		}
	}

	/// <summary>
	/// Reads true while an UpdateAmbient holder exists.
	/// </summary>
	public bool isUpdateAmbient {
		get {
			return updateAmbientEntity != null;
		}
		set {
			var entity = updateAmbientEntity;
			// Creates or destroys the holder only on a change of value, so repeated true writes
			// still leave one holder.
			if (value != (entity != null)) {
				if (value) {
					CreateEntity().isUpdateAmbient = true;
				} else {
					entity.Destroy();
				}
			}
		}
	}

	public CombatEntity updateReflectionEntity { get {
			return GetGroup(CombatMatcher.UpdateReflection).GetSingleEntity();
		}
	}

	/// <summary>
	/// Separate holder from UpdateAmbient and UpdateSettings; each of the three flags is set and
	/// cleared on its own.
	/// </summary>
	public bool isUpdateReflection {
		get {
			return updateReflectionEntity != null;
		}
		set {
			var entity = updateReflectionEntity;
			if (value != (entity != null)) {
				if (value) {
					CreateEntity().isUpdateReflection = true;
				} else {
					entity.Destroy();
				}
			}
		}
	}

	public CombatEntity updateSettingsEntity { get {
			return GetGroup(CombatMatcher.UpdateSettings).GetSingleEntity();
		}
	}

	/// <summary>
	/// True while an UpdateSettings holder exists; setting false destroys it with any other
	/// components placed on it.
	/// </summary>
	public bool isUpdateSettings {
		get {
			return updateSettingsEntity != null;
		}
		set {
			var entity = updateSettingsEntity;
			// Same change test as every flag in this context: the wanted value is compared with
			// whether a holder exists, and only a mismatch acts.
			if (value != (entity != null)) {
				if (value) {
					CreateEntity().isUpdateSettings = true;
				} else {
					entity.Destroy();
				}
			}
		}
	}
}
