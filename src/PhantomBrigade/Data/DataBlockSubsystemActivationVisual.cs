using Rewired;
using UnityEngine;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// Holds activation visuals: the root asset is null by default, the local asset is created up
    /// front, and socket, hardpoint and transform overrides are optional.
    /// </summary>
    public class DataBlockSubsystemActivationVisual
    {
        public DataBlockAssetFactionBased root;
        public DataBlockAssetFactionBased local = new DataBlockAssetFactionBased();
        public string localSocketOverride;
        public string localHardpointOverride;
        public DataBlockTransformOverride localTransformOverride;
    }
}
