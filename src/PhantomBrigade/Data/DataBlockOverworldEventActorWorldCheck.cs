namespace PhantomBrigade.Data
{
    public class DataBlockOverworldEventActorWorldCheck
    {
    }
}
