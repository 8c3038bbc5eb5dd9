namespace PhantomBrigade.Data
{
    public class DataBlockCombatStrikeFiring
    {
    }
}
