/*
 * Equipment-context link to a persistentID, initially IDUtility.invalidID and indexed for lookup.
 */
using Entitas;
using Entitas.CodeGeneration.Attributes;

namespace PhantomBrigade.Game
{
    [Equipment]
    public sealed class PartParentInventory: IComponent
    {
        [EntityIndex]
        public int persistentID = IDUtility.invalidID;
    }
}
