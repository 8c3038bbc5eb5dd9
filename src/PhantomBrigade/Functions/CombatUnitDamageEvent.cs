/*
 * Builds one combat damage event entity from these data fields for the unit given by its
 * persistent entity. The event is made in its group against the unit's combat ID and takes the
 * unit's position when it has one. Each amount becomes a component only when above zero, so zero
 * or negative values leave that component off.
 */
using System;
using PhantomBrigade.Combat.Components;
using UnityEngine;

namespace PhantomBrigade.Functions
{
    /// <summary>
    /// A damage event described in data, created against a unit by unit status effects. Only the
    /// amounts above zero are put on the event; the caller adds its facing and source.
    /// </summary>
    [Serializable]
    public class CombatUnitDamageEvent
    {
        public DamageEventGroup group = DamageEventGroup.Internal;
        public float damage;
        public bool damageNormalized;
        public float heat;
        public float stagger;
        public float concussion;
        public float impact;
        public string buildupKey;
        public float buildupAmount;
        public bool dispersed;
        public bool splash;

        public CombatEntity CreateDamageEvent(PersistentEntity unitPersistent)
        {
            CombatEntity unitCombat = IDUtility.GetLinkedCombatEntity(unitPersistent);
            // A unit outside combat still gets an event, created against the invalid ID and
            // without a position.
            int unitCombatID = unitCombat != null ? unitCombat.id.id : IDUtility.invalidID;

            CombatEntity damageEvent = CombatUtilities.CreateDamageEvent(group, unitCombatID);
            damageEvent.isDamageDispersed = dispersed;
            damageEvent.isDamageSplash = splash;

            if (unitCombat != null && unitCombat.hasPosition)
                damageEvent.AddPosition(unitCombat.position.v);

            if (damage > 0f)
            {
                // The normalized flag is set only alongside damage, since it has no meaning
                // without it.
                damageEvent.AddInflictedDamage(damage);
                damageEvent.isInflictedDamageNormalized = damageNormalized;
            }

            if (heat > 0f)
                damageEvent.AddInflictedHeat(heat);
            if (stagger > 0f)
                damageEvent.AddInflictedStagger(stagger);
            if (concussion > 0f)
                damageEvent.AddInflictedConcussion(concussion);
            if (impact > 0f)
                damageEvent.AddInflictedImpact(impact);
            // Buildup needs both a key and a positive amount; missing either skips it.
            if (!string.IsNullOrEmpty(buildupKey) && buildupAmount > 0f)
                damageEvent.AddInflictedBuildup(buildupKey, buildupAmount);

            return damageEvent;
        }
    }
}
