/*
 * Swaps the behavior tree on the AI agent linked to a unit's combat entity, loading the tree by
 * name through BTDataUtility. Without an agent it logs a warning, while a tree that fails to load
 * leaves the current one in place with no warning.
 */
using PhantomBrigade.AI.BT;
using PhantomBrigade.Data;
using System;
using UnityEngine;

namespace PhantomBrigade.Functions
{
    [Serializable]
    public class CombatUnitBehaviorChange : ICombatFunctionTargeted
    {
        public string behaviourName;

        public void Run(PersistentEntity unitPersistent)
        {
            AIEntity agent = unitPersistent.GetLinkedCombatEntity().GetLinkedAIAgent();
            if (agent == null)
            {
                Debug.LogWarning($"Failed to set AI behavior on unit {unitPersistent.ToLog()}: no combat unit or AI entity");
                return;
            }
            
            BehaviorTree tree = BTDataUtility.LoadBehavior(behaviourName);
            if (tree != null)
            {
                agent.ReplaceAgentBehaviorTree(tree);
            }
        }
    }
}
