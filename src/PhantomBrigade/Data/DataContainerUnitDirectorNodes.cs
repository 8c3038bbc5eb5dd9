using Sirenix.OdinInspector;
using PhantomBrigade.Functions;
using Entitas;
using UnityEngine;
using System;
using YamlDotNet.Serialization;

namespace PhantomBrigade.Data
{
    public class DataBlockColor
    {
        /// <summary>
        /// The true argument shows the alpha channel in the inspector; the default is opaque white.
        /// </summary>
        [ColorUsage(true)]
        public Color v = new Color(1f, 1f, 1f, 1f);
    }

    public class DataBlockUnitDirectorNodeRoot : DataBlockUnitDirectorNode
    {
        #region Inspection

        public int priority = 0;

        /// <summary>
        /// Runtime-only and hidden, kept out of both YAML and Unity serialization, so every load
        /// starts it false.
        /// </summary>
        [YamlIgnore, NonSerialized, HideInInspector]
        public bool removedInProcessing = false;

        #endregion

        // Whether node ("tree") is finished after the first loop or starts from the top/beginning
        public bool looping = true;

        // Duration in turns
        public int durationInTurns = 1;
    }
}
