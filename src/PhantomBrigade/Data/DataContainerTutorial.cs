using System.Collections.Generic;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// A tutorial: its pages in order, the depth offsets of its view, and the effects run when it
    /// ends.
    /// </summary>
    public class DataContainerTutorial : DataContainer
    {
        public int depthBackground;
        public int depthForeground;
        public List<DataBlockViewTutorialPage> pages = new List<DataBlockViewTutorialPage> ();
        public DataBlockTutorialEffectsOnEnd effectsOnEnd;
    }
}
