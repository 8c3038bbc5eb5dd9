/*
 * Declares the cutscene video linker; its only addition is registering standard text handling for
 * its entries under the cutscenes_video sector.
 */
using PhantomBrigade;
using PhantomBrigade.Data;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace PhantomBrigade.Data
{
    [ExecuteInEditMode]
    public class DataMultiLinkerCutsceneVideo : DataMultiLinker<DataContainerCutsceneVideo>
    {
        public DataMultiLinkerCutsceneVideo ()
        {
            DataMultiLinkerUtility.RegisterStandardTextHandling (dataType, ref textSectorKeys, "cutscenes_video");
        }
    }
}
