/*
 * Linker for DataContainerBaseStat whose constructor runs BasePartUtility setup first, then sets
 * base_stats as its only text sector and registers before- and after-export callbacks for that
 * sector.
 */
using System.Collections.Generic;
using FilterMode = UnityEngine.FilterMode;
using TextureWrapMode = UnityEngine.TextureWrapMode;
using UnityEngine;
using PhantomBrigade.Overworld;

namespace PhantomBrigade.Data
{
    [ExecuteInEditMode]

    public class DataMultiLinkerBaseStat : DataMultiLinker <DataContainerBaseStat>
    {
        public DataMultiLinkerBaseStat()
        {
            BasePartUtility.Setup();
            textSectorKeys = new List<string>() { "base_stats" };
            // Both lambdas capture dataType and pass the same sector key as the list above.
            DataMultiLinkerUtility.RegisterOnTextExport(dataType, () => TextLibraryHelper.OnBeforeTextExport(dataType, "base_stats"), () => TextLibraryHelper.OnAfterTextExport(dataType, "base_stats"));
        }
    }
}
