/*
 * Defines the serializable data blocks that describe an action: its UI text and modes, movement,
 * equipment, FX, AI options, start visuals and free-form custom values. Entitas components in the
 * Action context attach some of these blocks to an action entity. DataBlockActionCustom keeps
 * optional flags and sorted maps; its lookups return false and a default value when the key is
 * null or empty, the collection is null, or the key is absent.
 */
using Entitas.CodeGeneration.Attributes;
using PhantomBrigade.AI.Components;
using PhantomBrigade.Functions;
using PhantomBrigade.Input.Components;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Entitas;
using Entitas.VisualDebugging.Unity;

namespace PhantomBrigade.Data
{
    [Serializable]
    public class DataBlockActionUI
    {
        /// <summary>
        /// YamlIgnore keeps textName and textDesc out of YAML reading and writing, so they are
        /// never set from the data file itself.
        /// </summary>
        [YamlDotNet.Serialization.YamlIgnore]
        public string textName;
        [YamlDotNet.Serialization.YamlIgnore, Multiline(3)]
        public string textDesc;
        [DataEditor.SpriteName(true, 32f)]
        public string icon;
        public Color color;
        public Color colorOverride;
        public int sortingPriority;

        public bool hidden;
        public bool irreversible;
        public bool heating;
        public bool offensive;
        
        /// <summary>
        /// One entry per CombatUIModes value that needs its own header or tooltip; this has no
        /// initializer, so it is null unless data sets it.
        /// </summary>
        public Dictionary<CombatUIModes, DataBlockActionUIMode> modes;
    }

    [Serializable]
    public class DataBlockActionUIMode
    {
        [YamlDotNet.Serialization.YamlIgnore]
        public string textHeader;
        [YamlDotNet.Serialization.YamlIgnore, Multiline(3)]
        public string textTooltip;
    }

    [Serializable]
    public class DataBlockActionDependency
    {
        public string key;
    }
    
    /// <summary>
    /// DontDrawComponent hides this link from the Entitas visual debugger inspector.
    /// </summary>
    [Action, DontDrawComponent] public sealed class DataLinkActionMovement : IComponent { public DataBlockActionMovement data; }

    [Serializable]
    public class DataBlockActionMovement
    {
        /// <summary>
        /// The initializer gives 1 when the data omits this field.
        /// </summary>
        public float movementSpeedScalar = 1f;
    }

    [Action, DontDrawComponent] public sealed class DataLinkActionEquipment : IComponent { public DataBlockActionEquipment data; }

    [Serializable]
    public class DataBlockActionEquipment
    {
        public string partSocket;
        /// <summary>
        /// Defaults to true unless the data turns it off.
        /// </summary>
        public bool partUsed = true;
    }

    [Serializable]
    public class DataBlockActionFX
    {
        public string socket;
        public string hardpoint;
    }

    [Serializable]
    public class DataBlockActionAI
    {
        [Serializable]
        public struct PossibleActionType
        {
            public AIActionType aiActionType;
            public AIWeightType weightType;
            public float weightConstant;

            public string partSocket;

            public string statUsed;
        }

        /// <summary>
        /// Starts as an empty list, so a block with no AI entries still iterates without a null
        /// check.
        /// </summary>
        public List<PossibleActionType> possibleActionTypes = new List<PossibleActionType>();
        public bool actionEndsPlanning;
    }
    
    [Serializable]
    public class DataBlockActionVisualsOnStart
    {
        public bool reactionLightsUsed = true;
        public string fxKey = string.Empty;
    }

    [Action, DontDrawComponent] public sealed class DataLinkActionCustom : IComponent { public DataBlockActionCustom data; }

    [Serializable]
    public class DataBlockActionCustom
    {
        public List<string> flags;
        public SortedDictionary<string, int> ints;
        public SortedDictionary<string, float> floats;
        public SortedDictionary<string, Vector3> vectors;
        public SortedDictionary<string, string> strings;

        /// <summary>
        /// A HashSet drops duplicates, then the list is sorted with the default string comparer,
        /// e.g. ["b","a","b"] becomes ["a","b"]; a null list is left null.
        /// </summary>
        public void ValidateFlags()
        {
            if (flags != null)
            {
                flags = new HashSet<string>(flags).ToList();
                flags.Sort();
            }
        }

        /// <summary>
        /// Linear Contains on the list; a null or empty key returns false without searching.
        /// </summary>
        public bool IsFlagPresent(string key)
        {
            return !string.IsNullOrEmpty(key) && flags != null && flags.Contains(key);
        }

        /// <summary>
        /// The key is looked up twice, once in ContainsKey and once by the indexer. A miss returns
        /// false with result 0, e.g. key "range" with ints null gives false and 0.
        /// </summary>
        public bool TryGetInt(string key, out int result)
        {
            bool isKeyPresent = !string.IsNullOrEmpty(key) && ints != null && ints.ContainsKey(key);
            result = isKeyPresent ? ints[key] : default;
            return isKeyPresent;
        }

        public bool TryGetFloat(string key, out float result)
        {
            bool isKeyPresent = !string.IsNullOrEmpty(key) && floats != null && floats.ContainsKey(key);
            result = isKeyPresent ? floats[key] : default;
            return isKeyPresent;
        }

        public bool TryGetVector3(string key, out Vector3 result)
        {
            bool isKeyPresent = !string.IsNullOrEmpty(key) && vectors != null && vectors.ContainsKey(key);
            result = isKeyPresent ? vectors[key] : default;
            return isKeyPresent;
        }

        public bool TryGetString(string key, out string result)
        {
            bool isKeyPresent = !string.IsNullOrEmpty(key) && strings != null && strings.ContainsKey(key);
            result = isKeyPresent ? strings[key] : default;
            return isKeyPresent;
        }
    }

    /// <summary>
    /// Static fields, not const, so these names cannot be used as switch case labels.
    /// </summary>
    public static class CinematicType
    {
        public static string Idling = "Idling";
        public static string Threatened = "Threatened";
        public static string Crashing = "Crashing";
    }

    /// <summary>
    /// EntityIndex on s makes Entitas generate an index for finding action entities by this key
    /// string.
    /// </summary>
    [Action] public sealed class DataKeyAction : IComponent { [EntityIndex] public string s; }
}
