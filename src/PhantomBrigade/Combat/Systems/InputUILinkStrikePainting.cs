/*
 * Reacts to replacements of TargetPaintPoint in the input context, with Filter accepting every
 * collected entity, but its Execute override has an empty body, so collected entities produce no
 * effect.
 */
using System.Collections.Generic;
using PhantomBrigade.Data;
using UnityEngine;
using Entitas;

namespace PhantomBrigade.Combat.Systems
{
    public class InputUILinkStrikePainting : ReactiveSystem<InputEntity>
    {
        private readonly CombatContext combat;
        private readonly PersistentContext persistent;
        private readonly InputContext input;

        /// <summary>
        /// The three stored contexts are not read by any member of this class.
        /// </summary>
        public InputUILinkStrikePainting(Contexts contexts) : base(contexts.input)
        {
            combat = contexts.combat;
            persistent = contexts.persistent;
            input = contexts.input;
        }

        protected override bool Filter(InputEntity entity)
        {
            return true;
        }

        protected override ICollector<InputEntity> GetTrigger(IContext<InputEntity> context)
        {
            return context.CreateCollector(InputMatcher.TargetPaintPoint);
        }

        protected override void Execute(List<InputEntity> entities)
        {

        }
    }
}
