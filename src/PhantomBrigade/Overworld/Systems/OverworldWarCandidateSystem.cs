/*
 * Whenever an enabled, live overworld entity gains or replaces a province escalation level or war
 * scores, raises the context's war check request, which OverworldWarCheckSystem consumes. Several
 * changes in one batch still yield one request.
 */
using System.Collections.Generic;
using Entitas;
using PhantomBrigade.Data;

namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldWarCandidateSystem : ReactiveSystem<OverworldEntity>
    {
        private readonly OverworldContext overworld;

        public OverworldWarCandidateSystem(Contexts contexts) : base(contexts.overworld)
        {
            overworld = contexts.overworld;
        }

        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            return context.CreateCollector(OverworldMatcher.AnyOf(
                OverworldMatcher.ProvinceEscalationLevel,
                OverworldMatcher.WarScores
                ));
        }

        protected override bool Filter(OverworldEntity entity)
        {
            return entity.isEnabled && !entity.isDestroyed;
        }

        protected override void Execute(List<OverworldEntity> entities)
        {
            overworld.isProvinceWarCheckRequested = true;
        }
    }
}
