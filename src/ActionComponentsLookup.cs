/// <summary>
/// Maps each component of the Action entity context to a fixed integer index and gives, for every
/// index, a display name and a runtime type. The constants, the name array and the type array form
/// one table: a constant's value is the position of its entry in both arrays, and TotalComponents
/// is the length they share. ActionContext passes TotalComponents and both arrays to the Entitas
/// context constructor, so all three must change together. The class has no methods, and callers
/// read it only through its static members.
/// </summary>
public static class ActionComponentsLookup {

    /// <summary>
    /// Indices start at zero and rise by one with no gaps, because Entitas stores an entity's
    /// components in an array addressed by these numbers; a gap would leave an unused slot, and a
    /// repeated value would make two components share one slot.
    /// </summary>
    public const int ActionOwner = 0;
    public const int ActivationSound = 1;
    public const int ActiveEquipmentPart = 2;
    public const int AIAction = 3;
    public const int AIActionRefID = 4;
    public const int ChangeHeat = 5;
    public const int CompletedAction = 6;
    public const int Disposed = 7;
    public const int Duration = 8;
    public const int Ended = 9;
    public const int EventsOnDispose = 10;
    public const int EventsOnEnd = 11;
    public const int EventsOnStart = 12;
    public const int ExecutionStage = 13;
    public const int FunctionsTimed = 14;
    public const int FXTarget = 15;
    public const int HitPredictions = 16;
    public const int Locked = 17;
    public const int MovementDash = 18;
    public const int MovementExtrapolated = 19;
    public const int MovementMeleeAttacker = 20;
    public const int MovementMeleeCollision = 21;
    public const int MovementMeleeContacts = 22;
    public const int MovementMeleeDirectionInterpolant = 23;
    public const int MovementMeleeInvalid = 24;
    public const int MovementMeleeOffsetInterpolant = 25;
    public const int MovementMeleeTransformLink = 26;
    public const int MovementMeleeTransformPositionLast = 27;
    public const int MovementPath = 28;
    public const int MovementPathChanged = 29;
    public const int MovementPathProcessed = 30;
    public const int OnPrimaryTrack = 31;
    public const int OnSecondaryTrack = 32;
    public const int OwnedCombatEntity = 33;
    public const int PreviousAttackPoint = 34;
    public const int RailgunPenetrateContacts = 35;
    /// <summary>
    /// Indices 0 through 66 follow the alphabetical order of the names, ignoring case, so inserting
    /// a new component in that order shifts every later constant up by one, and the entries in both
    /// arrays must move with it.
    /// </summary>
    public const int Reaction = 36;
    public const int ReactionChecks = 37;
    public const int ReactionDependencyData = 38;
    public const int ReactionDependencyFunctions = 39;
    public const int ReactionDependencyKey = 40;
    public const int ReactionDependencyRange = 41;
    public const int ReactionDependencyTiming = 42;
    public const int ReactionExitTriggered = 43;
    public const int ReactionRotationTargets = 44;
    public const int RequiredEquipment = 45;
    public const int RetreatAirliftData = 46;
    public const int ScheduledAttack = 47;
    public const int ScheduledAttackEnd = 48;
    public const int ScheduledAttackPersistent = 49;
    public const int ScheduledAttackStart = 50;
    public const int SequenceRestricted = 51;
    public const int Started = 52;
    public const int StartTime = 53;
    public const int StrikeAttached = 54;
    public const int SubActionIndex = 55;
    public const int TargetedDirection = 56;
    public const int TargetedEntity = 57;
    public const int TargetedEntityLocalOffsets = 58;
    public const int TargetedPart = 59;
    public const int TargetedPoint = 60;
    public const int TargetedPointFinal = 61;
    public const int TargetedPointLocal = 62;
    public const int TargetedPointSecondary = 63;
    public const int TargetedSystem = 64;
    public const int TargetWarningUsed = 65;
    public const int VisualsOnStart = 66;
    /// <summary>
    /// The alphabetical run restarts here: indices 67 to 75 map to types outside
    /// PhantomBrigade.Action.Components, and this entry's type is DestroyedComponent even though
    /// its constant and name leave off the Component suffix.
    /// </summary>
    public const int Destroyed = 67;
    public const int Id = 68;
    /// <summary>
    /// Indices 69 to 75 point at types in PhantomBrigade.Data; they use the same index space as the
    /// other components, so an action entity holds them in the same component array.
    /// </summary>
    public const int DataKeyAction = 69;
    public const int DataLinkAction = 70;
    public const int DataLinkActionCore = 71;
    public const int DataLinkActionCustom = 72;
    public const int DataLinkActionEquipment = 73;
    public const int DataLinkActionMovement = 74;
    public const int DataLinkActionUI = 75;

    /// <summary>
    /// Equals the highest index plus one (75 + 1 = 76) and must equal the length of both arrays
    /// below; Entitas sizes every entity's component array with it, so an index at or above this
    /// value has no slot. Because these fields are const, their values are copied into calling code
    /// at compile time, and any assembly that uses them must be recompiled after a change.
    /// </summary>
    public const int TotalComponents = 76;

    /// <summary>
    /// Entry i is the name of the component whose constant equals i; for example,
    /// componentNames[13] is "ExecutionStage", matching ExecutionStage = 13. The array is handed to
    /// Entitas through ContextInfo, and its length must equal TotalComponents.
    /// </summary>
    public static readonly string[] componentNames = {
        "ActionOwner",
        "ActivationSound",
        "ActiveEquipmentPart",
        "AIAction",
        "AIActionRefID",
        "ChangeHeat",
        "CompletedAction",
        "Disposed",
        "Duration",
        "Ended",
        "EventsOnDispose",
        "EventsOnEnd",
        "EventsOnStart",
        "ExecutionStage",
        "FunctionsTimed",
        "FXTarget",
        "HitPredictions",
        "Locked",
        "MovementDash",
        "MovementExtrapolated",
        "MovementMeleeAttacker",
        "MovementMeleeCollision",
        "MovementMeleeContacts",
        "MovementMeleeDirectionInterpolant",
        "MovementMeleeInvalid",
        "MovementMeleeOffsetInterpolant",
        "MovementMeleeTransformLink",
        "MovementMeleeTransformPositionLast",
        "MovementPath",
        "MovementPathChanged",
        "MovementPathProcessed",
        "OnPrimaryTrack",
        "OnSecondaryTrack",
        "OwnedCombatEntity",
        "PreviousAttackPoint",
        "RailgunPenetrateContacts",
        "Reaction",
        "ReactionChecks",
        "ReactionDependencyData",
        "ReactionDependencyFunctions",
        "ReactionDependencyKey",
        "ReactionDependencyRange",
        "ReactionDependencyTiming",
        "ReactionExitTriggered",
        "ReactionRotationTargets",
        "RequiredEquipment",
        "RetreatAirliftData",
        "ScheduledAttack",
        "ScheduledAttackEnd",
        "ScheduledAttackPersistent",
        "ScheduledAttackStart",
        "SequenceRestricted",
        "Started",
        "StartTime",
        "StrikeAttached",
        "SubActionIndex",
        "TargetedDirection",
        "TargetedEntity",
        "TargetedEntityLocalOffsets",
        "TargetedPart",
        "TargetedPoint",
        "TargetedPointFinal",
        "TargetedPointLocal",
        "TargetedPointSecondary",
        "TargetedSystem",
        "TargetWarningUsed",
        "VisualsOnStart",
        "Destroyed",
        "Id",
        "DataKeyAction",
        "DataLinkAction",
        "DataLinkActionCore",
        "DataLinkActionCustom",
        "DataLinkActionEquipment",
        "DataLinkActionMovement",
        "DataLinkActionUI"
    };

    /// <summary>
    /// Entry i is the runtime type stored at index i, in the same order as the names.
    /// componentTypes[67] is DestroyedComponent while componentNames[67] is "Destroyed", so a name
    /// is only a label and need not match its type's name. Most entries come from
    /// PhantomBrigade.Action.Components; the last nine come from PhantomBrigade.Components and
    /// PhantomBrigade.Data.
    /// </summary>
    public static readonly System.Type[] componentTypes = {
        typeof(PhantomBrigade.Action.Components.ActionOwner),
        typeof(PhantomBrigade.Action.Components.ActivationSound),
        typeof(PhantomBrigade.Action.Components.ActiveEquipmentPart),
        typeof(PhantomBrigade.Action.Components.AIAction),
        typeof(PhantomBrigade.Action.Components.AIActionRefID),
        typeof(PhantomBrigade.Action.Components.ChangeHeat),
        typeof(PhantomBrigade.Action.Components.CompletedAction),
        typeof(PhantomBrigade.Action.Components.Disposed),
        typeof(PhantomBrigade.Action.Components.Duration),
        typeof(PhantomBrigade.Action.Components.Ended),
        typeof(PhantomBrigade.Action.Components.EventsOnDispose),
        typeof(PhantomBrigade.Action.Components.EventsOnEnd),
        typeof(PhantomBrigade.Action.Components.EventsOnStart),
        typeof(PhantomBrigade.Action.Components.ExecutionStage),
        typeof(PhantomBrigade.Action.Components.FunctionsTimed),
        typeof(PhantomBrigade.Action.Components.FXTarget),
        typeof(PhantomBrigade.Action.Components.HitPredictions),
        typeof(PhantomBrigade.Action.Components.Locked),
        typeof(PhantomBrigade.Action.Components.MovementDash),
        typeof(PhantomBrigade.Action.Components.MovementExtrapolated),
        typeof(PhantomBrigade.Action.Components.MovementMeleeAttacker),
        typeof(PhantomBrigade.Action.Components.MovementMeleeCollision),
        typeof(PhantomBrigade.Action.Components.MovementMeleeContacts),
        typeof(PhantomBrigade.Action.Components.MovementMeleeDirectionInterpolant),
        typeof(PhantomBrigade.Action.Components.MovementMeleeInvalid),
        typeof(PhantomBrigade.Action.Components.MovementMeleeOffsetInterpolant),
        typeof(PhantomBrigade.Action.Components.MovementMeleeTransformLink),
        typeof(PhantomBrigade.Action.Components.MovementMeleeTransformPositionLast),
        typeof(PhantomBrigade.Action.Components.MovementPath),
        typeof(PhantomBrigade.Action.Components.MovementPathChanged),
        typeof(PhantomBrigade.Action.Components.MovementPathProcessed),
        typeof(PhantomBrigade.Action.Components.OnPrimaryTrack),
        typeof(PhantomBrigade.Action.Components.OnSecondaryTrack),
        typeof(PhantomBrigade.Action.Components.OwnedCombatEntity),
        typeof(PhantomBrigade.Action.Components.PreviousAttackPoint),
        typeof(PhantomBrigade.Action.Components.RailgunPenetrateContacts),
        typeof(PhantomBrigade.Action.Components.Reaction),
        typeof(PhantomBrigade.Action.Components.ReactionChecks),
        typeof(PhantomBrigade.Action.Components.ReactionDependencyData),
        typeof(PhantomBrigade.Action.Components.ReactionDependencyFunctions),
        typeof(PhantomBrigade.Action.Components.ReactionDependencyKey),
        typeof(PhantomBrigade.Action.Components.ReactionDependencyRange),
        typeof(PhantomBrigade.Action.Components.ReactionDependencyTiming),
        typeof(PhantomBrigade.Action.Components.ReactionExitTriggered),
        typeof(PhantomBrigade.Action.Components.ReactionRotationTargets),
        typeof(PhantomBrigade.Action.Components.RequiredEquipment),
        typeof(PhantomBrigade.Action.Components.RetreatAirliftData),
        typeof(PhantomBrigade.Action.Components.ScheduledAttack),
        typeof(PhantomBrigade.Action.Components.ScheduledAttackEnd),
        typeof(PhantomBrigade.Action.Components.ScheduledAttackPersistent),
        typeof(PhantomBrigade.Action.Components.ScheduledAttackStart),
        typeof(PhantomBrigade.Action.Components.SequenceRestricted),
        typeof(PhantomBrigade.Action.Components.Started),
        typeof(PhantomBrigade.Action.Components.StartTime),
        typeof(PhantomBrigade.Action.Components.StrikeAttached),
        typeof(PhantomBrigade.Action.Components.SubActionIndex),
        typeof(PhantomBrigade.Action.Components.TargetedDirection),
        typeof(PhantomBrigade.Action.Components.TargetedEntity),
        typeof(PhantomBrigade.Action.Components.TargetedEntityLocalOffsets),
        typeof(PhantomBrigade.Action.Components.TargetedPart),
        typeof(PhantomBrigade.Action.Components.TargetedPoint),
        typeof(PhantomBrigade.Action.Components.TargetedPointFinal),
        typeof(PhantomBrigade.Action.Components.TargetedPointLocal),
        typeof(PhantomBrigade.Action.Components.TargetedPointSecondary),
        typeof(PhantomBrigade.Action.Components.TargetedSystem),
        typeof(PhantomBrigade.Action.Components.TargetWarningUsed),
        typeof(PhantomBrigade.Action.Components.VisualsOnStart),
        typeof(PhantomBrigade.Components.DestroyedComponent),
        typeof(PhantomBrigade.Components.Id),
        typeof(PhantomBrigade.Data.DataKeyAction),
        typeof(PhantomBrigade.Data.DataLinkAction),
        typeof(PhantomBrigade.Data.DataLinkActionCore),
        typeof(PhantomBrigade.Data.DataLinkActionCustom),
        typeof(PhantomBrigade.Data.DataLinkActionEquipment),
        typeof(PhantomBrigade.Data.DataLinkActionMovement),
        typeof(PhantomBrigade.Data.DataLinkActionUI)
    };
}
