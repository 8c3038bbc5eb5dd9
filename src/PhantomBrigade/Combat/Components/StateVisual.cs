using Entitas;
using Entitas.CodeGeneration.Attributes;

namespace PhantomBrigade.Combat.Components
{
    /// <summary>
    /// Stores a single string key as a component on a Combat entity.
    /// </summary>
    [Combat]
    public sealed class StateVisual : IComponent
    {
        public string key;
    }
}
