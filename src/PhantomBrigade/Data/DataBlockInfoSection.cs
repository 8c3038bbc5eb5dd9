using System.Collections.Generic;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// A titled list on an info page, such as the changes of one area in a changelog.
    /// </summary>
    public class DataBlockInfoSection
    {
        public string textHeader;
        public List<string> textChanges;
    }
}
