namespace PhantomBrigade.Data
{
    /// <summary>
    /// A blend shape weight of the female pilot model.
    /// </summary>
    public class DataBlockPilotBlendShapeF : DataBlockPilotBlendShape
    {
    }
}
