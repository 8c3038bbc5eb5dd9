namespace PhantomBrigade.Data
{
    public class DataBlockCombatProjectileCheck
    {
    }
}
