/*
 * Holds five activation audio names, each empty by default rather than null.
 */
using UnityEngine;

namespace PhantomBrigade.Data
{
    public class DataBlockSubsystemActivationAudio
    {
        public string onActivationFirst = string.Empty;
        public string onActivationMid = string.Empty;
        public string onActivationLast = string.Empty;
        public string onActivationStart = string.Empty;
        public string onActivationEnd = string.Empty;
    }
}
