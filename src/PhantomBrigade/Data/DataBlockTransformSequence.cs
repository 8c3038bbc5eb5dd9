using UnityEngine;
using PhantomBrigade;

using System.Collections.Generic;
using Sirenix.OdinInspector;

using Ignore = YamlDotNet.Serialization.YamlIgnoreAttribute;

#if UNITY_EDITOR
using UnityEditor;
using Sirenix.OdinInspector.Editor;
#endif

namespace PhantomBrigade.Data
{
    [System.Serializable]
    public class DataBlockTransformSequence
    {
        // Custom editor elements
        [Ignore] public Transform source;
        [Ignore] public string sourceChildFilter;
        [Ignore] public float sourceTimeScale;

        // Primary fields
        public List<DataBlockTransformSnapshot> snapshots;
    }

    [System.Serializable]
    public class DataBlockTransformSnapshot
    {
        // Custom editor elements
        [Ignore] public float curveTimeLast;
        [Ignore] public float curveSampleLast;

        // Calculated properties
        [Ignore] public int frame => Mathf.RoundToInt(time * 60);

        // Primary fields
        public float time;
        public Vector3 position;
        public Quaternion rotation;
    }
}
