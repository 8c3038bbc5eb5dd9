/*
 * Counts down the overworld simulation lock and ends it. Whenever the simulation time component is
 * added or replaced, and a lock countdown exists, the simulation delta time is subtracted from the
 * countdown. A positive remainder is stored and shown in the restart view. At zero or below, the
 * countdown is removed, which sets off the unlock path of the lock activation system, and the
 * retreat-end game event is raised.
 */
using System.Collections.Generic;
using Entitas;
using PhantomBrigade;
using PhantomBrigade.Data;
using UnityEngine;

namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldActionTerminationSystem : ReactiveSystem<OverworldActionEntity>
    {
        public OverworldActionTerminationSystem(Contexts contexts) : base(contexts.overworldAction)
        {
        }

        protected override ICollector<OverworldActionEntity> GetTrigger(IContext<OverworldActionEntity> context)
        {
            // The collector records only the moment Destroyed is added, so an action goes through
            // termination once per destruction.
            return context.CreateCollector(OverworldActionMatcher.Destroyed.Added());
        }

        protected override bool Filter(OverworldActionEntity entity)
        {
            // Entities without the data key are skipped entirely, including the final
            // OnActionEnded call.
            return entity.hasDataKeyOverworldAction && entity.isDestroyed;
        }

        protected override void Execute(List<OverworldActionEntity> entities)
        {
            var gameContext = Contexts.sharedInstance.game;
            var persistentContext = Contexts.sharedInstance.persistent;
            // Entitas clears the collector after Execute, so a batch dropped here during loading,
            // or while no save key exists, never gets termination handling later.
            if (gameContext.isLoadingInProgress || !persistentContext.hasDataKeySave)
                return;
            
            foreach (var actionEntity in entities)
            {
                // The owner resolves to null when the action has no owner component.
                var owner = actionEntity.hasOverworldOwner ? IDUtility.GetOverworldEntity(actionEntity.overworldOwner.overworldID) : null;
                var actionData = actionEntity.dataLinkOverworldAction.data;

                // An action that is neither completed nor cancelled was destroyed outside its
                // normal flow, and only that case applies changesOnTermination.
                if (!actionEntity.isCompleted && !actionEntity.isCancelled)
                {
                    Debug.Log($"Action {actionEntity.ToLog()} is destroyed directly");
                    if (actionData != null)
                        OverworldUtility.ApplyChangesForAction(
                            actionEntity, actionData.changesOnTermination, "Termination");
                }

                // Example: a cancelled action with refundOnCancellation set refunds. An
                // uncancelled, uncompleted action refunds only with refundOnTermination. A
                // completed action never refunds.
                if (!actionEntity.isCompleted)
                {
                    // Return resources invested in the action
                    var returnResources =
                        (actionEntity.isCancelled && actionData != null && actionData.refundOnCancellation) ||
                        (!actionEntity.isCancelled && actionData != null && actionData.refundOnTermination);
                    if (returnResources)
                    {
                        // Resources and charges both go back to the owner's linked persistent
                        // entity. Without one, each kind is logged as a warning and not returned.
                        var persistentOwner = owner.GetLinkedPersistentEntity();
                        if (actionEntity.hasInvestedResources)
                        {
                            if (persistentOwner != null)
                            {
                                Debug.Log($"Returning resources to owner of terminated action {actionEntity.ToLog()} | {actionEntity.investedResources.s.ToStringFormattedKeyValuePairs()}");
                                EquipmentUtility.ApplyResourceDictionaryToInventory(actionEntity.investedResources.s, persistentOwner);
                            }
                            else
                                Debug.LogWarning($"Failed to return resources for action {actionEntity.ToLog()} - no persistent owner found");
                        }
                        
                        if (actionEntity.hasInvestedCharges)
                        {
                            if (persistentOwner != null)
                            {
                                Debug.Log($"Returning charges to owner of terminated action {actionEntity.ToLog()} | {actionEntity.investedCharges.s.ToStringFormattedKeyValuePairs()}");
                                // Each charge key has its invested amount added back as a separate
                                // inventory change.
                                foreach (var kvp in actionEntity.investedCharges.s)
                                {
                                    EquipmentUtility.ModifyChargesInInventory(persistentOwner, kvp.Key, kvp.Value, true);
                                }
                            }
                            else
                                Debug.LogWarning($"Failed to return charges for action {actionEntity.ToLog()} - no persistent owner found");
                        }
                    }
                }
                
                // This runs for every filtered entity, whether it completed, was cancelled or was
                // destroyed directly.
                OverworldActionUtility.OnActionEnded(actionEntity);
            }
        }
    }
}
