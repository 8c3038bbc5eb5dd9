using System.Collections.Generic;

using Sirenix.OdinInspector;

using Entitas;
using UnityEngine;

namespace PhantomBrigade.Data
{
    public class DataBlockUnitDirectorNavigationOption : DataBlockUnitDirectorChecked
    {
        /// <summary>
        /// Empty by default; the points comment below says the area segment filter is irrelevant
        /// once individual points are listed.
        /// </summary>
        public string pointGroupFromArea = string.Empty;


        // Point chain to go through after checking target constrains - area segment filter is irrelevant is individual points are specified here
        public List<DataBlockAreaPoint> points = new List<DataBlockAreaPoint>();
    }

    // Collection of navigation options that are processed or disabled in parallel with vanilla behaviors
    public class DataBlockUnitDirectorNavigation
    {
        // Path agent that is tasked with walking, avoiding obstacles, etc
        public string actionKey = null;
        

        /// <summary>
        /// With these defaults a fresh block starts enabled at multiplier 1, with one blank option
        /// already in its list.
        /// </summary>
        public bool enabled = true;


        // Multiplier applied to movement of the unit, actual lengths are calculated with action's base speed for the given locomotor
        public float speed = 1f;

        // Current target coordinate must be reached up to this threshold before cycling to the next point
        public float distanceThreshold = 9f;


        // Possible navigation points to be processed but only tasks whose conditions are all met is registered - sequential or parallel registration is described by node/sequence/parallel type separately
        public List<DataBlockUnitDirectorNavigationOption> options = new List<DataBlockUnitDirectorNavigationOption>() { new DataBlockUnitDirectorNavigationOption() };
    }

    // Points of navigation
    public class DataBlockUnitDirectorNavigationPoint
    {
        /// <summary>
        /// Holds only a position; nothing else is stored per point.
        /// </summary>
        public Vector3 position;
    }
}
