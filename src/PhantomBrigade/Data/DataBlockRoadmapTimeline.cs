namespace PhantomBrigade.Data
{
    /// <summary>
    /// An item of the roadmap timeline, from start to end on the timeline, on one of its lines.
    /// </summary>
    public class DataBlockRoadmapTimeline
    {
        public string textName;
        public string textDesc;
        public string icon;
        public float start;
        public float end;
        public float line;
    }
}
