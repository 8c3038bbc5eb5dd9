namespace PhantomBrigade.Data
{
    public class DataBlockOverworldEventStep
    {
    }
}
