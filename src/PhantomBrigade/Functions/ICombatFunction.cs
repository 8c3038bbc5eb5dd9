using Content.Code.Utility;

namespace PhantomBrigade.Functions
{
    /// <summary>
    /// Combat logic needing no target, run by scenario steps, states and unit directors.
    /// </summary>
    [TypeHinted]
    public interface ICombatFunction
    {
        void Run();
    }
}
