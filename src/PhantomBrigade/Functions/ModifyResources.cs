using PhantomBrigade.Data;
using PhantomBrigade.Overworld;
using System;
using System.Collections.Generic;

namespace PhantomBrigade.Functions
{
    /// <summary>
    /// Applies resource changes to the player base inventory. Changes with the check flag also
    /// lock the event option while the base can't pay for them.
    /// </summary>
    [Serializable]
    public class ModifyResources : IOverworldEventFunction
    {
        public List<DataBlockResourceChange> resourceChanges = new List<DataBlockResourceChange>();

        public void Run(OverworldEntity target, DataContainerOverworldEvent eventData)
        {
            OverworldUtility.ApplyResourceChanges(resourceChanges, IDUtility.playerBasePersistent);
        }
    }
}
