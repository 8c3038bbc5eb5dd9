using System;
using UnityEngine;

namespace PhantomBrigade.Functions
{
    /// <summary>
    /// Moves the target point by an offset in world space, whatever the source's facing.
    /// </summary>
    [Serializable]
    public class TargetModifierOffsetGlobal : ITargetModifierFunction
    {
        public Vector3 offset;
    }
}
