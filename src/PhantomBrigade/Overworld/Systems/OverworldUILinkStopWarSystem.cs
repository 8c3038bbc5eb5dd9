/*
 * When ProvinceAtWar is removed, ends the war UI, the scene highlight and the war sound. It then
 * refreshes the root view's current province from the province under the player base.
 */
using System.Collections.Generic;
using Entitas;

namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldUILinkStopWarSystem : ReactiveSystem<OverworldEntity>
    {
        public OverworldUILinkStopWarSystem(Contexts contexts) : base(contexts.overworld)
        {
        }

        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            return context.CreateCollector(OverworldMatcher.ProvinceAtWar.Removed());
        }

        protected override bool Filter(OverworldEntity entity)
        {
            // Every entity passes, since the component is already gone after removal and there is
            // nothing left to test.
            return true;
        }

        protected override void Execute(List<OverworldEntity> entities)
        {
            CIViewOverworldState.ins.OnWarStops();
            // Cleared without any condition, while the start system sets it only for the player's
            // province.
            CIViewOverworldRoot.ins.OnWarInProgress(false);

            // Remove warning target and war label
            WorldUIOverworld.OnProvinceAtWarChanged();

            // Stop scene highlight sequence
            OverworldSceneHelper.ins.OnProvinceWarEnd();
            CIViewOverworldOverlays.ins.OnProvinceWarEnd();

            // Stop the war sound
            AudioUtility.CreateAudioSyncUpdate("war_strength", 0f);

            // The player base's present province is found by key, so the root view shows where the
            // base is now rather than the province that was at war.
            PersistentEntity persistent = IDUtility.GetPersistentEntity(DataHelperProvince.GetProvinceKeyAtEntity(IDUtility.playerBaseOverworld));
            OverworldEntity entity = IDUtility.GetLinkedOverworldEntity(persistent);
            var blueprint = entity.dataLinkOverworldProvince.data;

            // Update views of nearby entities in visible scope
            CIViewOverworldRoot.ins.OnProvinceCurrentChange(blueprint.key, persistent, entity, blueprint);
        }
    }
}
