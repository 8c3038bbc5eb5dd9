using PhantomBrigade.Data;
using System;

namespace PhantomBrigade.Functions
{
    /// <summary>
    /// Starts an overworld action described by the event, with the player base as its source and
    /// the event target as its target.
    /// </summary>
    [Serializable]
    public class StartAction : IOverworldEventFunction
    {
        public DataBlockOverworldActionInstanceData data = new DataBlockOverworldActionInstanceData();

        public void Run(OverworldEntity target, DataContainerOverworldEvent eventData)
        {
            OverworldActionUtility.InstantiateOverworldActionFromData(IDUtility.playerBaseOverworld, target, data);
        }
    }
}
