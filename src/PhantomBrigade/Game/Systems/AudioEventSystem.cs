/*
 * Drains game entities that carry audio requests. It marks each entity destroyed and forwards the
 * request to Wwise. State changes and RTPC updates go straight through, scoped to the entity's
 * transform when it has one. Sound events are posted on the entity's own game object or on a
 * pooled object from AudioLinkService. A static per-event-name history can drop repeats of an
 * event posted on an entity's own transform when they come too soon and too close. At most 50
 * entities are handled per run; the rest are pushed back into the collector for the next run.
 * Enabling the system clears the history.
 */
using Entitas;
using System;
using System.Collections.Generic;
using UnityEngine;
using PhantomBrigade.Data;

namespace PhantomBrigade.Game.Systems
{
    public class AudioEventSystem : ReactiveSystem<GameEntity>, IEnableSystem
    {
        public class AudioCheckFilter
        {
            public Vector3 location;
            public float time;
            public int rejections;
        }

        private static bool debug = false;

        /// <summary>
        /// Keyed only by event name, so two different sources posting the same event share one
        /// entry; it is static, so it outlives individual executions and is emptied only by Enable.
        /// </summary>
        private static Dictionary<string, AudioCheckFilter> audioEventHistory = new Dictionary<string, AudioCheckFilter>();

        /// <summary>
        /// Only the first 50 collected entities are handled per execution. Entities beyond that
        /// limit are collected again and handled in the next passes.
        /// </summary>
        private int perFrameLimiter = 50;
        /// <summary>
        /// Kept so Execute can put back the entities that were over the per-run limit.
        /// </summary>
        private ICollector<GameEntity> collector;

        public AudioEventSystem(Contexts contexts) : base(contexts.game)
        {
        }

        protected override bool Filter(GameEntity entity)
        {
            // The reactive system checks this again at execution time, so an entity that lost all
            // three audio components after being collected is skipped.
            return entity.hasAudioEvent || entity.hasAudioStateEvent || entity.hasAudioSyncUpdate;
        }

        protected override ICollector<GameEntity> GetTrigger(IContext<GameEntity> context)
        {
            // The assignment both stores the collector and returns it; NoneOf(Destroyed) stops
            // entities already marked destroyed from being collected again.
            return collector = context.CreateCollector(
                GameMatcher.AnyOf(
                    GameMatcher.AudioEvent,
                    GameMatcher.AudioStateEvent,
                    GameMatcher.AudioSyncUpdate
                ).NoneOf(GameMatcher.Destroyed)
            );
        }

        protected override void Execute(List<GameEntity> entities)
        {
            // With 120 collected entities, countraw is 50, so indexes 0 to 49 are handled now and
            // the remaining 70 are re-added at the end.
            var countraw = Mathf.Min(entities.Count, perFrameLimiter);
            var audioTimeThreshold = DataShortcuts.audio.lastPlayUnscaledTimeThreshold;
            // Squared once here because the check below compares against sqrMagnitude, which
            // avoids a square root; a threshold of 3 becomes 9.
            var audioDistanceThreshold = Mathf.Pow(DataShortcuts.audio.lastPlayDistanceThreshold, 2f);

            for (int i = 0; i < countraw; i++)
            {
                var a = entities[i];
                // Marked destroyed before any handling, so entities whose event is rejected or
                // skipped by a continue further down are destroyed as well.
                a.isDestroyed = true;

                var link = a.hasTransformLink ? a.transformLink.t : null;
                // Unity's overloaded comparison makes a destroyed Transform compare equal to null,
                // so a link to a destroyed object counts as missing.
                var linkExists = link != null;
                var linkGo = linkExists ? link.gameObject : null;

                #region Execute non location based audio events

                if (a.hasAudioStateEvent)
                {
                    var result = AkSoundEngine.SetState(a.audioStateEvent.groupName,
                                        a.audioStateEvent.stateName);

                    if (debug)
                    {
                        Debug.Log("Changing audio state group " + a.audioStateEvent.groupName + " to " + a.audioStateEvent.stateName);
                    }

                    if (result != AKRESULT.AK_Success)
                    {
                        Debug.LogWarning("WWise error " + result.ToString() + " : On State : "
                            + a.audioStateEvent.stateName
                            + " Group : "
                            + a.audioStateEvent.groupName);
                    }
                }

                if (a.hasAudioSyncUpdate)
                {
                    if (debug)
                    {
                        Debug.Log(string.Format("Updating audio sync {0} to {1}", a.audioSyncUpdate.name, a.audioSyncUpdate.value));
                    }

                    var result = AKRESULT.AK_Success;

                    // With a live link the RTPC is set on that game object only; otherwise it is
                    // set globally.
                    if (linkExists)
                    {
                        result = AkSoundEngine.SetRTPCValue(a.audioSyncUpdate.name,
                            a.audioSyncUpdate.value, linkGo);
                    }
                    else
                    {
                        result = AkSoundEngine.SetRTPCValue(a.audioSyncUpdate.name,
                            a.audioSyncUpdate.value);
                    }

                    if (result != AKRESULT.AK_Success)
                    {
                        Debug.LogWarning(string.Format("WWise error {0} : On GameSync : {1} With value : {2}", result.ToString(), a.audioSyncUpdate.name, a.audioSyncUpdate.value));
                    }
                }

                #endregion

                    #region Execute location based audio events

                if (a.hasAudioEvent)
                {
                    var worldLocation = Vector3.zero;
                    var eventName = a.audioEvent.name;
                    // Records whether the event plays on the entity's own object, before the
                    // fallback below replaces linkGo with a pooled object.
                    var playByLink = linkExists;

                    if (!linkExists)
                    {
                        // Entities without a usable transform borrow the next pooled object, which
                        // is moved to the event position before posting.
                        linkGo = AudioLinkService.GetNextLink();
                        linkExists = true;
                    }

                    if (a.hasPosition)
                    {
                        worldLocation = a.position.v;
                    }

                    // For an entity with a transform link, the link object's current position
                    // overrides any Position component value.
                    if (a.hasTransformLink)
                    {
                        if (!linkExists)
                        {
                            continue;
                        }

                        //Update position to play the event on
                        worldLocation = linkGo.transform.position;
                    }

                    //Post the WWise event on the game object associated with the entity
                    if (!string.IsNullOrEmpty(eventName) && linkExists)
                    {
                        // Only events on an entity's own object are throttled, so pooled-link
                        // posts are never rejected. Example: with a time threshold of 0.2 and a
                        // distance threshold of 2 (squared to 4), a repeat 0.1 later and 1 unit
                        // away gives a squared distance of 1, below 4, so it is dropped. The
                        // stored time is not refreshed on rejection, so the window runs from the
                        // last accepted post.
                        if (playByLink && audioEventHistory.ContainsKey(eventName))
                        {
                            var historyEvent = audioEventHistory[eventName];
                            var eventTimeElapsedMetric = TimeCustom.unscaledTime - historyEvent.time;

                            if (eventTimeElapsedMetric < audioTimeThreshold) 
                            {
                                var distanceSqr = (worldLocation - (historyEvent.location)).sqrMagnitude;

                                if (distanceSqr < audioDistanceThreshold)
                                {
                                    historyEvent.rejections += 1;

                                    if (debug)
                                    {
                                        Debug.LogWarning(string.Format("Audio event skipped: {0} | Position: {1} | Sqr. distance (to last, threshold): {2}, {3} | Time (since last, threshold): {4}, {5} | Rejections so far: {6}",
                                            eventName, worldLocation, distanceSqr, audioDistanceThreshold, eventTimeElapsedMetric, audioTimeThreshold, historyEvent.rejections));
                                    }

                                    continue;
                                }
                            }
                        }

                        //Update link game object position
                        linkGo.transform.position = worldLocation;

                        if (debug)
                        {
                            Debug.Log(string.Format("Audio event: {0} | Position: {1} | Object: {2}", eventName, worldLocation, linkGo.name));
                        }

                        var result = AkSoundEngine.PostEvent(eventName, linkGo);

                        // Every successful path updates the history, including posts on pooled
                        // objects, so a pooled post can still cause a later linked post of the
                        // same name to be rejected.
                        if (!audioEventHistory.ContainsKey(eventName))
                        {
                            audioEventHistory[eventName] = new AudioCheckFilter { location = worldLocation, time = TimeCustom.unscaledTime };
                        } 
                        else
                        {
                            var historyEvent = audioEventHistory[eventName];
                            historyEvent.location = worldLocation;
                            historyEvent.time = TimeCustom.unscaledTime;
                        }

                        //Write a message if the result back from WWise was invalid.
                        if (result == 0)
                        {
                            Debug.LogWarning("Invalid event id " + eventName);
                        }
                    }
                }
                #endregion
            }

            // Entitas clears the collector before calling Execute, so re-adding leftovers queues
            // them for the next run. Add returns false when the entity is already collected again,
            // and Retain is called only on a new add, which keeps the retain count matched with
            // the collector's own release.
            for (int i = countraw; i < entities.Count; i++)
            {
                if (collector.collectedEntities.Add(entities[i]))
                    entities[i].Retain(collector);
            }
        }

        /// <summary>
        /// Posts on a pooled object placed at the origin, without an entity and without consulting
        /// or updating the repeat history.
        /// </summary>
        public static void PostEventImmediately(string eventName)
        {
            var link = AudioLinkService.GetNextLink();
            if (link == null) return;

            link.transform.position = Vector3.zero;
            AkSoundEngine.PostEvent(eventName, link);

            if (debug)
            {
                Debug.Log("Audio event posted directly: " + eventName + " | Link: " + link.name);
            }
        }

        public void Enable()
        {
            // Empties the shared history, so the first post of each event name after enabling is
            // never rejected.
            audioEventHistory.Clear();
        }
    }
}
