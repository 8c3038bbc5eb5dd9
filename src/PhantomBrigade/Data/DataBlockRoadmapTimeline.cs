namespace PhantomBrigade.Data
{
    /// <summary>
    /// An item of the roadmap timeline, from start to end (percent of the timeline), on one of its lines.
    /// </summary>
    public class DataBlockRoadmapTimeline
    {
        public string textName;
        public string textDesc;
        public string icon;
        public int start;
        public int end;
        public int line;
    }
}
