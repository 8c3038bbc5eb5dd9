using PhantomBrigade.Data;
using Sirenix.OdinInspector;
using System;
using UnityEngine;
#if UNITY_EDITOR
using Sirenix.OdinInspector.Editor.ValueResolvers;
#endif

namespace PhantomBrigade.Data
{
    [Serializable]
    public class DataBlockStepLink
    {
        [HideInInspector]
        public string eventKey;
        [HideInInspector]
        public string stepKey;

        [Header("@" + nameof(eventKey))]
        public string stepText;

        public DataBlockOverworldEventStep step;
    }
}
