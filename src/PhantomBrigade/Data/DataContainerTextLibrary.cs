using System;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// The text library of the game's own language. The core holds its settings; the sectors that
    /// hold the text point back to it as their parent.
    /// </summary>
    [Serializable]
    public class DataContainerTextLibrary
    {
        public DataContainerTextLibraryCore core;
    }
}
