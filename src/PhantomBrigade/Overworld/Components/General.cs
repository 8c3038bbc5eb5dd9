using System.Collections.Generic;
using Entitas;
using Entitas.CodeGeneration.Attributes;
using UnityEngine;

namespace PhantomBrigade.Overworld.Components
{
    [OverworldAttribute]
    public sealed class DestroyedLater : IComponent
    {
        // NOTE: Flag components do not have fields
    }

    [OverworldAttribute]
    public sealed class Permanent : IComponent
    {
        // NOTE: Flag components do not have fields
    }

    [OverworldAttribute]
    public sealed class PlayerControllable : IComponent
    {
        // NOTE: Flag components do not have fields
    }

    [OverworldAttribute]
    public sealed class AiControllable : IComponent
    {
        // NOTE: Flag components do not have fields
    }

    [OverworldAttribute]
    public sealed class Selectable : IComponent
    {
        // NOTE: Flag components do not have fields
    }

    [OverworldAttribute]
    public sealed class Interactable : IComponent
    {
        // NOTE: Flag components do not have fields
    }

    [OverworldAttribute]
    public sealed class InteractingCurrently : IComponent
    {
        // NOTE: Flag components do not have fields
    }

    [OverworldAttribute]
    [Unique]
    public sealed class SimulateOneFrame : IComponent
    {
        // NOTE: Flag components do not have fields
    }

    // Currently locked entity - for events

    [OverworldAttribute]
    [Unique]
    public sealed class InteractionEventLock : IComponent
    {
        // NOTE: Flag components do not have fields
    }

	// Legacy production code

    [OverworldAttribute]
    public sealed class Producer : IComponent
    {
		// NOTE: Flag components do not have fields
	}

    [OverworldAttribute]
    public sealed class ProductionActive : IComponent
    {
		// NOTE: Flag components do not have fields
	}

    [OverworldAttribute]
    public sealed class ProductionCountdown : IComponent
    {
		public float f;
	}

    [OverworldAttribute]
    public sealed class ProductionOutputStored : IComponent
    {
		public int i;
	}

	// Timer/Expiration

    [OverworldAttribute]
    public sealed class ExpirationTimer : IComponent
    {
		/// <summary>
		/// Expiration comes at startTime plus duration; a start of 10 with a duration of 5 expires
		/// at 15.
		/// </summary>
		public float startTime;
		public float duration;
	}

    // Ability cooldown/charge

    [OverworldAttribute]
    [Unique]
    public sealed class AbilityRainSensorTime : IComponent
    {
		/// <summary>
		/// Cooldown ends at startTime plus duration.
		/// </summary>
		public float startTime;
		public float duration;
	}

    // Selected entity

    [OverworldAttribute]
    [Unique]
    public sealed class SelectedEntity : IComponent
    {
		/// <summary>
		/// Overworld entity ID of the selected entity.
		/// </summary>
		public int id;
	}

    // Entity the mouse is currently hovering over

    [OverworldAttribute]
    [Unique]
    public sealed class HoveredEntity : IComponent
    {
		/// <summary>
		/// Overworld entity ID under the mouse.
		/// </summary>
		public int id;
	}

	// Camera focus target (follow)

    [OverworldAttribute]
    [Unique]
    public sealed class CameraFollowTarget : IComponent
    {
		/// <summary>
		/// Overworld entity ID the camera follows.
		/// </summary>
		public int id;
	}

	// Camera focus request (focuses the camera on given position once)

    [OverworldAttribute]
    [Unique]
    public sealed class CameraFocusRequest : IComponent
    {
		/// <summary>
		/// Position to focus once; the request is for a single move, not a follow.
		/// </summary>
		public Vector3 v;
	}

    // Name key for current movement mode

    [OverworldAttribute]
    [Unique]
    public sealed class ActiveMovementMode : IComponent
    {
		/// <summary>
		/// Name key of the current movement mode.
		/// </summary>
		public string key;
	}

    #region UX

    [OverworldAttribute]
    [Unique]
    public sealed class ObserverVisionRangeMultiplier : IComponent
    {
		/// <summary>
		/// Current multiplier, which moves toward target.
		/// </summary>
		public float current;
		public float target;
	}

	#endregion

	#region Spaces and Provinces

	// Things to spawn are put into this collector

	[OverworldAttribute]
	[Unique]
	public sealed class EntitySpawningManager: IComponent
	{
		public enum SpawnType
		{
			Convoy,
			Patrol
		}

		public class SpawnRequest
		{
			public SpawnType entType;
			/// <summary>
			/// Tags used to choose what to spawn for this request.
			/// </summary>
			public Dictionary<string, bool> tags;
			public string blueprintKey;
			public string provinceKey;
			/// <summary>
			/// Start and end entities of the route; fromPos and toPos give the matching positions.
			/// </summary>
			public int fromEntId;
			public int toEntId;
			public Vector3 fromPos;
			public Vector3 toPos;
			/// <summary>
			/// Faction checks on the route ends and the province, tested when the request is taken
			/// from the queue.
			/// </summary>
			public string checkFromEntFaction;
			public string checkToEntFaction;
			public bool checkProvinceSimAwake;
			public string checkProvinceFaction;
		}

		/// <summary>
		/// Requests are handled in first-in, first-out order.
		/// </summary>
		public Queue<SpawnRequest> requestQueue;
	}

	[OverworldAttribute]
	[Unique]
	public sealed class ProvinceSleepTimer: IComponent
	{
		/// <summary>
		/// Counts down in in-game time, so it only advances while the simulation runs.
		/// </summary>
		public float timerLeft; // In-game time, need global one as In-Game time should only tick during sim
	}

	[OverworldAttribute]
	[Unique]
	public sealed class ConvoySpawningTimer: IComponent
	{
		public float timerLeft; // In-game time, need global one as In-Game time should only tick during sim
	}

	[OverworldAttribute]
	[Unique]
	public sealed class PatrolSpawningTimer: IComponent
	{
		public float timerLeft; // In-game time, need global one as In-Game time should only tick during sim
	}

	[OverworldAttribute]
	[Unique]
	public sealed class BattleSiteSpawningTimer: IComponent
	{
		public float timerLeft; // In-game time, need global one as In-Game time should only tick during sim
	}

	[OverworldAttribute]
	[Unique]
	public sealed class AlliedScoreDecayTimer: IComponent
	{
		/// <summary>
		/// Time left before the allied score next decays.
		/// </summary>
		public float timerLeft;
	}

	[OverworldAttribute]
	[Unique]
	public sealed class WarObjectiveTimer: IComponent
	{
		public float timerLeft; // In-game time, need global one as In-Game time should only tick during sim
	}

	[OverworldAttribute]
	[Unique]
	public sealed class WarBaseSpawningTimer: IComponent
	{
		public float timerLeft; // In-game time, need global one as In-Game time should only tick during sim
	}

	[OverworldAttribute]
	[Unique]
	public sealed class RecaptureTimer: IComponent
	{
		public float timerLeft; // In-game time, need global one as In-Game time should only tick during sim
	}

	[OverworldAttribute]
	[Unique]
	public sealed class Hope : IComponent
	{
		public int i;
	}

    [OverworldAttribute]
    [Unique]
    public sealed class TimeOfLastUpkeep : IComponent
    {
		/// <summary>
		/// Time of the last upkeep.
		/// </summary>
		public float f;
	}

	#endregion
}
