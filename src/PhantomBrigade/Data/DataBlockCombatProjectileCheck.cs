namespace PhantomBrigade.Data
{
    /// <summary>
    /// Which projectiles an overlap test looks at.
    /// </summary>
    public class DataBlockCombatProjectileCheck
    {
    }
}
