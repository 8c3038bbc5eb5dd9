/// <summary>
/// Gives every input component a fixed integer slot from 0 to 33, plus two parallel tables indexed
/// by that slot: componentNames for display and componentTypes for the component classes. The
/// constants feed InputMatcher, whose matchers are built from these indices and borrow
/// componentNames so they print readable names. The three parts agree only while they are kept in
/// step: each constant's value must be the position of the matching entry in both arrays, and
/// TotalComponents must equal their length. For example, ActionSelect is 8, componentNames[8] is
/// "ActionSelect" and componentTypes[8] is the ActionSelect component type.
/// </summary>
public static class InputComponentsLookup {

    /// <summary>
    /// Slots run consecutively from 0 with no gaps, so the values double as array positions;
    /// inserting a component means renumbering every later constant and shifting both arrays to
    /// match.
    /// </summary>
    public const int AnyPaintedPathListener = 0;
    public const int AnyShowProjectionsListener = 1;
    public const int AnyShowProjectionsRemovedListener = 2;
    /// <summary>
    /// Hidden and Id map to types from a different namespace than the input components namespace
    /// that every slot from 5 onward uses.
    /// </summary>
    public const int Hidden = 3;
    public const int Id = 4;
    /// <summary>
    /// Slots 5 to 8, together with slot 33, are the components whose entities the cleanup systems
    /// destroy each frame.
    /// </summary>
    public const int ActionCameraMove = 5;
    public const int ActionCancel = 6;
    public const int ActionConfirm = 7;
    public const int ActionSelect = 8;
    public const int ActionValidated = 9;
    public const int CombatUIMode = 10;
    public const int CurrentDirectionInterpolant = 11;
    public const int EquipmentSelection = 12;
    public const int ModifierUsed = 13;
    public const int PaintedDataDash = 14;
    public const int PaintedDataMelee = 15;
    public const int PaintedDuration = 16;
    public const int PaintedPath = 17;
    public const int PaintedStartTime = 18;
    public const int PathPaintOrigin = 19;
    public const int PathPaintTarget = 20;
    public const int SelectedAction = 21;
    public const int SelectedDirectionInterpolant = 22;
    public const int SelectorLocation = 23;
    public const int SelectorSize = 24;
    public const int ShowPaths = 25;
    public const int ShowProjections = 26;
    public const int TargetPaintPoint = 27;
    public const int TargetPart = 28;
    public const int TargetPosition = 29;
    public const int TimelineFocused = 30;
    public const int TimeWithoutInput = 31;
    public const int UnitToFollow = 32;
    public const int UnitToSensorProximity = 33;

    /// <summary>
    /// Equals the last slot plus one (33 + 1 = 34), matching the length of both arrays below.
    /// </summary>
    public const int TotalComponents = 34;

    /// <summary>
    /// Indexed by slot; InputMatcher attaches this array to each cached matcher so its text shows,
    /// for example, ActionCancel rather than 6.
    /// </summary>
    public static readonly string[] componentNames = {
        "AnyPaintedPathListener",
        "AnyShowProjectionsListener",
        "AnyShowProjectionsRemovedListener",
        "Hidden",
        "Id",
        "ActionCameraMove",
        "ActionCancel",
        "ActionConfirm",
        "ActionSelect",
        "ActionValidated",
        "CombatUIMode",
        "CurrentDirectionInterpolant",
        "EquipmentSelection",
        "ModifierUsed",
        "PaintedDataDash",
        "PaintedDataMelee",
        "PaintedDuration",
        "PaintedPath",
        "PaintedStartTime",
        "PathPaintOrigin",
        "PathPaintTarget",
        "SelectedAction",
        "SelectedDirectionInterpolant",
        "SelectorLocation",
        "SelectorSize",
        "ShowPaths",
        "ShowProjections",
        "TargetPaintPoint",
        "TargetPart",
        "TargetPosition",
        "TimelineFocused",
        "TimeWithoutInput",
        "UnitToFollow",
        "UnitToSensorProximity"
    };

    /// <summary>
    /// Indexed by slot like componentNames, so entry i is the class of the component whose constant
    /// equals i; for example, entry 33 is the UnitToSensorProximity type.
    /// </summary>
    public static readonly System.Type[] componentTypes = {
        typeof(AnyPaintedPathListenerComponent),
        typeof(AnyShowProjectionsListenerComponent),
        typeof(AnyShowProjectionsRemovedListenerComponent),
        typeof(PhantomBrigade.Components.HiddenComponent),
        typeof(PhantomBrigade.Components.Id),
        typeof(PhantomBrigade.Input.Components.ActionCameraMove),
        typeof(PhantomBrigade.Input.Components.ActionCancel),
        typeof(PhantomBrigade.Input.Components.ActionConfirm),
        typeof(PhantomBrigade.Input.Components.ActionSelect),
        typeof(PhantomBrigade.Input.Components.ActionValidated),
        typeof(PhantomBrigade.Input.Components.CombatUIMode),
        typeof(PhantomBrigade.Input.Components.CurrentDirectionInterpolant),
        typeof(PhantomBrigade.Input.Components.EquipmentSelection),
        typeof(PhantomBrigade.Input.Components.ModifierUsed),
        typeof(PhantomBrigade.Input.Components.PaintedDataDash),
        typeof(PhantomBrigade.Input.Components.PaintedDataMelee),
        typeof(PhantomBrigade.Input.Components.PaintedDuration),
        typeof(PhantomBrigade.Input.Components.PaintedPath),
        typeof(PhantomBrigade.Input.Components.PaintedStartTime),
        typeof(PhantomBrigade.Input.Components.PathPaintOrigin),
        typeof(PhantomBrigade.Input.Components.PathPaintTarget),
        typeof(PhantomBrigade.Input.Components.SelectedAction),
        typeof(PhantomBrigade.Input.Components.SelectedDirectionInterpolant),
        typeof(PhantomBrigade.Input.Components.SelectorLocation),
        typeof(PhantomBrigade.Input.Components.SelectorSize),
        typeof(PhantomBrigade.Input.Components.ShowPaths),
        typeof(PhantomBrigade.Input.Components.ShowProjections),
        typeof(PhantomBrigade.Input.Components.TargetPaintPoint),
        typeof(PhantomBrigade.Input.Components.TargetPart),
        typeof(PhantomBrigade.Input.Components.TargetPosition),
        typeof(PhantomBrigade.Input.Components.TimelineFocused),
        typeof(PhantomBrigade.Input.Components.TimeWithoutInput),
        typeof(PhantomBrigade.Input.Components.UnitToFollow),
        typeof(PhantomBrigade.Input.Components.UnitToSensorProximity)
    };
}
