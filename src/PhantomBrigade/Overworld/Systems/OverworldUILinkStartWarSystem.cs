/*
 * When ProvinceAtWar is added to an enabled overworld entity, finds the warring province through
 * its persistent ID and refreshes the war labels. It plays the UI and scene highlight effects and
 * updates the root view if the player base is in that province. It then raises the war sound to
 * full strength.
 */
using System.Collections.Generic;
using Entitas;
using PhantomBrigade.Data;
using UnityEngine;

namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldUILinkStartWarSystem : ReactiveSystem<OverworldEntity>
    {
        public OverworldUILinkStartWarSystem(Contexts contexts) : base(contexts.overworld)
        {
        }

        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            return context.CreateCollector(OverworldMatcher.ProvinceAtWar.Added());
        }

        protected override bool Filter(OverworldEntity entity)
        {
            return entity.hasProvinceAtWar && entity.isEnabled;
        }

        protected override void Execute(List<OverworldEntity> entities)
        {
            // Reads the unique ProvinceAtWar from the shared context, so one run handles the
            // current war province however many entities were collected.
            OverworldContext overworld = Contexts.sharedInstance.overworld;

            // Get affected persistent and overworld entities
            PersistentEntity persistent = IDUtility.GetPersistentEntity(overworld.provinceAtWar.persistentID);
            // The persistent ID stored in the component leads to the province's overworld entity,
            // whose blueprint drives the calls below.
            OverworldEntity entity = IDUtility.GetLinkedOverworldEntity(persistent);
            DataContainerOverworldProvinceBlueprint blueprint = entity.dataLinkOverworldProvince.data;

            // Update warning target, war label
            WorldUIOverworld.OnProvinceAtWarChanged();

            // Run UI SFX and other visual effects
            CIViewOverworldState.ins.OnWarStarts(entity.dataLinkOverworldProvince.data.key);

            // Play scene highlight sequence for the province
            CIViewOverworldOverlays.ins.OnProvinceWarStart(entity.id.id);
            // The scene highlight needs the province color sampled at the blueprint position; if
            // no color is found, only this highlight is skipped.
            if (DataHelperProvince.GetProvinceColorAtPositionExpensive(blueprint.position, out Color color))
                OverworldSceneHelper.ins.OnProvinceWarStart(color, blueprint);

            // Update views of nearby entities in visible scope
            OverworldEntity player = IDUtility.playerBaseOverworld;
            if (player.hasProvinceCurrent)
            {
                // The root view refreshes its province info and shows war in progress only when
                // the player base is in the province at war.
                if (player.provinceCurrent.persistentID == overworld.provinceAtWar.persistentID)
                {
                    CIViewOverworldRoot.ins.OnProvinceCurrentChange(blueprint.key, persistent, entity, blueprint);                    
                    CIViewOverworldRoot.ins.OnWarInProgress(true);
                }
            }

            // Start the war sound
            AudioUtility.CreateAudioSyncUpdate("war_strength", 1f);
        }
    }
}
