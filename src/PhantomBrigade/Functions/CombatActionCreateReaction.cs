using System;
using UnityEngine;
using PhantomBrigade.Data;

namespace PhantomBrigade.Functions
{
    /// <summary>
    /// Turns the created action into a reaction: over its span it waits for a unit inside the
    /// range, then the reaction system creates the dependency action. The range comes from this
    /// block when set, else from the action and the dependency action's equipment.
    /// </summary>
    [Serializable]
    public class CombatActionCreateReaction : ICombatActionExecutionFunction
    {
        public string dependencyActionKey;
        public DataBlockVector2 range;

        /// <summary>
        /// Time between the trigger and the start of the dependency action.
        /// </summary>
        public float delay;

        public void Run(CombatEntity unitCombat, ActionEntity action)
        {
            if (unitCombat == null || action == null || !action.hasDataLinkAction)
                return;

            var dependencyData = DataMultiLinker<DataContainerAction>.GetEntry(dependencyActionKey, false);
            if (dependencyData == null)
                return;

            var unitPersistent = unitCombat.GetLinkedPersistentEntity();
            Vector2 reactionRange = range != null ?
                range.v :
                DataHelperAction.GetReactionRange(action.dataLinkAction.data, dependencyData, unitPersistent);
            float duration = DataHelperAction.GetPaintedActionDuration(dependencyData, unitPersistent);

            action.isReaction = true;
            action.ReplaceReactionDependencyKey(dependencyActionKey);
            action.ReplaceReactionDependencyData(dependencyData);
            action.ReplaceReactionDependencyTiming(delay, duration);
            action.ReplaceReactionDependencyRange(reactionRange);
        }
    }
}
