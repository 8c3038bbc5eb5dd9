namespace PhantomBrigade.Data
{
    public class DataBlockOverworldActionInstanceData
    {
    }
}
