/*
 * Passes each change of an entity's ObserverVisionRangeMultiplier on to its overworld view.
 * Whenever the component is added or replaced, enabled and non-destroyed entities that have a view
 * get OnVisionRangeMultiplier with the component's current value.
 */
using System.Collections.Generic;

using Entitas;
using PhantomBrigade.Overworld.Components;
using PhantomBrigade.Overworld.Systems;
using PhantomBrigade.Overworld.View;
using UnityEngine;

namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldObserverVisionRangeLinkSystem : ReactiveSystem<OverworldEntity>
    {
        readonly OverworldContext overworld;

        public OverworldObserverVisionRangeLinkSystem(Contexts context) : base(context.overworld)
        {
            overworld = context.overworld;
        }

        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            return context.CreateCollector(OverworldMatcher.ObserverVisionRangeMultiplier);
        }

        protected override bool Filter(OverworldEntity entity)
        {
            // The conditions are rechecked here because an entity may have lost the component, its
            // view or its enabled state after it was collected.
            return entity.isEnabled && !entity.isDestroyed && entity.hasObserverVisionRangeMultiplier && entity.hasOverworldView;
        }

        protected override void Execute(List<OverworldEntity> entities)
        {
            foreach (var entity in entities)
            {
                // Only current is sent, so the view follows the eased value tick by tick rather
                // than jumping to the target.
                float rangePercentage = entity.observerVisionRangeMultiplier.current;
                OverworldView view = entity.overworldView.view;
                // A view component can hold a null view, and such entities are skipped.
                if (view != null)
                {
                    view.OnVisionRangeMultiplier(rangePercentage);
                }
            }
        }
    }
}
