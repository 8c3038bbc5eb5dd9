/*
 * Pushes a combat entity's scale to its combat view, or else to its linked asset instance,
 * whenever Scale is added or replaced on a non-destroyed entity holding either.
 */
using System.Collections.Generic;
using Entitas;
using UnityEngine;

namespace PhantomBrigade.Combat.Systems
{
    public class ScaleLinkSystem : ReactiveSystem<CombatEntity>
    {
        public ScaleLinkSystem(Contexts contexts) : base(contexts.combat)
        {
        }

        protected override ICollector<CombatEntity> GetTrigger(IContext<CombatEntity> context)
        {
            return context.CreateCollector(
                CombatMatcher.AllOf(CombatMatcher.Scale)
                    .AnyOf(CombatMatcher.CombatView, CombatMatcher.AssetLink)
                    .NoneOf(CombatMatcher.Destroyed));
        }

        protected override bool Filter(CombatEntity entity)
        {
            // Filters out entities that lost both the combat view and the asset link between
            // collection and Execute.
            return entity.hasCombatView || entity.hasAssetLink;
        }

        protected override void Execute(List<CombatEntity> entities)
        {
            for (int i = 0; i < entities.Count; i++)
            {
                CombatEntity entity = entities[i];
                Vector3 v = entity.scale.v;

                // A combat view component holding a null view falls through to the asset link
                // instead of skipping the entity.
                if (entity.hasCombatView && entity.combatView.view != null)
                {
                    entity.combatView.view.OnScale(v);
                }
                else if (entity.hasAssetLink && entity.assetLink.instance != null)
                {
                    entity.assetLink.instance.OnScale(v);
                }
            }
        }
    }
}
