namespace PhantomBrigade.Data
{
    public class DataBlockStrikeFunctionTimed
    {
    }
}
