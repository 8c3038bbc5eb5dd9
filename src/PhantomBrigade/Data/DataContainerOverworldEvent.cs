/*
 * Defines the serializable data blocks for an overworld event and its checks, and the event
 * container that ties them together. The actor slot blocks for sites, units and pilots carry sort,
 * pick and check settings. Each subcheck block compares a current value against a stored
 * threshold, range or flag, and its IsPassed returns the result. DataContainerOverworldEvent holds
 * dictionaries of actors, steps and options. After loading, it stamps each non-null entry with its
 * dictionary key and a reference back to itself, and moves generated text variants out of the
 * hand-written ones. Before saving, it merges them back in, and ResolveText builds text lookup
 * keys from the event and step keys.
 */
using YamlDotNet.Serialization;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Sirenix.OdinInspector;
using UnityEngine;
using PhantomBrigade;
using PhantomBrigade.Overworld;
using PhantomBrigade.Overworld.Components;
using PhantomBrigade.Data;
using Entitas;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// Site actor slot. key and parent are YamlIgnore, so they never come from the data file; the
    /// owning event's OnAfterDeserialization fills them from the dictionary key and from itself.
    /// </summary>
    [System.Serializable]
    public class DataBlockOverworldEventActorWorld
    {
        [HideInInspector]
        [YamlIgnore]
        public string key;

        [ReadOnly]
        [YamlIgnore]
        [System.NonSerialized] [HideInInspector]
        public DataContainerOverworldEvent parent;

        [DisableInPlayMode]
        public bool hidden = false;

        [DisableInPlayMode]
        public DataBlockOverworldEventActorWorldCheck check;
    }

    /// <summary>
    /// Unit actor slot. key and parent are filled after loading, as for site actors; ToString gives
    /// a multi-line summary of source, sort, pick and, when set, the check.
    /// </summary>
    [System.Serializable]
    public class DataBlockOverworldEventActorUnit
    {
        [HideInInspector]
        [YamlIgnore]
        public string key;

        [ReadOnly]
        [YamlIgnore]
        [System.NonSerialized] [HideInInspector]
        public DataContainerOverworldEvent parent;

        [DisableInPlayMode]
        public bool hidden;

        [DisableInPlayMode]
        public ActorSource source;

        [DisableInPlayMode]
        public ActorUnitSort sort = ActorUnitSort.Name;

        [DisableInPlayMode]
        public ActorPick pick;

        [DisableInPlayMode]
        public DataBlockOverworldEventActorUnitCheck check;

        /// <summary>
        /// Static, so one buffer is shared by every unit slot; ToString clears it first and copies
        /// the text out before returning.
        /// </summary>
        private static System.Text.StringBuilder sb = new System.Text.StringBuilder();
        public override string ToString()
        {
            sb.Clear();

            sb.Append("Unit actor slot:");

            sb.Append("\nSource: ");
            sb.Append(source);

            sb.Append("\nSort: ");
            sb.Append(sort);

            sb.Append("\nPick: ");
            sb.Append(pick);

            // The check section is written only when a check exists, and its text comes from the
            // check's own ToString.
            if (check != null)
            {
                sb.Append("\nCheck:");
                sb.Append(check);
            }

            return sb.ToString();
        }
    }

    /// <summary>
    /// Pilot actor slot, filled after loading like the other actor slots. YamlIgnore keeps parent
    /// out of the data file.
    /// </summary>
    [System.Serializable]
    public class DataBlockOverworldEventActorPilot
    {
        [HideInInspector]
        [YamlIgnore]
        public string key;

        [YamlIgnore]
        [ReadOnly]
        [HideInInspector]
        public DataContainerOverworldEvent parent;

        [DisableInPlayMode]
        public bool hidden = false;

        [DisableInPlayMode]
        public ActorSource source;

        [DisableInPlayMode]
        public ActorPilotSort sort = ActorPilotSort.Name;

        [DisableInPlayMode]
        public ActorPick pick;

        [DisableInPlayMode]
        public DataBlockOverworldEventActorPilotCheck check;

        /// <summary>
        /// This buffer is separate from the one in the unit slot, but it is shared by every pilot
        /// slot and cleared on each call.
        /// </summary>
        private static System.Text.StringBuilder sb = new System.Text.StringBuilder();
        public override string ToString()
        {
            sb.Clear();

            sb.Append("Pilot actor slot:");

            sb.Append("\nSource: ");
            sb.Append(source);

            sb.Append("\nSort: ");
            sb.Append(sort);

            sb.Append("\nPick: ");
            sb.Append(pick);

            if (check != null)
            {
                sb.Append("\nCheck:");
                sb.Append(check);
            }

            return sb.ToString();
        }
    }

    /// <summary>
    /// Base actor check. An actor fails only when it is null or when a memory group is set and
    /// rejects it. IsPassed is virtual, so derived checks can add conditions on top.
    /// </summary>
    public class DataBlockOverworldEventActorCheck
    {
        /// <summary>
        /// Protected and static, so this one buffer is shared by this class and every class that
        /// derives from it.
        /// </summary>
        protected static System.Text.StringBuilder sb = new System.Text.StringBuilder();

        public DataBlockOverworldMemoryCheckGroup eventMemory;

        /// <summary>
        /// Examples: a null actor gives false even when no memory group is set. A non-null actor
        /// with eventMemory null gives true. Otherwise the result is exactly eventMemory.IsPassed.
        /// </summary>
        public virtual bool IsPassed(PersistentEntity actorPersistent)
        {
            if (actorPersistent == null) return false;

            bool eventCheck = eventMemory != null;
            bool eventMatch = true;
            if (eventCheck) eventMatch = eventMemory.IsPassed(actorPersistent);
            return eventMatch;
        }

        /// <summary>
        /// Returns an empty string when no memory group is set. Otherwise the text starts with a
        /// newline, so it can follow a header such as the "\nCheck:" written by the actor slots.
        /// </summary>
        public override string ToString()
        {
            sb.Clear();

            if (eventMemory != null)
            {
                sb.Append("\nMemory: ");
                sb.Append(eventMemory);
            }

            return sb.ToString();
        }
    }

    [System.Serializable]
    public class DataBlockOverworldEventActorUnitSubcheckPilot
    {
        public bool required;
    }

    /// <summary>
    /// Each key is "feature_" plus a suffix, e.g. BaseWorkshop is "feature_base_workshop" and
    /// NavigationLevel is "feature_nav". These are compile-time constants, so changing KeyPrefix
    /// changes all of them.
    /// </summary>
    public static class EventMemoryFeatureFlag
    {
        public const string KeyPrefix = "feature_";

        public const string Check = KeyPrefix + "check";

        public const string BaseAvailable = KeyPrefix + "base_available";
        public const string BaseWorkshop = KeyPrefix + "base_workshop";
        public const string BaseUpgrades = KeyPrefix + "base_upgrades";
        public const string BaseAbilities = KeyPrefix + "base_abilities";

        public const string NavigationLevel = KeyPrefix + "nav";

        public const string OverworldContest = KeyPrefix + "overworld_contest";
        public const string OverworldSalvageFrames = KeyPrefix + "overworld_salvage_frames";

        public const string CombatUI = KeyPrefix + "combat_ui";
        public const string CombatUnitSelection = KeyPrefix + "combat_unit_selection";
        public const string CombatScenarioStatus = KeyPrefix + "combat_scenario_status";
        public const string CombatActionHotbar = KeyPrefix + "combat_action_hotbar";
        public const string CombatActionDrag = KeyPrefix + "combat_action_drag";
        public const string CombatUnitClasses = KeyPrefix + "combat_unit_classes";
        public const string CombatUnitLoadout = KeyPrefix + "combat_unit_loadout";
        public const string CombatPilotIdentifiers = KeyPrefix + "combat_pilot_identifiers";
        public const string CombatPilotHealth = KeyPrefix + "combat_pilot_health";
        public const string CombatReplay = KeyPrefix + "combat_replay";
        public const string CombatPrediction = KeyPrefix + "combat_prediction";

        /// <summary>
        /// Static, so this one string-to-int map is shared process-wide and lives longer than any
        /// single event.
        /// </summary>
        public static Dictionary<string, int> featureValuesLast = new Dictionary<string, int>();
    }

    [System.Serializable]
    public class DataBlockOverworldEventSubcheckTag
    {
        public string tag;

        [HideInInspector]
        public bool not;
    }

    [System.Serializable]
    public class DataBlockOverworldEventSubcheckCombatReady
    {
        public bool ready;
    }

    /// <summary>
    /// Both maps start empty rather than null when the block is constructed.
    /// </summary>
    [System.Serializable]
    public class DataBlockOverworldEventSubcheckAI
    {
        public SortedDictionary<AgentAIState.StateDescription, bool> states = new SortedDictionary<AgentAIState.StateDescription, bool>();
        public SortedDictionary<PlayerDetectionStatus.DetectionState, bool> detection = new SortedDictionary<PlayerDetectionStatus.DetectionState, bool>();
    }

    [System.Serializable]
    public class DataBlockOverworldEventSubcheckPilots
    {
        public bool present;
        public bool factionChecked;
        public string faction;

        [HideInInspector]
        public bool factionInverted;
    }

    /// <summary>
    /// ToString reports the stored flag, e.g. "expected True". GetLabel turns the same flag into a
    /// sentence for derived types.
    /// </summary>
    [System.Serializable]
    public class DataBlockSubcheckBool
    {
        [HideInInspector]
        public bool present;

        public override string ToString() => $"expected {present}";

        protected virtual string GetLabel()
        {
            return present ? "Should be true" : "Should be false";
        }
    }

    public class DataBlockOverworldEventSubcheckBool : DataBlockSubcheckBool
    {
    }

    [System.Serializable]
    public class DataBlockOverworldEventSubcheckFloat
    {
        public FloatCheckMode check;
        public float value;

        /// <summary>
        /// valuePresent false means there is no current value. Less and RoughlyNonEqual pass on a
        /// missing value; RoughlyEqual and Greater fail on it. With value 5 and Less: missing gives
        /// true, 3 gives true, 5 gives false. With Greater: missing gives false, 6 gives true. A
        /// failed condition breaks out to the final false, as does any unlisted mode.
        /// </summary>
        public bool IsPassed(bool valuePresent, float valueCurrent)
        {
            switch (check)
            {
                case FloatCheckMode.Less:
                {
                    if (!valuePresent || valueCurrent < value)
                        return true;
                }
                break;

                case FloatCheckMode.RoughlyEqual:
                {
                    if (valuePresent && UtilityMath.RoughlyEqual(valueCurrent, value))
                        return true;
                }
                break;

                case FloatCheckMode.Greater:
                {
                    if (valuePresent && valueCurrent > value)
                        return true;
                }
                break;

                case FloatCheckMode.RoughlyNonEqual:
                {
                    if (!valuePresent || !UtilityMath.RoughlyEqual(valueCurrent, value))
                        return true;
                }
                break;
            }

            return false;
        }

        public override string ToString()
        {
            return GetCheckDescription();
        }

        /// <summary>
        /// The format "0.##" prints at most two decimals with no trailing zeros: 3 becomes "3", 2.5
        /// stays "2.5" and 1.256 becomes "1.26". An unlisted mode prints "?".
        /// </summary>
        public string GetCheckDescription()
        {
            switch (check)
            {
                case FloatCheckMode.Less:
                    return $"less than {value:0.##}";

                case FloatCheckMode.RoughlyEqual:
                    return $"equal to {value:0.##}";

                case FloatCheckMode.Greater:
                    return $"greater than {value:0.##}";

                case FloatCheckMode.RoughlyNonEqual:
                    return $"not equal to {value:0.##}";

                default:
                    return $"?";
            }
        }
    }

    /// <summary>
    /// Both bounds are inclusive, and required picks between passing inside the range and passing
    /// outside it.
    /// </summary>
    [System.Serializable]
    public class DataBlockOverworldEventSubcheckFloatRange
    {
        public bool required;
        public float min;
        public float max;

        /// <summary>
        /// Example with min 1 and max 3: a value of 3 matches, so it passes when required and fails
        /// otherwise. If min is greater than max, nothing matches, so a required check never passes
        /// and a non-required one always does.
        /// </summary>
        public bool IsPassed(float valueCurrent)
        {
            var matchesRange = valueCurrent >= min && valueCurrent <= max;
            return required ? matchesRange : !matchesRange;
        }

        public override string ToString()
        {
            return GetCheckDescription();
        }

        public string GetCheckDescription()
        {
            return required ? $"in range {min:0.##}-{max:0.##}" : $"outside range {min:0.##}-{max:0.##}";
        }
    }

    /// <summary>
    /// The bounds are ints, but the current value is a float compared against them after widening.
    /// With min 2 and max 3, a value of 2.5 is in range.
    /// </summary>
    [System.Serializable]
    public class DataBlockOverworldEventSubcheckIntRange
    {
        public bool required;
        public int min;
        public int max;

        public bool IsPassed(float valueCurrent)
        {
            var matchesRange = valueCurrent >= min && valueCurrent <= max;
            return required ? matchesRange : !matchesRange;
        }

        public override string ToString()
        {
            return GetCheckDescription();
        }

        public string GetCheckDescription()
        {
            return required ? $"in range {min}-{max}" : $"outside range {min}-{max}";
        }
    }

    [System.Serializable]
    public class DataBlockOverworldEventSubcheckInt
    {
        public IntCheckMode check = IntCheckMode.Less;
        public int value;

        /// <summary>
        /// Bool mode ignores valueCurrent. A value above 0 expects the value to be present: with
        /// value 1 only a present value passes, with value 0 only a missing one. Less, LessEqual
        /// and NonEqual pass on a missing value; Equal, GreaterEqual and Greater need it present.
        /// Example with Equal 2: present 2 passes, present 3 fails, missing fails.
        /// </summary>
        public bool IsPassed(bool valuePresent, int valueCurrent)
        {
            switch (check)
            {
                case IntCheckMode.Bool:
                {
                    var valueCurrentBool = value > 0;
                    if (valuePresent == valueCurrentBool)
                        return true;
                }
                break;

                case IntCheckMode.Less:
                {
                    if (!valuePresent || valueCurrent < value)
                        return true;
                }
                break;

                case IntCheckMode.LessEqual:
                {
                    if (!valuePresent || valueCurrent <= value)
                        return true;
                }
                break;

                case IntCheckMode.Equal:
                {
                    if (valuePresent && valueCurrent == value)
                        return true;
                }
                break;

                case IntCheckMode.GreaterEqual:
                {
                    if (valuePresent && valueCurrent >= value)
                        return true;
                }
                break;

                case IntCheckMode.Greater:
                {
                    if (valuePresent && valueCurrent > value)
                        return true;
                }
                break;

                case IntCheckMode.NonEqual:
                {
                    if (!valuePresent || valueCurrent != value)
                        return true;
                }
                break;
            }

            return false;
        }

        /// <summary>
        /// Every listed mode returns directly. Only an unlisted mode reaches the last line, and
        /// since result is still empty it yields a leading space and the number, e.g. " 5". Bool
        /// mode prints "True" when value is above 0.
        /// </summary>
        public override string ToString()
        {
            var result = "";
            switch (check)
            {
                case IntCheckMode.Bool:
                    return $"equal to {(value > 0 ? "True" : "False")}";

                case IntCheckMode.Less:
                    return $"less than {value}";

                case IntCheckMode.LessEqual:
                    return $"less or equal to {value}";

                case IntCheckMode.Equal:
                    return $"equal to {value}";

                case IntCheckMode.GreaterEqual:
                    return $"greater or equal to {value}";

                case IntCheckMode.Greater:
                    return $"greater than {value}";

                case IntCheckMode.NonEqual:
                    return $"not equal to {value}";
            }

            return $"{result} {value}";
        }
    }

    /// <summary>
    /// Int check on the memory entry named by key; parent is YamlIgnore, so it is never read from
    /// the data file.
    /// </summary>
    [System.Serializable]
    public class DataBlockOverworldEventSubcheckMemoryInt : DataBlockOverworldEventSubcheckInt
    {
        public string key;

        [HideInInspector]
        [YamlIgnore]
        public DataBlockOverworldMemoryCheckGroup parent;

        /// <summary>
        /// Prefixes the key, e.g. key "x" with Less 3 gives "x less than 3".
        /// </summary>
        public override string ToString() => $"{key} {base.ToString()}";
    }

    /// <summary>
    /// Float counterpart of the memory int check; key names the entry and parent is likewise not
    /// written to YAML.
    /// </summary>
    [System.Serializable]
    public class DataBlockOverworldEventSubcheckMemoryFloat : DataBlockOverworldEventSubcheckFloat
    {
        public string key;

        [ReadOnly]
        [YamlIgnore]
        [HideInInspector]
        public DataBlockOverworldMemoryCheckGroup parent;

        public override string ToString() => $"{key} {base.ToString()}";
    }

    /// <summary>
    /// Float check whose ToString puts the key after the description, e.g. "less than 2 (to k)".
    /// </summary>
    [System.Serializable]
    public class DataBlockOverworldEventSubcheckFloatKeyGeneric : DataBlockOverworldEventSubcheckFloat
    {
        public string key;

        public override string ToString() => $"{GetCheckDescription()} (to {key})";
    }

    /// <summary>
    /// Same as the generic keyed float check, but the key is labelled as a state, e.g. "greater
    /// than 1 (to state k)".
    /// </summary>
    [System.Serializable]
    public class DataBlockOverworldEventSubcheckFloatForStates : DataBlockOverworldEventSubcheckFloat
    {
        public string key;

        public override string ToString() => $"{GetCheckDescription()} (to state {key})";
    }

    /// <summary>
    /// Same again, with the key labelled as a retreat in ToString.
    /// </summary>
    [System.Serializable]
    public class DataBlockOverworldEventSubcheckFloatForRetreats : DataBlockOverworldEventSubcheckFloat
    {
        public string key;

        public override string ToString() => $"{GetCheckDescription()} (to retreat {key})";
    }

    /// <summary>
    /// actionTargetComparison defaults to EventTarget. tags has no initializer, so it stays null
    /// unless data supplies it.
    /// </summary>
    [System.Serializable]
    public class DataBlockOverworldEventSubcheckAction
    {
        [HideInInspector]
        public bool actionDesired;
        public OverworldEntitySource actionTargetComparison = OverworldEntitySource.EventTarget;
        public OverworldEntitySource owner;

        public bool actionTargetChecked;
        public bool tagsUsed;
        public string key;
        public SortedDictionary<string, bool> tags;
    }

    [System.Serializable]
    public class DataBlockOverworldEventSubcheckFaction
    {
        public bool hostileCheck;
        public bool hostile;
        public HashSet<string> factions = new HashSet<string>();

        /// <summary>
        /// When hostileCheck is set, only the hostile flag is described and factions is left out.
        /// Otherwise the factions are joined with ", ", giving an empty string for an empty set.
        /// HashSet order is not defined, so the listed order can vary.
        /// </summary>
        public override string ToString()
        {
            if (hostileCheck)
            {
                return $"hostile == {hostile}";
            }

            var result = "";

            foreach (var faction in factions)
            {
                if (result.Length > 0)
                    result += ", ";

                result += faction;
            }

            return result;
        }
    }

    [System.Serializable]
    public class DataBlockOverworldEventSubcheckProvinceDefender
    {
        public bool defender;
    }

    [System.Serializable]
    public class DataBlockOverworldEventSubcheckProvinceAccess
    {
        public bool accessible;
        public bool partially;
    }

    /// <summary>
    /// The list has no initializer, so it is null unless data supplies it.
    /// </summary>
    [System.Serializable]
    public class DataBlockOverworldEventSubcheckProvinceHope
    {
        public List<DataBlockOverworldEventSubcheckInt> checks;
    }

    /// <summary>
    /// A newly constructed block already holds "normal" in modes.
    /// </summary>
    [System.Serializable]
    public class DataBlockOverworldEventSubcheckMovementMode
    {
        public HashSet<string> modes = new HashSet<string>() { "normal" };

        [HideInInspector]
        public bool not;
    }

    [System.Serializable]
    public class DataBlockOverworldEventSubcheckWeather
    {
        public Vector2 range;

        [HideInInspector]
        public bool not;
    }
}

namespace PhantomBrigade.Data
{
    /// <summary>
    /// An overworld event: when it comes up (hidden and forced events only by name; otherwise by
    /// evaluation group, chance and priority), its actors, its steps and local options, and what
    /// its completion is tracked on. After loading, every actor, step, option and option link
    /// knows its key and the event that holds it.
    /// </summary>
    public class DataContainerOverworldEvent : DataContainerWithText
    {
        public bool hidden;
        public bool forced;
        public int priority;
        public float chance = 1f;

        /// <summary>
        /// "OnContact", "OnPostCombat" or "OnLiberation"; anything else is evaluated at an
        /// interval of the given length.
        /// </summary>
        public string evaluationGroup;
        public OverworldEventEvaluationInterval evaluationInterval = OverworldEventEvaluationInterval.Medium;

        public bool trackCompletionOnSelf;
        public bool trackCompletionOnTarget;
        public bool refreshEventsOnExit;
        public bool restartTimeOnExit;

        /// <summary>
        /// Keyed by actor name; OnAfterDeserialization copies each key into its block along with a
        /// reference to this event.
        /// </summary>
        public SortedDictionary<string, DataBlockOverworldEventActorWorld> actorsSites;
        public SortedDictionary<string, DataBlockOverworldEventActorUnit> actorsUnits;
        public SortedDictionary<string, DataBlockOverworldEventActorPilot> actorsPilots;

        public string stepOnStart;
        public SortedDictionary<string, DataBlockOverworldEventStep> steps;
        public SortedDictionary<string, DataContainerOverworldEventOption> options;

        public DataBlockOverworldEventActions actions;

        /// <summary>
        /// The base class runs first, then the actors, options and steps in turn. Null entries are
        /// skipped and left in their dictionaries.
        /// </summary>
        public override void OnAfterDeserialization (string key)
        {
            base.OnAfterDeserialization (key);

            if (actorsSites != null)
            {
                foreach (var kvp in actorsSites)
                {
                    if (kvp.Value == null)
                        continue;
                    kvp.Value.key = kvp.Key;
                    kvp.Value.parent = this;
                }
            }

            if (actorsUnits != null)
            {
                foreach (var kvp in actorsUnits)
                {
                    if (kvp.Value == null)
                        continue;
                    kvp.Value.key = kvp.Key;
                    kvp.Value.parent = this;
                }
            }

            if (actorsPilots != null)
            {
                foreach (var kvp in actorsPilots)
                {
                    if (kvp.Value == null)
                        continue;
                    kvp.Value.key = kvp.Key;
                    kvp.Value.parent = this;
                }
            }

            if (options != null)
            {
                foreach (var kvp in options)
                {
                    if (kvp.Value == null)
                        continue;
                    kvp.Value.parent = this;
                    // parent is assigned before the option's own OnAfterDeserialization runs, so
                    // it is already set there; the option receives its dictionary key.
                    kvp.Value.OnAfterDeserialization (kvp.Key);
                }
            }

            if (steps != null)
            {
                foreach (var kvp in steps)
                {
                    var step = kvp.Value;
                    if (step == null)
                        continue;

                    step.key = kvp.Key;
                    // After this, step.textVariants holds only the hand-written variants and
                    // textVariantsGenerated holds the generated ones, or is null if there are
                    // none.
                    SplitTextVariants (ref step.textVariants, ref step.textVariantsGenerated);

                    // A step without options still got its key and variant split above.
                    if (step.options == null)
                        continue;

                    // Each link gets both the event and the step that hold it; null links are
                    // skipped.
                    foreach (var link in step.options)
                    {
                        if (link == null)
                            continue;
                        link.parentEvent = this;
                        link.parentStep = step;
                    }
                }
            }
        }

        /// <summary>
        /// Merges each step's generated variants back into textVariants, so the written data
        /// contains them, then lets each non-null option prepare itself. Nothing splits them again
        /// here, so textVariants keeps the generated entries until the next load.
        /// </summary>
        public override void OnBeforeSerialization ()
        {
            base.OnBeforeSerialization ();

            if (steps != null)
            {
                foreach (var kvp in steps)
                {
                    if (kvp.Value != null)
                        JoinTextVariants (ref kvp.Value.textVariants, kvp.Value.textVariantsGenerated);
                }
            }

            if (options != null)
            {
                foreach (var kvp in options)
                    kvp.Value?.OnBeforeSerialization ();
            }
        }

        /// <summary>
        /// Text keys follow "&lt;event&gt;__step_&lt;step&gt;". For event "e" and step "s", the
        /// header is "e__step_s__header" and the body is "e__step_s__text", both in the
        /// "overworld_events" sector. Variants in both dictionaries resolve under the same step
        /// key.
        /// </summary>
        public override void ResolveText ()
        {
            if (steps != null)
            {
                foreach (var kvp in steps)
                {
                    var step = kvp.Value;
                    if (step == null)
                        continue;
                    string textKey = key + "__step_" + kvp.Key;
                    step.textName = DataManagerText.GetText ("overworld_events", textKey + "__header", false);
                    step.textDesc = DataManagerText.GetText ("overworld_events", textKey + "__text", false);
                    ResolveVariantText (step.textVariants, textKey);
                    ResolveVariantText (step.textVariantsGenerated, textKey);
                }
            }

            if (options != null)
            {
                foreach (var kvp in options)
                    kvp.Value?.ResolveText ();
            }
        }

        /// <summary>
        /// Checks whether the event could start now, for the selected entity when one other than
        /// the player base is selected, and logs the result; with enterIfPossible it is then
        /// entered. Without checkUsed its requirements are skipped.
        /// </summary>
        public void Test (bool checkUsed, bool enterIfPossible)
        {
            var overworld = Contexts.sharedInstance.overworld;
            OverworldEntity entityTarget = null;
            // The player base is never used as a target, so with it selected the event is checked
            // and entered with a null target.
            if (overworld.hasSelectedEntity)
            {
                var entitySelected = IDUtility.GetOverworldEntity (overworld.selectedEntity.id);
                if (entitySelected != null && entitySelected != IDUtility.playerBaseOverworld)
                    entityTarget = entitySelected;
            }

            if (checkUsed)
            {
                bool possible = OverworldEventUtility.IsEventEnterable (this, entityTarget, false, true, false);
                Debug.Log ($"Event {key} {(possible ? "can" : "can not")} be entered{(entityTarget != null ? " with target " + entityTarget.ToLog () : string.Empty)}");
                // A failed check stops here even when enterIfPossible is set.
                if (!possible)
                    return;
            }

            // Without checkUsed, this goes straight to TryEnterEvent and skips the
            // IsEventEnterable check above.
            if (enterIfPossible)
                OverworldEventUtility.TryEnterEvent (key, entityTarget, true, true);
        }

        /// <summary>
        /// Moves the variants marked generated out of the hand-written ones.
        /// </summary>
        public static void SplitTextVariants (ref SortedDictionary<string, DataBlockEventTextVariant> variants, ref SortedDictionary<string, DataBlockEventTextVariant> variantsGenerated)
        {
            // The output is reset first, so any earlier generated dictionary is discarded; it
            // stays null when no generated variant is found. Example: {a: written, b: generated}
            // leaves variants {a} and variantsGenerated {b}.
            variantsGenerated = null;
            if (variants == null)
                return;

            foreach (var kvp in variants)
            {
                if (kvp.Value == null || !kvp.Value.generated)
                    continue;
                if (variantsGenerated == null)
                    variantsGenerated = new SortedDictionary<string, DataBlockEventTextVariant> ();
                variantsGenerated[kvp.Key] = kvp.Value;
            }

            if (variantsGenerated == null)
                return;
            // The removal runs as a second pass because removing from a SortedDictionary while
            // enumerating it throws InvalidOperationException.
            foreach (var variantKey in variantsGenerated.Keys)
                variants.Remove (variantKey);
        }

        /// <summary>
        /// Puts the generated variants back among the hand-written ones, as they are written.
        /// </summary>
        public static void JoinTextVariants (ref SortedDictionary<string, DataBlockEventTextVariant> variants, SortedDictionary<string, DataBlockEventTextVariant> variantsGenerated)
        {
            // Does nothing when there are no generated variants, and creates the target dictionary
            // if it is null. A generated variant overwrites a hand-written one with the same key.
            // Example: {a} joined with {b} gives {a, b}.
            if (variantsGenerated == null || variantsGenerated.Count == 0)
                return;
            if (variants == null)
                variants = new SortedDictionary<string, DataBlockEventTextVariant> ();
            foreach (var kvp in variantsGenerated)
                variants[kvp.Key] = kvp.Value;
        }

        /// <summary>
        /// Builds keys as "&lt;textKey&gt;__variant_&lt;variant&gt;__header" and "__text" in the
        /// "overworld_events" sector; null variants are skipped and a null dictionary does nothing.
        /// </summary>
        public static void ResolveVariantText (SortedDictionary<string, DataBlockEventTextVariant> variants, string textKey)
        {
            if (variants == null)
                return;
            foreach (var kvp in variants)
            {
                if (kvp.Value == null)
                    continue;
                kvp.Value.textHeader = DataManagerText.GetText ("overworld_events", textKey + "__variant_" + kvp.Key + "__header", false);
                kvp.Value.textContent = DataManagerText.GetText ("overworld_events", textKey + "__variant_" + kvp.Key + "__text", false);
            }
        }
    }
}
