namespace PhantomBrigade.Data
{
    public class DataBlockOverworldEventActorPilotCheck
    {
    }
}
