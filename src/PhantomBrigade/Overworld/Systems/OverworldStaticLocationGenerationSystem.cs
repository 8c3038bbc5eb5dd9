/*
 * Runs world generation once, when the persistent world-generation request flag is added. It
 * clears the request and returns early if the world is already marked generated. Otherwise it
 * chooses a seed, stores it with the generated mark, hands it to the weather manager and seeds one
 * System.Random from it. That single randomizer drives every count roll and every site
 * instantiation across all usable provinces, so the draws run as one sequence over the provinces
 * in group order. Last, each pilot's origin is reset against the list of settlement sites.
 */
using Entitas;
using System.Collections.Generic;
using System;
using UnityEngine;
using PhantomBrigade.Mods;
using PhantomBrigade.Data;
using Random = UnityEngine.Random;

namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldStaticLocationGenerationSystem : ReactiveSystem<PersistentEntity>
    {
        private PersistentContext persistent;
        /// <summary>
        /// Rebuilt from the seed on each generation run, and shared by the count rolls and by
        /// OverworldUtility.InstantiateFromTagsInProvince.
        /// </summary>
        private System.Random randomizer;
        private int generationSeed;

        /// <summary>
        /// Provinces that have both a province key and a linked blueprint and are not destroyed.
        /// </summary>
        private IGroup<OverworldEntity> provinceGroup;

        public OverworldStaticLocationGenerationSystem(Contexts contexts) : base(contexts.persistent)
        {
            persistent = contexts.persistent;
            provinceGroup = contexts.overworld.GetGroup(OverworldMatcher.AllOf(
                    OverworldMatcher.DataKeyOverworldProvince,
                    OverworldMatcher.DataLinkOverworldProvince)
                .NoneOf(
                    OverworldMatcher.Destroyed));
        }

        protected override ICollector<PersistentEntity> GetTrigger(IContext<PersistentEntity> context)
        {
            return context.CreateCollector(PersistentMatcher.WorldGenerationRequired.Added());
        }

        protected override bool Filter(PersistentEntity entity)
        {
            return entity.isWorldGenerationRequired;
        }

        protected override void Execute(List<PersistentEntity> entities)
        {
            // Consumed before the early return below, so a request that arrives after generation
            // is still cleared.
            persistent.isWorldGenerationRequired = false;

            // One generation per world
            if (persistent.isWorldGenerated)
            {
                Debug.LogWarning($"World already generated, aborting");
                return;
            }

            // Settings

            generationSeed = DataShortcuts.overworld.createNewSeed ? Random.Range(int.MinValue, int.MaxValue) : DataShortcuts.overworld.seed;
            // The seed comes from UnityEngine.Random over the int range (the upper bound is
            // exclusive) when createNewSeed is set, and from the configured seed otherwise. The
            // generated mark is set before any site is placed, so a later request hits the early
            // return.
            persistent.isWorldGenerated = true;
            persistent.ReplaceWorldGenerationSeed(generationSeed);

            WeatherManager.OnWorldGenerationSeed(generationSeed);

            randomizer = new System.Random(generationSeed);

            Debug.Log($"Beginning generation of static locations for the overworld with seed {generationSeed}"); 

            // Provinces

            foreach(OverworldEntity entityProvinceOverworld in provinceGroup.GetEntities())
            {
                DataContainerOverworldProvinceBlueprint dataBlueprintProvince = entityProvinceOverworld.dataLinkOverworldProvince.data;
                PersistentEntity entityProvincePersistent = IDUtility.GetLinkedPersistentEntity(entityProvinceOverworld);
                string key = dataBlueprintProvince.key;

                // Provinces with no border points, not marked used, or keyed as the empty province
                // are skipped.
                if (dataBlueprintProvince.border == null || dataBlueprintProvince.border.Count == 0 || !dataBlueprintProvince.used || string.Equals(key, DataShortcuts.overworld.emptyProvinceName))
                    continue;

                foreach (var entityGenerator in dataBlueprintProvince.entities)
                {
                    string profileName = entityGenerator.profile;
                    // An unknown profile name only logs a warning and skips that generator entry;
                    // the province's other entries still run.
                    DataContainerOverworldSiteGenerationSettings generationSettings = DataMultiLinker<DataContainerOverworldSiteGenerationSettings>.GetEntry(profileName);

                    if (generationSettings == null)
                    {
                        Debug.LogWarning($"No generation settings named {profileName} found, skipping entity generation for this tag in province {dataBlueprintProvince.key}");
                        continue;
                    }

                    string factionName = "Invaders";

                    // With countRandom, the +1 makes countMax inclusive: countMin 2 and countMax 4
                    // give 2, 3 or 4. countMax must be at least countMin, because
                    // System.Random.Next throws otherwise. Without countRandom the count is
                    // countMin.
                    int count = entityGenerator.countRandom ? randomizer.Next(entityGenerator.countMin, entityGenerator.countMax + 1) : entityGenerator.countMin;

                    for (int i = 0; i < count; i++)
                    {
                        OverworldUtility.InstantiateFromTagsInProvince(entityProvinceOverworld, generationSettings.siteTags, entityGenerator.spawnGroup, factionName, randomizer);
                    }
                }
            }

            // Reset pilot origins to settlements in case they were pointed to a province that was in another world

            List<OverworldEntity> settlements = OverworldUtility.GetSitesWithTag("settlement");

            foreach (PersistentEntity entityPilot in Contexts.sharedInstance.persistent.GetGroup(PersistentMatcher.PilotTag))
            {
                UnitUtilities.ResetPilotOrigin(entityPilot, settlements);
            }
        }
    }
}
