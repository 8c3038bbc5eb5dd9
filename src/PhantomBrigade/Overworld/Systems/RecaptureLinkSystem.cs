/*
 * When recapture progress is added or removed, computes a 0 to 1 fraction of time remaining and
 * passes it, with the on or off state, to the view. It then refreshes the overlay and the
 * selection info.
 */
using System.Collections.Generic;
using Entitas;
using PhantomBrigade.Data;

namespace PhantomBrigade.Overworld.Systems
{
    public class RecaptureLinkSystem : ReactiveSystem<OverworldEntity>
    {
        public RecaptureLinkSystem(Contexts contexts) : base(contexts.overworld)
        {
        }

        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            return context.CreateCollector(OverworldMatcher.RecaptureProgress.AddedOrRemoved());
        }

        protected override bool Filter(OverworldEntity entity)
        {
            return entity.hasOverworldView;
        }

        protected override void Execute(List<OverworldEntity> entities)
        {
            for (var i = 0; i < entities.Count; i++)
            {
                var e = entities[i];

                var state = e.hasRecaptureProgress;
                // On removal, the state is false and progress stays 0.
                var progressRelative = 0f;
                if (state)
                {
                    // A floor of 0.01 prevents division by zero. For example, a duration of 60
                    // with 15 remaining gives 0.25, and a remaining time above the duration clamps
                    // to 1.
                    float progressTotal = UnityEngine.Mathf.Max(0.01f, DataShortcuts.escalation.recaptureDuration);
                    float progressRemaining = e.recaptureProgress.timeRemaining;
                    progressRelative = UnityEngine.Mathf.Clamp01(progressRemaining / progressTotal);
                }
                
                e.overworldView.view?.OnRecaptureChange(state, progressRelative);
                CIViewOverworldOverlays.ins.OnEntityChange(e);
                CIViewOverworldSelectionInfo.ins.OnEntityRefreshIfCurrent(e);
            }
        }
    }
}
