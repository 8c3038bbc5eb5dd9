/*
 * Plain data holders for beam subsystems. The first stores distance, radius, timing and fold-out
 * values plus visual names that can differ by faction. The second references body, impact and
 * reflection assets, a status buildup and a reflection angle limit.
 */
using UnityEngine;
using Sirenix.OdinInspector;
using PhantomBrigade.Game;

namespace PhantomBrigade.Data
{
    public class DataBlockSubsystemBeam
    {
        public float maxDistance;
        public float damageRadius;
        public float secondsToFullDamage;
        public float foldoutSpeed;

        public bool visualByFaction;
        public string visualName;
        public string visualNameEnemy;
    }

    public class DataBlockSubsystemBeam_V2
    {
        public DataBlockAssetProjectile body;
        public DataBlockAssetFactionBased impact;
        public DataBlockAssetFactionBased reflection;

        public DataBlockSubsystemStatusBuildup statusBuildup;

        public float reflectionAngleLimit = 180f;
    }
}
