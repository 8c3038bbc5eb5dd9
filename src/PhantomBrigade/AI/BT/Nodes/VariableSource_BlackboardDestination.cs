/*
 * Supplies tree nodes with a position read from an AI entity's destination component, falling back
 * to a fixed shared vector when that position is unavailable.
 */
using System;
using PhantomBrigade.Data;
using Unity.Mathematics;
using UnityEngine;
using YamlDotNet.Serialization;

namespace PhantomBrigade.AI.BT.Nodes
{
    // Gets a location from the entity's blackboard
    [Serializable]
    public class VariableSource_BlackboardDestination : IVariableSource<Vector3>
    {
        // default for when there is no data
        static Vector3 fallback = new Vector3(150, 0, 150);
        public Vector3 GetValue(AIEntity p_entity)
        {
            // Testing null first keeps the component check from touching a missing entity.
            if (p_entity == null || !p_entity.hasAgentBehaviorDestination)
                return fallback;

            return p_entity.agentBehaviorDestination.v;
        }
		public override string ToString() {
			return VariableSourceUtility.GetVariableDebugString("BlackboardDestination");
		}
	}
}
