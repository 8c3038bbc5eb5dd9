namespace PhantomBrigade.Data
{
    /// <summary>
    /// A variant of a portrait overlay, by the resource path of its texture.
    /// </summary>
    public class DataBlockOverlayVariant
    {
        public string path;
    }
}
