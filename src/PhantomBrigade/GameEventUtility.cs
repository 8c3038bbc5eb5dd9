/*
 * Static event hub in which one dictionary maps each general event type to parameterless callbacks
 * and another maps object event types to callbacks taking a payload. Subscribing appends to the
 * type's list, so a delegate added twice runs twice, and ClearActions drops every subscription at
 * once. Raising an event invokes its list in subscription order and, when logging is on, reports
 * how many callbacks ran.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PhantomBrigade
{
    public static class GameEventUtility
    {
        /// <summary>
        /// When true, every subscription and every raised event is logged.
        /// </summary>
        public static bool log = false;
        private static Dictionary<GameEventGeneral, List<System.Action>> subscriptionsGeneral = new Dictionary<GameEventGeneral, List<System.Action>>();
        private static Dictionary<GameEventObject, List<Action<object>>> subscriptionsObject = new Dictionary<GameEventObject, List<Action<object>>>();

        public static void ClearActions()
        {
            subscriptionsGeneral.Clear();
            subscriptionsObject.Clear();
        }
        
        /// <summary>
        /// Null actions are dropped here, so the lists only hold delegates that were passed in
        /// non-null.
        /// </summary>
        public static void SubscribeToEventGeneral(GameEventGeneral eventType, System.Action action)
        {
            if (action == null)
                return;
            
            if (!subscriptionsGeneral.ContainsKey(eventType))
            {
                subscriptionsGeneral.Add(eventType, new List<System.Action>());
            }
            subscriptionsGeneral[eventType].Add(action);
            if (log) Debug.Log($"Game events | New subscription to {nameof(GameEventGeneral)}.{eventType}");
        }
        
        public static void SubscribeToEventOnObject(GameEventObject eventType, Action<System.Object> action)
        {
            if (action == null)
                return;
            
            if (!subscriptionsObject.ContainsKey(eventType))
            {
                subscriptionsObject.Add(eventType, new List<Action<System.Object>>());
            }
            subscriptionsObject[eventType].Add(action);
            if (log) Debug.Log($"Game events | New subscription to {nameof(GameEventObject)}.{eventType}");
        }

        public static void OnEventGeneral(GameEventGeneral eventType)
        {
            int subscriberCount = 0;
            if (subscriptionsGeneral.TryGetValue(eventType, out var subscriptions))
            {
                // A subscriber that throws stops the remaining ones, and one that subscribes to
                // the same event type during the call makes the list enumerator throw.
                foreach (var subscription in subscriptions)
                {
                    if (subscription == null)
                        continue;

                    subscription.Invoke();
                    subscriberCount++;
                }
            }
            
            if (log)
            {
                if (subscriberCount == 0)
                    Debug.Log($"Game events | {nameof(OnEventGeneral)}.{eventType}");
                else
                    Debug.Log($"Game events | {nameof(OnEventGeneral)}.{eventType} | Invocations: {subscriberCount}");
            }
        }
        
        /// <summary>
        /// Same dispatch as OnEventGeneral, with the payload passed unchanged to each subscriber
        /// and included in the log line.
        /// </summary>
        public static void OnEventObject(GameEventObject eventType, object obj)
        {
            int subscriberCount = 0;
            if (subscriptionsObject.TryGetValue(eventType, out var subscriptions))
            {
                foreach (var subscription in subscriptions)
                {
                    if (subscription == null)
                        continue;

                    subscription.Invoke(obj);
                    subscriberCount++;
                }
            }

            if (log)
            {
                if (subscriberCount == 0)
                    Debug.Log($"Game events | {nameof(GameEventObject)}.{eventType} ({obj})");
                else
                    Debug.Log($"Game events | {nameof(GameEventObject)}.{eventType} ({obj}) | Invocations: {subscriberCount}");
            }
        }
    }
}
