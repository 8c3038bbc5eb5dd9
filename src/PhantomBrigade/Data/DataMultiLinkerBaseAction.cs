/*
 * Linker for DataContainerBaseAction that registers standard text handling under the base_actions
 * sector whenever an instance is constructed.
 */
using UnityEngine;

namespace PhantomBrigade.Data
{
    [ExecuteInEditMode]
    public class DataMultiLinkerBaseAction : DataMultiLinker<DataContainerBaseAction>
    {
        public DataMultiLinkerBaseAction()
        {
            DataMultiLinkerUtility.RegisterStandardTextHandling(dataType, ref textSectorKeys, "base_actions");
        }

        private void RedrawUI()
        {
            // The redraw is skipped when no hotbar instance exists.
            if (CIViewOverworldHotbar.ins != null)
            {
                CIViewOverworldHotbar.ins.RedrawAbilityList();
            }
        }
    }
}
