/*
 * Plain data blocks that configuration containers serialize through YamlDotNet and edit through
 * Odin inspector attributes. They cover base-part settings (targeting range, dependencies, parent
 * and child links, unlocks, install audio, resource cost, stat and function effects, UI layout), a
 * combat biome tag filter, environment boundary curves, and area spawn and waypoint points. Fields
 * marked YamlIgnore hold display text or runtime references that are not written out. The boundary
 * block keeps each curve twice: an editable container and a serialized form under the same YAML
 * name. Its OnBeforeSerialization and OnAfterDeserialization copy between the two forms, and
 * UpdateBoundary pushes the block to the live combat scene.
 */
using PhantomBrigade.Data.DataEditor;
using Entitas;
using Entitas.CodeGeneration.Attributes;
using Rewired;
using PhantomBrigade.Functions;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.Timeline;
using YamlDotNet.Serialization;
using PhantomBrigade.Data;
using PhantomBrigade.Overworld.Systems;
using Sirenix.OdinInspector;
using PhantomBrigade.Overworld;
using PhantomBrigade.Combat;
using UnityEngine.Rendering.PostProcessing;
using PhantomBrigade.Combat.Systems;
using Random = UnityEngine.Random;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// New targeting defaults to a range of 0 to 100, not navigable.
    /// </summary>
    public class DataBlockBaseActionTargeting
    {
        public bool navigable;
        public float rangeMin = 0f;
        public float rangeMax = 100f;
    }

    public class DataBlockBasePartDependency
    {
        public string key;
        [HideInInspector]
        public bool required;
    }

    /// <summary>
    /// The data reference is never written to YAML. Only key, priority and the two offsets persist,
    /// so data is unset after loading until something assigns it.
    /// </summary>
    public class DataBlockBasePartParent
    {
        [HideInInspector]
        [YamlIgnore]
        public DataContainerBasePart data;
        
        public string key;
        public int priority;
        public int offsetStart;
        public int offsetEnd;
    }

    /// <summary>
    /// Same layout as the parent link: data is a runtime-only reference, and only key, priority and
    /// offsets persist.
    /// </summary>
    public class DataBlockBasePartChild
    {
        [YamlIgnore]
        [HideInInspector]
        public DataContainerBasePart data;
        
        public string key;
        public int priority;
        public int offsetStart;
        public int offsetEnd;
    }

    public class DataBlockBasePartUnlock
    {
        /// <summary>
        /// A new unlock block starts with one dependency whose key is null and whose required flag
        /// is false.
        /// </summary>
        public List<DataBlockBasePartDependency> dependencies = new List<DataBlockBasePartDependency>()
        {
            new DataBlockBasePartDependency()
        };
    }

    public class DataBlockBasePartAudio
    {
        public string onInstall = String.Empty;
    }

    public class DataBlockBasePartCost
    {
        /// <summary>
        /// A new cost defaults to 10 of "supplies". The sorted dictionary iterates resources in key
        /// order.
        /// </summary>
        public SortedDictionary<string, int> resources = new SortedDictionary<string, int>()
        {
            { "supplies", 10 }
        };
    }

    public class DataBlockBasePartEffectOnStat
    {
        public string key;
        /// <summary>
        /// Defaults to the Multiply modifier with a value of 1.
        /// </summary>
        public BaseStatModifier modifier = BaseStatModifier.Multiply;
        public float value = 1f;
    }

    public class DataBlockBasePartEffect
    {
        /// <summary>
        /// calls and stats start null while both function lists start empty, so readers must treat
        /// null and empty the same for the first two.
        /// </summary>
        public List<string> calls;
        public List<DataBlockBasePartEffectOnStat> stats;
        public List<IOverworldFunction> functions = new List<IOverworldFunction>();
        public List<IOverworldFunction> functionsOnLoad = new List<IOverworldFunction>();
    }

    public class DataBlockBasePartVisual
    {
        public string visualKey;
    }

    public class DataBlockBasePartUIGroup
    {
        // - Text name displayed as a group header
        [YamlIgnore]
        public string textName;
        
        // - Layout position relative to signature segment header title (0,0)
        public int positionX;
        public int positionY;

        // - Layout size
        public int sizeX;
        public int sizeY;
    }

    /// <summary>
    /// Part UI element. Contains layout position, text name and description, grouping and icon.
    /// </summary>
    public class DataBlockBasePartUI
    {
        // - Layout position relative to signature segment header title (0,0)
        public int positionX;
        public int positionY;
        
        // - Display name and description text
        [YamlIgnore] public string textName;
        [YamlIgnore, TextArea(1, 10)] public string textDesc;
        
        public bool endpoint;

        public DataBlockBasePartUIGroup group;
        
        [SpriteName(true, 32f)] public string icon;
    }

    /// <summary>
    /// Declares no members of its own beyond what DataContainer provides.
    /// </summary>
    public class DataContainerBoot : DataContainer
    {

    }

    public class DataBlockCombatBiomeFilter
    {
        /// <summary>
        /// A new filter starts with the single tag "default" set to true.
        /// </summary>
        public SortedDictionary<string, bool> tags = new SortedDictionary<string, bool>()
        {
            { "default", true }
        };
    }

    [System.Serializable]
    public class DataBlockEnvironmentBoundary
    {
        public float innerSkirtSize = 60f;
        public float curveBoundsOffset = 100f;
        public float curveBoundsHeight = 50f;
        public float groundHeight;

        [YamlIgnore]
        public AnimationCurveContainer north;
        [YamlMember(Alias = "north")]
        [HideInInspector]
        public AnimationCurveSerialized northSerialized;

        [YamlIgnore]
        public AnimationCurveContainer south;
        [HideInInspector]
        [YamlMember(Alias = "south")]
        public AnimationCurveSerialized southSerialized;

        [YamlIgnore]
        public AnimationCurveContainer east;
        [HideInInspector]
        [YamlMember(Alias = "east")]
        public AnimationCurveSerialized eastSerialized;

        [YamlIgnore]
        public AnimationCurveContainer west;
        [HideInInspector]
        [YamlMember(Alias = "west")]
        public AnimationCurveSerialized westSerialized;

        /// <summary>
        /// Copies each non-null side's curve into its serialized field. A null side leaves that
        /// side's previous serialized value as it was.
        /// </summary>
        public void OnBeforeSerialization()
        {
            if (north != null)
                northSerialized = (AnimationCurveSerialized)north.curve;
            if (south != null)
                southSerialized = (AnimationCurveSerialized)south.curve;
            if (east != null)
                eastSerialized = (AnimationCurveSerialized)east.curve;
            if (west != null)
                westSerialized = (AnimationCurveSerialized)west.curve;
        }

        /// <summary>
        /// Rebuilds a container from each non-null serialized curve. Sides with no serialized data
        /// keep whatever container they already had.
        /// </summary>
        public void OnAfterDeserialization()
        {
            if (northSerialized != null)
                north = new AnimationCurveContainer((AnimationCurve)northSerialized);
            if (southSerialized != null)
                south = new AnimationCurveContainer((AnimationCurve)southSerialized);
            if (eastSerialized != null)
                east = new AnimationCurveContainer((AnimationCurve)eastSerialized);
            if (westSerialized != null)
                west = new AnimationCurveContainer((AnimationCurve)westSerialized);
        }

        /// <summary>
        /// Does nothing unless a combat scene helper instance exists and already has a boundary.
        /// Otherwise it reloads that boundary from this block.
        /// </summary>
        public void UpdateBoundary()
        {
            var helper = CombatSceneHelper.ins;
            if (helper == null)
                return;

            if (helper.boundary != null)
                helper.LoadBoundary(this);
        }
    }

    [System.Serializable]
    public class DataBlockAreaPoint
    {
        public Vector3 point;
        public Vector3 rotation;

        /// <summary>
        /// Index defaults to -1 and is not serialized.
        /// </summary>
        [HideInInspector]
        [YamlIgnore]
        public int index = -1;
    }

    [System.Serializable]
    public class DataBlockAreaSpawnGroup
    {
        [NonSerialized]
        [YamlIgnore]
        [HideInInspector]
        public string key;

        [YamlIgnore]
        public Vector3 averagePosition;

        /// <summary>
        /// Sets averagePosition to the mean of the points, or to zero for a null or empty list. For
        /// example, points (0,0,0) and (2,0,4) give (1,0,2). The result is not serialized, so it
        /// must be refreshed after loading or after the points change.
        /// </summary>
        public void RefreshAveragePosition()
        {
            averagePosition = Vector3.zero;
            if (points == null || points.Count == 0)
                return;
            foreach (var point in points)
                averagePosition += point.point;
            averagePosition /= points.Count;
        }

        public HashSet<string> tags = new HashSet<string>();
        public List<DataBlockAreaPoint> points = new List<DataBlockAreaPoint>();
    }

    [System.Serializable]
    public class DataBlockAreaWaypointGroup
    {
        /// <summary>
        /// The group key is excluded from both Unity and YAML serialization.
        /// </summary>
        [NonSerialized]
        [YamlIgnore]
        [HideInInspector]
        public string key;

        public List<DataBlockAreaPoint> points = new List<DataBlockAreaPoint>();
    }
}
