/*
 * Configures an equipment light: a fixed or faction-dependent color, an offset, an intensity, and
 * the build-up, stable and fade durations of its flash. By default the light is white at intensity
 * 4.
 */
using System;
using YamlDotNet.Serialization;

using UnityEngine;
using UnityEngine.Profiling;
using UnityEngine.Animations;
using UnityEngine.Playables;
using Object = UnityEngine.Object;

using Sirenix.OdinInspector;
using Random = System.Random;

namespace PhantomBrigade.Data
{
    [Serializable]
    public class DataContainerEquipmentLight : DataContainer
    {
        public bool colorByFaction;
        public float offset;
        
        [ColorUsage(false)]
        public Color color = new Color(1f, 1f, 1f, 1f);

        [ColorUsage(false)]
        public Color colorEnemy = new Color(1f, 1f, 1f, 1f);

        public float intensity = 4f;

        /// <summary>
        /// The defaults add up to 0.01 + 0.05 + 0.25 = 0.31 across the three phases, most of it
        /// fade.
        /// </summary>
        public float durationBuildup = 0.01f;
        public float durationStable = 0.05f;
        public float durationFade = 0.25f;
    }
}
