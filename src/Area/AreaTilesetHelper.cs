namespace Area
{
    /// <summary>
    /// Holds the tileset library the level is built from.
    /// </summary>
    public static class AreaTilesetHelper
    {
        public static AreaTilesetDatabase database = new AreaTilesetDatabase();
    }
}
