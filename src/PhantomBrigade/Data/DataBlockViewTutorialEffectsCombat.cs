namespace PhantomBrigade.Data
{
    public class DataBlockViewTutorialEffectsCombat
    {
    }
}
