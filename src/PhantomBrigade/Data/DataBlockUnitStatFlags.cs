namespace PhantomBrigade.Data
{
    /// <summary>
    /// What kind of value a unit stat is, for the interface and the damage code.
    /// </summary>
    public class DataBlockUnitStatFlags
    {
        public bool isDamage;
    }
}
