using UnityEngine;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// The library of subsystem hardpoints; their text lives in the "equipment_hardpoints" sector.
    /// </summary>
    [ExecuteInEditMode]
    public class DataMultiLinkerSubsystemHardpoint : DataMultiLinker<DataContainerSubsystemHardpoint>
    {
        public DataMultiLinkerSubsystemHardpoint ()
        {
            DataMultiLinkerUtility.RegisterStandardTextHandling (dataType, ref textSectorKeys, "equipment_hardpoints");
        }
    }
}
