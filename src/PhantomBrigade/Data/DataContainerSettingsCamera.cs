/*
 * Holds camera settings as serialized fields: base shadow distances per camera in a sorted map,
 * plus single base, combat and overworld shadow distances and offsets.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// Settings of the cameras: movement, zoom and the shadow distances per scene.
    /// </summary>
    public class DataContainerSettingsCamera : DataContainerUnique
    {
        public SortedDictionary<string, int> shadowDistanceBasePerCamera = new SortedDictionary<string, int> ();
        public float cameraTelemetrySmoothing;
        public bool disableCombatCameraHeightSensor;
        public float heightMultiplierForListenerTakeoff;
        public int shadowDistanceBase;
        /// <summary>
        /// The combat and overworld shadow distances start at 100 when the data omits them. The
        /// other numbers start at 0 and the flag starts false.
        /// </summary>
        public float shadowDistanceCombat = 100f;
        public float shadowDistanceOverworld = 100f;
        public float shadowOffsetBase;
        public float shadowOffsetCombat;
        public float shadowOffsetOverworld;
    }
}
