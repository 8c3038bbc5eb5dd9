/*
 * Gives each combat entity that has a transform link and box collision a physics link view on its
 * GameObject. It passes the box center, half size and the entity to that view, then stores the
 * view on the entity as its physics link. It runs again whenever those components are added or
 * replaced on a live entity.
 */
using System.Collections.Generic;
using Entitas;
using PhantomBrigade.Combat.View;
using UnityEngine;

namespace PhantomBrigade.Combat.Systems
{
    public class PhysicsLinkSystem : ReactiveSystem<CombatEntity>
    {
        public PhysicsLinkSystem(Contexts contexts) : base(contexts.combat)
        {
        }
        
        protected override ICollector<CombatEntity> GetTrigger(IContext<CombatEntity> context)
        {
            // An AnyOf with a single member still requires box collision. Because of it, a
            // transform link alone does not trigger this system.
            return context.CreateCollector(CombatMatcher
                .AllOf(CombatMatcher.TransformLink)
                .AnyOf(CombatMatcher.BoxCollision)
                .NoneOf(CombatMatcher.Destroyed)
            );
        }
        
        protected override bool Filter(CombatEntity entity)
        {
            // The filter checks the state again at execute time. An entity can lose its link or be
            // destroyed between being collected and being processed.
            return entity.hasTransformLink && !entity.isDestroyed;
        }
        
        protected override void Execute(List<CombatEntity> entities)
        {
            for (int i = 0; i < entities.Count; i++)
            {
                var entity = entities[i];
                Transform t = entity.transformLink.t;

                // A transform link whose Unity object has been destroyed compares equal to null
                // and is skipped.
                if (t == null)
                    continue;

                // An existing view is reused, so repeated triggers on the same object do not stack
                // duplicate components.
                PhysicsLinkView scriptView = t.gameObject.GetComponent<PhysicsLinkView>();

                if (scriptView == null)
                {
                    scriptView = t.gameObject.AddComponent<PhysicsLinkView>();
                }
                
                if (entity.hasBoxCollision)
                {
                    scriptView.LinkBoxCollision(entity.boxCollision.center, entity.boxCollision.halfSize, entity);
                }

                // The physics link is replaced even if box collision was removed after collection.
                // In that case the view is stored without being given new box data.
                entity.ReplacePhysicsLink(scriptView);
            }
        }
    }
}
