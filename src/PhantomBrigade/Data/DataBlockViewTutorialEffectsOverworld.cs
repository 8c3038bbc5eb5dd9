namespace PhantomBrigade.Data
{
    public class DataBlockViewTutorialEffectsOverworld
    {
    }
}
