/*
 * Keeps a static registry from string keys to scenario function delegates and invokes them by key.
 * Setup registers the three built-in handlers from ScenarioFunctions. AddFunction adds new entries
 * or replaces existing ones, and InvokeFunction does nothing for an empty or unregistered key.
 */
using UnityEngine;

using System.Collections.Generic;

namespace PhantomBrigade.Data
{
    public static class ScenarioFunctionUtility
    {
        /// <summary>
        /// Shared by all callers for the life of the process. Setup must run before InvokeFunction,
        /// or the built-in keys are not found.
        /// </summary>
        static Dictionary<string, ScenarioFunctionDelegate> functions = new Dictionary<string, ScenarioFunctionDelegate>();

        public static void Setup()
        {
            LoadDefaultOverworldEvents();
        }

        private static void LoadDefaultOverworldEvents()
        {
            AddFunction("OnEndTutorialIntro", ScenarioFunctions.OnEndTutorialIntro);
            AddFunction("OnEndCapital", ScenarioFunctions.OnEndCapital);
            AddFunction("OnEndMountainBase", ScenarioFunctions.OnEndMountainBase);
        }

        #region Logic

        /// <summary>
        /// Adds or replaces the scenario function registered under the given key
        /// </summary>
        public static void AddFunction(string key, ScenarioFunctionDelegate eventDelegate)
        {
            if (string.IsNullOrEmpty(key) || eventDelegate == null)
                return;

            // Registering a key again replaces its delegate, so calling Setup twice still leaves
            // the same three entries.
            if (!functions.ContainsKey(key))
                functions.Add(key, eventDelegate);
            else
                functions[key] = eventDelegate;
        }

        public static void InvokeFunction(string key, bool victory, OverworldEntity host = null, DataContainerScenario scenario = null)
        {
            if (string.IsNullOrEmpty(key))
                return;

            if (functions.ContainsKey(key))
            {
                Debug.LogWarning($"Invoking scenario function {key} using host entity entity {host.ToLog()} and scenario {scenario?.key}");
                functions[key].Invoke(host, scenario, victory);
            }
        }

        #endregion
    }
}
