using System.Collections.Generic;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// A blend preset with one set of weights for every pilot model.
    /// </summary>
    public class DataBlockPilotBlendPresetUnified
    {
        public List<DataBlockPilotBlendShape> blendShapes;
    }
}
