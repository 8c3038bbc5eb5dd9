namespace PhantomBrigade.Data
{
    /// <summary>
    /// One look an overworld entity can take: the resource path of its prefab.
    /// </summary>
    public class DataBlockOverworldEntityVisualPrefab
    {
        public string path;
    }
}
