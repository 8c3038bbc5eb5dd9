/*
 * Recolors a unit's overlay when it gains or loses PlayerControllable, but only while the game
 * state is combat.
 */
using System.Collections.Generic;
using Entitas;
using PhantomBrigade.Data;
using PhantomBrigade.Input.Components;
using UnityEngine;

namespace PhantomBrigade.Combat.Systems
{
    public class CombatUILinkUnitControl : ReactiveSystem<CombatEntity>
    {
        readonly CombatContext combat;

        public CombatUILinkUnitControl(Contexts contexts) : base(contexts.combat)
        {
            combat = contexts.combat;
        }

        protected override ICollector<CombatEntity> GetTrigger(IContext<CombatEntity> context)
        {
            // Both gaining and losing control trigger the recolor.
            return context.CreateCollector(CombatMatcher.PlayerControllable.AddedOrRemoved());
        }

        protected override bool Filter(CombatEntity entity)
        {
            return entity.isUnitTag;
        }

        protected override void Execute(List<CombatEntity> entities)
        {
            // Outside combat the batch is dropped; the collector is already cleared, so these
            // changes are not replayed later.
            if (!IDUtility.IsGameState("combat"))
                return;

            foreach (var entity in entities)
            {
                CIHelperOverlays.OnUnitColorChange(entity);
            }
        }
    }
}
