/*
 * Registry from keys to scenario state function delegates. It works like ScenarioFunctionUtility
 * but passes a state key instead of a victory flag. Setup registers the loot objective handler,
 * AddFunction replaces existing entries, and InvokeFunction ignores empty or unknown keys.
 */
using UnityEngine;

using System.Collections.Generic;

namespace PhantomBrigade.Data
{
    public static class ScenarioStateFunctionUtility
    {
        /// <summary>
        /// Static and shared, and empty until Setup or AddFunction runs.
        /// </summary>
        static Dictionary<string, ScenarioStateFunctionDelegate> functions = new Dictionary<string, ScenarioStateFunctionDelegate>();

        public static void Setup()
        {
            LoadDefaultEvents();
        }

        private static void LoadDefaultEvents()
        {
            AddFunction("OnLootObjectiveCapture", ScenarioStateFunctions.OnLootObjectiveCapture);
        }

        #region Logic

        /// <summary>
        /// Adds or replaces the scenario state function registered under the given key
        /// </summary>
        public static void AddFunction(string key, ScenarioStateFunctionDelegate eventDelegate)
        {
            if (string.IsNullOrEmpty(key) || eventDelegate == null)
                return;

            if (!functions.ContainsKey(key))
                functions.Add(key, eventDelegate);
            else
                functions[key] = eventDelegate;
        }

        public static void InvokeFunction(string key, OverworldEntity host = null, DataContainerScenario scenario = null, string stateKey = null)
        {
            if (string.IsNullOrEmpty(key))
                return;

            // Handlers receive host, scenario and stateKey exactly as passed, including null
            // values.
            if (functions.ContainsKey(key))
            {
                Debug.LogWarning($"Invoking scenario function {key} using host entity entity {host.ToLog()} and scenario {scenario?.key} and state key {stateKey}");
                functions[key].Invoke(host, scenario, stateKey);
            }
        }

        #endregion
    }
}
