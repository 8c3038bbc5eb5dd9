/*
 * Equipment-context link to an indexed persistentID that starts as IDUtility.invalidID, allowing
 * lookup by that ID.
 */
using Entitas;
using Entitas.CodeGeneration.Attributes;

namespace PhantomBrigade.Game
{
    [Equipment]
    public sealed class SubsystemParentInventory: IComponent
    {
        [EntityIndex]
        public int persistentID = IDUtility.invalidID;
    }
}
