namespace PhantomBrigade.Data
{
    /// <summary>
    /// Short form of DataManagerText.GetText for the views.
    /// </summary>
    public static class Txt
    {
        public static string Get(string sectorKey, string textKey, bool screen = true)
        {
            return DataManagerText.GetText(sectorKey, textKey, screen);
        }
    }
}
