/*
 * Passes the current target unit to the combat UI controller whenever UnitTargeted is added or
 * removed. The target is read from the combat context and is null when nothing is targeted; the
 * linked persistent entity is what the controller receives.
 */
using System.Collections.Generic;
using Entitas;
using PhantomBrigade.Input.Components;
using UnityEngine;

namespace PhantomBrigade.Combat.Systems
{
    public class CombatUILinkUnitTargeting : ReactiveSystem<CombatEntity>
    {
        IGroup<CombatEntity> unitsGroup;

        readonly CombatContext combat;
        readonly PersistentContext persistent;
        readonly InputContext input;

        public CombatUILinkUnitTargeting(Contexts contexts) : base(contexts.combat)
        {
            combat = contexts.combat;
            persistent = contexts.persistent;
            input = contexts.input;
            unitsGroup = contexts.combat.GetGroup(CombatMatcher.UnitTag);
        }

        protected override ICollector<CombatEntity> GetTrigger(IContext<CombatEntity> context)
        {
            return context.CreateCollector(CombatMatcher.UnitTargeted.AddedOrRemoved());
        }

        protected override bool Filter(CombatEntity entity)
        {
            // All triggered entities pass, since the target comes from the context.
            return true;
        }

        protected override void Execute(List<CombatEntity> entities)
        {
            // Passes null when there is no target, so the controller is also told when targeting
            // ends.
            CombatEntity combatTargetedUnit = combat.hasUnitTargeted ? combat.GetEntityWithId(combat.unitTargeted.id) : null;
            PersistentEntity persistentTargetedUnit = IDUtility.GetLinkedPersistentEntity(combatTargetedUnit);

            CIControllerCombat.OnTargetUnitChange(persistentTargetedUnit);
        }
    }
}
