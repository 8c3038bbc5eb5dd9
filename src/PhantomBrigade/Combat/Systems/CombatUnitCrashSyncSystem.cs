/*
 * Refreshes a unit's crash overlay when Crashing is added, replaced or removed on a unit, but only
 * while the game state is combat.
 */
using System.Collections.Generic;
using Entitas;
using PhantomBrigade.Input.Components;

namespace PhantomBrigade.Combat.Systems
{
    public class CombatUnitCrashSyncSystem : ReactiveSystem<CombatEntity>
    {
        public CombatUnitCrashSyncSystem(Contexts contexts) : base(contexts.combat)
        {
        }

        protected override ICollector<CombatEntity> GetTrigger(IContext<CombatEntity> context)
        {
            return context.CreateCollector(CombatMatcher.Crashing.AddedOrRemoved());
        }

        protected override bool Filter(CombatEntity entity)
        {
            return entity.isUnitTag;
        }

        protected override void Execute(List<CombatEntity> entities)
        {
            // Outside combat the batch is dropped and not replayed.
            if (!IDUtility.IsGameState("combat"))
                return;

            foreach (var entity in entities)
            {
                CIHelperOverlays.OnUnitCrashing(entity);
            }
        }
    }
}
