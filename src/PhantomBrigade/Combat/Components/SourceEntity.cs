using Entitas;

namespace PhantomBrigade.Combat.Components
{
    /// <summary>
    /// Refers to another Combat entity through that entity's integer combatID.
    /// </summary>
    [Combat]
    public sealed class SourceEntity : IComponent
    {
        public int combatID;
    }
}
