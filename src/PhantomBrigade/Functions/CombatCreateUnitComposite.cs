using PhantomBrigade.Data;
using System;
using UnityEngine;

namespace PhantomBrigade.Functions
{
    /// <summary>
    /// Spawns a composite unit from a blueprint at the target (the center of the area when the
    /// target can't be resolved), facing the target direction. Friendly composites are handed to
    /// the player's faction once spawned.
    /// </summary>
    [Serializable]
    public class CombatCreateUnitComposite : ICombatFunction
    {
        public string blueprintKey;
        public string instanceKey;
        public int level = 1;
        public bool friendly;
        public TargetFromSource target;

        public void Run()
        {
            if (string.IsNullOrEmpty(blueprintKey))
                return;

            Vector3 position = new Vector3(150f, 0f, 150f);
            Vector3 direction = Vector3.forward;
            if (target != null && ScenarioUtility.GetTarget(null, target, out var targetPosition, out var targetDirection, out var targetEntity))
            {
                position = targetPosition;
                direction = targetDirection;
            }

            string instanceName = string.IsNullOrEmpty(instanceKey) ? blueprintKey : instanceKey;
            var rotation = direction.sqrMagnitude > 0f ? Quaternion.LookRotation(direction) : Quaternion.identity;
            var root = UnitUtilities.CreateCompositeUnit(blueprintKey, instanceName, position, rotation, level);
            if (root == null || !friendly)
                return;

            foreach (var unitCombat in Contexts.sharedInstance.combat.GetEntities())
            {
                if (!unitCombat.hasUnitCompositeLink || unitCombat.unitCompositeLink.compositeInstanceKey != instanceName)
                    continue;

                var unitPersistent = unitCombat.GetLinkedPersistentEntity();
                if (unitPersistent != null)
                    unitPersistent.ReplaceFaction(Factions.player);
            }
        }
    }
}
