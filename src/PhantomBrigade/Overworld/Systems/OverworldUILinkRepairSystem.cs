/*
 * Mirrors each persistent unit's repair status into the roster view. When RepairStatus is added or
 * removed on an enabled entity not flagged destroyed, the view gets the unit ID, whether a repair
 * exists and whether it is paused.
 */
using System.Collections.Generic;
using Entitas;

namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldUILinkRepairSystem : ReactiveSystem<PersistentEntity>
    {
        public OverworldUILinkRepairSystem(Contexts contexts) : base(contexts.persistent)
        {
        }

        protected override ICollector<PersistentEntity> GetTrigger(IContext<PersistentEntity> context)
        {
            return context.CreateCollector(PersistentMatcher.RepairStatus.AddedOrRemoved());
        }

        protected override bool Filter(PersistentEntity entity)
        {
            return entity.isEnabled && !entity.isDestroyed;
        }

        protected override void Execute(List<PersistentEntity> entities)
        {
            foreach (var entity in entities)
            {
                // Paused is read only when the component exists, so a removed status reports false
                // and false.
                CIViewOverworldRoster.ins.OnUnitRepairStatusChange(entity.id.id, entity.hasRepairStatus, entity.hasRepairStatus && entity.repairStatus.paused);
            }
        }
    }
}
