// An enum for combat outcome

namespace PhantomBrigade.Game
{
    /// <summary>
    /// Only two outcomes; there is no draw.
    /// </summary>
    public enum CombatOutcome
    {
        Victory,
        Defeat
    }
}
