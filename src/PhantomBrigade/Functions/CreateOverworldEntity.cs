using PhantomBrigade.Data;
using PhantomBrigade.Overworld;
using System;

namespace PhantomBrigade.Functions
{
    /// <summary>
    /// Spawns a site or unit described by the event, with the player base as its source and the
    /// event target as its target; later steps find it by the spawn lookup key.
    /// </summary>
    [Serializable]
    public class CreateOverworldEntity : IOverworldEventFunction
    {
        public DataBlockOverworldEventSpawnData data = new DataBlockOverworldEventSpawnData();

        public void Run(OverworldEntity target, DataContainerOverworldEvent eventData)
        {
            OverworldIndirectFunctions.CreateOverworldEntity(IDUtility.playerBaseOverworld, target, data, eventData?.key);
        }
    }
}
