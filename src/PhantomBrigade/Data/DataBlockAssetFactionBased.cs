/*
 * Names an asset for each side with key and keyEnemy, adds a hue offset for each side, and has a
 * scale that defaults to one.
 */
using UnityEngine;

namespace PhantomBrigade.Data
{
    public class DataBlockAssetFactionBased
    {
        public string key;
        public string keyEnemy;
        public DataBlockFloat01 hueOffset;
        public DataBlockFloat01 hueOffsetEnemy;
        public Vector3 scale = new Vector3(1f, 1f, 1f);
    }
}
