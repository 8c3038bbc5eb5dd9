namespace PhantomBrigade.Data
{
    /// <summary>
    /// Names of the groups that overworld entities generated in a province are spawned into.
    /// </summary>
    public static class OverworldSpawnGroup
    {
        public const string general = "general";
    }
}
