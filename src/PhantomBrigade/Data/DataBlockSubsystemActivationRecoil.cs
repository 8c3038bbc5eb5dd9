using Rewired;
using UnityEngine;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// Holds one recoil key, null by default.
    /// </summary>
    public class DataBlockSubsystemActivationRecoil
    {
        public string key;
    }
}
