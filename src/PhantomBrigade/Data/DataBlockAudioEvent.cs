namespace PhantomBrigade.Data
{
    public class DataBlockAudioEvent
    {
    }
}
