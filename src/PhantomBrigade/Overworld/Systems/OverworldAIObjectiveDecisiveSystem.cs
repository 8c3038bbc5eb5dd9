/*
 * Keeps the decisive war objectives of the province currently at war in step with the enemy war
 * score. When war scores change, Execute resolves the province at war through its persistent
 * entity. For each decisive objective in the province data, it compares whether the objective's
 * named persistent entity exists with whether it should exist. An objective should exist only
 * while the enemy score is zero or less and the province memory lacks the objective's clear key.
 * Missing objectives are spawned for the Invaders from tags or a blueprint and flagged as known,
 * intel-locked decisive objectives, while unwanted ones are marked destroyed.
 */
using System.Collections.Generic;
using Entitas;
using PhantomBrigade.Data;
using UnityEngine;

namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldAIObjectiveDecisiveSystem : ReactiveSystem<OverworldEntity>
    {
        private OverworldContext overworld;
        private IGroup<OverworldEntity> objectiveGroup;
        private IGroup<OverworldEntity> provinceGroup;
        private bool debug;

        private List<OverworldEntity> overworldEntityBuffer = new List<OverworldEntity>();
        
        public OverworldAIObjectiveDecisiveSystem(Contexts contexts) : base(contexts.overworld)
        {
            overworld = contexts.overworld;
            provinceGroup = overworld.GetGroup(OverworldMatcher.AllOf(OverworldMatcher.DataKeyOverworldProvince, OverworldMatcher.DataLinkOverworldProvince).NoneOf(OverworldMatcher.Destroyed));
            objectiveGroup = contexts.overworld.GetGroup(OverworldMatcher.AllOf(OverworldMatcher.DataLinkOverworldEntityBlueprint, OverworldMatcher.WarObjective, OverworldMatcher.WarObjectiveDecisive, OverworldMatcher.ProvinceSpawnOwner).NoneOf(OverworldMatcher.Destroyed));
        }

        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            // Generate trigger
            return context.CreateCollector(OverworldMatcher.WarScores);
        }

        protected override bool Filter(OverworldEntity entity)
        {
            // Every collected entity passes; Execute ignores the entity list and reads the
            // context-level war scores and province at war.
            return true;
        }

        protected override void Execute(List<OverworldEntity> entities)
        {
            // Base criteria
            if (!IDUtility.IsGameLoaded())
                return;
            if (!overworld.hasProvinceAtWar)
                return;
            PersistentEntity persistentEntity = IDUtility.GetPersistentEntity(overworld.provinceAtWar.persistentID);
            if (persistentEntity == null)
                return;
            OverworldEntity provinceOverworldEntity = IDUtility.GetLinkedOverworldEntity(persistentEntity);
            if (provinceOverworldEntity == null)
                return;
            DataContainerOverworldProvinceBlueprint dataProvince = provinceOverworldEntity.dataLinkOverworldProvince.data;
            if (dataProvince == null || dataProvince.warObjectivesDecisive == null || dataProvince.warObjectivesDecisive.Count == 0)
                return;

            // Initial cached values
            PersistentEntity scenarioCurrent = ScenarioUtility.GetCombatSite();

            // Enemy war score
            float scoreEnemy = overworld.warScores.enemyWarScore;
            // True only at zero or below: a score of 0 keeps or creates the objectives, while a
            // score of 5 removes them.
            bool isDestructionAllowed = scoreEnemy <= 0f;

            // Go through objective and use tags and memory to figure out if objective clears are happening
            foreach (DataBlockProvinceWarObjectiveDecisive keyObjective in dataProvince.warObjectivesDecisive)
            {
                if (string.IsNullOrEmpty(keyObjective.nameInternal))
                    continue;

                // Once the clear key is in the province's memory, the objective stays absent
                // whatever the score.
                bool hasClearInProvince = OverworldUtility.IsMemoryPresent(persistentEntity, keyObjective.memoryKeyOnClear);
                bool shouldExist = !hasClearInProvince && isDestructionAllowed;
                PersistentEntity persistentEntityObjective = IDUtility.GetPersistentEntity(keyObjective.nameInternal);
                // The objective is identified by its internal name, the same name passed to the
                // instantiate calls below; an entity flagged destroyed counts as absent.
                bool doesExist =  persistentEntityObjective != null && !persistentEntityObjective.isDestroyed;
                // Only mismatches act, so repeated war score updates with no change in state do
                // nothing.
                if (doesExist != shouldExist)
                {
                    if (shouldExist)
                    {
                        // Here persistentEntityObjective is null or already destroyed, and that
                        // value is what gets logged.
                        Debug.LogFormat("Province {0} | War score: {1} | Attempting to create key war objective {2}",
                                        dataProvince.key, scoreEnemy, IDUtility.ToLog(persistentEntityObjective));
                        string purpose = "obj_decisive";

                        OverworldEntity objectiveEntity = null;
                        if (keyObjective.tagsUsed)
                            objectiveEntity = OverworldUtility.InstantiateFromTagsInProvince(provinceOverworldEntity, keyObjective.tags,
                                purpose, "Invaders", null, keyObjective.nameInternal);
                        else
                            objectiveEntity = OverworldUtility.InstantiateFromBlueprintInProvince(provinceOverworldEntity,
                                keyObjective.blueprintKey, purpose, "Invaders", null, keyObjective.nameInternal);

                        // Objective needs some special flags
                        if (objectiveEntity != null)
                        {
                            // Makes the objective visible, known and recognized by the player and
                            // locks its intel, along with the objective flags the objective group
                            // matches.
                            objectiveEntity.isInPlayerVisionRange = true;
                            objectiveEntity.isPlayerKnown = true;
                            objectiveEntity.isPlayerRecognized = true;
                            objectiveEntity.isIntelLocked = true;
                            objectiveEntity.isWarObjective = true;
                            objectiveEntity.isWarObjectiveDecisive = true;
                        }
                    }
                    else
                    {
                        Debug.LogFormat("Province {0} | War score: {1} | Destroying key war objective {2}",
                                        dataProvince.key, scoreEnemy, IDUtility.ToLog(persistentEntityObjective));
                        // Reached only when doesExist is true, so the objective entity is non-null
                        // here.
                        persistentEntityObjective.isDestroyed = true;
                    }
                }
            }
        }
    }
}
