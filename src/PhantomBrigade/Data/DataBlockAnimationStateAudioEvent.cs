namespace PhantomBrigade.Data
{
    public class DataBlockAnimationStateAudioEvent
    {
    }
}
