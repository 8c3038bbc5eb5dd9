using System.Collections.Generic;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// The development roadmap: its blocks (the next one marked), and a timeline of items drawn
    /// around the release cutoff, up to the future cutoff after it.
    /// </summary>
    public class DataContainerRoadmap : DataContainerUnique
    {
        public List<DataBlockRoadmap> blocks = new List<DataBlockRoadmap> ();
        public int nextIndex;

        public int releaseCutoff;
        public int futureCutoff;
        public List<DataBlockRoadmapTimeline> timeline = new List<DataBlockRoadmapTimeline> ();
    }
}
