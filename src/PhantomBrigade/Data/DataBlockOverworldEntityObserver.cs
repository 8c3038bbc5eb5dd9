using System.Collections.Generic;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// What an observing overworld entity does on contact: within contactRange of an observed
    /// entity, when every contact check passes, it triggers the contact effects (keys of contact
    /// calls).
    /// </summary>
    public class DataBlockOverworldEntityObserver
    {
        public bool contactUsed;
        public float contactRange = 1f;
        public List<string> contactChecks;
        public List<string> contactEffects;
    }
}
