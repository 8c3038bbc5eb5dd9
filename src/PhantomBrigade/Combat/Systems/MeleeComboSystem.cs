/*
 * Unlocks the melee_combo achievement once destroyed friendly actions with melee contacts account
 * for at least three wrecked targets. Each time any action gains Destroyed, it scans every action
 * in the destroyed group, not only the new ones. It keeps actions owned by a friendly unit that
 * recorded melee contacts, and counts the contacts whose persistent entity is wrecked.
 */
using System.Collections.Generic;
using Entitas;
using PhantomBrigade.Combat.Components;

namespace PhantomBrigade.Combat.Systems
{
    public class MeleeComboSystem : ReactiveSystem<ActionEntity>
    {
        /// <summary>
        /// Static, so the group set by the most recently constructed instance is shared by all
        /// instances.
        /// </summary>
        static IGroup<ActionEntity> actionGroup;
        
        public MeleeComboSystem(Contexts contexts) : base(contexts.action)
        {
            actionGroup = contexts.action.GetGroup(ActionMatcher.AllOf(ActionMatcher.Destroyed));
        }

        protected override ICollector<ActionEntity> GetTrigger(IContext<ActionEntity> context)
        {
            return context.CreateCollector(ActionMatcher.Destroyed.Added());
        }
        
        protected override bool Filter(ActionEntity entity)
        {
            return true;
        }

        protected override void Execute(List<ActionEntity> entities)
        {
            int killCount = 0;
            // The count runs over the whole destroyed group, so contacts of earlier destroyed
            // actions keep counting for as long as those actions remain in the group.
            foreach (ActionEntity actionEntity in actionGroup)
            {
                if (!actionEntity.hasActionOwner)
                    continue;
                
                bool unitFriendly = CombatUIUtility.IsUnitFriendly(IDUtility.GetCombatEntity(actionEntity.actionOwner.combatID).GetLinkedPersistentEntity());
                if (!actionEntity.hasMovementMeleeContacts || !unitFriendly)
                    continue;

                foreach (int id in actionEntity.movementMeleeContacts.combatIDs)
                {
                    PersistentEntity pEnt = IDUtility.GetCombatEntity(id).GetLinkedPersistentEntity();
                    if (pEnt.isWrecked)
                        killCount++;
                }
            }

            // Example: two friendly melee actions with two and one wrecked contacts give 3 and
            // unlock. A wrecked target listed by two actions counts twice.
            if(killCount >= 3)
                AchievementHelper.UnlockAchievement("melee_combo");
        }
    }
}
