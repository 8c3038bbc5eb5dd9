/*
 * Extends IVariableSource with a typed getter that returns T, optionally evaluated for a given
 * AIEntity.
 */
using Unity.Entities;
using UnityEngine;
using PhantomBrigade.Combat;
using Unity.Burst;

namespace PhantomBrigade.AI.BT.Nodes
{
    public interface IVariableSource<T> : IVariableSource
    {
        T GetValue(AIEntity p_entity = null);
    }
}
