/*
 * Linker for unit status data; its constructor registers standard text handling under
 * "unit_status", passing textSectorKeys by ref so the helper may assign it.
 */
using UnityEngine;

using Sirenix.OdinInspector;

namespace PhantomBrigade.Data
{
    [ExecuteInEditMode]
    public class DataMultiLinkerUnitStatus : DataMultiLinker<DataContainerUnitStatus>
    {
        public DataMultiLinkerUnitStatus() : base()
        {
            DataMultiLinkerUtility.RegisterStandardTextHandling(DataMultiLinkerUnitStatus.dataType, ref DataMultiLinkerUnitStatus.textSectorKeys, "unit_status");
        }
    }
}
