using Cinemachine;

#if UNITY_EDITOR
using UnityEditor;
#endif

namespace PhantomBrigade.Data
{
    public class DataBlockScenarioEntry
    {
        // Primary fields
        public DataBlockScenarioSlot squadSlotCustom;
        public System.Boolean squadUsed = true;
        public System.Int32 squadSize = 4;

        // Empty constructor for serialization/interface purposes
        public DataBlockScenarioEntry()
        {
        }
    }
}
