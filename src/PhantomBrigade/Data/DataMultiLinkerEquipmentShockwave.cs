/*
 * Declares the equipment shockwave linker with a nested Presentation holder of two static display
 * flags, both on by default.
 */
using PhantomBrigade;
using PhantomBrigade.Data;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace PhantomBrigade.Data
{
    [ExecuteInEditMode]
    public class DataMultiLinkerEquipmentShockwave : DataMultiLinker<DataContainerEquipmentShockwave>
    {
        public class Presentation
        {
            public static bool showControls = true;
            public static bool showData = true;
        }

        /// <summary>
        /// The flags are static, so every instance shares them no matter which holder object is
        /// used.
        /// </summary>
        public DataMultiLinkerEquipmentShockwave.Presentation presentation = new DataMultiLinkerEquipmentShockwave.Presentation ();
    }
}
