/*
 * Persistent-context component storing a persistentID, initially IDUtility.invalidID, with no
 * entity index.
 */
using Entitas;

namespace PhantomBrigade.Game
{
    [Persistent]
    public sealed class EntityLinkPilot : IComponent
    {
        public int persistentID = IDUtility.invalidID;
    }
}
