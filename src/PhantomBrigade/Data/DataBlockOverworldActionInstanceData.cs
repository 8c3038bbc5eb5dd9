namespace PhantomBrigade.Data
{
    /// <summary>
    /// An overworld action an event starts: which action, who owns it and what it targets (by
    /// provider, or by the key of an actor or spawn), and an optional duration override or
    /// multiplier.
    /// </summary>
    public class DataBlockOverworldActionInstanceData
    {
        public string key;
        public bool visible = true;

        public ActionOwnerProvider owner;
        public string ownerKey;

        public ActionTargetProvider target;
        public string targetKey;

        public DataBlockFloat durationOverride;
        public DataBlockFloat durationMultiplier;

        public override string ToString () => $"{key} (owner {owner} {ownerKey}, target {target} {targetKey})";
    }
}
