namespace PhantomBrigade.Data
{
    /// <summary>
    /// Sounds played when an animation state is entered or left.
    /// </summary>
    public class DataBlockAnimationStateAudioEvent
    {
        public bool fireEventOnEntry;
        public string onEnterEventName;
        public bool fireEventOnExit;
        public string onExitEventName;
    }
}
