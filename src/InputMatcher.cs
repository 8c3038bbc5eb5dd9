/*
 * Supplies Entitas matchers over input entities: one static property per component slot, plus
 * AllOf and AnyOf helpers for combined conditions. Each property builds its matcher on first read,
 * requiring the single component index taken from InputComponentsLookup, attaches the lookup's
 * componentNames so the matcher prints names, and keeps it in a static field. Later reads return
 * that same instance, so every caller, such as the cleanup systems passing
 * InputMatcher.ActionCancel to GetGroup, shares one matcher object per component. The helper
 * methods build a new matcher on each call and cache nothing.
 */
using Entitas;

/// <summary>
/// All members are static; the class only gathers the matchers for the input context in one place.
/// </summary>
public sealed class InputMatcher {

    /// <summary>
    /// Backing fields start null and are filled on first access of the matching property; once set,
    /// none is reset by this class.
    /// </summary>
    static Entitas.IMatcher<InputEntity> _matcherActionCameraMove;
    static Entitas.IMatcher<InputEntity> _matcherActionCancel;
    static Entitas.IMatcher<InputEntity> _matcherActionConfirm;
    static Entitas.IMatcher<InputEntity> _matcherActionSelect;
    static Entitas.IMatcher<InputEntity> _matcherActionValidated;
    static Entitas.IMatcher<InputEntity> _matcherAnyPaintedPathListener;
    static Entitas.IMatcher<InputEntity> _matcherAnyShowProjectionsListener;
    static Entitas.IMatcher<InputEntity> _matcherAnyShowProjectionsRemovedListener;
    static Entitas.IMatcher<InputEntity> _matcherCombatUIMode;
    static Entitas.IMatcher<InputEntity> _matcherCurrentDirectionInterpolant;
    static Entitas.IMatcher<InputEntity> _matcherEquipmentSelection;
    static Entitas.IMatcher<InputEntity> _matcherHidden;
    static Entitas.IMatcher<InputEntity> _matcherId;
    static Entitas.IMatcher<InputEntity> _matcherModifierUsed;
    static Entitas.IMatcher<InputEntity> _matcherPaintedDataDash;
    static Entitas.IMatcher<InputEntity> _matcherPaintedDataMelee;
    static Entitas.IMatcher<InputEntity> _matcherPaintedDuration;
    static Entitas.IMatcher<InputEntity> _matcherPaintedPath;
    static Entitas.IMatcher<InputEntity> _matcherPaintedStartTime;
    static Entitas.IMatcher<InputEntity> _matcherPathPaintOrigin;
    static Entitas.IMatcher<InputEntity> _matcherPathPaintTarget;
    static Entitas.IMatcher<InputEntity> _matcherSelectedAction;
    static Entitas.IMatcher<InputEntity> _matcherSelectedDirectionInterpolant;
    static Entitas.IMatcher<InputEntity> _matcherSelectorLocation;
    static Entitas.IMatcher<InputEntity> _matcherSelectorSize;
    static Entitas.IMatcher<InputEntity> _matcherShowPaths;
    static Entitas.IMatcher<InputEntity> _matcherShowProjections;
    static Entitas.IMatcher<InputEntity> _matcherTargetPaintPoint;
    static Entitas.IMatcher<InputEntity> _matcherTargetPart;
    static Entitas.IMatcher<InputEntity> _matcherTargetPosition;
    /// <summary>
    /// Fields and properties here are in ordinal name order, which puts TimeWithoutInput (slot 31)
    /// before TimelineFocused (slot 30), so position in this class says nothing about slot numbers.
    /// </summary>
    static Entitas.IMatcher<InputEntity> _matcherTimeWithoutInput;
    static Entitas.IMatcher<InputEntity> _matcherTimelineFocused;
    static Entitas.IMatcher<InputEntity> _matcherUnitToFollow;
    static Entitas.IMatcher<InputEntity> _matcherUnitToSensorProximity;

    public static Entitas.IMatcher<InputEntity> ActionCameraMove {
        get {
            // The null check makes construction happen once; every later read returns the cached
            // instance.
            if (_matcherActionCameraMove == null) {
                // AllOf returns an interface, so the cast to the concrete Matcher is needed to set
                // componentNames; the index used here is 5.
                var matcher = (Entitas.Matcher<InputEntity>)Entitas.Matcher<InputEntity>.AllOf(InputComponentsLookup.ActionCameraMove);
                // Without names, the matcher's text lists bare indices such as 5; with them, it
                // reads ActionCameraMove.
                matcher.componentNames = InputComponentsLookup.componentNames;
                // Stored only after the names are set, so the cached matcher already carries them
                // when first returned.
                _matcherActionCameraMove = matcher;
            }

            return _matcherActionCameraMove;
        }
    }

    /// <summary>
    /// Slot 6; DestroyActionCancelInputSystem passes this matcher to GetGroup, so its group holds
    /// the entities that have ActionCancel.
    /// </summary>
    public static Entitas.IMatcher<InputEntity> ActionCancel {
        get {
            if (_matcherActionCancel == null) {
                var matcher = (Entitas.Matcher<InputEntity>)Entitas.Matcher<InputEntity>.AllOf(InputComponentsLookup.ActionCancel);
                matcher.componentNames = InputComponentsLookup.componentNames;
                _matcherActionCancel = matcher;
            }

            return _matcherActionCancel;
        }
    }

    /// <summary>
    /// Slot 7; an entity that also holds ActionCancel still matches, since AllOf with one index
    /// ignores extra components.
    /// </summary>
    public static Entitas.IMatcher<InputEntity> ActionConfirm {
        get {
            if (_matcherActionConfirm == null) {
                var matcher = (Entitas.Matcher<InputEntity>)Entitas.Matcher<InputEntity>.AllOf(InputComponentsLookup.ActionConfirm);
                matcher.componentNames = InputComponentsLookup.componentNames;
                _matcherActionConfirm = matcher;
            }

            return _matcherActionConfirm;
        }
    }

    /// <summary>
    /// Slot 8; entities matching it are destroyed on each cleanup by
    /// DestroyActionSelectInputSystem.
    /// </summary>
    public static Entitas.IMatcher<InputEntity> ActionSelect {
        get {
            if (_matcherActionSelect == null) {
                var matcher = (Entitas.Matcher<InputEntity>)Entitas.Matcher<InputEntity>.AllOf(InputComponentsLookup.ActionSelect);
                matcher.componentNames = InputComponentsLookup.componentNames;
                _matcherActionSelect = matcher;
            }

            return _matcherActionSelect;
        }
    }

    /// <summary>
    /// Slot 9; no system in InputCleanupSystems groups on it, so entities matching it are not
    /// removed by that feature.
    /// </summary>
    public static Entitas.IMatcher<InputEntity> ActionValidated {
        get {
            if (_matcherActionValidated == null) {
                var matcher = (Entitas.Matcher<InputEntity>)Entitas.Matcher<InputEntity>.AllOf(InputComponentsLookup.ActionValidated);
                matcher.componentNames = InputComponentsLookup.componentNames;
                _matcherActionValidated = matcher;
            }

            return _matcherActionValidated;
        }
    }

    /// <summary>
    /// Slot 0; zero is a valid index here, and the lazy check tests the field for null, not the
    /// index.
    /// </summary>
    public static Entitas.IMatcher<InputEntity> AnyPaintedPathListener {
        get {
            if (_matcherAnyPaintedPathListener == null) {
                var matcher = (Entitas.Matcher<InputEntity>)Entitas.Matcher<InputEntity>.AllOf(InputComponentsLookup.AnyPaintedPathListener);
                matcher.componentNames = InputComponentsLookup.componentNames;
                _matcherAnyPaintedPathListener = matcher;
            }

            return _matcherAnyPaintedPathListener;
        }
    }

    /// <summary>
    /// Slot 1; it matches on that component alone, so an entity that also holds slot 2 is still
    /// included.
    /// </summary>
    public static Entitas.IMatcher<InputEntity> AnyShowProjectionsListener {
        get {
            if (_matcherAnyShowProjectionsListener == null) {
                var matcher = (Entitas.Matcher<InputEntity>)Entitas.Matcher<InputEntity>.AllOf(InputComponentsLookup.AnyShowProjectionsListener);
                matcher.componentNames = InputComponentsLookup.componentNames;
                _matcherAnyShowProjectionsListener = matcher;
            }

            return _matcherAnyShowProjectionsListener;
        }
    }

    /// <summary>
    /// Slot 2; kept separate from slot 1, so entities holding only this component are not in the
    /// AnyShowProjectionsListener group.
    /// </summary>
    public static Entitas.IMatcher<InputEntity> AnyShowProjectionsRemovedListener {
        get {
            if (_matcherAnyShowProjectionsRemovedListener == null) {
                var matcher = (Entitas.Matcher<InputEntity>)Entitas.Matcher<InputEntity>.AllOf(InputComponentsLookup.AnyShowProjectionsRemovedListener);
                matcher.componentNames = InputComponentsLookup.componentNames;
                _matcherAnyShowProjectionsRemovedListener = matcher;
            }

            return _matcherAnyShowProjectionsRemovedListener;
        }
    }

    /// <summary>
    /// Slot 10; the getter has no effect beyond filling its own field on first use.
    /// </summary>
    public static Entitas.IMatcher<InputEntity> CombatUIMode {
        get {
            if (_matcherCombatUIMode == null) {
                var matcher = (Entitas.Matcher<InputEntity>)Entitas.Matcher<InputEntity>.AllOf(InputComponentsLookup.CombatUIMode);
                matcher.componentNames = InputComponentsLookup.componentNames;
                _matcherCombatUIMode = matcher;
            }

            return _matcherCombatUIMode;
        }
    }

    /// <summary>
    /// Slot 11; distinct from SelectedDirectionInterpolant at slot 22, so each matcher selects only
    /// its own component.
    /// </summary>
    public static Entitas.IMatcher<InputEntity> CurrentDirectionInterpolant {
        get {
            if (_matcherCurrentDirectionInterpolant == null) {
                var matcher = (Entitas.Matcher<InputEntity>)Entitas.Matcher<InputEntity>.AllOf(InputComponentsLookup.CurrentDirectionInterpolant);
                matcher.componentNames = InputComponentsLookup.componentNames;
                _matcherCurrentDirectionInterpolant = matcher;
            }

            return _matcherCurrentDirectionInterpolant;
        }
    }

    /// <summary>
    /// Slot 12; the getter returns a reference, so callers share one instance rather than receiving
    /// separate matchers.
    /// </summary>
    public static Entitas.IMatcher<InputEntity> EquipmentSelection {
        get {
            if (_matcherEquipmentSelection == null) {
                var matcher = (Entitas.Matcher<InputEntity>)Entitas.Matcher<InputEntity>.AllOf(InputComponentsLookup.EquipmentSelection);
                matcher.componentNames = InputComponentsLookup.componentNames;
                _matcherEquipmentSelection = matcher;
            }

            return _matcherEquipmentSelection;
        }
    }

    /// <summary>
    /// Slot 3; its component type comes from outside the input components namespace, but the
    /// matcher is built the same way.
    /// </summary>
    public static Entitas.IMatcher<InputEntity> Hidden {
        get {
            if (_matcherHidden == null) {
                var matcher = (Entitas.Matcher<InputEntity>)Entitas.Matcher<InputEntity>.AllOf(InputComponentsLookup.Hidden);
                matcher.componentNames = InputComponentsLookup.componentNames;
                _matcherHidden = matcher;
            }

            return _matcherHidden;
        }
    }

    /// <summary>
    /// Slot 4; built like every other property here, requiring just this one component.
    /// </summary>
    public static Entitas.IMatcher<InputEntity> Id {
        get {
            if (_matcherId == null) {
                var matcher = (Entitas.Matcher<InputEntity>)Entitas.Matcher<InputEntity>.AllOf(InputComponentsLookup.Id);
                matcher.componentNames = InputComponentsLookup.componentNames;
                _matcherId = matcher;
            }

            return _matcherId;
        }
    }

    /// <summary>
    /// Slot 13; construction depends only on InputComponentsLookup, not on any context or entity.
    /// </summary>
    public static Entitas.IMatcher<InputEntity> ModifierUsed {
        get {
            if (_matcherModifierUsed == null) {
                var matcher = (Entitas.Matcher<InputEntity>)Entitas.Matcher<InputEntity>.AllOf(InputComponentsLookup.ModifierUsed);
                matcher.componentNames = InputComponentsLookup.componentNames;
                _matcherModifierUsed = matcher;
            }

            return _matcherModifierUsed;
        }
    }

    /// <summary>
    /// Slot 14; it sits next to PaintedDataMelee at 15, and the two matchers never share an index.
    /// </summary>
    public static Entitas.IMatcher<InputEntity> PaintedDataDash {
        get {
            if (_matcherPaintedDataDash == null) {
                var matcher = (Entitas.Matcher<InputEntity>)Entitas.Matcher<InputEntity>.AllOf(InputComponentsLookup.PaintedDataDash);
                matcher.componentNames = InputComponentsLookup.componentNames;
                _matcherPaintedDataDash = matcher;
            }

            return _matcherPaintedDataDash;
        }
    }

    /// <summary>
    /// Slot 15; to require both dash and melee data, use AllOf(PaintedDataDash, PaintedDataMelee),
    /// which gives indices 14 and 15.
    /// </summary>
    public static Entitas.IMatcher<InputEntity> PaintedDataMelee {
        get {
            if (_matcherPaintedDataMelee == null) {
                var matcher = (Entitas.Matcher<InputEntity>)Entitas.Matcher<InputEntity>.AllOf(InputComponentsLookup.PaintedDataMelee);
                matcher.componentNames = InputComponentsLookup.componentNames;
                _matcherPaintedDataMelee = matcher;
            }

            return _matcherPaintedDataMelee;
        }
    }

    /// <summary>
    /// Slot 16; cached in _matcherPaintedDuration, which nothing here clears, so the instance lasts
    /// for the life of the process.
    /// </summary>
    public static Entitas.IMatcher<InputEntity> PaintedDuration {
        get {
            if (_matcherPaintedDuration == null) {
                var matcher = (Entitas.Matcher<InputEntity>)Entitas.Matcher<InputEntity>.AllOf(InputComponentsLookup.PaintedDuration);
                matcher.componentNames = InputComponentsLookup.componentNames;
                _matcherPaintedDuration = matcher;
            }

            return _matcherPaintedDuration;
        }
    }

    /// <summary>
    /// Slot 17; separate from AnyPaintedPathListener at slot 0, despite the shared name stem.
    /// </summary>
    public static Entitas.IMatcher<InputEntity> PaintedPath {
        get {
            if (_matcherPaintedPath == null) {
                var matcher = (Entitas.Matcher<InputEntity>)Entitas.Matcher<InputEntity>.AllOf(InputComponentsLookup.PaintedPath);
                matcher.componentNames = InputComponentsLookup.componentNames;
                _matcherPaintedPath = matcher;
            }

            return _matcherPaintedPath;
        }
    }

    /// <summary>
    /// Slot 18; the attached name array has all 34 entries, and entry 18 is the one used when the
    /// matcher is printed.
    /// </summary>
    public static Entitas.IMatcher<InputEntity> PaintedStartTime {
        get {
            if (_matcherPaintedStartTime == null) {
                var matcher = (Entitas.Matcher<InputEntity>)Entitas.Matcher<InputEntity>.AllOf(InputComponentsLookup.PaintedStartTime);
                matcher.componentNames = InputComponentsLookup.componentNames;
                _matcherPaintedStartTime = matcher;
            }

            return _matcherPaintedStartTime;
        }
    }

    /// <summary>
    /// Slot 19; AnyOf(PathPaintOrigin, PathPaintTarget) would match entities with slot 19, slot 20
    /// or both.
    /// </summary>
    public static Entitas.IMatcher<InputEntity> PathPaintOrigin {
        get {
            if (_matcherPathPaintOrigin == null) {
                var matcher = (Entitas.Matcher<InputEntity>)Entitas.Matcher<InputEntity>.AllOf(InputComponentsLookup.PathPaintOrigin);
                matcher.componentNames = InputComponentsLookup.componentNames;
                _matcherPathPaintOrigin = matcher;
            }

            return _matcherPathPaintOrigin;
        }
    }

    /// <summary>
    /// Slot 20; on its own it requires only this component, whether or not slot 19 is present.
    /// </summary>
    public static Entitas.IMatcher<InputEntity> PathPaintTarget {
        get {
            if (_matcherPathPaintTarget == null) {
                var matcher = (Entitas.Matcher<InputEntity>)Entitas.Matcher<InputEntity>.AllOf(InputComponentsLookup.PathPaintTarget);
                matcher.componentNames = InputComponentsLookup.componentNames;
                _matcherPathPaintTarget = matcher;
            }

            return _matcherPathPaintTarget;
        }
    }

    /// <summary>
    /// Slot 21; unrelated to ActionSelect at slot 8, so the two matchers pick different sets of
    /// entities.
    /// </summary>
    public static Entitas.IMatcher<InputEntity> SelectedAction {
        get {
            if (_matcherSelectedAction == null) {
                var matcher = (Entitas.Matcher<InputEntity>)Entitas.Matcher<InputEntity>.AllOf(InputComponentsLookup.SelectedAction);
                matcher.componentNames = InputComponentsLookup.componentNames;
                _matcherSelectedAction = matcher;
            }

            return _matcherSelectedAction;
        }
    }

    /// <summary>
    /// Slot 22; cached apart from the slot 11 matcher, in its own field.
    /// </summary>
    public static Entitas.IMatcher<InputEntity> SelectedDirectionInterpolant {
        get {
            if (_matcherSelectedDirectionInterpolant == null) {
                var matcher = (Entitas.Matcher<InputEntity>)Entitas.Matcher<InputEntity>.AllOf(InputComponentsLookup.SelectedDirectionInterpolant);
                matcher.componentNames = InputComponentsLookup.componentNames;
                _matcherSelectedDirectionInterpolant = matcher;
            }

            return _matcherSelectedDirectionInterpolant;
        }
    }

    /// <summary>
    /// Slot 23; AllOf(SelectorLocation, SelectorSize) combines it with slot 24 to require both
    /// components.
    /// </summary>
    public static Entitas.IMatcher<InputEntity> SelectorLocation {
        get {
            if (_matcherSelectorLocation == null) {
                var matcher = (Entitas.Matcher<InputEntity>)Entitas.Matcher<InputEntity>.AllOf(InputComponentsLookup.SelectorLocation);
                matcher.componentNames = InputComponentsLookup.componentNames;
                _matcherSelectorLocation = matcher;
            }

            return _matcherSelectorLocation;
        }
    }

    /// <summary>
    /// Slot 24; as with the other properties, the first call allocates and later calls only read
    /// the field.
    /// </summary>
    public static Entitas.IMatcher<InputEntity> SelectorSize {
        get {
            if (_matcherSelectorSize == null) {
                var matcher = (Entitas.Matcher<InputEntity>)Entitas.Matcher<InputEntity>.AllOf(InputComponentsLookup.SelectorSize);
                matcher.componentNames = InputComponentsLookup.componentNames;
                _matcherSelectorSize = matcher;
            }

            return _matcherSelectorSize;
        }
    }

    /// <summary>
    /// Slot 25; the getter returns the interface type, so callers cannot reach componentNames
    /// without a cast.
    /// </summary>
    public static Entitas.IMatcher<InputEntity> ShowPaths {
        get {
            if (_matcherShowPaths == null) {
                var matcher = (Entitas.Matcher<InputEntity>)Entitas.Matcher<InputEntity>.AllOf(InputComponentsLookup.ShowPaths);
                matcher.componentNames = InputComponentsLookup.componentNames;
                _matcherShowPaths = matcher;
            }

            return _matcherShowPaths;
        }
    }

    /// <summary>
    /// Slot 26; with AllOf on one index, adding or removing other components on an entity never
    /// changes its membership.
    /// </summary>
    public static Entitas.IMatcher<InputEntity> ShowProjections {
        get {
            if (_matcherShowProjections == null) {
                var matcher = (Entitas.Matcher<InputEntity>)Entitas.Matcher<InputEntity>.AllOf(InputComponentsLookup.ShowProjections);
                matcher.componentNames = InputComponentsLookup.componentNames;
                _matcherShowProjections = matcher;
            }

            return _matcherShowProjections;
        }
    }

    /// <summary>
    /// Slot 27, the first of three consecutive Target slots, 27 to 29.
    /// </summary>
    public static Entitas.IMatcher<InputEntity> TargetPaintPoint {
        get {
            if (_matcherTargetPaintPoint == null) {
                var matcher = (Entitas.Matcher<InputEntity>)Entitas.Matcher<InputEntity>.AllOf(InputComponentsLookup.TargetPaintPoint);
                matcher.componentNames = InputComponentsLookup.componentNames;
                _matcherTargetPaintPoint = matcher;
            }

            return _matcherTargetPaintPoint;
        }
    }

    /// <summary>
    /// Slot 28; AnyOf(TargetPart, TargetPosition) would accept entities with slot 28, slot 29 or
    /// both.
    /// </summary>
    public static Entitas.IMatcher<InputEntity> TargetPart {
        get {
            if (_matcherTargetPart == null) {
                var matcher = (Entitas.Matcher<InputEntity>)Entitas.Matcher<InputEntity>.AllOf(InputComponentsLookup.TargetPart);
                matcher.componentNames = InputComponentsLookup.componentNames;
                _matcherTargetPart = matcher;
            }

            return _matcherTargetPart;
        }
    }

    /// <summary>
    /// Slot 29; AllOf(8, 29) through the int overload requires ActionSelect and TargetPosition
    /// together.
    /// </summary>
    public static Entitas.IMatcher<InputEntity> TargetPosition {
        get {
            if (_matcherTargetPosition == null) {
                var matcher = (Entitas.Matcher<InputEntity>)Entitas.Matcher<InputEntity>.AllOf(InputComponentsLookup.TargetPosition);
                matcher.componentNames = InputComponentsLookup.componentNames;
                _matcherTargetPosition = matcher;
            }

            return _matcherTargetPosition;
        }
    }

    /// <summary>
    /// Slot 31, though it is declared before TimelineFocused; the index comes from the lookup
    /// constant, not from position.
    /// </summary>
    public static Entitas.IMatcher<InputEntity> TimeWithoutInput {
        get {
            if (_matcherTimeWithoutInput == null) {
                var matcher = (Entitas.Matcher<InputEntity>)Entitas.Matcher<InputEntity>.AllOf(InputComponentsLookup.TimeWithoutInput);
                matcher.componentNames = InputComponentsLookup.componentNames;
                _matcherTimeWithoutInput = matcher;
            }

            return _matcherTimeWithoutInput;
        }
    }

    /// <summary>
    /// Slot 30; each getter checks its own field by name, so swapping its place with
    /// TimeWithoutInput would change neither matcher.
    /// </summary>
    public static Entitas.IMatcher<InputEntity> TimelineFocused {
        get {
            if (_matcherTimelineFocused == null) {
                var matcher = (Entitas.Matcher<InputEntity>)Entitas.Matcher<InputEntity>.AllOf(InputComponentsLookup.TimelineFocused);
                matcher.componentNames = InputComponentsLookup.componentNames;
                _matcherTimelineFocused = matcher;
            }

            return _matcherTimelineFocused;
        }
    }

    /// <summary>
    /// Slot 32, next to the last slot; it differs from UnitToSensorProximity despite the shared
    /// prefix.
    /// </summary>
    public static Entitas.IMatcher<InputEntity> UnitToFollow {
        get {
            if (_matcherUnitToFollow == null) {
                var matcher = (Entitas.Matcher<InputEntity>)Entitas.Matcher<InputEntity>.AllOf(InputComponentsLookup.UnitToFollow);
                matcher.componentNames = InputComponentsLookup.componentNames;
                _matcherUnitToFollow = matcher;
            }

            return _matcherUnitToFollow;
        }
    }

    /// <summary>
    /// Slot 33, the highest, equal to TotalComponents minus one;
    /// DestroyUnitToSensorProximityInputSystem groups on it.
    /// </summary>
    public static Entitas.IMatcher<InputEntity> UnitToSensorProximity {
        get {
            if (_matcherUnitToSensorProximity == null) {
                var matcher = (Entitas.Matcher<InputEntity>)Entitas.Matcher<InputEntity>.AllOf(InputComponentsLookup.UnitToSensorProximity);
                matcher.componentNames = InputComponentsLookup.componentNames;
                _matcherUnitToSensorProximity = matcher;
            }

            return _matcherUnitToSensorProximity;
        }
    }

    /// <summary>
    /// Builds a new, uncached matcher that requires every given index; AllOf(7, 9) matches entities
    /// holding both ActionConfirm and ActionValidated. No componentNames are attached, so its text
    /// lists numbers.
    /// </summary>
    public static Entitas.IAllOfMatcher<InputEntity> AllOf(params int[] indices) {
        return Entitas.Matcher<InputEntity>.AllOf(indices);
    }

    /// <summary>
    /// Merges the indices of the given matchers into one requirement: AllOf(ActionSelect,
    /// TargetPosition) requires slots 8 and 29, the same as AllOf(8, 29).
    /// </summary>
    public static Entitas.IAllOfMatcher<InputEntity> AllOf(params Entitas.IMatcher<InputEntity>[] matchers) {
        return Entitas.Matcher<InputEntity>.AllOf(matchers);
    }

    /// <summary>
    /// Matches entities holding at least one listed component: AnyOf(6, 7) accepts ActionCancel
    /// alone, ActionConfirm alone, or both.
    /// </summary>
    public static Entitas.IAnyOfMatcher<InputEntity> AnyOf(params int[] indices) {
        return Entitas.Matcher<InputEntity>.AnyOf(indices);
    }

    /// <summary>
    /// Works like the int overload but merges the indices of the given matchers; the returned
    /// interface allows chaining further conditions such as NoneOf.
    /// </summary>
    public static Entitas.IAnyOfMatcher<InputEntity> AnyOf(params Entitas.IMatcher<InputEntity>[] matchers) {
        return Entitas.Matcher<InputEntity>.AnyOf(matchers);
    }
}
