/*
 * Helpers that create AI-driven overworld squads, either from a blueprint key or by tag-based
 * selection, and give each one fresh blackboards. They also check tag requirements and queue
 * deferred spawn requests on the overworld context.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Entitas;
using PhantomBrigade.Overworld.Components;
using PhantomBrigade.Data;

namespace PhantomBrigade.Overworld
{
    public static class OverworldSpawningUtility
    {
        /// <summary>
        /// Replacing both blackboards with new empty dictionaries discards any data the entity held
        /// before.
        /// </summary>
        private static void BindAIToUnit(OverworldEntity entity)
        {
            entity.ReplaceAgentDataBlackboard(new Dictionary<string, float>(), new Dictionary<string, Vector3>());
            entity.ReplaceAgentEntityBlackboard(new Dictionary<string, int>());
        }

        public static bool VerifyTags(List<DataBlockOverworldSpawningSubcheckTag> checkTags, HashSet<string> targetTags)
        {
            if (checkTags != null)
            {
                foreach (var check in checkTags)
                {
                    // A check passes when tag presence differs from its not flag: not false
                    // requires the tag and not true forbids it. A null check list passes.
                    if (targetTags.Contains(check.tag) == check.not)
                        return false;
                }
            }

            return true;
        }

        public static OverworldEntity CreateOverworldSquad(string blueprintKey, Vector3 requestedPosition)
        {
            OverworldEntity entity = OverworldUtility.InstantiateFromBlueprint(blueprintKey, requestedPosition, new Quaternion(), -1);

            PersistentEntity persistentEntity = IDUtility.GetLinkedPersistentEntity(entity);
            // A squad without a linked persistent entity is returned as null, so callers get
            // either a linked entity with blackboards or nothing.
            if (entity == null || persistentEntity == null)
                return null;

            BindAIToUnit(entity);
            return entity;
        }

        /// <summary>
        /// A non-empty blueprintKeyNew skips tag-based selection entirely.
        /// </summary>
        public static OverworldEntity CreateOverworldSquad(Dictionary<string, bool> tags, Vector3 requestedPosition, string blueprintKeyLast = null, string nameInternal = null, string blueprintKeyNew = null)
        {
            if (!string.IsNullOrEmpty(blueprintKeyNew))
                return CreateOverworldSquad(blueprintKeyNew, requestedPosition);

            OverworldEntity entity = OverworldUtility.InstantiateFromTags(tags, requestedPosition, new Quaternion(), null, "creating AI squad", blueprintKeyLast, nameInternal);
            PersistentEntity persistentEntity = IDUtility.GetLinkedPersistentEntity(entity);
            if (entity == null || persistentEntity == null)
                return null;

            BindAIToUnit(entity);
            return entity;
        }

        public static void QueueSpawnRequest(EntitySpawningManager.SpawnRequest request)
        {
            OverworldContext overworldContext = Contexts.sharedInstance.overworld;
            if (!overworldContext.hasEntitySpawningManager)
            {
                // On first use, the manager is created with an empty queue.
                overworldContext.ReplaceEntitySpawningManager(new Queue<EntitySpawningManager.SpawnRequest>());
            }
            overworldContext.entitySpawningManager.requestQueue.Enqueue(request);
        }
    }
}
