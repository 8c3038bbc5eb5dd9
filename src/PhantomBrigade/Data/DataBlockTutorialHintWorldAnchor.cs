namespace PhantomBrigade.Data
{
    public class DataBlockTutorialHintWorldAnchor
    {
    }
}
