namespace PhantomBrigade.Data
{
    /// <summary>
    /// Makes an action available only to units of one faction.
    /// </summary>
    public class DataBlockActionFactionCheck
    {
        public string requireFaction;
    }
}
