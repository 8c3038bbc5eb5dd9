using UnityEngine;

namespace PhantomBrigade.Data
{
    [ExecuteInEditMode]
    public class DataMultiLinkerPartPreset : DataMultiLinker<DataContainerPartPreset>
    {
        /// <summary>
        /// Static flag shared by the parent blocks, which show their hierarchy text only when it is set.
        /// </summary>
        public class Presentation
        {
            public static bool showHierarchy = true;
        }
    }
}
