namespace PhantomBrigade.Data
{
    public class DataBlockOverworldEntityObserver
    {
    }
}
