namespace PhantomBrigade.Data
{
    public class DataContainerWorkshopProject : DataContainer
    {
    }
}
