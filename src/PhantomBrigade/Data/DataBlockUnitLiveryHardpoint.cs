/*
 * Holds a livery key for a hardpoint and lazily creates a preview object that the Refresh call
 * rebuilds from that key whenever it is requested.
 */
using System;
using YamlDotNet.Serialization;

namespace PhantomBrigade.Data
{
    public class DataBlockUnitLiveryHardpoint
    {
        public string livery;

        [NonSerialized]
        [YamlIgnore]
        public EquipmentLiveryPreview preview;

        public void RefreshPreview()
        {
            if (preview == null)
            {
                preview = new EquipmentLiveryPreview();
            }
            preview.Refresh(livery);
        }
    }
}
