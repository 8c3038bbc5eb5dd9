namespace PhantomBrigade.Data
{
    /// <summary>
    /// A blend shape weight of the male pilot model.
    /// </summary>
    public class DataBlockPilotBlendShapeM : DataBlockPilotBlendShape
    {
    }
}
