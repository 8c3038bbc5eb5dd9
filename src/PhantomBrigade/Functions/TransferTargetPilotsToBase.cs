using PhantomBrigade.Data;
using PhantomBrigade.Overworld;
using System;

namespace PhantomBrigade.Functions
{
    /// <summary>
    /// Moves the living pilots of the event target (and any virtual pilots it describes) to the
    /// player base.
    /// </summary>
    [Serializable]
    public class TransferTargetPilotsToBase : IOverworldEventFunction
    {
        public void Run(OverworldEntity target, DataContainerOverworldEvent eventData)
        {
            OverworldIndirectFunctions.TransferPilotsFromTarget(target);
        }
    }
}
