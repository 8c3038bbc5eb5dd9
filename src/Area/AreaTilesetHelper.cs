namespace Area
{
    /// <summary>
    /// Holds the tileset library the level is built from.
    /// </summary>
    public static class AreaTilesetHelper
    {
        public static AreaTilesetDatabase database = new AreaTilesetDatabase();

        /// <summary>
        /// Reads the library from its file in the data folder (Configs/Data/area_tileset_database_serialized.yaml).
        /// </summary>
        public static void LoadDatabase()
        {
            PhantomBrigade.Data.DataLinker<AreaTilesetDatabaseSerialized>.LoadData();
            database = new AreaTilesetDatabase(PhantomBrigade.Data.DataLinker<AreaTilesetDatabaseSerialized>.data);
        }
    }
}
