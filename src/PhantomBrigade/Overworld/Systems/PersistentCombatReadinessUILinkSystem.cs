/*
 * Collects persistent entities whenever the player combat-ready flag is added or removed, as set
 * by the combat readiness check. Filter accepts every collected entity, and Execute receives them
 * together as one batch.
 */
using System.Collections.Generic;
using UnityEngine;
using Entitas;

namespace PhantomBrigade.Overworld.Systems
{
    public class PersistentCombatReadinessUILinkSystem : ReactiveSystem<PersistentEntity>
    {
        private readonly PersistentContext persistent;

        public PersistentCombatReadinessUILinkSystem(Contexts context) : base(context.persistent)
        {
            persistent = context.persistent;
        }

        protected override ICollector<PersistentEntity> GetTrigger(IContext<PersistentEntity> context)
        {
            return context.CreateCollector(PersistentMatcher.PlayerCombatReady.AddedOrRemoved());
        }

        protected override bool Filter(PersistentEntity entity)
        {
            return true;
        }

        protected override void Execute(List<PersistentEntity> entities)
        {
            
        }
    }
}
