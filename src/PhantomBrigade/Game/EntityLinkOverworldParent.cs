/*
 * Persistent-context link whose overworldID starts as IDUtility.invalidID; [EntityIndex] lets
 * entities be looked up by that ID.
 */
using Entitas;
using Entitas.CodeGeneration.Attributes;

namespace PhantomBrigade.Game
{
    [Persistent]
    public sealed class EntityLinkOverworldParent : IComponent
    {
        [EntityIndex]
        public int overworldID = IDUtility.invalidID;
    }
}
