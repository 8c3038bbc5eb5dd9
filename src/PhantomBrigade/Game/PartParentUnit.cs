/*
 * Equipment-context link pairing a socket string with an indexed persistentID that starts as
 * IDUtility.invalidID.
 */
using Entitas;
using Entitas.CodeGeneration.Attributes;

namespace PhantomBrigade.Game
{
    [Equipment]
    public sealed class PartParentUnit: IComponent
    {
        public string socket;
        [EntityIndex]
        public int persistentID = IDUtility.invalidID;
    }
}
