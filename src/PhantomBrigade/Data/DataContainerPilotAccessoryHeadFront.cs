namespace PhantomBrigade.Data
{
    public class DataContainerPilotAccessoryHeadFront : DataContainer
    {
    }
}
