/*
 * Declares the game setting linker, which sets its text sector to ui_settings and wraps text
 * export with before and after helpers for that sector.
 */
using PhantomBrigade.Data;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace PhantomBrigade.Data
{
    [ExecuteInEditMode]
    public class DataMultiLinkerGameSetting : DataMultiLinker<DataContainerGameSetting>
    {
        public DataMultiLinkerGameSetting ()
        {
            // Assigned a new single-entry list directly, instead of going through the standard
            // text handling registration.
            textSectorKeys = new List<string> ( new string[] {"ui_settings"} );
            DataMultiLinkerUtility.RegisterOnTextExport (dataType, () => TextLibraryHelper.OnBeforeTextExport (dataType, "ui_settings"), () => TextLibraryHelper.OnAfterTextExport (dataType, "ui_settings"));
        }
    }
}
