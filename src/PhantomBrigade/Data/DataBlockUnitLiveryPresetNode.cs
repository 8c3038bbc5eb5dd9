/*
 * Stores a livery key and a preview object that RefreshPreview creates on first use and then
 * refreshes with that key.
 */
using System;
using YamlDotNet.Serialization;

namespace PhantomBrigade.Data
{
    #region Livery preview

    // Node for preview and others
    public class DataBlockUnitLiveryPresetNode
    {
        public string livery = null;

        /// <summary>
        /// Excluded from YAML and serialization, so after loading it stays null until
        /// RefreshPreview runs.
        /// </summary>
        [YamlIgnore, NonSerialized]
        public EquipmentLiveryPreview preview = null;

        public void RefreshPreview()
        {
            if (preview == null)
                preview = new EquipmentLiveryPreview();

            preview.Refresh(livery);
        }
    }

    #endregion
}
