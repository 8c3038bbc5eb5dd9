namespace PhantomBrigade.Data
{
    public class DataBlockPresetSubsystem
    {
    }
}
