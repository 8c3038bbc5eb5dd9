/*
 * Holds one scale vector for a projectile asset, one on each axis by default.
 */
using UnityEngine;

namespace PhantomBrigade.Data
{
    public class DataBlockProjectileAssetSize
    {
        public Vector3 scale = new Vector3(1f, 1f, 1f);
    }
}
