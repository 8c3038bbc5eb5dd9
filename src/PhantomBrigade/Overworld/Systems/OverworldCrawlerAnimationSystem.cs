/*
 * Drives the player base crawler's audio from overworld state each time simulation time is set on
 * the context. Execute looks up the player base overworld entity and stops when it or its view is
 * missing. Otherwise it hands the crawler to CrawlerMovementAndDeployment, which fires start and
 * stop events on deployment and movement transitions and streams a speed-ratio parameter.
 * CrawlerDanger scores nearby hostile entities into a music tension value. The last seen moving
 * and deployed states live on the system instance, so transitions are detected across calls rather
 * than per entity.
 */
using System.Collections.Generic;
using Entitas;
using PhantomBrigade.Combat;
using PhantomBrigade.Data;
using PhantomBrigade.Functions;
using PhantomBrigade.Overworld.Components;
using UnityEngine;

namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldCrawlerAnimationSystem : ReactiveSystem<OverworldEntity>
    {
        /// <summary>
        /// Both start false, so a crawler that is already moving or deployed on the first run fires
        /// the matching start event once at that point.
        /// </summary>
        private bool lastMovingState = false;
        private bool lastDeploymentState = false;
        private bool debug = false;
        
        private readonly IGroup<OverworldEntity> entitiesGroup;

        public OverworldCrawlerAnimationSystem(Contexts contexts) : base(contexts.overworld)
        {
             // Candidates for CrawlerDanger: positioned entities with a blueprint link that are
             // either observable or detectable.
             entitiesGroup = contexts.overworld.GetGroup(OverworldMatcher.AllOf(
                OverworldMatcher.Position,
                OverworldMatcher.DataLinkOverworldEntityBlueprint)
                .AnyOf(
                OverworldMatcher.Observable,
                OverworldMatcher.Detectable));
        }

        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            return context.CreateCollector(
                OverworldMatcher.SimulationTime);
        }

        protected override bool Filter(OverworldEntity entity)
        {
            return entity.hasSimulationTime;
        }

        private void CrawlerMovementAndDeployment(OverworldEntity baseCrawler)
        {
            var crawlerTransform = baseCrawler.overworldView.view.transform;
            // Any destination component counts as moving, but deployment overrides it, so a
            // deployed crawler reports stopped even while it still holds a destination.
            bool isMoving = baseCrawler.hasDestinationPosition || baseCrawler.hasDestinationEntity || baseCrawler.hasDestinationNodeId;
            bool isDeployed = baseCrawler.isDeployed;
            if (isDeployed) isMoving = false;
            
            //Update Overworld Crawler Deployment State
            if (isDeployed != lastDeploymentState)
            {
                AudioUtility.CreateLinkedAudioEvent(isDeployed ? "worldmap_crawler_deploy_start" : "worldmap_crawler_deploy_stop", crawlerTransform);
                lastDeploymentState = isDeployed;
            }
        
        
            //Update Overworld Crawler Speed Parameter
            if (baseCrawler.hasMovementSpeedCurrent && baseCrawler.hasMovementSpeedLimit)
            {
                // Normalised speed fed to the audio parameter; for example, a current speed of 3
                // with a limit of 6 sends 0.5.
                float parameterValue = baseCrawler.movementSpeedCurrent.f / baseCrawler.movementSpeedLimit.f;
        
                AudioUtility.CreateLinkedAudioSyncUpdate("worldmap_crawler_speed", parameterValue, baseCrawler.overworldView.view.transform);
            }

            //Update Overworld Crawler Movement State
            if (isMoving != lastMovingState)
            {
                AudioUtility.CreateLinkedAudioEvent(isMoving ? "worldmap_crawler_start" : "worldmap_crawler_stop", baseCrawler.overworldView.view.transform);
                lastMovingState = isMoving;
            }
        }

        private void CrawlerDanger(OverworldEntity baseCrawler)
        {
            var friendlyPersistent = IDUtility.playerBasePersistent;
            var dataBlueprint = baseCrawler.dataLinkOverworldEntityBlueprint.data;

            if (dataBlueprint?.rangesProcessed == null)
                return;
            
            // Squared vision range, compared against squared distances below so no square roots
            // are needed; a vision of 10 gives 100.
            var visionRange = Mathf.Pow(dataBlueprint.rangesProcessed.vision, 2);
            var crawlerPosition = baseCrawler.position.v;
            
            //Update Crawler Music Tension
            var overworldEntities = entitiesGroup.GetEntities();

            if (overworldEntities == null || overworldEntities.Length == 0)
            {
                AudioUtility.CreateAudioSyncUpdate("music_worldmap_danger", 0);
            }
            
            float closestEnemyOverallDistance = float.MaxValue;
            float closestEnemyAggressiveDistance = float.MaxValue;
            bool closestEnemyIsAggressive = false;
            bool anyEnemyInRange = false;

            // Skips the crawler itself, entities without a linked persistent entity and friendly
            // factions. It keeps the closest squared distance overall and, separately, the closest
            // among enemies whose AI is aggressive.
            foreach(var overworldEntity in overworldEntities)
            {
                if (overworldEntity.id.id == baseCrawler.id.id)
                    continue;

                var linkedPersistent = IDUtility.GetLinkedPersistentEntity(overworldEntity);

                if (linkedPersistent == null || OverworldUtility.IsFriendlyFaction(friendlyPersistent, linkedPersistent))
                    continue;

                // Only enemies within vision range are considered
                float distance = (overworldEntity.position.v - crawlerPosition).sqrMagnitude;
                if (distance >= visionRange)
                    continue;

                anyEnemyInRange = true;

                if (overworldEntity.hasDataLinkOverworldEntityBlueprint)
                {
                    if (overworldEntity.dataLinkOverworldEntityBlueprint.data.ai != null &&
                        overworldEntity.dataLinkOverworldEntityBlueprint.data.ai.isAggressive)
                    {
                        closestEnemyIsAggressive = true;
                        if(distance < closestEnemyAggressiveDistance)
                            closestEnemyAggressiveDistance = distance;
                    }
                }
                
                if(distance < closestEnemyOverallDistance)
                    closestEnemyOverallDistance = distance;
            }
            
            // Danger stays 0 with no enemy in range. It lies in 0 to 1 from the closest enemy when
            // none is aggressive, and in 1 to 2 from the closest aggressive one otherwise. Example
            // with vision 10: an aggressive enemy 5 away gives 1 - 25/100 + 1 = 1.75, and a
            // passive one at the same spot gives 0.75.
            float danger = 0;
            
            if (anyEnemyInRange)
            {
                if (closestEnemyIsAggressive)
                {
                    danger = 1 - closestEnemyAggressiveDistance / visionRange;
                    danger += 1;
                }
                else
                {
                    danger = 1 - closestEnemyOverallDistance / visionRange;
                }
            }
            
            AudioUtility.CreateAudioSyncUpdate("music_worldmap_danger", danger);
            if (debug)
            {
                if(!Mathf.Approximately(0.0f, danger))
                    Debug.Log($"Crawler Danger Level {danger}");
            }
        }

        /// <summary>
        /// The collected entities are ignored; the trigger serves only as a per-tick signal, and
        /// the work targets the player base crawler.
        /// </summary>
        protected override void Execute(List<OverworldEntity> ignoredEntities)
        {
            var baseCrawler = IDUtility.playerBaseOverworld;
            if (baseCrawler == null)
                return;
            
            if (!baseCrawler.hasOverworldView || baseCrawler.overworldView == null)
            {
                return;
            }
            
            CrawlerMovementAndDeployment(baseCrawler);
        }
    }
}
