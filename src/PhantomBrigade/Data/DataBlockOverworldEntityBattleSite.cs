namespace PhantomBrigade.Data
{
    /// <summary>
    /// A battle site: how long it lasts and the war score lost when it is lost.
    /// </summary>
    public class DataBlockOverworldEntityBattleSite
    {
        public float timeLimit;
        public float warScoreLostMin;
        public float warScoreLostMax;
    }
}
