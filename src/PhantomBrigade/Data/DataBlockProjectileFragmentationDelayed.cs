/*
 * Holds settings for splitting a projectile into fragments after a delay, plus a rotation limit
 * toward a target. By default there are two fragments after 0.5 with angle 30 and one generation.
 * damageSplit starts true, lifetimeReset starts false, and fxKey is fx_projectile_pop.
 * targetUnitFiltered and rotationToTarget stay null unless set.
 */
using UnityEngine;

namespace PhantomBrigade.Data
{
    public class DataBlockRotationToTarget
    {
        public float rotationLimit = 90f;
    }

    public class DataBlockSubsystemProjectileFragmentationDelayed
    {
        public int count = 2;
        public float time = 0.5f;
        public float angle = 30f;
        public int generationLimit = 1;
        public float angleMin;
        public float scatterUniformity;
        public float addedSpeed;
        public bool damageSplit = true;
        public bool lifetimeReset = false;
        public string fxKey = "fx_projectile_pop";
        public string subsystemOverride;
        public bool subsystemOverridesDamage = false;
        public DataBlockScenarioSubcheckUnitFilter targetUnitFiltered;
        public DataBlockRotationToTarget rotationToTarget;
    
    }
}
