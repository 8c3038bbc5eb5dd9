using Rewired;
using UnityEngine;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// Holds activation light settings: an inline custom light, null by default, next to shared
    /// (true) and key ("default").
    /// </summary>
    public class DataBlockSubsystemActivationLight
    {
        public DataContainerEquipmentLight custom;

        public bool shared = true;
        
        public string key = "default";
    }
}
