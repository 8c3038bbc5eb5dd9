namespace PhantomBrigade.Data
{
    public class DataBlockOverworldMemoryCheckGroup
    {
    }
}
