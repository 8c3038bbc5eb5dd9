/*
 * Describes a named sample behavior that can build its own BehaviorTree.
 */
using Unity.Entities;
using UnityEngine;

namespace PhantomBrigade.AI.BT.Samples
{
    public interface ISampleBehavior
    {
        string Name { get; }
        BehaviorTree MakeTree();
    }
}
