/*
 * Copies the context's hope value into the persistent player base's memory under "world_auto_hope"
 * and tells the overworld root view that a resource changed, whenever Hope is added to or removed
 * from an entity.
 */
using System.Collections.Generic;
using Entitas;
using PhantomBrigade.Data;
using UnityEngine;

namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldHopeSystem : ReactiveSystem<OverworldEntity>
    {
        public OverworldHopeSystem(Contexts contexts) : base(contexts.overworld) { }
        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            return context.CreateCollector(OverworldMatcher.Hope.AddedOrRemoved());
        }
        /// <summary>
        /// A removal alone fails this filter, so Execute runs only when some entity still holds
        /// Hope while enabled and not destroyed.
        /// </summary>
        protected override bool Filter(OverworldEntity entity) { return entity.hasHope && entity.isEnabled && !entity.isDestroyed; }
        protected override void Execute(List<OverworldEntity> entities)
        {
            var overworld = Contexts.sharedInstance.overworld;

            var entity = IDUtility.playerBasePersistent;
            if (entity != null)
            {
                OverworldUtility.SetMemoryFloat(entity, "world_auto_hope", overworld.hope.i);
            }

            CIViewOverworldRoot.ins.OnResourceChange();
        }
    }
}
