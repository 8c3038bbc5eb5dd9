/*
 * Serializable holder for a single faction string, requireFaction.
 */
namespace PhantomBrigade.Data
{
    [System.Serializable]
    public class DataContainerUnitFactionCheck
    {
        public string requireFaction;
    }
}
