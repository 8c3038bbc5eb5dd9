/*
 * Refreshes the wrecked overlay for a persistent unit that gains or loses Wrecked while in combat.
 * It maps the unit to its linked combat entity, and units without one are skipped.
 */
using System.Collections.Generic;
using Entitas;
using PhantomBrigade.Input.Components;

namespace PhantomBrigade.Combat.Systems
{
    public class CombatUnitWreckingSyncSystem : ReactiveSystem<PersistentEntity>
    {
        public CombatUnitWreckingSyncSystem(Contexts contexts) : base(contexts.persistent)
        {
        }

        protected override ICollector<PersistentEntity> GetTrigger(IContext<PersistentEntity> context)
        {
            return context.CreateCollector(PersistentMatcher.Wrecked.AddedOrRemoved());
        }

        protected override bool Filter(PersistentEntity entity)
        {
            return entity.isUnitTag;
        }

        protected override void Execute(List<PersistentEntity> entities)
        {
            if (!IDUtility.IsGameState("combat"))
                return;

            foreach (var entity in entities)
            {
                // The overlay works on the combat entity, so persistent units without a combat
                // twin are skipped.
                var combatEntity = IDUtility.GetLinkedCombatEntity(entity);
                if (combatEntity != null)
                {
                    CIHelperOverlays.OnUnitWrecked(combatEntity);
                }
            }
        }
    }
}
