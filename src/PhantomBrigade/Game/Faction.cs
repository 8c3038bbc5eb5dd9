/*
 * Persistent-context component holding string s, with [EntityIndex] so entities can be found by
 * that value.
 */
using Entitas;
using Entitas.CodeGeneration.Attributes;

namespace PhantomBrigade.Game
{
    [Persistent]
    public sealed class Faction : IComponent
    {
        [EntityIndex]
        public string s;
    }
}
