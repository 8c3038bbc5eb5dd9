/*
 * Maps string keys to production handlers that take the producing overworld entity.
 * LoadDefaultEvents must run before InvokeEvent can find the built-in "create_pilot" entry.
 */
using System.Collections.Generic;
using UnityEngine;

using PhantomBrigade.Linking;

namespace PhantomBrigade.Overworld
{
    public static class OverworldProductionUtility
    {
        public delegate void OverworldProductionDelegate(OverworldEntity producer);

        private static Dictionary<string, OverworldProductionDelegate> events = new Dictionary<string, OverworldProductionDelegate>();

        public static void LoadDefaultEvents()
        {
            AddEvent("create_pilot", OverworldProductionEvent.CreatePilot);
        }

        /// <summary>
        /// Empty keys and null delegates are ignored. A second delegate for an existing key
        /// replaces the first and logs both method names.
        /// </summary>
        private static void AddEvent(string key, OverworldProductionDelegate eventDelegate)
        {
            if (string.IsNullOrEmpty(key) || eventDelegate == null)
                return;
            if (events.ContainsKey(key) == false)
            {
                events.Add(key, eventDelegate);
            }
            else
            {
                Debug.Log("Replacing production event binding at key " + key + " from " + events[key].Method.Name + " to " + eventDelegate.Method.Name);
                events[key] = eventDelegate;
            }
        }

        /// <summary>
        /// A null producer stops the call before lookup. The key itself must not be null, since
        /// Dictionary.ContainsKey throws on a null key.
        /// </summary>
        public static void InvokeEvent(string key, OverworldEntity producer)
        {
            if (producer == null)
            {
                Debug.LogWarning("No overworld entity provided with invocation of production event " + key);
                return;
            }
            
            if (events.ContainsKey(key))
            {
                Debug.LogWarning("Invoking production event " + key + " using overworld entity " + producer.ToLog());
                events[key](producer);
            }
            else
            {
                Debug.LogWarning("Failed to find production event using key " + key + " for producer " + producer.ToLog());
            }
        }
    }
}
