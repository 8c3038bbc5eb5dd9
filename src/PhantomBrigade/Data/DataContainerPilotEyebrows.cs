namespace PhantomBrigade.Data
{
    /// <summary>
    /// An eyebrow style of pilots: the style index and thickness handed to the face shader.
    /// </summary>
    public class DataContainerPilotEyebrows
    {
        public int eyebrowsStyle;
        public float eyebrowsThickness = 1f;
    }
}
