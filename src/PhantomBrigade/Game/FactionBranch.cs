/*
 * Persistent-context component holding one string, s, with no index on it.
 */
using Entitas;

namespace PhantomBrigade.Game
{
    [Persistent]
    public sealed class FactionBranch : IComponent
    {
        public string s;
    }
}
