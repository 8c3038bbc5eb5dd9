/*
 * Destroys the unit's parts in the listed sockets. Each part found has its barrier and integrity
 * zeroed and its full stat values recorded as lost, the unit's visuals are told, and the part is
 * then passed to EquipmentUtility.OnPartDestruction; socket names with no part are skipped.
 */
using PhantomBrigade.Data;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PhantomBrigade.Functions
{
    [Serializable]
    public class CombatUnitDestroyParts : ICombatFunctionTargeted
    {
        public HashSet<string> sockets = new HashSet<string>();

        public void Run(PersistentEntity unitPersistent)
        {
            CombatEntity unitCombat = unitPersistent.GetLinkedCombatEntity();
            if (unitCombat == null)
                return;

            // Fetched once and passed to every GetPartInUnit lookup in the loop.
            HashSet<EquipmentEntity> parts = EquipmentUtility.GetPartsInUnit(unitPersistent);

            foreach (string socket in sockets)
            {
                EquipmentEntity part = unitPersistent.GetPartInUnit(socket, false, parts);
                if (part == null)
                    continue;

                part.ReplaceBarrierNormalized(0f);
                part.ReplaceIntegrityNormalized(0f);

                float barrierValue = DataHelperStats.GetCachedStatForPart("barrier", part);
                float integrityValue = DataHelperStats.GetCachedStatForPart("hp", part);
                
                // These fields are overwritten, not summed, so after several sockets they hold
                // only the last part's values: if that part had barrier 40 and hp 120, those are
                // what remain.
                unitCombat.executionHistory.values.lostBarrier = barrierValue;
                unitCombat.executionHistory.values.lostIntegrity = integrityValue;

                if (unitCombat.hasCombatView)
                {
                    unitCombat.combatView.view.gameObject.GetComponentInChildren<IUnitVisualManager>().OnIntegrityChange(socket, 0f);
                }

                EquipmentUtility.OnPartDestruction(unitCombat, null, unitPersistent, part, "front");
            }
        }
    }
}
