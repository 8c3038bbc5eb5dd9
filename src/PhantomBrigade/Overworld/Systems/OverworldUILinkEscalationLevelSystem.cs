/*
 * Reports escalation level changes on enabled provinces not flagged destroyed to the overlay view.
 * It also reports to the root view when that province is the player base's current one, matched
 * through its linked persistent entity ID.
 */
using System.Collections.Generic;
using Entitas;
using PhantomBrigade.Data;

namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldUILinkEscalationLevelSystem : ReactiveSystem<OverworldEntity>
    {
        readonly OverworldContext overworld;

        public OverworldUILinkEscalationLevelSystem(Contexts contexts) : base(contexts.overworld)
        {
            overworld = contexts.overworld;
        }

        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            return context.CreateCollector(OverworldMatcher.ProvinceEscalationLevel.AddedOrRemoved());
        }

        protected override bool Filter(OverworldEntity entity)
        {
            return entity.isEnabled && !entity.isDestroyed && entity.hasDataKeyOverworldProvince;
        }

        protected override void Execute(List<OverworldEntity> entities)
        {
            foreach (var entity in entities)
            {
                int entityID = entity.id.id;
                // A removed level component is reported as level 0.
                int level = entity.hasProvinceEscalationLevel ? entity.provinceEscalationLevel.level : 0;

                CIViewOverworldOverlays.ins.OnEscalationLevelChange(entityID, level);

                OverworldEntity player = IDUtility.playerBaseOverworld;
                // When the player base has no current province, only the overlay is updated.
                if (player.hasProvinceCurrent)
                {
                    PersistentEntity persistent = IDUtility.GetLinkedPersistentEntity(entity);
                    // The null-conditional makes a province with no linked persistent entity
                    // compare against null, so it never matches.
                    if (player.provinceCurrent.persistentID == persistent?.id.id)
                    {
                        CIViewOverworldRoot.ins.OnEscalationLevelChange(level, true);
                    }
                }
            }
        }
    }
}
