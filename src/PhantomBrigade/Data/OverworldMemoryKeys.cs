namespace PhantomBrigade.Data
{
    /// <summary>
    /// Memory keys written on overworld entities; stored keys must stay unchanged.
    /// </summary>
    public static class OverworldMemoryKeys
    {
        public const string province_auto_cleared = "province_auto_cleared";
    }
}
