/*
 * Creates audio entities in the shared game context and sends parameter values straight to the
 * Wwise sound engine. One-shot events carry a name plus either a world position or a linked
 * Transform, and state events carry a group and state pair. Parameter updates call
 * AkSoundEngine.SetRTPCValue at once and log any non-success result instead of creating an entity.
 * Per-frame counters are shared by the event methods and only number debug log lines. A cached
 * pause flag makes SetAudioPaused emit a state event only when the pause state actually changes.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
using PhantomBrigade.Data;
using Sirenix.OdinInspector;

namespace PhantomBrigade
{
    public static class AudioUtility
    {
        /// <summary>
        /// Per-frame bookkeeping shared by the event methods: lastFrame holds the Time.frameCount
        /// of the last reset, and the counters give the ordinal printed in debug logs.
        /// </summary>
        private static int lastFrame = 0;
        private static int counterEvents = 0;
        private static int counterStateEvents = 0;
        public static GameEntity CreateAudioEvent (string name, Vector3 position)
        {
            if (String.IsNullOrEmpty (name))
            {
                Debug.LogWarning ("Detected a null or empty audio event name, investigate the stack!");
                return null;
            }
        
            // The reset happens before the entity is made, so the first event in a new frame logs
            // as number 0.
            if (lastFrame != Time.frameCount)
            {
                lastFrame = Time.frameCount;
                counterEvents = 0;
                counterStateEvents = 0;
            }

            // The name was checked above, so the inner overload returns a non-null entity here and
            // the position can be set on it.
            GameEntity audioEvent = CreateAudioEvent(name);
            audioEvent.ReplacePosition(position);
        
            // The count goes up after the inner overload has logged, so its log line shows the
            // count from before this event.
            counterEvents++;
            return audioEvent;
        }

        public static GameEntity CreateAudioStateEvent (string group, string state)
        {
            if (String.IsNullOrEmpty (group) || String.IsNullOrEmpty (state))
            {
                Debug.LogWarning ("Detected a null or empty audio state event name, investigate the stack!");
                return null;
            }
            
            if (lastFrame != Time.frameCount)
            {
                lastFrame = Time.frameCount;
                counterEvents = 0;
                counterStateEvents = 0;
            }

            if (DataShortcuts.debug.debugAudioEvents)
            {
                Debug.Log (String.Format ("Creating audio state event {0}: {1}/{2}", counterStateEvents, group, state));
            }

            // Built directly instead of through CreateAudioEvent, so this entity has only the
            // group and state pair and no audio event name.
            GameEntity audioEvent = Contexts.sharedInstance.game.CreateEntity();
            audioEvent.AddAudioStateEvent(group, state);
        
            counterStateEvents++;
            return audioEvent;
        }

        /// <summary>
        /// Unlike the positional overload, this neither resets nor increments the per-frame
        /// counters, so its debug log shows whatever count earlier calls left.
        /// </summary>
        public static GameEntity CreateLinkedAudioEvent (string name, Transform link)
        {
            if (String.IsNullOrEmpty (name))
            {
                Debug.LogWarning ("Detected a null or empty linked audio event name, investigate the stack!");
                return null;
            }

            GameEntity audioEvent = CreateAudioEvent(name);
            // With a null link the entity is still returned, carrying only the event name.
            if (link != null)
            {
                audioEvent.ReplaceTransformLink(link);
            }
            else
            {
                Debug.LogWarning ("Detected a null Transform link passed with linked audio event " + name + ", investigate the stack!");
            }

            return audioEvent;
        }

        /// <summary>
        /// Shared by both event overloads; the entity gets only the event name, and the callers add
        /// a position or a link.
        /// </summary>
        public static GameEntity CreateAudioEvent (string name)
        {
            if (String.IsNullOrEmpty (name))
            {
                Debug.LogWarning ("Detected a null or empty audio event name, investigate the stack!");
                return null;
            }
            
            if (DataShortcuts.debug.debugAudioEvents)
            {
                Debug.Log (String.Format ("Creating audio event {0}: {1}", counterEvents, name));
            }

            GameEntity audioEvent = Contexts.sharedInstance.game.CreateEntity();
            audioEvent.ReplaceAudioEvent(name);

            return audioEvent;
        }

        public static void CreateLinkedAudioSyncUpdate (string name, float value, Transform link)
        {
            // An empty name only produces a warning; execution continues to the Wwise call.
            if (String.IsNullOrEmpty(name))
            {
                Debug.LogWarning ("Detected a null or empty linked audio sync event name, investigate the stack!");
            }

            AKRESULT ak_result = AKRESULT.AK_Success;
            // Uses Unity's object truth test, which is also false for a destroyed Transform.
            if (link)
            {
                // The value applies only to the linked game object, whereas CreateAudioSyncUpdate
                // sets it with no game object.
                ak_result = AkSoundEngine.SetRTPCValue(name, value, link.gameObject);
            }
            else
            {
                Debug.LogWarning ("Detected a null Transform link passed with linked audio sync event " + name + ", investigate the stack!");
            }

            // When the link is missing ak_result keeps its AK_Success start value, so this warning
            // reports only errors from Wwise.
            if (ak_result != AKRESULT.AK_Success)
            {
                Debug.LogWarning(string.Format("WWise error {0} : On GameSync : {1} With value : {2}", ak_result.ToString(), name, value));
            }
        }

        public static void CreateAudioSyncUpdate (string name, float value = 1f)
        {
            if (String.IsNullOrEmpty(name))
            {
                Debug.LogWarning ("Detected a null or empty audio sync event name, investigate the stack!");
            }

            AKRESULT ak_result = AKRESULT.AK_Success;
            ak_result = AkSoundEngine.SetRTPCValue(name, value);
            if (ak_result != AKRESULT.AK_Success)
            {
                Debug.LogWarning(string.Format("WWise error {0} : On GameSync : {1} With value : {2}", ak_result.ToString(), name, value));
            }
        }

        /// <summary>
        /// Starts false, so calling SetAudioPaused(false) before any pause sends nothing.
        /// </summary>
        private static bool audioPausedLast = false;
        public static bool IsAudioPaused => audioPausedLast;

        public static void SetAudioPaused (bool audioPaused)
        {
            // Repeated calls with the same value create no further state events.
            if (audioPausedLast != audioPaused)
            {
                audioPausedLast = audioPaused;
                if (audioPaused)
                {
                    CreateAudioStateEvent ("general", "paused");
                }
                else
                {
                    CreateAudioStateEvent ("general", "unpaused");
                }
            }
        }
    }
}
