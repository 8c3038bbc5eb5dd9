/*
 * Reactive systems that forward overworld and persistent component changes to the entity's view
 * object and refresh the overworld UI panels. Each system collects on one component (mostly on
 * both add and remove) and filters for entities with a view. For persistent entities, it filters
 * for the overworld tag and a link, and the linked overworld entity must also have a view. The
 * view is hard-cast to a link interface, so it must implement that interface. The ?. only covers a
 * null view.
 */
using System.Collections.Generic;

using Entitas;
using PhantomBrigade.Linking;

namespace PhantomBrigade.Overworld.Systems
{
    /// <summary>
    /// When EventsAvailable is removed, the view gets null instead of keys; overlays refresh either
    /// way.
    /// </summary>
    public class EventsAvailableLinkSystem : ReactiveSystem<OverworldEntity>
    {
        public EventsAvailableLinkSystem(Contexts contexts) : base(contexts.overworld) { }

        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            return context.CreateCollector(OverworldMatcher.EventsAvailable.AddedOrRemoved());
        }

        protected override bool Filter(OverworldEntity entity)
        {
            return entity.hasOverworldView;
        }

        protected override void Execute(List<OverworldEntity> entities)
        {
            for (int i = 0; i < entities.Count; i++)
            {
                var entity = entities[i];
                ((IOverworldEventsAvailableLink)entity.overworldView.view)?.OnEventsAvailable(entity.hasEventsAvailable ? entity.eventsAvailable.keys : null);
                CIViewOverworldOverlays.ins.OnEntityChange(entity);
            }
        }
    }

    public class CloakingLinkSystem : ReactiveSystem<OverworldEntity>
    {
        public CloakingLinkSystem(Contexts contexts) : base(contexts.overworld) { }

        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            return context.CreateCollector(OverworldMatcher.Cloaked.AddedOrRemoved());
        }

        protected override bool Filter(OverworldEntity entity)
        {
            return entity.hasOverworldView;
        }

        /// <summary>
        /// The current cloaked flag is passed, so adding and removing share one call.
        /// </summary>
        protected override void Execute(List<OverworldEntity> entities)
        {
            for (int i = 0; i < entities.Count; i++)
            {
                var entity = entities[i];
                ((IOverworldCloakingLink)entity.overworldView.view)?.OnCloaking(entity.isCloaked);
            }
        }
    }

    public class DeploymentLinkSystem : ReactiveSystem<OverworldEntity>
    {
        public DeploymentLinkSystem(Contexts contexts) : base(contexts.overworld) { }

        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            return context.CreateCollector(OverworldMatcher.Deployed.AddedOrRemoved());
        }

        protected override bool Filter(OverworldEntity entity)
        {
            return entity.hasOverworldView;
        }

        protected override void Execute(List<OverworldEntity> entities)
        {
            var playerBase = IDUtility.playerBaseOverworld;
            for (int i = 0; i < entities.Count; i++)
            {
                var entity = entities[i];
                ((IOverworldDeploymentLink)entity.overworldView.view)?.OnDeployment(entity.isDeployed);
                // The roster option refresh runs only when the changed entity is the player base.
                if (entity == playerBase)
                {
                    CIViewOverworldRoster.ins.RefreshOptionAvailability();
                }
            }
        }
    }

    /// <summary>
    /// Plain-matcher collector: fires when Faction is added or replaced. A missing or viewless
    /// linked overworld entity is skipped.
    /// </summary>
    public class PersistentFactionLinkSystem : ReactiveSystem<PersistentEntity>
    {
        public PersistentFactionLinkSystem(Contexts contexts) : base(contexts.persistent) { }

        protected override ICollector<PersistentEntity> GetTrigger(IContext<PersistentEntity> context)
        {
            return context.CreateCollector(PersistentMatcher.Faction);
        }

        protected override bool Filter(PersistentEntity entity)
        {
            return entity.isOverworldTag && entity.hasContextLinkOverworld;
        }

        protected override void Execute(List<PersistentEntity> entities)
        {
            for (int i = 0; i < entities.Count; i++)
            {
                var entity = entities[i];
                var overworldEntity = entity.GetLinkedOverworldEntity();
                if (overworldEntity == null || !overworldEntity.hasOverworldView)
                    continue;
                
                ((IPersistentFactionLink)overworldEntity.overworldView.view)?.OnFactionChange(entity.faction.s);
                CIViewOverworldOverlays.ins.OnEntityChange(overworldEntity);
                CIViewOverworldSelectionInfo.ins.OnEntityRefreshIfCurrent(overworldEntity);
            }
        }
    }

    /// <summary>
    /// The view gets true while combat units exist and false after they are removed; overlays and
    /// the current selection panel refresh too.
    /// </summary>
    public class PersistentGarrisonLinkSystem : ReactiveSystem<PersistentEntity>
    {
        public PersistentGarrisonLinkSystem(Contexts contexts) : base(contexts.persistent) { }

        protected override ICollector<PersistentEntity> GetTrigger(IContext<PersistentEntity> context)
        {
            return context.CreateCollector(PersistentMatcher.CombatUnits.AddedOrRemoved());
        }

        protected override bool Filter(PersistentEntity entity)
        {
            return entity.isOverworldTag && entity.hasContextLinkOverworld;
        }

        protected override void Execute(List<PersistentEntity> entities)
        {
            for (int i = 0; i < entities.Count; i++)
            {
                var entity = entities[i];
                var overworldEntity = entity.GetLinkedOverworldEntity();
                if (overworldEntity == null || !overworldEntity.hasOverworldView)
                    continue;
                
                ((IPersistentGarrisonLink)overworldEntity.overworldView.view)?.OnGarrisonChange(entity.hasCombatUnits);
                CIViewOverworldOverlays.ins.OnEntityChange(overworldEntity);
                CIViewOverworldSelectionInfo.ins.OnEntityRefreshIfCurrent(overworldEntity);
            }
        }
    }
}
