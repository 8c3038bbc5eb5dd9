namespace PhantomBrigade.Data
{
    public class DataBlockPilotAppearance
    {
    }
}
