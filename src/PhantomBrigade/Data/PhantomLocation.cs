namespace PhantomBrigade.Data
{
    /// <summary>
    /// The base screens a save records as the crawler location (DataContainerSavedCrawler.location)
    /// so loading reopens them. Saving writes 0 (base overview), 1 (pilots), 2 (units and
    /// customization), 3 (inventory), 4 (workshop) and 6 (base parts); the briefing is the one
    /// value saving never writes, which loading checks for.
    /// </summary>
    public static class PhantomLocation
    {
        public const int Briefing = 5;
    }
}
