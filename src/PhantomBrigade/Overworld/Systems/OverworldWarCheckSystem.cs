/*
 * When the war check request flag is added, clears it and recomputes war candidates from the
 * overworld and persistent contexts over every province-tagged persistent entity.
 */
using System.Collections.Generic;
using Entitas;
using PhantomBrigade.Data;
using UnityEngine;

namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldWarCheckSystem : ReactiveSystem<OverworldEntity>
    {
        /// <summary>
        /// Static and built from Contexts.sharedInstance when the class initializes, not from the
        /// constructor's contexts.
        /// </summary>
        private static readonly IGroup<PersistentEntity> provinces = Contexts.sharedInstance.persistent.GetGroup(PersistentMatcher.ProvinceTag);

        private readonly OverworldContext overworld;
        private readonly PersistentContext persistent;

        public OverworldWarCheckSystem(Contexts contexts) : base(contexts.overworld)
        {
            overworld = contexts.overworld;
            persistent = contexts.persistent;
        }

        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            return context.CreateCollector(OverworldMatcher.ProvinceWarCheckRequested.Added());
        }

        protected override bool Filter(OverworldEntity entity)
        {
            return true;
        }

        protected override void Execute(List<OverworldEntity> entities)
        {
            // Cleared first so that a later request can add the flag again and retrigger this
            // system.
            overworld.isProvinceWarCheckRequested = false;
            OverworldUtility.UpdateWarCandidates(overworld, persistent, provinces);
        }
    }
}
