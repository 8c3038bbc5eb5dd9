/*
 * Linker for workshop variant data whose constructor sets its text sector list to the single key
 * "workshop_variants" and registers a before-export and after-export callback pair for its data
 * type. Both callbacks forward to TextLibraryHelper with that same key, and the before hook also
 * passes null.
 */
using System.Collections.Generic;

using UnityEngine;

using Sirenix.OdinInspector;

namespace PhantomBrigade.Data
{
    [ExecuteInEditMode]
    public class DataMultiLinkerWorkshopVariants : DataMultiLinker<DataContainerWorkshopVariants>
    {
        public DataMultiLinkerWorkshopVariants() : base()
        {
            textSectorKeys = new List<string> { "workshop_variants" };
            DataMultiLinkerUtility.RegisterOnTextExport(DataMultiLinkerWorkshopVariants.dataType,
                () =>
                {
                    TextLibraryHelper.OnBeforeTextExport(DataMultiLinkerWorkshopVariants.dataType, "workshop_variants", null);
                    return;
                },
                () =>
                {
                    TextLibraryHelper.OnAfterTextExport(DataMultiLinkerWorkshopVariants.dataType, "workshop_variants");
                    return;
                });
        }
    }
}
