namespace PhantomBrigade.Data
{
    public class DataBlockOverworldConvoy
    {
    }
}
