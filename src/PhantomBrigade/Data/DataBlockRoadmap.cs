namespace PhantomBrigade.Data
{
    /// <summary>
    /// A block of the roadmap: its texts, image and hue.
    /// </summary>
    public class DataBlockRoadmap
    {
        public string header;
        public string subheader;
        public string content;
        public string image;
        public float hue;
    }
}
