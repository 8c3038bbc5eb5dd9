namespace PhantomBrigade.Data
{
    public class DataBlockStringNonSerializedLong
    {
    }
}
