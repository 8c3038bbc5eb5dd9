namespace PhantomBrigade.Data
{
    public class DataBlockOverworldEventCheck
    {
    }
}
