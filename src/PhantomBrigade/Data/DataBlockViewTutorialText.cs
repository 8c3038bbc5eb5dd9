using System.Collections.Generic;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// The central text of a tutorial page: its own header and content, or texts reused from the
    /// text library, with the input actions listed into the content and an optional image.
    /// </summary>
    public class DataBlockViewTutorialText
    {
        public string textHeader;
        public string textContent;
        public DataBlockLocString textHeaderReused;
        public DataBlockLocString textContentReused;
        public List<string> textInputActions;
        public string textImage;
    }
}
