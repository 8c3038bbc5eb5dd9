/*
 * Pushes a combat entity's rotation to its combat view, or else to its linked asset instance,
 * whenever Rotation is added or replaced on a non-destroyed entity holding either.
 */
using System.Collections.Generic;
using Entitas;
using UnityEngine;

namespace PhantomBrigade.Combat.Systems
{
    public class RotationLinkSystem : ReactiveSystem<CombatEntity>
    {
        public RotationLinkSystem(Contexts contexts) : base(contexts.combat)
        {
        }

        protected override ICollector<CombatEntity> GetTrigger(IContext<CombatEntity> context)
        {
            return context.CreateCollector(CombatMatcher
                .AllOf(CombatMatcher.Rotation)
                .AnyOf(CombatMatcher.CombatView, CombatMatcher.AssetLink)
                .NoneOf(CombatMatcher.Destroyed));
        }

        protected override bool Filter(CombatEntity entity)
        {
            // Entities that lost both links since collection are dropped; Destroyed is not
            // rechecked, so an entity destroyed in between is still updated.
            return entity.hasCombatView || entity.hasAssetLink;
        }

        protected override void Execute(List<CombatEntity> entities)
        {
            for (int i = 0; i < entities.Count; i++)
            {
                CombatEntity entity = entities[i];
                Quaternion q = entity.rotation.q;

                if (entity.hasCombatView && entity.combatView.view != null)
                {
                    entity.combatView.view.OnRotation(q);
                }
                else if (entity.hasAssetLink && entity.assetLink.instance != null)
                {
                    // Reached only without a non-null combat view; the asset instance is a
                    // fallback, not a second target.
                    entity.assetLink.instance.OnRotation(q);
                }
            }
        }
    }
}
