/*
 * Linker for workshop category data; its constructor registers standard text handling under
 * "workshop_categories", passing textSectorKeys by ref so the helper may assign it.
 */
using UnityEngine;

using Sirenix.OdinInspector;

namespace PhantomBrigade.Data
{
    public class DataMultiLinkerWorkshopCategory : DataMultiLinker<DataContainerWorkshopCategory>
    {
        public DataMultiLinkerWorkshopCategory() : base()
        {
            DataMultiLinkerUtility.RegisterStandardTextHandling(DataMultiLinkerWorkshopCategory.dataType, ref DataMultiLinkerWorkshopCategory.textSectorKeys, "workshop_categories");
        }
    }
}
