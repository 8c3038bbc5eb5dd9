using System;
using System.Collections.Generic;
using Entitas;
using Entitas.CodeGeneration.Attributes;
using UnityEngine;
using PhantomBrigade.Functions;
using PhantomBrigade.Data;
using YamlDotNet.Serialization;

namespace PhantomBrigade.Data
{
    [System.Serializable]
    public class DataBlockUnitSubcheckClassTag
    {
        public string classTag;
        /// <summary>
        /// Hidden from the inspector but still serialized, so it can only be set in data files or
        /// code.
        /// </summary>
        [HideInInspector]
        public bool not;
    }

    [System.Serializable]
    public class DataBlockUnitSubcheckBlueprint
    {
        public string blueprint;
        [HideInInspector]
        public bool not;
    }

    [System.Serializable]
    public class DataBlockUnitSubcheckPart
    {
        public string socket;
        [HideInInspector]
        public bool not;
        public UnitSubcheckPartRequirement requirement;
        /// <summary>
        /// Has no initializer, so this stays null when a file omits it; sorted keys give a stable
        /// order.
        /// </summary>
        public SortedDictionary<string, bool> tags;
    }

    [System.Serializable]
    public class DataBlockUnitSubcheckSubsystem
    {
        public string socket;
        public string hardpoint;
        [HideInInspector]
        public bool not;
        public UnitSubcheckSubsystemRequirement requirement;
    }

    [System.Serializable]
    public class DataBlockUnitSubcheckStat
    {
        public string stat;
        public UnitSubcheckStatTarget target;
        public UnitSubcheckStatRequirement requirement;
        public string socket;
        public float threshold;
    }

    [System.Serializable]
    public class DataBlockUnitSubcheckPilot
    {
        [HideInInspector]
        public bool not;
        public UnitSubcheckPilotRequirement requirement;
    }

    public class DataBlockUnitLinkTransform
    {
        public string unitKey;
        public Vector3 position;
        public Vector3 rotation;
        public DataBlockUnitLinkTransformSecondary secondary;
    }

    public class DataBlockUnitLinkTransformSecondary
    {
        public enum SecondaryStartMode
        {
            Ignore,
            Animate,
            Apply // Directly apply change to subsystem's local transform
        }

        public SecondaryStartMode startMode;
        public Vector3 position;
        public Vector3 rotation;
        public Vector2 startAnimTimings = new Vector2(0f, 1f);
    }

    public class DataBlockUnitLinkDamageRedirect
    {
        public string unitKey;
    }

    /// <summary>
    /// A new instance has unitKeys and check created empty, while the three function lists stay
    /// null until data fills them.
    /// </summary>
    public class DataBlockUnitLinkConditional
    {
        public DataBlockComment comment;
        // Actions applied to all targeted units
        public List<ICombatFunction> functions;
        public List<ICombatFunctionTargeted> functionsTargetedSelf;
        // Actions applied to the units targeted by the check
        public List<ICombatFunctionTargeted> functionsTargetedPerLink;
        // Units linked with the owner unit that are checked according to the social links hierarchy
        public HashSet<string> unitKeys = new HashSet<string>();
        // Check that needs to be satisfied to apply the actions specified above
        public DataBlockScenarioSubcheckUnit check = new DataBlockScenarioSubcheckUnit();
        // Max number of times the conditional link can apply its actions, typically 1, unlimited when -1
        public int triggerLimit = 1;
    }

    public class DataBlockUnitCompositeSpawn
    {
        // An offset that affects the level when this unit is spawned during combat, has no effect on units spawned in overworld
        public DataBlockInt levelOffset;
        // The values below only apply for enemy units controled by AI that are spawned in combat
        // This overrides entire livery setup unless unit is deployed via a pilot in which case only parts are replaced
        public string liveryPreset;
        // This overrides AI unit behavior
        public string aiBehavior;
        // This overrides AI unit targeting profile
        public string aiTargeting;
    }

    /// <summary>
    /// Information about a unit that's been successfully linked to its parent via its parent's social links composition
    /// </summary>
    public class DataBlockUnitComposite
    {
        public DataBlockComment comment;

        public string preset;
        public DataBlockStringNonSerialized textName;
        public DataBlockStringNonSerializedLong textDesc;

        public DataBlockUnitCompositeSpawn spawnInfo;
        public DataBlockScenarioUnitCustomization spawnCustomization;
        public List<ICombatFunctionTargeted> spawnFunctions;

        public HashSet<string> assignableEventsDestruction;

        public DataBlockUnitLinkDamageRedirect linkDamageRedirect;
        public DataBlockUnitLinkTransform linkTransform;
        public List<DataBlockUnitLinkConditional> linksConditional;
        /// <summary>
        /// Runtime-only: skipped by both Unity and YAML serialization, so every loaded instance
        /// starts with false.
        /// </summary>
        [NonSerialized, HideInInspector, YamlIgnore]
        public bool removedInProcessing;

        // Part keys of leg type parts that do not block leg animation (or other subsystems) when belonging to this unit
        // These leg parts are not eligible for default step animation selection and can break an animation sequence in editor
        public HashSet<string> legStepBlocklist;
    }

    public class DataBlockUnitCompositeCore
    {
        public string unitRoot = "a_core";
        public float speedTranslation = 3f;
        public float speedRotationPrimary = 0.5f; // 0.2f or 0.1f and 10f or 5f are also decent for full rotations
        public float speedRotationSecondary = 30f;
    }

    public class DataBlockUnitCompositeLayout
    {
        /// <summary>
        /// Not read from YAML, so this back-reference has to be assigned after loading.
        /// </summary>
        [YamlIgnore] [HideInInspector]
        public DataContainerUnitComposite parent;
        /// <summary>
        /// Runtime state excluded from YAML; initialized so it is not null on a fresh instance.
        /// </summary>
        [YamlIgnore]
        public string unitKey = string.Empty;
        /// <summary>
        /// Runtime state excluded from YAML; only the units map below is persisted.
        /// </summary>
        [YamlIgnore]
        public DataBlockUnitComposite unitFiltered;
        /// <summary>
        /// Sorted by key, so iteration and saved YAML follow key order rather than insertion order.
        /// </summary>
        public SortedDictionary<string, DataBlockUnitComposite> units = new SortedDictionary<string, DataBlockUnitComposite>();
    }
}
