/*
 * Entitas components for AI-context entities that hold per-agent behaviour state: the loaded
 * BehaviorTree in t, a target id, a destination v, a pair of movement range values, a utility
 * counter and a float time offset.
 */
using PhantomBrigade.AI.BT;
using Entitas;
using UnityEngine;

namespace PhantomBrigade.AI.Components
{
    [AI]
    public sealed class AgentBehaviorTree : IComponent
    {
        public BehaviorTree t;
    }

    [AI]
    public sealed class AgentBehaviorBlackboard : IComponent
    {
        public int targetId;
    }

    [AI]
    public sealed class AgentBehaviorDestination : IComponent
    {
        public Vector3 v;
    }

    [AI]
    public sealed class BehaviorTempData : IComponent
    {
        public float minMovementRange;
        public float maxMovementRange;
    }


    [AI]
    public sealed class AgentBlackboardUtilityCounter : IComponent
    {
        public int value;
    }

    [AI]
    public sealed class AgentBlackboardIndividualTimeOffset : IComponent
    {
        public float value;
    }
}
