/*
 * Assigns a biome layer by key together with an HSV tint vector and a blending pair.
 */
using UnityEngine;

namespace PhantomBrigade.Data
{
    public class DataBlockCombatBiomeSlot
    {
        public string layerKey;
        public Vector4 hsv = new Vector4(0f, 0.5f, 0.5f, 0f);
        public Vector2 blending = new Vector2(0.5f, 0.5f);
    }
}
