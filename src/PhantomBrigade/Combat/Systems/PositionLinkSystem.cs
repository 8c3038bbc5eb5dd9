/*
 * Pushes a combat entity's position to its combat view, or else to its linked asset instance,
 * whenever Position is added or replaced on a non-destroyed entity holding either.
 */
using System.Collections.Generic;
using Entitas;
using UnityEngine;

namespace PhantomBrigade.Combat.Systems
{
    public class PositionLinkSystem : ReactiveSystem<CombatEntity>
    {
        public PositionLinkSystem(Contexts contexts) : base(contexts.combat)
        {
        }

        protected override ICollector<CombatEntity> GetTrigger(IContext<CombatEntity> context)
        {
            return context.CreateCollector(CombatMatcher
                .AllOf(CombatMatcher.Position)
                .AnyOf(CombatMatcher.CombatView, CombatMatcher.AssetLink)
                .NoneOf(CombatMatcher.Destroyed));
        }

        protected override bool Filter(CombatEntity entity)
        {
            // Destroyed is not rechecked, so an entity destroyed after its position changed but
            // before Execute still receives the update.
            return entity.hasCombatView || entity.hasPuppetView || entity.hasAssetLink;
        }

        protected override void Execute(List<CombatEntity> entities)
        {
            for (int i = 0; i < entities.Count; i++)
            {
                CombatEntity entity = entities[i];
                Vector3 v = entity.position.v;

                if (entity.hasCombatView && entity.combatView.view != null)
                {
                    entity.combatView.view.OnPosition(v);
                }
                else if (entity.hasAssetLink && entity.assetLink.instance != null)
                {
                    // Reached only when there is no non-null combat view, so the asset instance is
                    // a fallback and never a second target.
                    entity.assetLink.instance.OnPosition(v);
                }
            }
        }
    }
}
