namespace PhantomBrigade.Data
{
    public class DataBlockTutorialHintArrowCustom
    {
    }
}
