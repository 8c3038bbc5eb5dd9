/*
 * Declares game-context components for controller state requests, transform and animator links,
 * audio requests, delayed actions, UI and loading flags, and difficulty settings. Systems add
 * these to entities to pass requests along. For example, AudioEventSystem consumes the three audio
 * components and then destroys their entities, and DebugMessageSystem does the same for
 * DebugMessage.
 */
using Entitas;
using Entitas.CodeGeneration.Attributes;
using RootMotion;
using UnityEngine;

namespace PhantomBrigade.Game.Components
{
    #region Singles

    [Game, Unique]
    public sealed class GameControllerStateCurrent : IComponent { public string s; }

    /// <summary>
    /// Pop and push requests are separate Unique components, so at most one pending pop and one
    /// pending push can be present at once.
    /// </summary>
    [Game, Unique]
    public sealed class GameControllerStatePopRequest : IComponent { public string s; }

    [Game, Unique]
    public sealed class GameControllerStatePushRequest : IComponent { public string s; }

    #endregion

    [Game]
    public sealed class ReferenceTransform : IComponent
    {
        public Transform t;
    }

    [Game]
    public sealed class TargetTransform : IComponent
    {
        public Transform t;
    }

	[Game]
	public sealed class RotationAxisLink : IComponent
	{
		public Axis e;
	}

	[Game]
    public sealed class DebugMessageComponent : IComponent
    {
        public string message;
    }

    [Game]
    public sealed class DelayedActionComponent : IComponent
    {
        public float delayTime;
        /// <summary>
        /// elapsedTime is initialised to 0, so a new component needs only delayTime and action
        /// assigned.
        /// </summary>
        public float elapsedTime = 0;
        public DelayedAction action;
    }

	[Game]
	public sealed class AudioEvent : IComponent
	{
		public string name;
	}

	/// <summary>
	/// AudioEventSystem sets the RTPC called name to value, scoped to the entity's linked game
	/// object when it has a live transform link and globally otherwise.
	/// </summary>
	[Game]
	public sealed class AudioSyncUpdate : IComponent
	{
		public string name;
		public float value;
	}

	[Game]
	public sealed class AudioStateEvent : IComponent
	{
		public string groupName;
		public string stateName;
	}

	#region Gameplay


	[Game, Unique]
    public sealed class UIObstructingClicks : IComponent { }

    [Game, Unique]
    public sealed class UIObstructingSensor : IComponent { }

    [Game, Unique]
    public sealed class UITimeScaleTarget : IComponent { public float f; }

    #endregion

    /// <summary>
    /// With CleanupMode.DestroyEntity, the generated cleanup system destroys every entity that has
    /// this flag whenever cleanup runs, so a block lasts only until the next cleanup pass.
    /// </summary>
    [Game]
    [Cleanup(CleanupMode.DestroyEntity)]
    [Unique]
    public sealed class InputBlocked : IComponent { }

    [Game, Unique]
    public sealed class TeardownOfCampaignRequested : IComponent { }

    [Game, Unique]
    public sealed class LoadingInProgress : IComponent { }

    [Game, Unique]
    public sealed class CutsceneInProgress : IComponent { }

    [Game, Unique]
    public sealed class AreaActive : IComponent { public string key; }
    
    [Game]
    public sealed class TrackingLinkTransform : IComponent { public Transform t; }

    [Game]
    public sealed class TrackingLinkCombat : IComponent { public int combatID; }

    [Game]
    public sealed class ParentLinkCombatEntity : IComponent { public int combatID; }

    [Game]
    public sealed class ParentLinkOverworldEntity : IComponent { public int overworldID; }

    [Game]
	public sealed class AnimationStateUpdate : IComponent
	{
	    public audioAnimState animationState;
	    public bool onEntry;
	}
	
	[Game]
	public sealed class AnimatorLink : IComponent
	{
	    public Animator a;
	}

    /// <summary>
    /// String-to-string map kept in ascending key order.
    /// </summary>
    [Game, Unique]
    public sealed class Difficulty : IComponent { public System.Collections.Generic.SortedDictionary<string, string> data; }
}
