/*
 * Sets or shifts the health fraction of a unit's intact damageable parts, optionally only those in
 * the listed sockets. For each part it blends current integrity and barrier into one fraction,
 * weighted by the part's hp and barrier stats, applies value to it, and writes the result back to
 * both.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using PhantomBrigade.Data;

namespace PhantomBrigade.Functions
{
    [Serializable]
    public class CombatUnitIntegrityChange : ICombatFunctionTargeted
    {
        public float value;
        public bool offset;
        public HashSet<string> sockets;

        /// <summary>
        /// Shared scratch list, cleared and refilled on every call, so the parts are iterated from
        /// a copy of the set.
        /// </summary>
        private static List<EquipmentEntity> partsModified = new List<EquipmentEntity>();

        public void Run(PersistentEntity unitPersistent)
        {
            CombatEntity unitLinkedCombat = unitPersistent.GetLinkedCombatEntity();

            if (unitLinkedCombat == null)
                return;

            var partsSet = EquipmentUtility.GetPartsInUnit(unitPersistent);
            if (partsSet == null || partsSet.Count == 0)
                return;

            partsModified.Clear();
            partsModified.AddRange(partsSet);

            foreach (var part in partsModified)
            {
                if (part == null)
                    continue;
                
                if (!EquipmentUtility.IsPartTaggedAs(part, "type_damageable"))
                    continue;

                if (part.isDestroyed)
                    continue;

                // A null socket set means all sockets.
                if (sockets != null && !sockets.Contains(part.partParentUnit.socket))
                    continue;

                float partHP = DataHelperStats.GetCachedStatForPart("hp", part);
                float partBarrier = DataHelperStats.GetCachedStatForPart("barrier", part);

                // Both stats take the combined fraction, so it reads back unchanged: value 0.5
                // stores 0.5 integrity and 0.5 barrier. With no hp everything goes to barrier.
                float valueCurrentIntegrity = part.integrityNormalized.f;
                float valueCurrentBarrier = part.barrierNormalized.f;
                float valueCurrentTotal = (valueCurrentIntegrity * partHP + valueCurrentBarrier * partBarrier) / (partHP + partBarrier);

                // Worked example: hp 100, barrier 50, integrity 1 and barrier 0 blend to 100 / 150
                // = 0.667; offset -0.2 then gives 0.467 for both, while a non-offset value of 1.3
                // clamps to 1.
                if (offset)
                    valueCurrentTotal = Mathf.Clamp01(valueCurrentTotal + value);
                else
                    valueCurrentTotal = Mathf.Clamp01(value);

                valueCurrentIntegrity = partHP <= 0f ? 0f : valueCurrentTotal;
                valueCurrentBarrier = valueCurrentTotal;

                part.ReplaceIntegrityNormalized(valueCurrentIntegrity);
                part.ReplaceBarrierNormalized(valueCurrentBarrier);
            }
        }
    }
}
