/*
 * Spawns the same pooled asset once per sequence entry around a unit, each spawn with its own
 * delay. A base point and orientation are built from the unit and the top-level offsets, and every
 * entry is then offset and rotated within that base frame.
 */
using Entitas;
using PhantomBrigade.Data;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PhantomBrigade.Functions
{
    [Serializable]
    public class CombatUnitEffectSpawnSequence : ICombatFunctionTargeted
    {
        /// <summary>
        /// One spawn in the sequence; its position and rotation are relative to the base frame, not
        /// to the unit.
        /// </summary>
        public class EffectSequenceEntry
        {
            public float delay;
            public Vector3 position;
            public Vector3 rotation;
        }

        public DataBlockAsset asset = new DataBlockAsset();
        public Vector3 position;
        public Vector3 rotation;
        public List<EffectSequenceEntry> sequence = new List<EffectSequenceEntry>();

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
            Vector3 systemPositionOffset = unitCombat.rotation.q * position;
            Vector3 systemPosition = systemPositionBase + systemPositionOffset;
            // LookRotation keeps only the forward direction with world up, so any roll from the
            // unit or from rotation is dropped.
            Quaternion systemRotation = Quaternion.LookRotation(unitCombat.rotation.q * Quaternion.Euler(rotation) * Vector3.forward);

            // Spawn sequence

            for (int i = 0, iCount = sequence.Count; i < iCount; i++)
            {
                EffectSequenceEntry entry = sequence[i];
                Vector3 entryPosition = systemPosition + systemRotation * entry.position;
                Quaternion entryRotation = systemRotation * Quaternion.Euler(entry.rotation);
                // Delays are limited to 0..5 seconds, so an entry with delay 8 spawns after 5.
                float entryDelay = Mathf.Clamp(entry.delay, 0f, 5f);

                AssetPoolUtility.ActivateInstance(asset.key, entryPosition, entryRotation * Vector3.forward, asset.scale, delay: entryDelay);
            }
        }
    }
}
