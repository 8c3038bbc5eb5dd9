/*
 * Keeps a static instance, set in Awake, so static callers can show or hide its GameObject while
 * the application is playing.
 */
using UnityEngine;
using Entitas;
using Sirenix.OdinInspector;
using PhantomBrigade.Overworld.Components;
using Newtonsoft.Json;
using PhantomBrigade.Input;

namespace PhantomBrigade
{
    using Data;
    
    [HideMonoScript]
    public class CombatPropHelper : MonoBehaviour
    {
        public static CombatPropHelper ins;
        private void Awake()
        {
            ins = this;
        }
        /// <summary>
        /// True only in play mode after an instance has run Awake; SetActive does nothing
        /// otherwise.
        /// </summary>
        public static bool IsSafe()
        {
            return Application.isPlaying && ins != null;
        }
        public static void SetActive(bool active)
        {
            if (!IsSafe())
                return;
            
            ins.gameObject.SetActive(active);
        }
        public static void OnStateSetup(string key, DataBlockScenarioState state)
        {

        }
    }
}
