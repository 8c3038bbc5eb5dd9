/*
 * Works in the persistent context. When the threat-rating-escalated flag is added or removed on an
 * enabled, live entity, it refreshes the selection info by persistent id and the overlay of the
 * linked overworld entity.
 */
using System.Collections.Generic;
using Entitas;
using PhantomBrigade.Overworld.View;

namespace PhantomBrigade.Overworld.Systems
{
    public class ThreatLevelLinkSystem : ReactiveSystem<PersistentEntity>
    {
        public ThreatLevelLinkSystem(Contexts contexts) : base(contexts.persistent)
        {
        }

        protected override ICollector<PersistentEntity> GetTrigger(IContext<PersistentEntity> context)
        {
            return context.CreateCollector(PersistentMatcher.ThreatRatingEscalated.AddedOrRemoved()); 
        }

        protected override bool Filter(PersistentEntity entity)
        {
            // Disabled or destroyed persistent entities are skipped.
            return entity.isEnabled && !entity.isDestroyed;
        }

        protected override void Execute(List<PersistentEntity> entities)
        {
            for (var i = 0; i < entities.Count; i++)
            {
                var e = entities[i];

                // The selection refresh is keyed by the persistent id, while the overlay below
                // takes the linked overworld entity.
                CIViewOverworldSelectionInfo.ins.OnEntityRefreshIfCurrent(e.id.id);

                var ov = e.GetLinkedOverworldEntity();
                CIViewOverworldOverlays.ins.OnEntityChange(ov);
            }
        }
    }
}
