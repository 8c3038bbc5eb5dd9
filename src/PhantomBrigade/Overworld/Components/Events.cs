using System;
using System.Collections.Generic;
using Entitas;
using Entitas.CodeGeneration.Attributes;

namespace PhantomBrigade.Overworld.Components
{
	// Events triggered by certain conditions in the overworld - some combat scenarios, some flavor or atmosphere events

	// Time of next event evaluation pass

    [OverworldAttribute]
    [Unique]
    public sealed class EventEvaluationCooldownShort : IComponent
    {
		/// <summary>
		/// Simulation time at which the next short evaluation pass is due.
		/// </summary>
		public float f;
	}

    [OverworldAttribute]
    [Unique]
    public sealed class EventEvaluationCooldownMedium : IComponent
    {
		public float f;
	}

    [OverworldAttribute]
    [Unique]
    public sealed class EventEvaluationCooldownLong : IComponent
    {
		public float f;
	}

    // Current event tracking

    [OverworldAttribute]
    [Unique]
    public sealed class EventInProgress : IComponent
    {
		/// <summary>
		/// Key and current step of the single event being run; unique, so only one event is in
		/// progress at a time.
		/// </summary>
		public string key;
		public string step;
		public int targetOverworldID;
	}

    // Current event tracking - use-specific structure

    [OverworldAttribute]
    [Unique]
    public sealed class EventInProgressActorWorld : IComponent
    {
		/// <summary>
		/// Maps actor names used by the current event to persistent entity IDs.
		/// </summary>
		public Dictionary<string, int> persistentIDs;
	}
	
    [OverworldAttribute]
    [Unique]
    public sealed class EventInProgressActorUnits : IComponent
    {
		public Dictionary<string, int> persistentIDs;
	}

    [OverworldAttribute]
    [Unique]
    public sealed class EventInProgressActorPilots : IComponent
    {
		public Dictionary<string, int> persistentIDs;
	}

    [OverworldAttribute]
    [Unique]
    public sealed class EventInProgressSpawns : IComponent
    {
		public Dictionary<string, int> persistentIDs;
	}

    [OverworldAttribute]
    [Unique]
    // This component is used for temporary storage of actor lookups for REQUIREMENT evaluation
    // In order to minimize GC allocation, the previous dict/list is cleared rather than creating a new one
    // This component is also used to store mappings between province PersistentIDs and output responses (map view represents one event step on map, process that step)
    public sealed class EventInProgressPersistentLookup : IComponent
    {
		/// <summary>
		/// Cleared and reused between lookups rather than reallocated, to keep GC allocation down.
		/// </summary>
		public Dictionary<int, int> persistentIDs;
	}

    // Set of keys for events currently available

    [OverworldAttribute]
    public sealed class EventsAvailable : IComponent
    {
		/// <summary>
		/// List, so order is kept and duplicates are not prevented here.
		/// </summary>
		public List<string> keys;
	}

    // Set of keys for events encountered in the world

    [OverworldAttribute]
    public sealed class EventsEntered : IComponent
    {
		/// <summary>
		/// Set, so entering an event twice records it once.
		/// </summary>
		public HashSet<string> keys;
	}

    // Set of keys for events completed

    [OverworldAttribute]
    public sealed class EventsCompleted : IComponent
    {
		public HashSet<string> keys;
	}

    // Set of keys for events completed - this one saves some timing data of events so we can avoid rerepeating tutorial events during a short span of time

    [OverworldAttribute]
    public sealed class EventHistory : IComponent
    {
        public class Record
		{
			public string key;
			/// <summary>
			/// Simulation time at completion, used to avoid repeating tutorial events within a
			/// short span.
			/// </summary>
			public float simulationTime;
		}

		public List<Record> records;
	}
	
	// Signal for event conditions to be updated

    [OverworldAttribute]
    public sealed class EventAvailabilityRefresh : IComponent
    {
		// NOTE: Flag components do not have actual fields
	}

    [OverworldAttribute]
    [Unique]
    public sealed class PostCombatOverworldEntityID : IComponent
    {
		/// <summary>
		/// Overworld entity ID of the combat site after combat.
		/// </summary>
		public int CombatSiteEntityID;
	}

    // Signal for "province liberated" events to be processed - separate flag from the regular EventAvailabilityRefresh since this only needs to happen at specific points

    [OverworldAttribute]
    [Unique]
    public sealed class ProvinceLiberatedEventRefresh : IComponent
    {
		// NOTE: Flag components do not have actual fields
	}
}
