/*
 * Spawns one pooled effect asset at a point relative to a unit, oriented by the unit's facing; a
 * missing asset or a zero scale skips the spawn.
 */
using Entitas;
using PhantomBrigade.Data;
using System;
using UnityEngine;

namespace PhantomBrigade.Functions
{
    [Serializable]
    public class CombatUnitEffectSpawn : ICombatFunctionTargeted
    {
        public DataBlockAsset asset = new DataBlockAsset();
        public Vector3 position;
        public Vector3 rotation;

        public void Run(PersistentEntity unitPersistent)
        {
            // Exit if no asset data

            if (asset == null || asset.scale == Vector3.zero)
                return;

            // Exit if unit doesn't exist

            CombatEntity unitCombat = unitPersistent.GetLinkedCombatEntity();
            if (unitCombat == null || !unitCombat.hasPosition || !unitCombat.hasRotation)
                return;

            // Get instance data

            Vector3 systemPositionBase = UnitUtilities.GetCenterPoint(unitCombat);
            // Both the offset and the direction are rotated into the unit's frame: with the unit
            // unrotated, rotation (0, 90, 0) aims the effect along +X, and position (0, 0, 1) puts
            // it one unit ahead of the center point.
            Vector3 systemPosition = systemPositionBase + unitCombat.rotation.q * position;
            Vector3 systemDirection = unitCombat.rotation.q * Quaternion.Euler(rotation) * Vector3.forward;

            // Activate asset

            AssetPoolUtility.ActivateInstance(asset.key, systemPosition, systemDirection, asset.scale);
        }
    }
}
