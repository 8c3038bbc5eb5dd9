namespace PhantomBrigade.Data
{
    public class DataBlockViewTutorialPage
    {
    }
}
