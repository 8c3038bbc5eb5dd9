using System.Collections.Generic;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// A biome of combat areas: the terrain layers with their textures, and the slots that pick a
    /// layer each with its colour offsets and blending.
    /// </summary>
    public class DataContainerCombatBiome : DataContainer
    {
        public SortedDictionary<string, DataBlockCombatBiomeLayer> layers;
        public List<DataBlockCombatBiomeSlot> slots;

        /// <summary>
        /// Loads the textures of every layer.
        /// </summary>
        public override void OnAfterDeserialization (string key)
        {
            base.OnAfterDeserialization (key);
            if (layers == null)
                return;

            foreach (var kvp in layers)
            {
                kvp.Value?.albedoSmoothness?.OnAfterDeserialization ();
                kvp.Value?.normalHeight?.OnAfterDeserialization ();
            }
        }

        public override void OnBeforeSerialization ()
        {
            base.OnBeforeSerialization ();
            if (layers == null)
                return;

            foreach (var kvp in layers)
            {
                kvp.Value?.albedoSmoothness?.OnBeforeSerialization ();
                kvp.Value?.normalHeight?.OnBeforeSerialization ();
            }
        }
    }
}
