namespace PhantomBrigade.Data
{
    public class DataBlockOverworldEventSpawnData
    {
    }
}
