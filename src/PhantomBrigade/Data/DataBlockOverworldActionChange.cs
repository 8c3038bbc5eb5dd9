namespace PhantomBrigade.Data
{
    public class DataBlockOverworldActionChange
    {
    }
}
