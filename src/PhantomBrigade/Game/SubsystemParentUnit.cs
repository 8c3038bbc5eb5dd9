/*
 * Equipment-context link pairing a socket string with an indexed persistentID whose default is
 * IDUtility.invalidID.
 */
using Entitas;
using Entitas.CodeGeneration.Attributes;

namespace PhantomBrigade.Game
{
    [Equipment]
    public sealed class SubsystemParentUnit: IComponent
    {
        public string socket;
        [EntityIndex]
        public int persistentID = IDUtility.invalidID;
    }
}
