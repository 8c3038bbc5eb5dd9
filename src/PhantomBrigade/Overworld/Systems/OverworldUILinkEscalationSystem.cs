/*
 * Sends the escalation value and level of each changed province entity to the overlay view and the
 * world-space UI. It also sends them to the root view when the province is the player base's
 * current one. It triggers when the escalation component is added or removed.
 */
using System.Collections.Generic;
using Entitas;
using PhantomBrigade.Data;

namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldUILinkEscalationSystem : ReactiveSystem<OverworldEntity>
    {
        readonly OverworldContext overworld;

        public OverworldUILinkEscalationSystem(Contexts contexts) : base(contexts.overworld)
        {
            overworld = contexts.overworld;
        }

        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            return context.CreateCollector(OverworldMatcher.ProvinceEscalation.AddedOrRemoved());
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
                DataContainerOverworldProvinceBlueprint blueprint = entity.dataLinkOverworldProvince.data;
                // Missing components are sent as zero; e.g. a province whose escalation was
                // removed reports escalation 0 and level 0.
                float escalation = entity.hasProvinceEscalation ? entity.provinceEscalation.escalation : 0f;
                int level = entity.hasProvinceEscalationLevel ? entity.provinceEscalationLevel.level : 0;

                CIViewOverworldOverlays.ins.OnEscalationChange(entityID, escalation, level);

                OverworldEntity player = IDUtility.playerBaseOverworld;
                if (player.hasProvinceCurrent)
                {
                    PersistentEntity persistent = IDUtility.GetLinkedPersistentEntity(entity);
                    // The match uses the same persistent ID as the level system; a missing linked
                    // entity yields null, so the root view is not updated.
                    if (player.provinceCurrent.persistentID == persistent?.id.id)
                    {
                        CIViewOverworldRoot.ins.OnEscalationChange(escalation, level);
                    }
                } 

                // Runs for every changed province, wherever the player base is.
                WorldUIOverworld.OnProvinceEscalationChanged(blueprint, escalation, level);
            }
        }
    }
}
