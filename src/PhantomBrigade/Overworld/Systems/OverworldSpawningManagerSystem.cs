/*
 * Handles one queued spawn request per simulation-time tick, taken from the EntitySpawningManager
 * component on the overworld context. The request is dequeued, checked by VerifyRequest against
 * optional province conditions and its endpoint entities, and then turned into a convoy or patrol
 * squad. Each squad gets a blueprint key, a blackboard setup, a state machine and its province
 * ownership. The key of each created squad is remembered per category and passed back into the
 * next creation of that category.
 */
using UnityEngine;
using PhantomBrigade.Overworld.Components;
using Entitas;
using PhantomBrigade.AI;
using PhantomBrigade.AIOverworld;
using PhantomBrigade.Data;
using UnityEngine.AI;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Pool;

namespace PhantomBrigade.Overworld.Systems
{
    /// <summary>
    /// System which takes in requests to spawn an entity
    /// Follows a queue system for requests and stores the last spawned in certain categories, so things like patrols, convoys don't spawn at the same place if there's multiple requests back to back
    /// </summary>
    public class OverworldSpawningManagerSystem : ReactiveSystem<OverworldEntity>
    {
        OverworldContext overworld;
        /// <summary>
        /// Both keys start null, so the first squad of each category is created with no previous
        /// key.
        /// </summary>
        string blueprintKeyLastConvoy;
        string blueprintKeyLastPatrol;

        public OverworldSpawningManagerSystem(Contexts contexts) : base(contexts.overworld)
        {
            overworld = contexts.overworld;
        }

        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            return context.CreateCollector(OverworldMatcher.SimulationTime);
        }

        protected override bool Filter(OverworldEntity entity)
        {
            return entity.hasSimulationTime && entity.isEnabled;
        }

        protected override void Execute(List<OverworldEntity> entities)
        {
            if (!overworld.hasEntitySpawningManager)
                return;

            var spawningManager = overworld.entitySpawningManager;

            // Only one request is handled per tick; the rest stay queued for later ticks.
            if (spawningManager.requestQueue.Count <= 0)
                return;

            // The request is removed before it is verified, so a request that fails verification
            // is dropped, not retried.
            var spawnRequest = spawningManager.requestQueue.Dequeue();
            bool verified = VerifyRequest(spawnRequest);
            if (!verified)
                return;

            // Types other than Convoy and Patrol pass verification unchecked but spawn nothing
            // here.
            switch (spawnRequest.entType)
            {
                case EntitySpawningManager.SpawnType.Convoy:
                    SpawnConvoySquad(spawnRequest);
                    break;
                case EntitySpawningManager.SpawnType.Patrol:
                    SpawnPatrolSquad(spawnRequest);
                    break;
            }
        }

        bool VerifyRequest(EntitySpawningManager.SpawnRequest spawnRequest)
        {
            // The province is looked up only when a province condition was requested.
            if (spawnRequest.checkProvinceSimAwake || !string.IsNullOrEmpty(spawnRequest.checkProvinceFaction))
            {
                var provinceEntities = Contexts.sharedInstance.overworld.GetEntitiesWithDataKeyOverworldProvince(spawnRequest.provinceKey);
                // Exactly one province entity must carry the key; zero matches or duplicates
                // reject the request.
                if (provinceEntities.Count != 1)
                    return false;
                OverworldEntity provinceEnt = provinceEntities.First();
                PersistentEntity provincePstEnt = provinceEnt.GetLinkedPersistentEntity();
                if (provincePstEnt == null)
                    return false;

                // verify province is controlled by the right faction
                if (!string.IsNullOrEmpty(spawnRequest.checkProvinceFaction))
                {
                    if (!provincePstEnt.hasFaction || !string.Equals(provincePstEnt.faction.s, spawnRequest.checkProvinceFaction))
                        return false;
                }

                if (spawnRequest.checkProvinceSimAwake)
                {
                    if (!provinceEnt.isProvinceSimulationAwake)
                        return false;
                }
            }

            // check which entities need checks based on spawnType
            bool checkFrom = false;
            bool checkTo = false;
            // A convoy needs valid origin and destination entities, and a patrol only an origin.
            switch (spawnRequest.entType)
            {
                case EntitySpawningManager.SpawnType.Convoy:
                    checkFrom = true;
                    checkTo = true;
                    break;
                case EntitySpawningManager.SpawnType.Patrol:
                    checkFrom = true;
                    break;
            }

            if (checkFrom)
            {
                OverworldEntity fromEntity = spawnRequest.fromEntId.GetOverworldEntity();
                if (fromEntity == null)
                    return false;

                // An empty faction requirement skips the test, while a required faction fails on
                // an origin without one.
                if (!string.IsNullOrEmpty(spawnRequest.checkFromEntFaction))
                {
                    PersistentEntity fromPersistent = fromEntity.GetLinkedPersistentEntity();
                    if (!fromPersistent.hasFaction || fromPersistent.faction.s != spawnRequest.checkFromEntFaction)
                        return false;
                }
            }

            if (checkTo)
            {
                OverworldEntity toEntity = spawnRequest.toEntId.GetOverworldEntity();
                if (toEntity == null)
                    return false;

                if (!string.IsNullOrEmpty(spawnRequest.checkToEntFaction))
                {
                    PersistentEntity toPersistent = toEntity.GetLinkedPersistentEntity();
                    if (!toPersistent.hasFaction || toPersistent.faction.s != spawnRequest.checkToEntFaction)
                        return false;
                }
            }

            return true;
        }

        void SpawnConvoySquad(EntitySpawningManager.SpawnRequest spawnRequest)
        {
            // The previous convoy key and the request's blueprint key both go to the squad
            // factory, which may return null, ending the spawn.
            OverworldEntity overworldEntity = OverworldSpawningUtility.CreateOverworldSquad(spawnRequest.tags, spawnRequest.fromPos,
                blueprintKeyLastConvoy, blueprintKeyNew: spawnRequest.blueprintKey);
            if (overworldEntity == null)
                return;

            // The key actually used by the created squad is stored, not the requested one.
            blueprintKeyLastConvoy = overworldEntity.dataKeyOverworldEntityBlueprint.s;
            overworldEntity.isConvoySquad = true;

            // Dictionary.Add throws if the key already exists, so these writes expect a fresh
            // blackboard; the patrol path uses the indexer, which overwrites.
            overworldEntity.agentEntityBlackboard.entityData.Add("target_entity", spawnRequest.toEntId);
            overworldEntity.agentDataBlackboard.vectorData.Add("movement_destination", spawnRequest.toPos);

            // The FSM starts from FastFSM.InvalidID with 0 as the last argument.
            overworldEntity.ReplaceAgentStateMachine(DataHelperOverworldFSM.GetFSM("convoy"), FastFSM.InvalidID, 0);

            overworldEntity.ReplaceProvinceSpawnOwner(spawnRequest.provinceKey);

            // set province of origin at the very end when we're sure spawn was successful (FactionCommander checks against having this)
            PersistentEntity pstEntity = overworldEntity.GetLinkedPersistentEntity();
            // An existing province of origin is kept, and it is only written after every earlier
            // step has succeeded.
            if (pstEntity != null && !pstEntity.hasProvinceOfOrigin)
            {
                pstEntity.ReplaceProvinceOfOrigin(spawnRequest.provinceKey);
            }
        }

        void SpawnPatrolSquad(EntitySpawningManager.SpawnRequest spawnRequest)
        {
            OverworldEntity overworldEntity = OverworldSpawningUtility.CreateOverworldSquad(spawnRequest.tags, spawnRequest.fromPos,
                 blueprintKeyLastPatrol, blueprintKeyNew: spawnRequest.blueprintKey);
            if (overworldEntity == null)
                return;

            blueprintKeyLastPatrol = overworldEntity.dataKeyOverworldEntityBlueprint.s;
            overworldEntity.isPatrolSquad = true;
            // The patrol is parented to the request's origin entity.
            overworldEntity.ReplaceParent(spawnRequest.fromEntId);
            overworldEntity.ReplaceAgentStateMachine(DataHelperOverworldFSM.GetFSM("patrol"), FastFSM.InvalidID, 0);

            // spawn_origin holds the request's toPos, not fromPos.
            overworldEntity.agentDataBlackboard.vectorData["spawn_origin"] = spawnRequest.toPos;

            overworldEntity.ReplaceProvinceSpawnOwner(spawnRequest.provinceKey);

            // set province of origin at the very end when we're sure spawn was successful (FactionCommander checks against having this)
            PersistentEntity pstEntity = overworldEntity.GetLinkedPersistentEntity();
            if (pstEntity != null && !pstEntity.hasProvinceOfOrigin)
            {
                // Unlike a convoy, a patrol's province of origin comes from the province found at
                // fromPos, not from the request's provinceKey.
                string provinceKey = DataHelperProvince.GetProvinceKeyAtPositionExpensive(spawnRequest.fromPos);
                pstEntity.ReplaceProvinceOfOrigin(provinceKey);
            }
        }
    }
}
