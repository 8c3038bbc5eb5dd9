using PhantomBrigade.Data;
using Sirenix.OdinInspector;
using UnityEngine;

namespace PhantomBrigade.Data
{
    // Collection of various unit changes that can be, primarily run via unit base action
    public class DataBlockUnitDirectorSelfChange
    {
        /// <summary>
        /// Defaults to empty rather than null when the key is left out of the data.
        /// </summary>
        public string unitKey = string.Empty;
    }
}
