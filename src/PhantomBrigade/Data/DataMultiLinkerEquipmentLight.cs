/*
 * Declares a linker for equipment light containers with no behaviour beyond the generic base.
 */
using PhantomBrigade;
using PhantomBrigade.Data;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace PhantomBrigade.Data
{
    [ExecuteInEditMode]
    public class DataMultiLinkerEquipmentLight : DataMultiLinker<DataContainerEquipmentLight>
    {
    }
}
