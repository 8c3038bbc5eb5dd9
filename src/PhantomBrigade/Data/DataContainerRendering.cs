namespace PhantomBrigade.Data
{
    /// <summary>
    /// The rendering settings, loaded with the other settings at startup; the stand-in engine
    /// draws nothing, so no setting of it is read.
    /// </summary>
    public class DataContainerRendering : DataContainerUnique
    {
    }
}
