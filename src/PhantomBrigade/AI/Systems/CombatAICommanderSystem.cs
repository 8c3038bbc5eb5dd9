/*
 * Empty MonoBehaviour with only a parameterless constructor and no state or logic.
 */
using UnityEngine;

namespace PhantomBrigade.AI.Systems
{
    public class CombatAICommanderSystem : MonoBehaviour
    {
        public CombatAICommanderSystem()
        {
        }
    }
}
