namespace PhantomBrigade.Data
{
    public class DataBlockTutorialHintHighlight
    {
    }
}
