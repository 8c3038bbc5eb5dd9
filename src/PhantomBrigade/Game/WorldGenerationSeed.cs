/*
 * Persistent-context component holding one int, i; [Unique] allows only one carrier.
 */
using Entitas;
using Entitas.CodeGeneration.Attributes;

namespace PhantomBrigade.Game
{
    [Unique]
    [Persistent]
    public sealed class WorldGenerationSeed : IComponent
    {
        public int i;
    }
}
