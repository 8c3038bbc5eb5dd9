using PhantomBrigade.Functions;
using Sirenix.OdinInspector;
using System.Collections.Generic;
using UnityEngine;
using YamlDotNet.Serialization;

namespace PhantomBrigade.Data
{
    // Spatial event that gets added to unit's data at startup and listens for target's proximity to the associated hitboxes
    public class DataBlockUnitCompositeSpatialEffect : DataBlockUnitDirectorChecked
    {
        /// <summary>
        /// Both lists default to null, unlike most lists here, so a loaded effect may lack either
        /// one.
        /// </summary>
        public List<ICombatFunctionSpatial> functionsSpatial;
        public List<ICombatFunctionTargeted> functionsTargetedSelf;
    }
}
