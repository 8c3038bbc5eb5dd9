using PhantomBrigade.Data;
using System;
using UnityEngine;

namespace PhantomBrigade.Functions
{
    /// <summary>
    /// Inflicts area damage around the unit's center, moved by an offset in the unit's local frame.
    /// The unit itself is the source of the damage and is spared.
    /// </summary>
    [Serializable]
    public class CombatAreaOfEffect : ICombatFunctionTargeted
    {
        public float radius = 10f;
        public Vector3 offset;
        public float exponent = 1f;
        public float integrity;
        public float concussion;
        public float heat;
        public float stagger;
        public string fxOnHit;

        public void Run(PersistentEntity unitPersistent)
        {
            CombatEntity unitCombat = unitPersistent.GetLinkedCombatEntity();
            if (unitCombat == null || !unitCombat.hasPosition)
                return;

            Vector3 position = unitCombat.position.v;
            if (unitCombat.hasLocalCenterPoint)
                position += unitCombat.GetCenterOffset();
            if (unitCombat.hasRotation)
                position += unitCombat.rotation.q * offset;

            int level = unitCombat.hasLevel ? unitCombat.level.i : 0;
            OverlapUtility.OnAreaOfEffectAgainstUnits(position, radius, exponent, integrity, concussion, heat, stagger, fxOnHit, null, unitCombat, level, damageUnitSource: false);
        }
    }
}
