using System.Collections.Generic;
using System.Text;
using PhantomBrigade.Overworld;
using UnityEngine;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// Overworld events: whether one can start, filtering candidates by chance, group and
    /// priority, filling the actor slots (sites, units, pilots) and starting an event. The actor
    /// lookups of the event in progress are kept here and mirrored on the overworld context.
    /// </summary>
    public static class OverworldEventUtility
    {
        /// <summary>
        /// Actor lookups of the event last refreshed, from slot key to entity ID. The context gets
        /// a copy of each, so clearing these on the next refresh leaves the component as it was.
        /// </summary>
        public static Dictionary<string, int> actorIDsWorld = new Dictionary<string, int> ();
        public static Dictionary<string, int> actorIDsUnits = new Dictionary<string, int> ();
        public static Dictionary<string, int> actorIDsPilots = new Dictionary<string, int> ();

        /// <summary>
        /// Scratch collections reused between calls. idsUsed holds the IDs already given a slot of
        /// one kind, so within one pass no entity fills two unit slots or two pilot slots.
        /// </summary>
        private static readonly List<PersistentEntity> candidates = new List<PersistentEntity> ();
        private static readonly HashSet<int> idsUsed = new HashSet<int> ();

        #region Evaluation

        /// <summary>
        /// Whether the event could start now with the target (null for a standalone event): no
        /// other event runs, the start step exists and its check passes for the player base and
        /// the target, the event was not entered before on an entity that tracks its completion
        /// (unless history is ignored) and, when actors are checked, every unit and pilot slot
        /// can be filled.
        /// </summary>
        public static bool IsEventEnterable (DataContainerOverworldEvent eventData, OverworldEntity targetOverworld, bool ignoreEntryHistory, bool checkActors, bool log)
        {
            if (eventData == null)
                return false;

            var overworld = Contexts.sharedInstance.overworld;
            // Only one event runs at a time. While one is in progress every event fails here, so
            // FilterEvents then yields none.
            if (overworld.hasEventInProgress)
                return Fail (log, eventData, "another event is in progress");

            var baseOverworld = IDUtility.playerBaseOverworld;
            if (baseOverworld == null)
                return Fail (log, eventData, "no player base");

            if (eventData.steps == null || string.IsNullOrEmpty (eventData.stepOnStart) || !eventData.steps.TryGetValue (eventData.stepOnStart, out var stepStart) || stepStart == null)
                return Fail (log, eventData, "no start step");

            if (!ignoreEntryHistory)
            {
                // Entry history is checked only where the event tracks completion. TryEnterEvent
                // records it only when asked, so an unrecorded entry doesn't block the event.
                if (eventData.trackCompletionOnSelf && baseOverworld.IsInEventEntryHistory (eventData.key))
                    return Fail (log, eventData, "already entered by the player base");
                if (eventData.trackCompletionOnTarget && targetOverworld != null && targetOverworld.IsInEventEntryHistory (eventData.key))
                    return Fail (log, eventData, "already entered on the target");
            }

            if (stepStart.check != null && !stepStart.check.IsPassed (baseOverworld, targetOverworld, true))
                return Fail (log, eventData, "start step check failed");

            // The lists are not sorted here. Each pick takes one unused candidate of its source,
            // so whether a slot is filled depends only on how many remain, not on which one is
            // taken. Slots with no data count as filled.
            if (checkActors)
            {
                var targetPersistent = IDUtility.GetLinkedPersistentEntity (targetOverworld);
                if (eventData.actorsUnits != null)
                {
                    idsUsed.Clear ();
                    foreach (var kvp in eventData.actorsUnits)
                    {
                        if (kvp.Value != null && PickActor (GetUnitCandidates (kvp.Value.source, targetPersistent), kvp.Value.pick, idsUsed) == null)
                            return Fail (log, eventData, $"unit actor slot {kvp.Key} can't be filled");
                    }
                }

                if (eventData.actorsPilots != null)
                {
                    idsUsed.Clear ();
                    foreach (var kvp in eventData.actorsPilots)
                    {
                        if (kvp.Value != null && PickActor (GetPilotCandidates (kvp.Value.source, targetPersistent), kvp.Value.pick, idsUsed) == null)
                            return Fail (log, eventData, $"pilot actor slot {kvp.Key} can't be filled");
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Chance (0..1) that the event is picked when it is possible: the chance the pacing rules
        /// left for it at the last evaluation over time, else its own; forced and hidden events
        /// are not picked by chance, so theirs is 1.
        /// </summary>
        public static float GetEventChanceThreshold (DataContainerOverworldEvent eventData, OverworldEntity targetOverworld)
        {
            if (eventData == null)
                return 0f;
            if (eventData.forced || eventData.hidden)
                return 1f;
            // A paced chance overrides the event's own. Both are clamped, so 1.4 becomes 1 and
            // -0.2 becomes 0.
            if (PhantomBrigade.Overworld.Systems.OverworldEventEvaluationOverTimeSystem.chances.TryGetValue (eventData.key, out float chancePaced))
                return Mathf.Clamp01 (chancePaced);
            return Mathf.Clamp01 (eventData.chance);
        }

        /// <summary>
        /// Fills eventsAvailable with the events that can start and pass their chance roll, forced
        /// ones first, then by descending priority. Events of one evaluation group compete: only
        /// the highest priority one of a group is kept (eventsAvailablePerGroup), groups with a
        /// kept event are listed in eventGroupsQualified, groups whose events all failed their roll
        /// in eventGroupsRemoved.
        /// </summary>
        public static void FilterEvents (List<DataContainerOverworldEvent> events, OverworldEntity targetOverworld, List<DataContainerOverworldEvent> eventsAvailable,
            Dictionary<int, DataContainerOverworldEvent> eventsAvailablePerGroup, HashSet<int> eventGroupsQualified, HashSet<int> eventGroupsRemoved, bool log = false)
        {
            if (events == null || eventsAvailable == null)
                return;

            var groupsRolledOut = new HashSet<int> ();
            foreach (var eventData in events)
            {
                if (!IsEventEnterable (eventData, targetOverworld, false, true, log))
                    continue;

                bool hasGroup = !string.IsNullOrEmpty (eventData.evaluationGroup);
                // Events without a group also get 0 here, but hasGroup keeps them out of the group
                // handling.
                int group = hasGroup ? eventData.evaluationGroup.GetHashCode () : 0;

                float chance = GetEventChanceThreshold (eventData, targetOverworld);
                // Random.value lies in 0..1 inclusive, so a chance of 1 always passes, and a
                // chance of 0.3 fails for a roll of 0.5. Forced events skip the roll.
                if (!eventData.forced && Random.value > chance)
                {
                    if (log)
                        Debug.Log ($"Event {eventData.key} failed its chance roll ({chance:0.##})");
                    // A group lands in eventGroupsRemoved only if some member rolled out and none
                    // qualified. That is checked after the loop, once every member is known.
                    if (hasGroup)
                        groupsRolledOut.Add (group);
                    continue;
                }

                if (!hasGroup)
                {
                    eventsAvailable.Add (eventData);
                    continue;
                }

                // Without a per-group dictionary, a grouped event that passes is counted as
                // qualified but is not added to eventsAvailable.
                eventGroupsQualified?.Add (group);
                if (eventsAvailablePerGroup != null)
                {
                    // IsPreferred is strict, so on equal priority the member met first in events
                    // stays.
                    if (!eventsAvailablePerGroup.TryGetValue (group, out var existing) || IsPreferred (eventData, existing))
                        eventsAvailablePerGroup[group] = eventData;
                }
            }

            if (eventsAvailablePerGroup != null)
                eventsAvailable.AddRange (eventsAvailablePerGroup.Values);

            if (eventGroupsRemoved != null)
            {
                foreach (var group in groupsRolledOut)
                {
                    // eventGroupsQualified is not cleared here, so groups qualified by an earlier
                    // call also keep a group out of eventGroupsRemoved.
                    if (eventGroupsQualified == null || !eventGroupsQualified.Contains (group))
                        eventGroupsRemoved.Add (group);
                }
            }

            // List.Sort is not stable. The key breaks ties, so equal events come out in the same
            // order every time.
            eventsAvailable.Sort ((a, b) => IsPreferred (a, b) ? -1 : IsPreferred (b, a) ? 1 : string.CompareOrdinal (a.key, b.key));
        }

        private static bool IsPreferred (DataContainerOverworldEvent a, DataContainerOverworldEvent b)
        {
            // Forced outranks priority: a forced event of priority 0 is preferred to an unforced
            // one of priority 10. Equal events are preferred neither way.
            if (a.forced != b.forced)
                return a.forced;
            return a.priority > b.priority;
        }

        private static bool Fail (bool log, DataContainerOverworldEvent eventData, string reason)
        {
            if (log)
                Debug.Log ($"Event {eventData.key} can't be entered: {reason}");
            return false;
        }

        #endregion

        #region Entry

        /// <summary>
        /// Starts the event at its start step with the target (null for none): fills its actor
        /// slots, records the entry (event history of the player base, entry history where the
        /// event tracks completion) when asked and opens the event view. The requirements are
        /// not checked here (see IsEventEnterable).
        /// </summary>
        public static bool TryEnterEvent (string eventKey, OverworldEntity targetOverworld, bool recordEntry, bool log)
        {
            var eventData = DataMultiLinkerOverworldEvent.GetEntry (eventKey, false);
            if (eventData == null || eventData.steps == null || string.IsNullOrEmpty (eventData.stepOnStart) || !eventData.steps.ContainsKey (eventData.stepOnStart))
            {
                Debug.LogWarning ($"Can't enter event {eventKey}: no such event or no start step");
                return false;
            }

            var overworld = Contexts.sharedInstance.overworld;
            if (overworld.hasEventInProgress)
            {
                Debug.LogWarning ($"Can't enter event {eventKey}: event {overworld.eventInProgress.key} is in progress");
                return false;
            }

            var targetPersistent = IDUtility.GetLinkedPersistentEntity (targetOverworld);
            // This is set before the actors are filled. With no target, RefreshActorsWorld falls
            // back to the target of the event in progress, which must be this event, recorded here
            // as IDUtility.invalidID.
            overworld.ReplaceEventInProgress (eventData.key, eventData.stepOnStart, targetOverworld != null ? targetOverworld.id.id : IDUtility.invalidID);

            RefreshActorsWorld (eventData, true, log, targetOverworld);
            RefreshActorsUnits (eventData, targetPersistent, log);
            RefreshActorsPilots (eventData, targetPersistent, log);

            // Entry history is what IsEventEnterable checks, so without recordEntry the event
            // stays enterable. With no simulation time the entry is stamped 0.
            if (recordEntry)
            {
                var baseOverworld = IDUtility.playerBaseOverworld;
                float time = overworld.hasSimulationTime ? overworld.simulationTime.f : 0f;
                baseOverworld.AddToEventHistory (eventData.key, time);
                if (eventData.trackCompletionOnSelf)
                    baseOverworld.AddToEventEntryHistory (eventData.key);
                if (eventData.trackCompletionOnTarget && targetOverworld != null)
                    targetOverworld.AddToEventEntryHistory (eventData.key);
            }

            if (log)
                Debug.Log ($"Entering event {eventData.key} at step {eventData.stepOnStart} | Target: {targetOverworld.ToLog ()}");

            if (CIViewOverworldEvent.ins != null)
                CIViewOverworldEvent.ins.TryEntryToStep (eventData.key, eventData.stepOnStart);
            return true;
        }

        /// <summary>
        /// Fills the site actor slots with the site the event is about: the event target (when
        /// included and present), else the target of the event in progress.
        /// </summary>
        public static void RefreshActorsWorld (DataContainerOverworldEvent eventData, bool includeTarget, bool log, OverworldEntity targetOverworld = null)
        {
            actorIDsWorld.Clear ();
            var overworld = Contexts.sharedInstance.overworld;

            if (targetOverworld == null && overworld.hasEventInProgress)
                targetOverworld = IDUtility.GetOverworldEntity (overworld.eventInProgress.targetOverworldID);
            var targetPersistent = includeTarget ? IDUtility.GetLinkedPersistentEntity (targetOverworld) : null;

            // Every site slot gets the same ID. All of them stay empty when includeTarget is false
            // or the target has no linked persistent entity.
            if (eventData?.actorsSites != null && targetPersistent != null)
            {
                foreach (var kvp in eventData.actorsSites)
                {
                    if (kvp.Value != null)
                        actorIDsWorld[kvp.Key] = targetPersistent.id.id;
                }
            }

            if (log && eventData?.actorsSites != null && actorIDsWorld.Count < eventData.actorsSites.Count)
                Debug.LogWarning ($"Event {eventData.key}: {eventData.actorsSites.Count - actorIDsWorld.Count} site actor slots left empty");

            overworld.ReplaceEventInProgressActorWorld (new Dictionary<string, int> (actorIDsWorld));
        }

        /// <summary>
        /// Fills each unit actor slot (in key order) with a different unit of the player base
        /// (Self) or of the target, sorted as the slot says and picked first, last or at random.
        /// </summary>
        public static void RefreshActorsUnits (DataContainerOverworldEvent eventData, PersistentEntity targetPersistent, bool log)
        {
            actorIDsUnits.Clear ();
            idsUsed.Clear ();

            if (eventData?.actorsUnits != null)
            {
                foreach (var kvp in eventData.actorsUnits)
                {
                    var slot = kvp.Value;
                    if (slot == null)
                        continue;

                    var list = GetUnitCandidates (slot.source, targetPersistent);
                    // Sorts are ascending, so First takes the lowest ID, name or average level and
                    // Last the highest. Other sort values keep the order the context returns.
                    switch (slot.sort)
                    {
                        case ActorUnitSort.ID: list.Sort ((a, b) => a.id.id.CompareTo (b.id.id)); break;
                        case ActorUnitSort.Name: list.Sort ((a, b) => string.CompareOrdinal (a.nameInternal.s, b.nameInternal.s)); break;
                        case ActorUnitSort.Level: list.Sort ((a, b) => DataHelperStats.GetAverageUnitLevel (a).CompareTo (DataHelperStats.GetAverageUnitLevel (b))); break;
                    }

                    var actor = PickActor (list, slot.pick, idsUsed);
                    if (actor != null)
                        actorIDsUnits[kvp.Key] = actor.id.id;
                    else if (log)
                        Debug.LogWarning ($"Event {eventData.key}: unit actor slot {kvp.Key} left empty");
                }
            }

            Contexts.sharedInstance.overworld.ReplaceEventInProgressActorUnits (new Dictionary<string, int> (actorIDsUnits));
        }

        /// <summary>
        /// Fills each pilot actor slot (in key order) with a different living pilot of the player
        /// base (Self) or of the target, sorted as the slot says and picked first, last or at random.
        /// </summary>
        public static void RefreshActorsPilots (DataContainerOverworldEvent eventData, PersistentEntity targetPersistent, bool log)
        {
            actorIDsPilots.Clear ();
            idsUsed.Clear ();

            if (eventData?.actorsPilots != null)
            {
                foreach (var kvp in eventData.actorsPilots)
                {
                    var slot = kvp.Value;
                    if (slot == null)
                        continue;

                    var list = GetPilotCandidates (slot.source, targetPersistent);
                    switch (slot.sort)
                    {
                        case ActorPilotSort.ID: list.Sort ((a, b) => a.id.id.CompareTo (b.id.id)); break;
                        case ActorPilotSort.Name: list.Sort ((a, b) => string.CompareOrdinal (a.nameInternal.s, b.nameInternal.s)); break;
                        case ActorPilotSort.Health: list.Sort ((a, b) => GetHealth (a).CompareTo (GetHealth (b))); break;
                    }

                    var actor = PickActor (list, slot.pick, idsUsed);
                    if (actor != null)
                        actorIDsPilots[kvp.Key] = actor.id.id;
                    else if (log)
                        Debug.LogWarning ($"Event {eventData.key}: pilot actor slot {kvp.Key} left empty");
                }
            }

            Contexts.sharedInstance.overworld.ReplaceEventInProgressActorPilots (new Dictionary<string, int> (actorIDsPilots));
        }

        /// <summary>
        /// Pilots without health sort as 0, ahead of any with health.
        /// </summary>
        private static float GetHealth (PersistentEntity pilot) => pilot.hasPilotHealth ? pilot.pilotHealth.f : 0f;

        private static PersistentEntity GetOwner (ActorSource source, PersistentEntity targetPersistent)
        {
            return source == ActorSource.Self ? IDUtility.playerBasePersistent : targetPersistent;
        }

        private static List<PersistentEntity> GetUnitCandidates (ActorSource source, PersistentEntity targetPersistent)
        {
            var result = new List<PersistentEntity> ();
            var owner = GetOwner (source, targetPersistent);
            // No owner (a Target source with no target) gives no candidates, so the slot stays
            // empty.
            if (owner == null)
                return result;

            // Only units parented directly to the owner count. Destroyed, wrecked or unnamed ones
            // are left out.
            foreach (var entity in Contexts.sharedInstance.persistent.GetEntitiesWithEntityLinkPersistentParent (owner.id.id))
            {
                if (entity.isUnitTag && !entity.isDestroyed && !entity.isWrecked && entity.hasNameInternal)
                    result.Add (entity);
            }
            return result;
        }

        /// <summary>
        /// Living pilots of the owner: those parented to it and those seated in its units.
        /// </summary>
        private static List<PersistentEntity> GetPilotCandidates (ActorSource source, PersistentEntity targetPersistent)
        {
            var result = new List<PersistentEntity> ();
            var owner = GetOwner (source, targetPersistent);
            if (owner == null)
                return result;

            var context = Contexts.sharedInstance.persistent;
            foreach (var entity in context.GetEntitiesWithEntityLinkPersistentParent (owner.id.id))
            {
                if (entity.isPilotTag)
                    AddPilot (result, entity);
                else if (entity.isUnitTag)
                {
                    // This goes one level down only: pilots seated in a unit of the owner, not
                    // deeper.
                    foreach (var seated in context.GetEntitiesWithEntityLinkPersistentParent (entity.id.id))
                    {
                        if (seated.isPilotTag)
                            AddPilot (result, seated);
                    }
                }
            }
            return result;
        }

        private static void AddPilot (List<PersistentEntity> result, PersistentEntity pilot)
        {
            // The Contains test keeps one entry per pilot in the list.
            if (!pilot.isDestroyed && !pilot.isDeceased && pilot.hasNameInternal && !result.Contains (pilot))
                result.Add (pilot);
        }

        private static PersistentEntity PickActor (List<PersistentEntity> list, ActorPick pick, HashSet<int> used)
        {
            // candidates is a shared scratch list. The caller gets an element of it, never the
            // list itself.
            candidates.Clear ();
            foreach (var entity in list)
            {
                if (!used.Contains (entity.id.id))
                    candidates.Add (entity);
            }

            if (candidates.Count == 0)
                return null;

            PersistentEntity result;
            switch (pick)
            {
                case ActorPick.First: result = candidates[0]; break;
                case ActorPick.Last: result = candidates[candidates.Count - 1]; break;
                // Random.Range with ints excludes the upper bound, so the index runs 0..Count-1.
                // Any pick other than First and Last is random.
                default: result = candidates[Random.Range (0, candidates.Count)]; break;
            }

            // The pick is marked in the caller's set so later slots skip it.
            used.Add (result.id.id);
            return result;
        }

        #endregion

        #region Descriptions

        /// <summary>
        /// A plain-text summary of a step: its key, its priority, the counts of options, memory
        /// changes and functions, what it refreshes and whether it has a check.
        /// </summary>
        public static string PrintStepDescription (DataBlockOverworldEventStep step)
        {
            if (step == null)
                return string.Empty;

            var sb = new StringBuilder ();
            sb.Append ("Step: ").Append (step.key);
            sb.Append ("\nPriority: ").Append (step.priority);
            if (step.options != null)
                sb.Append ("\nOptions: ").Append (step.options.Count);
            if (step.memoryChanges != null)
                sb.Append ("\nMemory changes: ").Append (step.memoryChanges.Count);
            if (step.functions != null)
                sb.Append ("\nFunctions: ").Append (step.functions.Count);
            // Lists which of sites, units and pilots the step refreshes, each followed by a space.
            if (step.actorRefresh != null)
                sb.Append ("\nActor refresh: ").Append (step.actorRefresh.refreshWorld ? "sites " : string.Empty).Append (step.actorRefresh.refreshUnits ? "units " : string.Empty).Append (step.actorRefresh.refreshPilots ? "pilots" : string.Empty);
            sb.Append ("\nCheck: ").Append (step.check != null ? "yes" : "no");
            return sb.ToString ();
        }

        public static string PrintOptionDescription (DataContainerOverworldEventOption option)
        {
            if (option == null)
                return string.Empty;

            var sb = new StringBuilder ();
            sb.Append ("Option: ").Append (option.key);
            if (option.injected)
                sb.Append (" (injected)");
            if (option.steps != null && option.steps.Count > 0)
                sb.Append ("\nSteps: ").Append (string.Join (", ", option.steps)).Append (option.stepByPriority ? " (by priority)" : string.Empty);
            if (!string.IsNullOrEmpty (option.stepFallbackKey))
                sb.Append ("\nFallback: ").Append (option.stepFallbackMode).Append (" ").Append (option.stepFallbackKey);
            if (option.combat != null)
                sb.Append ("\nStarts combat");
            sb.Append ("\nCheck: ").Append (option.check != null ? "yes" : "no");
            return sb.ToString ();
        }

        public static string PrintCheckDescription (DataBlockOverworldEventCheck check)
        {
            if (check == null)
                return string.Empty;

            var sb = new StringBuilder ();
            AppendCheckTarget (sb, "Self", check.self);
            AppendCheckTarget (sb, "Target", check.target);
            return sb.ToString ();
        }

        private static void AppendCheckTarget (StringBuilder sb, string label, DataBlockOverworldEventCheckTarget check)
        {
            if (check == null)
                return;

            // A newline goes only between sections, so the text never starts with one.
            if (sb.Length > 0)
                sb.Append ("\n");
            sb.Append (label).Append (':');

            if (check.tags != null && check.tags.Count > 0)
            {
                sb.Append ("\n- Tags (").Append (check.tagsMethod).Append ("): ");
                foreach (var tag in check.tags)
                {
                    // Negated tags show as "!tag", and each tag is followed by a space.
                    if (tag != null)
                        sb.Append (tag.not ? "!" : string.Empty).Append (tag.tag).Append (' ');
                }
            }

            if (check.eventMemory != null)
                sb.Append ("\n- Memory: ").Append (check.eventMemory);
            if (check.resources != null)
            {
                foreach (var kvp in check.resources)
                    sb.Append ("\n- Resource ").Append (kvp.Key).Append (": ").Append (kvp.Value);
            }
            if (check.faction != null)
                sb.Append ("\n- Faction: ").Append (check.faction);
            if (check.units != null)
                sb.Append ("\n- Units: ").Append (check.units);
            if (check.resupplyPoint != null)
                sb.Append ("\n- Resupply point: ").Append (check.resupplyPoint);
        }

        #endregion
    }
}
