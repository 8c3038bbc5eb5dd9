/*
 * Pairs the two textures of one biome layer: albedo with smoothness, and normal with height.
 */
using UnityEngine;

namespace PhantomBrigade.Data
{
    public class DataBlockCombatBiomeLayer
    {
        public DataBlockResourceTexture albedoSmoothness = new DataBlockResourceTexture();
        public DataBlockResourceTexture normalHeight = new DataBlockResourceTexture();
    }
}
