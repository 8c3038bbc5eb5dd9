using UnityEngine;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// The library of combat actions; their text lives in the "combat_actions" sector.
    /// </summary>
    [ExecuteInEditMode]
    public class DataMultiLinkerAction : DataMultiLinker<DataContainerAction>
    {
        public DataMultiLinkerAction ()
        {
            DataMultiLinkerUtility.RegisterStandardTextHandling (dataType, ref textSectorKeys, "combat_actions");
        }
    }
}
