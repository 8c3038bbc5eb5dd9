/*
 * Defines the overworld behavior tree's node statuses, which lack the combat tree's Blocked value,
 * and a parent interface that can also clear its children.
 */
using Unity.Entities;

namespace PhantomBrigade.AIOverworld.BT
{
    #region Interfaces

    public enum BTStatus
    {
        Ready,
        Running,
        Success,
        Failed,
        Error,
    }
    
    public interface IBTNodeParent
    {
        void AddNode(BTNode p_node);
        bool AreNodesPopulated { get; }
        int NumChildren { get; }
        BTNode GetChild(int p_index);
        void ClearChildren();
    }

    #endregion
}
