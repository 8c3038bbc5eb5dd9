using System.Collections.Generic;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// A blend preset with separate weights for the female and the male pilot model.
    /// </summary>
    public class DataBlockPilotBlendPresetSplit
    {
        public List<DataBlockPilotBlendShapeF> blendShapesF;
        public List<DataBlockPilotBlendShapeM> blendShapesM;
    }
}
