/*
 * Forwards changes to planned actions to the combat timeline. Any action entity that gains or
 * loses an owner, start time or duration is collected. Each one that still has all three and is
 * not an extrapolated move is traced from its owning combat unit to the linked persistent unit.
 * The timeline is then told about that unit id and action id. The unit tabs are redrawn after
 * every batch.
 */
using System.Collections.Generic;
using Entitas;


namespace PhantomBrigade.Combat.Systems
{
    public class CombatUILinkTimeline : ReactiveSystem<ActionEntity>
    {
        readonly CombatContext combat;
        readonly PersistentContext persistent;
        
        public CombatUILinkTimeline(Contexts contexts) : base(contexts.action)
        {
            combat = contexts.combat;
            persistent = contexts.persistent;
        }

        protected override bool Filter(ActionEntity entity)
        {
            return true;
        }

        protected override ICollector<ActionEntity> GetTrigger(IContext<ActionEntity> context)
        {
            // Removals trigger too, but an entity that lost one of these components fails the
            // check in Execute and only gets the tab redraw.
            return context.CreateCollector(ActionMatcher.AnyOf(ActionMatcher.ActionOwner, ActionMatcher.StartTime, ActionMatcher.Duration).AddedOrRemoved());
        }

        protected override void Execute(List<ActionEntity> entities)
        {
            for (int i = 0; i < entities.Count; i++)
            {
                ActionEntity entity = entities[i];

                // Skips the extrapolated moves added at simulation start.
                if (entity.hasActionOwner && entity.hasStartTime && entity.hasDuration && !entity.isMovementExtrapolated)
                {
                    // The owner is looked up by combat id, and its persistent twin through
                    // contextLinkPersistent; the chain expects both links to resolve.
                    var combatUnitEntity = combat.GetEntityWithId(entity.actionOwner.combatID);
                    var persistentUnitEntity = persistent.GetEntityWithId(combatUnitEntity.contextLinkPersistent.id);

                    var persistentEntityID = persistentUnitEntity.id.id;
                    var actionEntityID = entity.id.id;

                    // Create an event for the timeline
                    CIViewCombatTimeline.ins.OnPlannedActionChange(persistentEntityID, actionEntityID);
                }
            }

            // Update the unit tabs always
            CIViewCombatMode.ins.RedrawUnitTabs();
        }
    }
}
