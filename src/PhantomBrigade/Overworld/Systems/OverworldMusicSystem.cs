/*
 * Sends two audio parameters on every simulation time change once a game is loaded. "hope" is the
 * overworld hope value mapped to 0..1 between the escalation minimum and maximum hope.
 * "region_friendly" is 1 when the province under the player base belongs to faction "Phantoms",
 * and 0 otherwise. The hope update comes before the player checks, so it is still sent on ticks
 * where the region update is skipped.
 */
using System.Collections.Generic;

using Entitas;

using PhantomBrigade.Overworld.Components;
using PhantomBrigade.Overworld.Systems;

using UnityEngine;
using PhantomBrigade.Data;

namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldMusicSystem : ReactiveSystem<OverworldEntity>
    {
        public OverworldMusicSystem(Contexts contexts) : base(contexts.overworld)
        {
        }

        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            return context.CreateCollector(OverworldMatcher.SimulationTime);
        }

        protected override bool Filter(OverworldEntity entity)
        {
            return entity.hasSimulationTime;
        }

        protected override void Execute(List<OverworldEntity> entities)
        {
            if (!IDUtility.IsGameLoaded())
                return;

            float hopeLevel = Contexts.sharedInstance.overworld.hope.i;
            // InverseLerp clamps its result, so with minHope 0, maxHope 100 and hope 25 the value
            // is 0.25, while any hope below the minimum gives 0 and any above the maximum gives 1.
            float hopeT = Mathf.InverseLerp((float)DataShortcuts.escalation.minHope, (float)DataShortcuts.escalation.maxHope, hopeLevel);
            AudioUtility.CreateAudioSyncUpdate("hope", hopeT);
            
            OverworldEntity playerEntity = IDUtility.playerBaseOverworld;
            // Each return below skips only the region_friendly update for this tick.
            if (playerEntity == null || !playerEntity.hasPosition)
            {
                return;
            }

            string provinceKey = DataHelperProvince.GetProvinceKeyAtEntity(playerEntity);
            if (provinceKey == null)
            {
                return;
            }

            PersistentEntity provinceEntity = IDUtility.GetPersistentEntity(provinceKey);
            if (provinceEntity == null || !provinceEntity.hasFaction)
            {
                return;
            }

            // This is an exact, case-sensitive string match, so any other faction value gives 0.
            float regionFaction = (provinceEntity.faction.s == "Phantoms") ? 1 : 0;
            AudioUtility.CreateAudioSyncUpdate("region_friendly", regionFaction);
        }
    }
}
