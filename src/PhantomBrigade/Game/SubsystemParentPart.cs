using Entitas;
using Entitas.CodeGeneration.Attributes;

namespace PhantomBrigade.Game
{
    [Equipment]
    public sealed class SubsystemParentPart : IComponent
    {
        public string hardpoint;                                        // Hardpoint tag within part
        /// <summary>
        /// Indexed by equipmentID rather than persistentID, unlike the other parent links.
        /// </summary>
        [EntityIndex]
        public int equipmentID = IDUtility.invalidID;     // Eq ID of the part
    }
}
