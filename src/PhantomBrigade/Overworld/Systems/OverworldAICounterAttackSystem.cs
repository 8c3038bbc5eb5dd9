/*
 * Periodically spawns assault squads that go from sites in Invaders-held provinces to attack sites
 * in neighbouring Phantoms-held provinces. Whenever simulation time is set on an enabled entity,
 * Execute adds the delta to a timer. Once the timer passes the configured interval, it walks every
 * province and each of its neighbours through faction checks and a random chance roll, counting
 * squads against a quota as it goes. RequestAttackSquad fills the shared validAttackRequests list
 * with every valid pairing of source site, squad data block and target site, then picks one at
 * random. SpawnAttackSquad creates the squad at the source and points its AI at the target.
 */
using System;
using System.Collections.Generic;
using Entitas;
using PhantomBrigade.Data;
using PhantomBrigade.Data.UI;
using UnityEngine;
using Random = UnityEngine.Random;

namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldAICounterAttackSystem : ReactiveSystem<OverworldEntity>
    {
        /// <summary>
        /// One candidate attack: the site the squad spawns at, the site it will assault, and the
        /// tags from the chosen DataBlockAttackSquad that are passed on to CreateOverworldSquad.
        /// </summary>
        private class AttackRequest
        {
            public OverworldEntity sourceSite;
            public OverworldEntity targetSite;

            public Dictionary<string, bool> squadTags;
        }
        
        private OverworldContext overworld;
        private IGroup<OverworldEntity> provinces;
        private IGroup<OverworldEntity> attackSquads;
        /// <summary>
        /// Simulation time accumulated since the last full update; it is reset to zero each time
        /// the interval is exceeded.
        /// </summary>
        private float updateIntervalTimer;
        private bool debug;
        /// <summary>
        /// Reused across calls; RequestAttackSquad clears it first, so it only holds candidates for
        /// the current origin and target province pair.
        /// </summary>
        private List<AttackRequest> validAttackRequests;

        public OverworldAICounterAttackSystem(Contexts contexts) : base(contexts.overworld)
        {
            overworld = contexts.overworld;
            validAttackRequests = new List<AttackRequest>();
            provinces = overworld.GetGroup(OverworldMatcher.AllOf(OverworldMatcher.DataKeyOverworldProvince, OverworldMatcher.DataLinkOverworldProvince).NoneOf(OverworldMatcher.Destroyed));
            // Live assault squads; its count is the starting population measured against the
            // quota.
            attackSquads = overworld.GetGroup(OverworldMatcher.AllOf(OverworldMatcher.AssaultSquad, OverworldMatcher.Position, OverworldMatcher.DataLinkOverworldEntityBlueprint).NoneOf(OverworldMatcher.Destroyed));
        }

        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            return context.CreateCollector(
                OverworldMatcher.SimulationTime
            );
        }

        protected override bool Filter(OverworldEntity entity)
        {
            return entity.hasSimulationTime && entity.isEnabled;
        }

        protected override void Execute(List<OverworldEntity> entities)
        {
            float deltaTime = overworld.simulationDeltaTime.f;
            updateIntervalTimer += deltaTime;
            // Strictly greater: with an interval of 5 and steps of 1, the timer reads 5 after the
            // fifth step and still returns, so the update runs on the sixth step at 6.
            if (updateIntervalTimer <= DataShortcuts.overworld.aiCounterAttackUpdateInterval)
                return;

            // Reset to zero rather than reduced by the interval, so any time beyond the interval
            // is dropped.
            updateIntervalTimer = 0.0f;

            if (debug)
                Debug.Log("Beginning update of Counter Attack System");
            
            // Counted locally and incremented after each successful request, so spawns made
            // earlier in this pass count toward the quota.
            int squads = attackSquads.count;
            int squadQuota = DataShortcuts.overworld.aiCounterAttackQuota;

            if (squads >= squadQuota)
            {
                Debug.Log($"Attack Squad current population {squads} limit of {squadQuota} reached, aborting");
                return;
            }

            foreach (OverworldEntity currentProvinceEntity in provinces)
            {
                // Checked per province; the inner neighbour loop has no check of its own, so one
                // province with several eligible neighbours can add more than one squad before
                // this runs again.
                if (squads >= squadQuota)
                    return;

                PersistentEntity currentProvince = IDUtility.GetLinkedPersistentEntity(currentProvinceEntity);
                // Only provinces whose linked persistent entity has the Invaders faction can
                // launch counter attacks.
                if (currentProvince == null || !currentProvince.hasFaction || !string.Equals(currentProvince.faction.s, "Invaders"))
                    continue;
                
                foreach (var neighbourEntry in currentProvinceEntity.dataLinkOverworldProvince.data.neighbourData)
                {
                    string neighbourName = neighbourEntry.Key;
                    DataBlockOverworldProvinceNeighbor neighbourData = neighbourEntry.Value;

                    // The starting province is never chosen as a target, whatever its faction.
                    if (neighbourName.Equals(DataShortcuts.overworld.startingProvinceName))
                        continue;
                    
                    if(!neighbourData.allowCounterAttacks)
                        continue;
                    
                    OverworldEntity neighbour = IDUtility.GetOverworldEntity(neighbourName);
                    PersistentEntity neighbourFaction = IDUtility.GetLinkedPersistentEntity(neighbour);
                    // The neighbour must be held by the Phantoms to be attacked.
                    if(neighbourFaction == null || !neighbourFaction.hasFaction || !string.Equals(neighbourFaction.faction.s, "Phantoms"))
                        continue;
                    
                    // The float overload of Random.Range includes both ends, so the chance reads
                    // as a percentage: with a chance of 30, a roll of 30.0 passes and 30.1 skips.
                    float randomFactor = Random.Range(0.0f, 100.0f);
                    if (randomFactor > DataShortcuts.overworld.provinceCounterAttackChance)
                        continue;
                    
                    Debug.Log($"Province {currentProvinceEntity.nameInternal.s} is exposed to counter attack from {neighbourName}");

                    if (RequestAttackSquad(currentProvinceEntity, neighbour))
                    {
                        squads++;
                    }
                }
            }
        }


        /// <summary>
        /// Returns true once a candidate is picked, whether or not SpawnAttackSquad manages to
        /// create the squad.
        /// </summary>
        private bool RequestAttackSquad(OverworldEntity originProvince, OverworldEntity targetProvince)
        {
            validAttackRequests.Clear();
            // Sites are found through the ProvinceResidentStatic index, keyed by each province's
            // internal name.
            HashSet<OverworldEntity> sourceSites = overworld.GetEntitiesWithProvinceResidentStatic(originProvince.nameInternal.s);
            HashSet<OverworldEntity> targetSites = overworld.GetEntitiesWithProvinceResidentStatic(targetProvince.nameInternal.s);
            SortedDictionary<string, DataBlockAttackSquad>.ValueCollection dataKeys = DataMultiLinker<DataBlockAttackSquad>.data.Values;
            
            // Candidates are a cross product filtered by tags. For example, 2 Invaders sites, 3
            // squad blocks and 2 Phantoms sites give up to 12 requests, each kept only if the
            // origin tags match the source blueprint and the destination tags match the target
            // blueprint.
            foreach (OverworldEntity sourceSiteCurrent in sourceSites)
            {
                PersistentEntity sourceFaction = IDUtility.GetLinkedPersistentEntity(sourceSiteCurrent);
                if(!sourceFaction.hasFaction || !string.Equals(sourceFaction.faction.s, "Invaders"))
                    continue;

                foreach (DataBlockAttackSquad dataKey in dataKeys)
                {
                    bool canBeUsedFromSite = OverworldSpawningUtility.VerifyTags(dataKey.originLocationTags, sourceSiteCurrent.dataLinkOverworldEntityBlueprint.data.tagsProcessed);
                    if (!canBeUsedFromSite)
                        continue;

                    foreach (OverworldEntity targetSiteCurrent in targetSites)
                    {
                        PersistentEntity targetFaction = IDUtility.GetLinkedPersistentEntity(targetSiteCurrent);
                        if(!targetFaction.hasFaction || !string.Equals(targetFaction.faction.s, "Phantoms"))
                            continue;

                        bool canBeUsedOnTarget = OverworldSpawningUtility.VerifyTags(dataKey.destinationLocationTags, targetSiteCurrent.dataLinkOverworldEntityBlueprint.data.tagsProcessed);
                        if (!canBeUsedOnTarget)
                            continue;

                        validAttackRequests.Add(new AttackRequest()
                        {
                            sourceSite = sourceSiteCurrent,
                            squadTags = dataKey.attackSquadTags,
                            targetSite = targetSiteCurrent
                        });
                    }
                }
            }

            if (validAttackRequests.Count > 0)
            {
                // The integer overload excludes the upper bound, so the index stays inside the
                // list; each pairing is equally likely, so sites that match more squad blocks are
                // picked more often.
                int randomIndex = UnityEngine.Random.Range(0, validAttackRequests.Count);
                AttackRequest attackRequest = validAttackRequests[randomIndex];
                SpawnAttackSquad(attackRequest);

                return true;
            }

            return false;
        }

        private void SpawnAttackSquad(AttackRequest attackRequest)
        {
            // The squad spawns at the source site's position.
            OverworldEntity squad = OverworldSpawningUtility.CreateOverworldSquad(attackRequest.squadTags, attackRequest.sourceSite.position.v, null, null, null);
            if (squad == null)
            {
                Debug.Log("Failed to spawn attack squad");
                return;
            }
            
            // The target's id and position are written to the squad's blackboards, and both the
            // current and previous AI orders are set to assault_site.
            squad.agentEntityBlackboard.entityData.Add("target_entity", attackRequest.targetSite.id.id);
            squad.agentDataBlackboard.vectorData.Add("movement_destination", attackRequest.targetSite.position.v);
            squad.ReplaceCurrentAIOrder("assault_site");
            squad.ReplacePreviousAIOrder("assault_site");

            Color factionColor = DataHelperUI.GetFactionColor("ProvinceBorder", "Invaders", true);
            string messagePreFormat = Txt.Get("ui_overworld", "log_ai_command_prefix", false);
            // AssaultSquad is one of the components the attackSquads group matches, which is what
            // makes this squad count toward the quota on later updates.
            squad.isIntelLocked = true;
            squad.isAssaultSquad = true;
        }
    }
}
