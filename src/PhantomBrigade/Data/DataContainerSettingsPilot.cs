namespace PhantomBrigade.Data
{
    public class DataContainerSettingsPilot : DataContainerUnique
    {
    }
}
