namespace PhantomBrigade.Data
{
    public class DataContainerOverworldProvinceBlueprint : DataContainer
    {
    }
}
