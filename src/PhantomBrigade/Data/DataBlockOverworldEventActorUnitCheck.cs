namespace PhantomBrigade.Data
{
    public class DataBlockOverworldEventActorUnitCheck
    {
    }
}
