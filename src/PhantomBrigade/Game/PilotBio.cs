/*
 * Persistent-context component holding a single string, s, per entity.
 */
using Entitas;

namespace PhantomBrigade.Game
{
    [Persistent]
    public sealed class PilotBio : IComponent
    {
        public string s;
    }
}
