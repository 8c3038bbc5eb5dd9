/*
 * Indexes entities by compositeInstanceKey through EntityIndex, and stores blueprintKey and
 * unitKey strings alongside it.
 */
using Entitas;
using Entitas.CodeGeneration.Attributes;

namespace PhantomBrigade.Combat.Components
{
    [Combat]
    public sealed class UnitCompositeLink : IComponent
    {
        [EntityIndex] public string compositeInstanceKey;

        public string blueprintKey;
        public string unitKey;
    }
}
