/*
 * Decides whether the war in the current province is over each time war scores change. Victory
 * needs the enemy score at or below zero and enough decisive objectives cleared. A player score at
 * or below zero ends the war as a defeat, but only in provinces with automated war. While the war
 * continues with no enemy score left, standard objectives are demoted. When it ends, war state,
 * battle sites, objective markers, decisive objective entities and temporary sites are removed.
 * The victory or defeat branch then updates memory, ownership, UI and events. One buffer serves
 * the three group reads in turn.
 */
using System.Collections.Generic;
using Entitas;
using PhantomBrigade.Data;
using UnityEngine;

namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldWarTerminationSystem : ReactiveSystem<OverworldEntity>
    {
        private readonly OverworldContext overworld;
        private readonly PersistentContext persistent;
        private readonly IGroup<OverworldEntity> groupWarBattleSites;
        private readonly IGroup<OverworldEntity> groupWarObjectivesAll;
        private readonly IGroup<OverworldEntity> groupWarObjectivesStandard;

        /// <summary>
        /// Shared by every group read in Execute; each GetEntities call refills it, so a loop must
        /// finish before the next read.
        /// </summary>
        private readonly List<OverworldEntity> buffer = new List<OverworldEntity>();

        public OverworldWarTerminationSystem(Contexts contexts) : base(contexts.overworld)
        {
            overworld = contexts.overworld;
            persistent = contexts.persistent;
            groupWarBattleSites = contexts.overworld.GetGroup(OverworldMatcher.BattleSite);
            groupWarObjectivesAll = contexts.overworld.GetGroup(OverworldMatcher.WarObjective);

            groupWarObjectivesStandard = contexts.overworld.GetGroup(
                OverworldMatcher.AllOf(
                OverworldMatcher.WarObjective)
                .NoneOf(
                OverworldMatcher.WarObjectiveDecisive));
        }

        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            return context.CreateCollector(OverworldMatcher.WarScores);
        }

        protected override bool Filter(OverworldEntity entity)
        {
            return entity.isEnabled && !entity.isDestroyed;
        }

        protected override void Execute(List<OverworldEntity> entities)
        {
            // Only acts while a province is at war; OverworldWarScoreRegenSystem handles scores in
            // peace.
            if (!overworld.hasProvinceAtWar)
                return;

            var settings = DataLinker<DataContainerSettingsEscalation>.data;
            float warScorePlayerMax = settings.playerMaxWarScore;
            float warScoreEnemyMax = settings.enemyMaxWarScore;

            // Missing scores default to the maxima, so neither victory nor defeat follows.
            float warScorePlayer = overworld.hasWarScores ? overworld.warScores.playerWarScore : warScorePlayerMax;
            float warScoreEnemy = overworld.hasWarScores ? overworld.warScores.enemyWarScore : warScoreEnemyMax;

            // The province at war is expected to have a persistent entity linked to an overworld
            // province with blueprint data.
            PersistentEntity persistentEntityProvinceAtWar = IDUtility.GetPersistentEntity(overworld.provinceAtWar.persistentID);
            OverworldEntity provinceOverworld = IDUtility.GetLinkedOverworldEntity(persistentEntityProvinceAtWar);
            DataContainerOverworldProvinceBlueprint provinceData = provinceOverworld.dataLinkOverworldProvince.data;

            bool outcomeVictory = warScoreEnemy <= 0f;
            // Unless victory also holds, this case takes the defeat branch below.
            bool outcomeAutomatic = (warScorePlayer <= 0f) && provinceData.warAutomated;

            // Decisive objectives gate victory. With 2 required and the clear memory present for
            // only 1 of 3, outcomeVictory turns false. A required count of 0, or no list, skips
            // the gate.
            if (outcomeVictory && (provinceData.warObjectivesDecisiveRequired > 0) && (provinceData.warObjectivesDecisive != null))
            {
                int objectivesCleared = 0;

                foreach (var objective in provinceData.warObjectivesDecisive)
                {
                    bool memoryPresent = OverworldUtility.IsMemoryPresent(persistentEntityProvinceAtWar, objective.memoryKeyOnClear);

                    if (memoryPresent)
                        objectivesCleared += 1;
                }

                if (objectivesCleared < provinceData.warObjectivesDecisiveRequired)
                    outcomeVictory = false;
            }

            // A player score at or below zero in a non-automated province leaves the war running.
            bool warOver = outcomeVictory || outcomeAutomatic;

            // Remove non-essential objectives when enemy war score is depleted

            if (!warOver && warScoreEnemy <= 0f)
            {
                var objectivesNonEssentialFiltered = groupWarObjectivesStandard.GetEntities(buffer);
                int objectivesCount = objectivesNonEssentialFiltered.Count;

                if (objectivesCount > 0)
                {
                    Debug.LogWarning($"{objectivesCount} standard war objectives need to be removed due to enemy war score 0");

                    foreach (OverworldEntity e in objectivesNonEssentialFiltered)
                    {
                        // Battle sites and decisive objectives keep their objective role;
                        // disabled, ID-less or destroyed entities are skipped.
                        if (!e.isEnabled || !e.hasId || e.isDestroyed || e.hasBattleSite || e.isWarObjectiveDecisive)
                            continue;

                        e.isWarObjective = false;
                        var dataLink = e.dataLinkOverworldEntityBlueprint.data;

                        if (e.hasMovementSpeedLimit)
                        {
                            // The speed limit goes back to the blueprint's processed movement
                            // speed, or stays as is when the blueprint has none.
                            float speedLimit = dataLink.movementProcessed != null ? dataLink.movementProcessed.speed : e.movementSpeedLimit.f;
                            e.ReplaceMovementSpeedLimit(speedLimit);
                        }
                    }
                }
            }

            // War not over, break early

            if (!warOver)
                return;

            // Remove war-specific stuff and enemies

            overworld.RemoveProvinceAtWar();
            // War markers are cleared in the province's memory and in the player base's memory.
            OverworldUtility.RemoveMemoryFloat(persistentEntityProvinceAtWar, "province_auto_war");


            var saveEntity = IDUtility.playerBasePersistent;
            OverworldUtility.RemoveMemoryFloat(saveEntity, "world_auto_war");

            var battleSites = groupWarBattleSites.GetEntities(buffer);

            // Each enabled battle site with an ID is destroyed in both the persistent and
            // overworld contexts.
            foreach (OverworldEntity entityItem in battleSites)
            {
                if (!entityItem.isEnabled || !entityItem.hasId || entityItem.isDestroyed)
                    continue;

                PersistentEntity saveLinked = IDUtility.GetLinkedPersistentEntity(entityItem);
                saveLinked.isDestroyed = true;
                entityItem.isDestroyed = true;
            }

            // Remove objectives

            var objectives = groupWarObjectivesAll.GetEntities(buffer);

            // Every remaining war objective, decisive ones included, loses its objective marker
            // and gets its blueprint speed limit back.
            foreach (OverworldEntity entityItem in objectives)
            {
                if (!entityItem.isEnabled || !entityItem.hasId || entityItem.isDestroyed)
                    continue;

                entityItem.isWarObjective = false;

                if (entityItem.hasMovementSpeedLimit)
                {
                    var dataLink = entityItem.dataLinkOverworldEntityBlueprint.data;
                    float speedLimit = dataLink.movementProcessed != null ? dataLink.movementProcessed.speed : entityItem.movementSpeedLimit.f;
                    entityItem.ReplaceMovementSpeedLimit(speedLimit);
                }
            }

            // Remove decisive objective assets

            if (provinceData.warObjectivesDecisive != null)
            {
                foreach (var obj in provinceData.warObjectivesDecisive)
                {
                    // Decisive objective entities are found by their internal name and destroyed
                    // in whichever context they exist.
                    PersistentEntity saveEntityObjective = IDUtility.GetPersistentEntity(obj.nameInternal);
                    OverworldEntity overworldEntityObjective = IDUtility.GetLinkedOverworldEntity(saveEntityObjective);
                    Debug.Log($"Destroying decisive war objective {saveEntityObjective.ToLog()} in province {provinceData.key}");

                    if (saveEntityObjective != null)
                        saveEntityObjective.isDestroyed = true;

                    if (overworldEntityObjective != null)
                        overworldEntityObjective.isDestroyed = true;
                }
            }

            // Remove temporary overworld locations

            OverworldUtility.RemoveTemporaryWarSites(persistentEntityProvinceAtWar, provinceData);

            // Victory counts the win, captures the province, shows the war end view, raises the
            // general event, reports to analytics and updates province levels.
            if (outcomeVictory)
            {
                OverworldUtility.IncrementWorldMemory("world_auto_province_war_victory");
                OverworldUtility.CaptureProvince(persistentEntityProvinceAtWar, false, true);
                CIViewOverworldWarEnd.ins.OnWarEnd(true);
                GameEventUtility.OnEventGeneral(GameEventGeneral.OverworldWarEnd);
                AnalyticsWrapper.OverworldWarEnd(provinceData.key, "victory");
                OverworldUtility.UpdateProvinceLevels();
            }
            else
            {
                // Defeat sets counters and defeat memories on the province and player base, logs a
                // message, and shows the war end view, event and analytics report.
                OverworldUtility.IncrementWorldMemory("world_counter_auto_province_war_defeat");
                OverworldUtility.SetMemoryFloat(persistentEntityProvinceAtWar, "province_auto_war_defeat", 1f);
                OverworldUtility.SetMemoryFloat(saveEntity, "world_auto_war_defeat", 1f);

                string msgend = Txt.Get("ui_overworld", "log_war_lost");
                string nameProvince = provinceData.textName;
                CIViewOverworldLog.AddMessage(nameProvince + ": " + msgend, "faction_enemy", UIColorType.Hover, true);
                Debug.Log($"{nameProvince}: Province liberation failed!");
                CIViewOverworldWarEnd.ins.OnWarEnd(false);
                GameEventUtility.OnEventGeneral(GameEventGeneral.OverworldWarEnd);
                AnalyticsWrapper.OverworldWarEnd(provinceData.key, "defeat");
                
                provinceOverworld.ReplaceProvinceEscalation(0f);

                // Every province resident whose persistent entity still exists and is not
                // destroyed reverts to the Invaders faction with combat units, losing any
                // recapture progress.
                var provincialEntities = overworld.GetEntitiesWithProvinceResidentStatic(provinceOverworld.nameInternal.s);

                foreach (OverworldEntity overworldEntity in provincialEntities)
                {
                    PersistentEntity persistentLinked = IDUtility.GetLinkedPersistentEntity(overworldEntity);

                    if (persistentLinked != null && !persistentLinked.isDestroyed)
                    {
                        if (overworldEntity.hasRecaptureProgress)
                        {
                            overworldEntity.RemoveRecaptureProgress();
                        }

                        persistentLinked.ReplaceFaction("Invaders");
                        persistentLinked.hasCombatUnits = true;
                    }
                }
            }

            // Reached by both outcomes, so this counts every finished war.
            OverworldUtility.IncrementWorldMemory("world_counter_auto_province_war_total");

            // Requests the liberated-province event refresh for both outcomes.
            overworld.isProvinceLiberatedEventRefresh = true;

            AchievementChecks.CheckWarEndAchievement(outcomeVictory);

            DataHelperLoading.UpdateTimeStamp("war_end");
        }
    }
}
