using System;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// A loaded localization. The core holds its settings; the localized sectors point back to it
    /// as their parent.
    /// </summary>
    [Serializable]
    public class DataContainerTextLocalization
    {
        public DataContainerTextLibraryCore core;
    }
}
