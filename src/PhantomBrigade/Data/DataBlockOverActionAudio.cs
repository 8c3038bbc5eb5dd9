namespace PhantomBrigade.Data
{
    /// <summary>
    /// The sounds of an overworld action: on start, completion and abort, and while hovered.
    /// </summary>
    public class DataBlockOverActionAudio
    {
        public string onStartEvent;
        public string onCompleteEvent;
        public string onAborted;
        public string onHoverStart;
        public string onHoverEnd;
    }
}
