namespace PhantomBrigade.Data
{
    public class DataBlockStringNonSerialized
    {
    }
}
