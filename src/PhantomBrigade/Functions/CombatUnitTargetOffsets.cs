/*
 * Serializable data describing targets: local from and to offsets, and targets taken from a source
 * with optional modifiers, with one variant adding interpolation settings. IsTargetUsed is the
 * only logic, and it sorts source types into None, Self and SelfRelative versus all others.
 */
using PhantomBrigade.Combat;
using PhantomBrigade.Data;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PhantomBrigade.Functions
{
    [Serializable]
    public class TargetUnitLocalOffsets
    {
        public bool eased;
        public Vector3 from;
        public Vector3 to;
        public bool linear = true;
    }
    
    [Serializable]
    public class TargetFromSourceInterpolated : TargetFromSource
    {
        public bool eased;
        public TargetedPointInterpolationMode mode;
        public Vector3 midpointOffsetLocal;
    }

    [Serializable]
    public class TargetFromSource
    {
        public CombatTargetSource type;
        public string name;
        /// <summary>
        /// center defaults to true, while the other flags default to false and modifiers to null.
        /// </summary>
        public bool center = true;
        public bool modifiersDirectional;
        public List<ITargetModifierFunction> modifiers;

        /// <summary>
        /// Self and SelfRelative report false like None. Every other source type reports true,
        /// including any added later.
        /// </summary>
        public bool IsTargetUsed
        {
            get
            {
                return !(type == CombatTargetSource.None || type == CombatTargetSource.Self || type == CombatTargetSource.SelfRelative);
            }
        }
    }
}
