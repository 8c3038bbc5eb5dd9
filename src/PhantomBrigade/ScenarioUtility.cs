/*
 * Runs a combat scenario on the shared Entitas contexts. It reads and writes components on the
 * combat and persistent contexts and keeps some static state of its own: the function queue, the
 * entity ID blackboard, the conditional hint action sets, the last player and enemy spawn groups,
 * the active modifiers and a cached participant group. Before combat, PickUnitGroup, GetSpawnGroup
 * and CreateUnitsFromGroup choose units and place them on spawn points, which
 * GetAndRegisterSpawnPoint records as taken. During combat, state reactions from
 * TryTriggeringState feed the state, display, reward and function methods, and can end in
 * InvokeTransition or EndCombatWithOutcome. After resolution, the cleanup methods settle
 * participants and timed overworld actions.
 */
using System.Collections;
using Entitas;
using System.Collections.Generic;
using PhantomBrigade.Combat;
using PhantomBrigade.Combat.Components;
using PhantomBrigade.Combat.Systems;
using PhantomBrigade.Data;
using PhantomBrigade.Functions;
using PhantomBrigade.Game;
using PhantomBrigade.Overworld;
using UnityEngine;

namespace PhantomBrigade
{
    /// <summary>
    /// The running combat scenario: its current step and states, the units taking part, their
    /// scenario tags, the global blackboard, the step's action restrictions and the outcome.
    /// </summary>
    public static class ScenarioUtility
    {
        /// <summary>
        /// Set from the overworld feature unlock; without it, planning shows no prediction.
        /// </summary>
        public static bool predictionEnabled = false;

        /// <summary>
        /// Debug switch: with it off, the step's action restrictions are ignored.
        /// </summary>
        public static bool actionRestrictionsUsed = true;

        /// <summary>
        /// Functions queued by steps and tutorial pages; the realtime playback system runs and
        /// clears them once no comms are playing.
        /// </summary>
        public static List<ICombatFunction> functionQueue = new List<ICombatFunction>();

        /// <summary>
        /// Actions that the conditional hint on display blocks, and those it allows despite the
        /// step's disabled list.
        /// </summary>
        public static HashSet<string> actionsBlockedByConditionalHints = new HashSet<string>();
        /// <summary>
        /// RecheckConditionalHints empties both sets on every call and adds nothing to them, so
        /// they are empty each time it returns.
        /// </summary>
        public static HashSet<string> actionsUnblockedByConditionalHints = new HashSet<string>();

        /// <summary>
        /// Combat entity IDs saved under a key by unit checks and functions, for later lookups.
        /// Cleared when combat loads.
        /// </summary>
        public static Dictionary<string, List<int>> combatEntityIDBlackboard = new Dictionary<string, List<int>>();

        /// <summary>
        /// The spawn groups used last for the player squad and for the first enemy step.
        /// </summary>
        public static DataBlockAreaSpawnGroup spawnGroupPlayerLast;
        /// <summary>
        /// IsSpawnGroupPassingDistanceFilters reads both fields. While either one is null, the
        /// matching player or enemy distance filter is skipped rather than failed.
        /// </summary>
        public static DataBlockAreaSpawnGroup spawnGroupEnemyLast;

        /// <summary>
        /// GetCombatModifiers hands out this same instance, and UpdateCombatModifiers refills it in
        /// place. A caller holding the set therefore sees later updates. ForceScenarioAndArea
        /// copies it before sending a request.
        /// </summary>
        private static HashSet<string> combatModifiers = new HashSet<string>();

        /// <summary>
        /// GetParticipantUnitGroup creates this on first use and keeps it. An Entitas group tracks
        /// matching entities as components change, so one instance serves every later query.
        /// </summary>
        private static IGroup<PersistentEntity> participantUnitGroup;

        #region Unit tags

        /// <summary>
        /// Extension method. It returns false for a null unit, an empty tag, a unit without the
        /// tags component or a component with a null set, so callers need no checks of their own.
        /// </summary>
        public static bool IsUnitTagged(this CombatEntity unitCombat, string tag)
        {
            if (unitCombat == null || string.IsNullOrEmpty(tag) || !unitCombat.hasUnitScenarioTags || unitCombat.unitScenarioTags.tags == null)
                return false;

            return unitCombat.unitScenarioTags.tags.Contains(tag);
        }

        /// <summary>
        /// True when the unit carries any of the tags the scenario currently highlights.
        /// </summary>
        public static bool IsUnitTagDisplayed(CombatEntity unitCombat)
        {
            if (unitCombat == null || !unitCombat.hasUnitScenarioTags || unitCombat.unitScenarioTags.tags == null)
                return false;

            var combat = Contexts.sharedInstance.combat;
            // Nothing is highlighted until ApplyUnitTagDisplayChanges has created the displayed
            // set, so every unit reads as not displayed before that.
            if (!combat.hasScenarioUnitTagsDisplayed || combat.scenarioUnitTagsDisplayed.s == null)
                return false;

            var tagsDisplayed = combat.scenarioUnitTagsDisplayed.s;
            // Walks the unit's tags and probes the displayed set, stopping at the first shared
            // tag. The cost grows with the unit's tag count, not the displayed count.
            foreach (var tag in unitCombat.unitScenarioTags.tags)
            {
                if (tagsDisplayed.Contains(tag))
                    return true;
            }

            return false;
        }

        public static void ChangeUnitScenarioTag(CombatEntity unitCombat, string tag, bool present)
        {
            if (unitCombat == null || string.IsNullOrEmpty(tag))
                return;

            // A unit without the component, or with a null set, gets a fresh set. An existing set
            // is changed in place and then handed back to ReplaceUnitScenarioTags.
            var tags = unitCombat.hasUnitScenarioTags && unitCombat.unitScenarioTags.tags != null ? unitCombat.unitScenarioTags.tags : new HashSet<string>();
            bool changed = present ? tags.Add(tag) : tags.Remove(tag);
            // Replace runs only on a real change or to attach the first set. Adding a tag already
            // present, or removing an absent one, leaves the component alone on a unit that
            // already has it. Example: removing a tag from a unit with no component still attaches
            // an empty set.
            if (changed || !unitCombat.hasUnitScenarioTags)
                unitCombat.ReplaceUnitScenarioTags(tags);
        }

        public static void ChangeUnitScenarioTags(CombatEntity unitCombat, IDictionary<string, bool> tagChanges)
        {
            if (unitCombat == null || tagChanges == null)
                return;

            // Entries are applied in the dictionary's key order, one call each, so each changing
            // entry raises its own replace.
            foreach (var kvp in tagChanges)
                ChangeUnitScenarioTag(unitCombat, kvp.Key, kvp.Value);
        }

        #endregion

        #region Unit state

        /// <summary>
        /// Whether a unit is still in play: not destroyed or wrecked, and crewed by a pilot that is
        /// present, alive and conscious (a missing or knocked out pilot can be allowed; an uncrewed
        /// unit needs none). A regular check also needs the unit deployed and its combat entity
        /// present, visible and not retreated.
        /// </summary>
        public static bool IsUnitActive(PersistentEntity unitPersistent, CombatEntity combat = null, bool regular = true, bool allowPilotMissing = false, bool allowPilotKnockedOut = false)
        {
            // Destroyed or wrecked units fail before the deployment and pilot checks are reached,
            // whatever the allowances say.
            if (unitPersistent == null || unitPersistent.isDestroyed || unitPersistent.isWrecked)
                return false;

            if (regular)
            {
                // The combat entity is looked up only when the caller did not pass one, so a
                // passed entity is trusted to be the linked one.
                if (combat == null)
                    combat = IDUtility.GetLinkedCombatEntity(unitPersistent);

                // A regular check fails for units that retreated, are not deployed or are still
                // hidden, such as units created hidden and undeployed that their step has not yet
                // brought in.
                if (combat == null || combat.isDestroyed || combat.isRetreated || !unitPersistent.isUnitDeployed || unitPersistent.isHidden)
                    return false;
            }

            // An uncrewed unit passes without any pilot check. For a non-regular call the combat
            // entity is looked up here; if none is linked, the pilot checks follow.
            if ((combat ?? IDUtility.GetLinkedCombatEntity(unitPersistent))?.isUnitUncrewed == true)
                return true;

            var pilot = IDUtility.GetLinkedPilot(unitPersistent);
            // An absent, destroyed or ejected pilot is one case, and the caller's
            // allowPilotMissing decides it alone.
            if (pilot == null || pilot.isDestroyed || pilot.isEjected)
                return allowPilotMissing;

            // A deceased pilot fails regardless of both allowances.
            if (pilot.isDeceased)
                return false;

            // A knocked out pilot passes only with allowPilotKnockedOut; a pilot that is none of
            // the above passes.
            if (pilot.isKnockedOut)
                return allowPilotKnockedOut;

            return true;
        }

        public static bool IsCombatResolved()
        {
            // Resolution is the presence of the CombatResolved component, which
            // EndCombatWithOutcome adds at most once per combat.
            return Contexts.sharedInstance.persistent.hasCombatResolved;
        }

        #endregion

        #region Participants

        private static IGroup<PersistentEntity> GetParticipantUnitGroup()
        {
            // Matches persistent entities that carry both the unit tag and the combat participant
            // flag, on either side.
            if (participantUnitGroup == null)
                participantUnitGroup = Contexts.sharedInstance.persistent.GetGroup(PersistentMatcher.AllOf(PersistentMatcher.UnitTag, PersistentMatcher.CombatParticipant));
            return participantUnitGroup;
        }

        /// <summary>
        /// Every unit taking part in the current combat, on either side. A new list each call, so
        /// callers may keep it while other checks run.
        /// </summary>
        public static List<PersistentEntity> GetCombatParticipantUnits()
        {
            return new List<PersistentEntity>(GetParticipantUnitGroup().GetEntities());
        }

        public static List<CombatEntity> GetCombatParticipantUnitsCombat()
        {
            var result = new List<CombatEntity>();
            // Participants with no linked combat entity are dropped, so this list can be shorter
            // than GetCombatParticipantUnits.
            foreach (var unitPersistent in GetParticipantUnitGroup().GetEntities())
            {
                var unitCombat = IDUtility.GetLinkedCombatEntity(unitPersistent);
                if (unitCombat != null)
                    result.Add(unitCombat);
            }
            return result;
        }

        /// <summary>
        /// The pilots of the participating units; units without a pilot add nothing.
        /// </summary>
        public static List<PersistentEntity> GetCombatParticipantPilots()
        {
            var result = new List<PersistentEntity>();
            foreach (var unitPersistent in GetParticipantUnitGroup().GetEntities())
            {
                var pilot = IDUtility.GetLinkedPilot(unitPersistent);
                // Contains keeps each pilot once even if two units link the same pilot. The check
                // is linear, so the loop grows with the square of the participant count.
                if (pilot != null && !result.Contains(pilot))
                    result.Add(pilot);
            }
            return result;
        }

        public static PersistentEntity GetCombatSite()
        {
            var persistent = Contexts.sharedInstance.persistent;
            // Null when the persistent context holds no site link; otherwise the linked ID is
            // resolved through IDUtility.
            if (!persistent.hasCombatSiteLink)
                return null;
            return IDUtility.GetPersistentEntity(persistent.combatSiteLink.persistentID);
        }

        #endregion

        #region Scenario, step, area

        /// <summary>
        /// The scenario of the current combat, from the scenario key in the persistent context.
        /// A read-only caller gets a warning when the key points at no scenario.
        /// </summary>
        public static DataContainerScenario GetCurrentScenario(bool isReadOnly = false)
        {
            var persistent = Contexts.sharedInstance.persistent;
            // An absent or empty scenario key gives null without asking the data linker.
            if (!persistent.hasCombatScenarioKey || string.IsNullOrEmpty(persistent.combatScenarioKey.s))
                return null;
            // isReadOnly is passed straight to the linker's lookup.
            return DataMultiLinker<DataContainerScenario>.GetEntry(persistent.combatScenarioKey.s, isReadOnly);
        }

        public static DataContainerScenario GetCurrentScenarioAndStep(out DataBlockScenarioStep step)
        {
            step = null;
            var scenario = GetCurrentScenario();
            if (scenario == null)
                return null;

            var combat = Contexts.sharedInstance.combat;
            // The step stays null when the scenario has no processed steps, no current step is set
            // or the key is not among the steps. The scenario is still returned in each of those
            // cases.
            if (scenario.stepsProc != null && combat.hasScenarioStepCurrent && !string.IsNullOrEmpty(combat.scenarioStepCurrent.s))
                scenario.stepsProc.TryGetValue(combat.scenarioStepCurrent.s, out step);

            return scenario;
        }

        /// <summary>
        /// The level shaders draw the area's height lines while a combat unit is being planned for
        /// or while the overlay modifier is held; elsewhere they are hidden.
        /// </summary>
        public static void UpdateIsolines()
        {
            // Outside the combat game state the result stays false, so the isolines are hidden.
            bool visible = false;
            if (IDUtility.IsGameState(GameStates.combat))
            {
                var input = Contexts.sharedInstance.input;
                // With no UI mode component the mode counts as Undefined, which is not planning.
                var mode = input.hasCombatUIMode ? input.combatUIMode.e : PhantomBrigade.Input.Components.CombatUIModes.Undefined;
                // Planning means any mode except Undefined, None, Replay, Simulating and End;
                // every other value of the enum counts as planning.
                bool planning = mode != PhantomBrigade.Input.Components.CombatUIModes.Undefined && mode != PhantomBrigade.Input.Components.CombatUIModes.None && mode != PhantomBrigade.Input.Components.CombatUIModes.Replay && mode != PhantomBrigade.Input.Components.CombatUIModes.Simulating && mode != PhantomBrigade.Input.Components.CombatUIModes.End;
                // The overlay button is polled on each call; with no input player the modifier
                // reads as released.
                bool modifier = InputHelper.player != null && InputHelper.player.GetButton(InputAction.CombatToggleOverlay);
                visible = planning || modifier;
            }
            // A global shader float: 1 shows the isolines and 0 hides them, in every shader that
            // reads _IsolinesVisibility.
            Shader.SetGlobalFloat("_IsolinesVisibility", visible ? 1f : 0f);
        }

        /// <summary>
        /// A projectile check holds no criteria of its own, so every projectile passes it.
        /// </summary>
        public static bool IsProjectileMatchingCheck(CombatEntity projectile, DataBlockCombatProjectileCheck check, Vector3 originPosition, Vector3 originDirection)
        {
            return projectile != null && check != null;
        }

        /// <summary>
        /// The key of an area matching the scenario's tag filter. With preferred tags (those of the
        /// site), the areas matching the most of them are favoured; a random one of those is picked.
        /// </summary>
        public static string GetAreaKeyBiased(SortedDictionary<string, bool> tagFilter, SortedDictionary<string, bool> tagsPreferred)
        {
            var data = DataMultiLinker<DataContainerCombatArea>.data;
            // The tag filter narrows the area keys first. With no match the result is null and
            // preferences are never scored.
            var keys = data.GetKeysWithTags(tagFilter, true, false, true, 0);
            if (keys.Count == 0)
                return null;

            if (tagsPreferred != null && tagsPreferred.Count > 0)
            {
                // Starting at -1 lets the first key, even with a score of 0, become the best.
                int scoreBest = -1;
                var keysBest = new List<string>();
                foreach (var key in keys)
                {
                    var tags = data[key].GetTags(true);
                    int score = 0;
                    // Each preferred tag scores one point when its presence on the area equals the
                    // wanted value: true wants the tag present, false wants it absent.
                    foreach (var kvp in tagsPreferred)
                    {
                        if ((tags != null && tags.Contains(kvp.Key)) == kvp.Value)
                            score += 1;
                    }
                    // A higher score clears the list and an equal one joins it. Example: keys A,
                    // B, C, D scoring 1, 2, 2, 0 leave B and C, and one of those two is drawn.
                    if (score > scoreBest)
                    {
                        scoreBest = score;
                        keysBest.Clear();
                    }
                    if (score == scoreBest)
                        keysBest.Add(key);
                }
                // Only the tied best keys stay in the draw when preferences were given; without
                // them every filtered key can be picked.
                keys = keysBest;
            }

            return keys.GetRandomEntry();
        }

        /// <summary>
        /// The keys of the areas a scenario can be fought in at a site: the areas matching its tag
        /// filter (and the site's area tags, when the scenario takes them from the site), or else
        /// its listed areas.
        /// </summary>
        public static List<string> GetAreaKeysFromSiteAndScenario(DataContainerOverworldEntityBlueprint siteBlueprint, DataContainerScenario scenario)
        {
            var areas = scenario?.areasProc;
            if (areas == null)
                return new List<string>();
            // Without tag filtering the scenario's listed keys come back as a new list, so callers
            // may change it without touching the scenario data.
            if (!areas.tagFilterUsed)
                return areas.keys != null ? new List<string>(areas.keys) : new List<string>();

            // A copy of the scenario's filter, so merging the site's tags never writes into the
            // scenario.
            var filter = new SortedDictionary<string, bool>(areas.tagFilter ?? new SortedDictionary<string, bool>());
            var tagsSite = siteBlueprint?.areasProcessed?.tags;
            // Site tags overwrite filter entries with the same key. Example: filter {urban:true}
            // with site tags {urban:false, desert:true} gives {urban:false, desert:true}.
            if (areas.tagFilterFromSite && tagsSite != null)
            {
                foreach (var kvp in tagsSite)
                    filter[kvp.Key] = kvp.Value;
            }
            return DataMultiLinker<DataContainerCombatArea>.data.GetKeysWithTags(filter, true, false, true, 0);
        }

        /// <summary>
        /// Shows a changed state value: the scenario status panel is refreshed, animated unless
        /// the change is instant.
        /// </summary>
        public static void OnStateValueChange(string stateKey, bool value, bool instant)
        {
            if (DataShortcuts.sim.logScenarioUpdates)
                Debug.Log($"State {stateKey} value changed to {value}");
            // The refresh runs only while the status view exists; it is animated exactly when the
            // change is not instant, so the flag is inverted here.
            if (CIViewCombatScenarioStatus.ins != null)
                CIViewCombatScenarioStatus.ins.Refresh(!instant);
        }

        /// <summary>
        /// Tells the player in the combat log how many friendly and hostile units have just arrived.
        /// </summary>
        public static void PostArrivalNotification(int unitsFriendly, int unitsEnemy)
        {
            // Each side posts only when at least one of its units arrived. Friendly arrivals go
            // out as a positive message and hostile ones as a warning, under the same sender text.
            if (unitsFriendly > 0)
                CIViewCombatEventLog.AddMessagePositive(Txt.Get("ui_combat", "log_arrival_sender"), string.Format(Txt.Get("ui_combat", "log_arrival_friendly"), unitsFriendly));
            if (unitsEnemy > 0)
                CIViewCombatEventLog.AddMessageWarning(Txt.Get("ui_combat", "log_arrival_sender"), string.Format(Txt.Get("ui_combat", "log_arrival_enemy"), unitsEnemy));
        }

        /// <summary>
        /// The hint data last opened in the conditional hint frame. RecheckConditionalHints
        /// compares it by reference to skip reopening the same hint, and sets it to null when the
        /// frame is closed.
        /// </summary>
        private static DataBlockViewTutorialHint hintConditionalShown;

        /// <summary>
        /// Shows the conditional hint of the current step, or closes it when the step has none.
        /// Conditional hints carry no conditions of their own in the data, so the first hint of the
        /// step is the one that applies, and it blocks and unblocks no actions. Unless forceRefresh
        /// is set, a hint already on display is left as it is.
        /// </summary>
        public static void RecheckConditionalHints(bool forceRefresh = true)
        {
            // Both action sets are emptied before any early return, so they end up empty even when
            // the hint view does not exist.
            actionsBlockedByConditionalHints.Clear();
            actionsUnblockedByConditionalHints.Clear();
            // Without a registered conditional hint view there is nothing to show or close, and
            // the shown hint field is left as it was.
            if (!CIViewTutorialHint.instances.TryGetValue(TutorialHintID.Conditional, out var instance) || instance == null)
                return;

            // Takes the data of the first entry that has data in the current step's conditional
            // hints. A null step, list or data gives null.
            var hint = GetCurrentStep()?.hintsConditional?.Find(h => h?.data != null)?.data;
            if (hint == null)
            {
                hintConditionalShown = null;
                instance.TryExit();
                return;
            }

            // Reference comparison: when the step's first hint is the same data object as the one
            // on display, the frame is left untouched unless forced.
            if (!forceRefresh && hint == hintConditionalShown)
                return;

            hintConditionalShown = hint;
            // Reused text takes precedence over the hint's own text.
            string text = hint.textReused != null ? hint.textReused.text : hint.text;
            // Input action names are inserted into the text only when the hint lists them.
            if (hint.textInputActions != null)
                text = TextLibraryHelper.InsertInputActionList(text, hint.textInputActions);
            instance.OpenInUI(hint.frameLocation, new Vector2Int(hint.framePositionX, hint.framePositionY), new Vector2Int(hint.frameSizeX, hint.frameSizeY), hint.frameBlocksInput, hint.frameBoundary, hint.frameGradientMode, text, hint.textLocation, hint.textWidth, hint.buttonLocation, hint.color, -1, false, hint.id, hint.worldAnchor, hint.arrowCustom, hint.frameHighlight);
        }

        public static DataBlockScenarioStep GetCurrentStep()
        {
            // Reuses GetCurrentScenarioAndStep and drops the scenario, so the result is null in
            // each case where that method leaves the step null.
            GetCurrentScenarioAndStep(out var step);
            return step;
        }

        public static ScenarioStepStartInfo GetStepStartInfo(string stepKey)
        {
            var combat = Contexts.sharedInstance.combat;
            // Null for an empty key, or when the combat has no start info lookup yet.
            if (string.IsNullOrEmpty(stepKey) || !combat.hasScenarioStepsStartInfo || combat.scenarioStepsStartInfo.lookup == null)
                return null;
            return combat.scenarioStepsStartInfo.lookup.TryGetValue(stepKey, out var info) ? info : null;
        }

        public static DataBlockScenarioState GetStateDefinition(string stateKey, DataContainerScenario scenario = null)
        {
            // Defaults to the current combat's scenario when none is passed.
            if (scenario == null)
                scenario = GetCurrentScenario();
            if (scenario == null || scenario.statesProc == null || string.IsNullOrEmpty(stateKey))
                return null;
            return scenario.statesProc.TryGetValue(stateKey, out var state) ? state : null;
        }

        public static DataContainerCombatArea GetCurrentArea()
        {
            var persistent = Contexts.sharedInstance.persistent;
            // As with the scenario key, an absent or empty area key gives null without a lookup.
            if (!persistent.hasCombatAreaKey || string.IsNullOrEmpty(persistent.combatAreaKey.s))
                return null;
            return DataMultiLinker<DataContainerCombatArea>.GetEntry(persistent.combatAreaKey.s, false);
        }

        public static DataBlockAreaLocation GetLocationFromCurrentArea(string locationKey)
        {
            var area = GetCurrentArea();
            // Null when there is no current area; otherwise the area resolves the key itself.
            return area != null ? area.GetLocation(locationKey) : null;
        }

        public static DataBlockAreaVolume GetVolumeFromCurrentArea(string volumeKey)
        {
            var area = GetCurrentArea();
            if (area == null || area.volumesProc == null || string.IsNullOrEmpty(volumeKey))
                return null;
            // The volume table holds wrapper entries. A key present with a null entry also gives
            // null, and otherwise the entry's data is returned.
            return area.volumesProc.TryGetValue(volumeKey, out var volume) && volume != null ? volume.data : null;
        }

        #endregion

        #region Modifiers

        public static HashSet<string> GetCombatModifiers()
        {
            // The live set, not a copy, so a caller that changes the returned set changes the
            // utility's own state.
            return combatModifiers;
        }

        public static void UpdateCombatModifiers(HashSet<string> modifiersActive)
        {
            // Clears, then copies, so passing null leaves the set empty.
            combatModifiers.Clear();
            if (modifiersActive != null)
                combatModifiers.UnionWith(modifiersActive);
        }

        #endregion

        #region Functions and blackboard

        public static void QueueFunctions(List<ICombatFunction> functions)
        {
            if (functions == null)
                return;

            // Functions are appended in list order after anything already queued; null entries are
            // skipped and nothing here runs them.
            foreach (var function in functions)
            {
                if (function != null)
                    functionQueue.Add(function);
            }
        }

        public static void SaveEntityToGlobalBlackboard(string key, CombatEntity entity)
        {
            if (string.IsNullOrEmpty(key))
                return;

            // GetBlackboardList empties the key's list first, so saving replaces whatever the key
            // held. A null entity or one without an ID leaves the key with an empty list.
            var ids = GetBlackboardList(key);
            if (entity != null && entity.hasId)
                ids.Add(entity.id.id);
        }

        public static void SaveEntitiesToGlobalBlackboard(string key, List<CombatEntity> entities)
        {
            if (string.IsNullOrEmpty(key))
                return;

            // The key's list is emptied before the null test, so a null list clears the key.
            var ids = GetBlackboardList(key);
            if (entities == null)
                return;

            foreach (var entity in entities)
            {
                // Entities without an ID component are skipped; the rest are stored in list order,
                // so ids[0] is the first one that had an ID.
                if (entity != null && entity.hasId)
                    ids.Add(entity.id.id);
            }
        }

        /// <summary>
        /// The same List instance stays under a key for the life of the dictionary, created on
        /// first use; it is emptied and refilled rather than replaced.
        /// </summary>
        private static List<int> GetBlackboardList(string key)
        {
            if (!combatEntityIDBlackboard.TryGetValue(key, out var ids))
            {
                ids = new List<int>();
                combatEntityIDBlackboard[key] = ids;
            }
            // Clearing here makes every save a replacement, never an append.
            ids.Clear();
            return ids;
        }

        /// <summary>
        /// The unit's own blackboard takes precedence over the global one.
        /// </summary>
        public static CombatEntity GetEntityFromBlackboard(CombatEntity unitCombatHost, string key)
        {
            if (string.IsNullOrEmpty(key))
                return null;

            // The host's own blackboard entry is checked first. When the key is found there, that
            // ID wins even if its entity is gone, giving null instead of falling back to the
            // global list.
            if (unitCombatHost != null && unitCombatHost.hasUnitBlackboardEntities && unitCombatHost.unitBlackboardEntities.s != null &&
                unitCombatHost.unitBlackboardEntities.s.TryGetValue(key, out int idLocal))
                return IDUtility.GetCombatEntity(idLocal);

            // Only the first ID saved under the key is used from the global list.
            if (combatEntityIDBlackboard.TryGetValue(key, out var ids) && ids.Count > 0)
                return IDUtility.GetCombatEntity(ids[0]);

            return null;
        }

        public static List<CombatEntity> GetEntitiesFromBlackboard(CombatEntity unitCombatHost, string key)
        {
            var result = new List<CombatEntity>();
            if (string.IsNullOrEmpty(key))
                return result;

            // A local hit returns at once with at most one entity; the global list is not
            // consulted even when the local entity no longer exists.
            if (unitCombatHost != null && unitCombatHost.hasUnitBlackboardEntities && unitCombatHost.unitBlackboardEntities.s != null &&
                unitCombatHost.unitBlackboardEntities.s.TryGetValue(key, out int idLocal))
            {
                var entityLocal = IDUtility.GetCombatEntity(idLocal);
                if (entityLocal != null)
                    result.Add(entityLocal);
                return result;
            }

            // Every global ID is resolved in saved order, and IDs whose entity no longer exists
            // are skipped.
            if (combatEntityIDBlackboard.TryGetValue(key, out var ids))
            {
                foreach (int id in ids)
                {
                    var entity = IDUtility.GetCombatEntity(id);
                    if (entity != null)
                        result.Add(entity);
                }
            }

            return result;
        }

        #endregion

        #region States

        /// <summary>
        /// Every required state must hold its required value; a state with no value counts as
        /// false. Without values given, the combat's current state values are used.
        /// </summary>
        public static bool AreStateRequirementsPassed(SortedDictionary<string, bool> stateRequirements, SortedDictionary<string, bool> stateValues = null)
        {
            // No requirements always pass, even when no state values exist.
            if (stateRequirements == null || stateRequirements.Count == 0)
                return true;

            if (stateValues == null)
            {
                var combat = Contexts.sharedInstance.combat;
                // With no state values component every state reads as false, so only requirements
                // that want false can pass.
                stateValues = combat.hasScenarioStateValues ? combat.scenarioStateValues.s : null;
            }

            foreach (var kvp in stateRequirements)
            {
                // Example: requirements {a:true, b:false} with values {a:true} pass, because b has
                // no value and counts as false.
                bool value = stateValues != null && stateValues.TryGetValue(kvp.Key, out bool v) && v;
                if (value != kvp.Value)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// True brings a state into scope (stamped with the current step, turn and times), false
        /// takes it out.
        /// </summary>
        public static void ApplyStateScopeChanges(SortedDictionary<string, bool> stateScopeChanges)
        {
            if (stateScopeChanges == null || stateScopeChanges.Count == 0)
                return;

            var combat = Contexts.sharedInstance.combat;
            // The existing dictionary is changed in place; a fresh one is made only when the
            // component or its dictionary is absent.
            var scopes = combat.hasScenarioStateScope && combat.scenarioStateScope.s != null ? combat.scenarioStateScope.s : new Dictionary<string, ScenarioStateScopeMetadata>();
            // When the component is absent it gets attached even if no entry changes. When it is
            // present with a null dictionary, a fresh one is attached only if an entry changes.
            bool modified = !combat.hasScenarioStateScope;

            foreach (var kvp in stateScopeChanges)
            {
                string key = kvp.Key;
                if (string.IsNullOrEmpty(key))
                    continue;

                // Entering scope adds an entry; leaving it removes the entry, and removing a key
                // that is not in scope is not a change.
                if (kvp.Value)
                {
                    // A state already in scope keeps its first stamp; entering again does not
                    // refresh the step, turn or times.
                    if (scopes.ContainsKey(key))
                        continue;

                    // Step key, turn and simulation time fall back to null, 0 and 0 when the
                    // combat has no such component; real time is unscaled time.
                    scopes.Add(key, new ScenarioStateScopeMetadata
                    {
                        entryStepKey = combat.hasScenarioStepCurrent ? combat.scenarioStepCurrent.s : null,
                        entryTurn = combat.hasCurrentTurn ? combat.currentTurn.i : 0,
                        entrySimulationTime = combat.hasSimulationTime ? combat.simulationTime.f : 0f,
                        entryRealTime = TimeCustom.unscaledTime
                    });
                    modified = true;
                }
                else if (scopes.Remove(key))
                {
                    modified = true;
                }
            }

            // Replace runs once after all entries, so listeners see one change for the whole
            // batch.
            if (modified)
                combat.ReplaceScenarioStateScope(scopes);
        }

        public static void ApplyStateValueChanges(SortedDictionary<string, bool> stateValueChanges)
        {
            if (stateValueChanges == null || stateValueChanges.Count == 0)
                return;

            var combat = Contexts.sharedInstance.combat;
            // Changed in place like the scope dictionary; a fresh sorted dictionary is made only
            // when there is none.
            var values = combat.hasScenarioStateValues && combat.scenarioStateValues.s != null ? combat.scenarioStateValues.s : new SortedDictionary<string, bool>();
            bool modified = !combat.hasScenarioStateValues;

            foreach (var kvp in stateValueChanges)
            {
                if (string.IsNullOrEmpty(kvp.Key))
                    continue;

                // Writing the value a state already holds is skipped. A state with no value is
                // always written, even with false, so false becomes an explicit entry.
                if (values.TryGetValue(kvp.Key, out bool current) && current == kvp.Value)
                    continue;

                values[kvp.Key] = kvp.Value;
                modified = true;
            }

            // One replace for the batch, and none when every entry was skipped and the component
            // already existed.
            if (modified)
                combat.ReplaceScenarioStateValues(values);
        }

        public static void ApplyMemoryDisplayChanges(SortedDictionary<string, bool> memoryDisplayChanges)
        {
            if (memoryDisplayChanges == null || memoryDisplayChanges.Count == 0)
                return;

            var combat = Contexts.sharedInstance.combat;
            // Unlike the scope and value methods, this replaces the component on every call that
            // has entries, so its listeners fire even when the set did not change.
            var displayed = combat.hasScenarioMemoryDisplayed && combat.scenarioMemoryDisplayed.s != null ? combat.scenarioMemoryDisplayed.s : new HashSet<string>();
            foreach (var kvp in memoryDisplayChanges)
            {
                if (kvp.Value)
                    displayed.Add(kvp.Key);
                else
                    displayed.Remove(kvp.Key);
            }
            combat.ReplaceScenarioMemoryDisplayed(displayed);
        }

        public static void ApplyUnitTagDisplayChanges(SortedDictionary<string, bool> unitTagDisplayChanges)
        {
            if (unitTagDisplayChanges == null || unitTagDisplayChanges.Count == 0)
                return;

            var combat = Contexts.sharedInstance.combat;
            // The same pattern for the highlighted unit tags that IsUnitTagDisplayed reads.
            var displayed = combat.hasScenarioUnitTagsDisplayed && combat.scenarioUnitTagsDisplayed.s != null ? combat.scenarioUnitTagsDisplayed.s : new HashSet<string>();
            foreach (var kvp in unitTagDisplayChanges)
            {
                if (kvp.Value)
                    displayed.Add(kvp.Key);
                else
                    displayed.Remove(kvp.Key);
            }
            combat.ReplaceScenarioUnitTagsDisplayed(displayed);
        }

        /// <summary>
        /// Each tag filter entry must match: a true entry needs the tag, a false one its absence.
        /// </summary>
        public static bool AreTagsPresent(SortedDictionary<string, bool> tagFilter, HashSet<string> tags)
        {
            // An empty or null filter passes anything, including a null tag set.
            if (tagFilter == null || tagFilter.Count == 0)
                return true;

            foreach (var kvp in tagFilter)
            {
                // A null tag set holds nothing. Example: {armored:false} passes and {armored:true}
                // fails against it.
                bool present = tags != null && tags.Contains(kvp.Key);
                if (present != kvp.Value)
                    return false;
            }

            return true;
        }

        #endregion

        #region Transitions and execution

        /// <summary>
        /// The state-based transition of the current step whose requirements hold, highest
        /// priority first; null when none does.
        /// </summary>
        public static DataBlockScenarioTransitionStateBased GetSelectedTransitionStateBased(bool log = true)
        {
            var step = GetCurrentStep();
            if (step == null || step.transitions == null || step.transitions.transitionsStateBased == null)
                return null;

            DataBlockScenarioTransitionStateBased selected = null;
            foreach (var branch in step.transitions.transitionsStateBased)
            {
                // Branches without a target step are ignored even when their requirements hold.
                if (branch == null || string.IsNullOrEmpty(branch.stepKey))
                    continue;

                // Each branch's requirements are checked against the combat's current state
                // values.
                if (!AreStateRequirementsPassed(branch.stateRequirements))
                    continue;

                // Strict greater-than: among equal priorities the first passing branch in list
                // order wins. Example: passing branches with priorities 2, 5, 5 select the first
                // of the two 5s.
                if (selected == null || branch.priority > selected.priority)
                    selected = branch;
            }

            if (log)
                Debug.Log(selected != null ? $"Step {step.key} selected transition to {selected.stepKey}" : $"Step {step.key} has no transition with satisfied requirements");

            return selected;
        }

        /// <summary>
        /// Sets the consumed states to false, then makes the given step current, which the step
        /// activation system responds to.
        /// </summary>
        public static void InvokeTransition(string stepKey, List<string> stateKeysToConsume)
        {
            var scenario = GetCurrentScenario();
            // The target must be a key of the current scenario's processed steps; otherwise
            // nothing changes, and the consumed states stay as they were.
            if (scenario == null || scenario.stepsProc == null || string.IsNullOrEmpty(stepKey) || !scenario.stepsProc.ContainsKey(stepKey))
            {
                Debug.LogWarning($"Failed to transition to step {stepKey}: no such step in the current scenario");
                return;
            }

            // Consumed states are set to false before the step changes, so anything reacting to
            // the new step already sees them cleared.
            if (stateKeysToConsume != null && stateKeysToConsume.Count > 0)
            {
                var consumed = new SortedDictionary<string, bool>();
                foreach (var key in stateKeysToConsume)
                {
                    if (!string.IsNullOrEmpty(key))
                        consumed[key] = false;
                }
                // Goes through ApplyStateValueChanges, so states already false or listed twice
                // cause no extra replace.
                ApplyStateValueChanges(consumed);
            }

            var combat = Contexts.sharedInstance.combat;
            Debug.Log($"Transitioning from step {(combat.hasScenarioStepCurrent ? combat.scenarioStepCurrent.s : "-")} to {stepKey}");
            // Replacing the current-step component is the transition itself; this method runs none
            // of the new step's content.
            combat.ReplaceScenarioStepCurrent(stepKey);
        }

        /// <summary>
        /// Execution is allowed while combat is unresolved and the current step permits it; a step
        /// whose transitions lock execution also needs a transition ready. A reset removes the flag
        /// first so that its listeners see the value again.
        /// </summary>
        public static void RecheckExecutionAvailability(bool resetCurrentValues)
        {
            var combat = Contexts.sharedInstance.combat;
            var step = GetCurrentStep();

            // Without a step nothing is allowed, and a resolved combat allows nothing. A step with
            // no core block allows execution.
            bool allowed = step != null && !IsCombatResolved() && (step.core == null || step.core.executionAllowed);
            if (allowed && step.transitions != null && step.transitions.transitionLocksExecution)
            {
                var mode = step.transitions.transitionMode;
                // Only the modes that evaluate transitions at execution start or end tie execution
                // to a ready transition; any other mode keeps the value computed above.
                if (mode == ScenarioTransitionEvaluation.OnExecutionStart || mode == ScenarioTransitionEvaluation.OnExecutionEnd)
                    allowed = GetSelectedTransitionStateBased(false) != null;
            }

            // Setting false first means a true result is written as a change from false, so
            // listeners of the flag react again.
            if (resetCurrentValues)
                combat.isScenarioAllowingExecution = false;

            // Written only when it differs; without a reset, an unchanged value raises nothing.
            if (combat.isScenarioAllowingExecution != allowed)
                combat.isScenarioAllowingExecution = allowed;
        }

        #endregion

        #region Actions

        /// <summary>
        /// The current step's restrictions list the actions it offers (or, inverted, the actions it
        /// withholds).
        /// </summary>
        public static bool IsNewActionAllowed(string actionKey)
        {
            // With restrictions switched off, or with an empty key, every action is allowed.
            if (!actionRestrictionsUsed || string.IsNullOrEmpty(actionKey))
                return true;

            var step = GetCurrentStep();
            var restrictions = step != null ? step.actionRestrictions : null;
            // A step without a restriction list, or with an empty one, allows everything.
            if (restrictions == null || restrictions.keys == null || restrictions.keys.Count == 0)
                return true;

            bool listed = restrictions.keys.Contains(actionKey);
            // Example: with keys {move, wait}, move is allowed normally and refused when inverted;
            // an unlisted action is refused normally and allowed when inverted.
            return restrictions.inverted ? !listed : listed;
        }

        /// <summary>
        /// The time to show a unit at: the requested time, held at the unit's prediction horizon
        /// when it has one.
        /// </summary>
        public static float GetPredictionTimeForUnit(CombatEntity unitCombat, float time)
        {
            // Units without a horizon are shown at the requested time.
            if (unitCombat == null || !unitCombat.hasPredictionTimeHorizon)
                return time;

            var combat = Contexts.sharedInstance.combat;
            // The horizon counts from the current simulation time. Example: requested time 12,
            // horizon 3 and simulation time 5 give min(12, 8) = 8.
            float horizon = combat.simulationTime.f + unitCombat.predictionTimeHorizon.f;
            return Mathf.Min(time, horizon);
        }

        public static float GetPredictionTimeForUnit(int unitCombatID, float time)
        {
            // Resolves the ID first; an unknown ID gives the requested time back.
            return GetPredictionTimeForUnit(IDUtility.GetCombatEntity(unitCombatID), time);
        }

        #endregion

        #region Units

        public static bool IsUnitDisplayedAsDisposable(PersistentEntity unitPersistent)
        {
            return unitPersistent != null && unitPersistent.isDisposableOutsideCombat;
        }

        /// <summary>
        /// Gives every charged part of the unit its full charge count again.
        /// </summary>
        public static void ResetUnitPartCharges(PersistentEntity unitPersistent)
        {
            if (unitPersistent == null)
                return;

            // Destroyed parts are skipped. A part whose act_charges stat rounds to zero or below
            // keeps its current count.
            var parts = EquipmentUtility.GetPartsInUnit(unitPersistent);
            if (parts == null)
                return;

            foreach (var part in parts)
            {
                if (part == null || part.isDestroyed)
                    continue;

                // The cached stat is rounded to the nearest integer: 2.6 becomes 3.
                int chargesInitial = Mathf.RoundToInt(DataHelperStats.GetCachedStatForPart("act_charges", part));
                if (chargesInitial > 0)
                    part.ReplaceChargeCount(chargesInitial);
            }
        }

        public static void ResetUnitPartCharges(List<PersistentEntity> unitsPersistent)
        {
            if (unitsPersistent == null)
                return;

            foreach (var unitPersistent in unitsPersistent)
                ResetUnitPartCharges(unitPersistent);
        }

        /// <summary>
        /// Fills each unit's barrier repair pool to the combat limit. Units fielded by a host base
        /// draw their repairs from its supplies (cost multiplier 1); others repair for free.
        /// </summary>
        public static void RefuelUnitBarrierCharges(List<PersistentEntity> unitsPersistent, PersistentEntity hostPersistent = null)
        {
            if (unitsPersistent == null)
                return;

            // Both the current and the maximum pool are set to the same limit.
            float limit = DataShortcuts.sim.repairCombatBarrierLimit;
            // The multiplier is 1 or 0 depending only on whether a host was passed.
            float costMultiplier = hostPersistent != null ? 1f : 0f;
            foreach (var unitPersistent in unitsPersistent)
            {
                if (unitPersistent != null)
                    unitPersistent.ReplaceUnitBarrierRepairCharges(limit, limit, costMultiplier);
            }
        }

        #endregion

        #region Scenario info

        /// <summary>
        /// The name of the scenario's first group, or its key when it belongs to no named group.
        /// </summary>
        public static string GetScenarioName(DataContainerScenario scenario)
        {
            if (scenario == null)
                return string.Empty;

            if (scenario.groupKeys != null)
            {
                // Groups are tried in listed order. The first that exists with a non-empty name
                // wins, so a nameless first group falls through to the next.
                foreach (var groupKey in scenario.groupKeys)
                {
                    var group = DataMultiLinkerScenarioGroup.GetEntry(groupKey, false);
                    if (group != null && !string.IsNullOrEmpty(group.textName))
                        return group.textName;
                }
            }

            // With no named group the scenario's key is shown; a null scenario gave an empty
            // string above.
            return scenario.key;
        }

        /// <summary>
        /// Overworld entities drawn into the combat indirectly, through a scenario state.
        /// </summary>
        public static List<PersistentEntity> GetIndirectParticipants()
        {
            // Matches overworld entities that carry the indirect participant component; the
            // entities are copied into a new list.
            var group = Contexts.sharedInstance.persistent.GetGroup(PersistentMatcher.AllOf(PersistentMatcher.OverworldTag, PersistentMatcher.CombatParticipantIndirect));
            return new List<PersistentEntity>(group.GetEntities());
        }

        #endregion

        #region Unit checks

        /// <summary>
        /// Whether a unit passes every part of a scenario unit check. Retreated units, immobile
        /// ("stopped") units and inactive limbs of composite units fail unless included. The
        /// location is the one resolved for the state being evaluated; the origin is the point and
        /// facing that relative checks are measured from.
        /// </summary>
        public static bool IsUnitMatchingCheck
        (
            PersistentEntity unitPersistent,
            CombatEntity unitCombat,
            DataBlockScenarioSubcheckUnit check,
            bool includeRetreatedUnits = false,
            bool includeStoppedUnits = false,
            bool includeInactiveLimbs = false,
            DataBlockAreaLocation location = null,
            string stateKey = null,
            Vector3 originPosition = default(Vector3),
            Vector3 originDirection = default(Vector3)
        )
        {
            // Both entities are required, so a unit without a combat entity never matches.
            if (unitPersistent == null || unitCombat == null)
                return false;

            // These three filters apply even with a null check, so a null check matches any unit
            // that gets past them.
            if (!includeRetreatedUnits && unitCombat.isRetreated)
                return false;

            if (!includeStoppedUnits && CombatUtilities.IsUnitImmobilized(unitPersistent))
                return false;

            // A limb is a unit linked to a composite that is not its root. It counts as inactive
            // when IsUnitActive fails a regular check with an absent or knocked out pilot allowed.
            if (!includeInactiveLimbs && unitCombat.hasUnitCompositeLink && !unitCombat.hasUnitCompositeRoot && !IsUnitActive(unitPersistent, unitCombat, true, true, true))
                return false;

            if (check == null)
                return true;

            // Each sub-check applies only when set, in this order, and the first failure ends the
            // test. Names are compared exactly.
            if (check.name != null && !string.IsNullOrEmpty(check.name.nameInternal))
            {
                if (!unitPersistent.hasNameInternal || unitPersistent.nameInternal.s != check.name.nameInternal)
                    return false;
            }

            if (check.faction != null && !string.IsNullOrEmpty(check.faction.key))
            {
                // A unit without a faction fails any faction check.
                if (!unitPersistent.hasFaction || unitPersistent.faction.s != check.faction.key)
                    return false;
            }

            if (check.tags != null && check.tags.Count > 0)
            {
                // A unit without scenario tags is tested as having none.
                var tags = unitCombat.hasUnitScenarioTags ? unitCombat.unitScenarioTags.tags : null;
                if (!AreTagsPresent(check.tags, tags))
                    return false;
            }

            // A unit without a blueprint link is checked with a null key, so it passes a whitelist
            // only when that whitelist lists no true entry.
            var blueprint = unitPersistent.hasDataLinkUnitBlueprint ? unitPersistent.dataLinkUnitBlueprint.data : null;
            if (check.blueprints != null && check.blueprints.Count > 0)
            {
                if (!IsKeyInWhitelist(check.blueprints, blueprint != null ? blueprint.key : null))
                    return false;
            }

            if (check.classes != null && check.classes.Count > 0)
            {
                // Classes use the same whitelist rule on the blueprint's class tag.
                if (!IsKeyInWhitelist(check.classes, blueprint != null ? blueprint.classTag : null))
                    return false;
            }

            if (check.state != null && !IsUnitMatchingState(unitPersistent, unitCombat, check.state))
                return false;

            // Each entry is tested against the unit's cached stat value; null entries are ignored.
            if (check.stats != null)
            {
                foreach (var kvp in check.stats)
                {
                    if (kvp.Value == null)
                        continue;
                    float value = DataHelperStats.GetCachedStatForUnit(kvp.Key, unitPersistent);
                    if (!kvp.Value.IsPassed(true, value))
                        return false;
                }
            }

            if (check.statsNormalized != null)
            {
                foreach (var kvp in check.statsNormalized)
                {
                    if (kvp.Value == null)
                        continue;
                    // Normalized stats are read from the combat entity, not the persistent one.
                    float value = DataHelperStats.GetNormalizedCombatStat(unitCombat, kvp.Key);
                    if (!kvp.Value.IsPassed(true, value))
                        return false;
                }
            }

            if (check.actionsInProgress != null && check.actionsInProgress.Count > 0)
            {
                foreach (var kvp in check.actionsInProgress)
                {
                    // Each entry wants its action running or not running now. Example: {fire:true,
                    // move:false} needs fire in progress and move not.
                    if (IsActionInProgress(unitCombat, kvp.Key) != kvp.Value)
                        return false;
                }
            }

            if (check.actionPlanned != null && !IsActionPlannedMatching(unitCombat, check.actionPlanned))
                return false;

            if (check.locationOccupied != null)
            {
                // This sub-check uses the location the caller resolved for the state, not a name
                // in the check. Without one, the unit fails and a warning is logged.
                if (location == null)
                {
                    Debug.LogWarning($"Unit check on {unitPersistent.ToLog()} needs a location for state {stateKey}, but none was resolved");
                    return false;
                }

                // present true needs the unit inside the location and false needs it outside.
                if (IsPositionInLocation(unitCombat.position.v, location) != check.locationOccupied.present)
                    return false;
            }

            // The unlinked variant resolves its own location from a source and name in the check.
            if (check.locationOccupiedUnlinked != null && !IsLocationOccupiedMatching(unitCombat, check.locationOccupiedUnlinked))
                return false;

            // The origin is the caller's point and facing unless the check names its own origin
            // target.
            if (check.relativeTransform != null && !IsRelativeTransformMatching(unitCombat, check.relativeTransform, originPosition, originDirection))
                return false;

            if (check.functions != null)
            {
                // Functions run last, and each one must accept the persistent unit.
                foreach (var function in check.functions)
                {
                    if (function != null && !function.IsValid(unitPersistent))
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// A key listed false fails; when any key is listed true, the key must be one of them.
        /// </summary>
        private static bool IsKeyInWhitelist(SortedDictionary<string, bool> whitelist, string key)
        {
            // Example: with {a:true, b:false}, a passes, b fails and c fails because a true entry
            // exists. With {b:false} alone, c and a null key pass.
            if (!string.IsNullOrEmpty(key) && whitelist.TryGetValue(key, out bool allowed))
                return allowed;
            // A null or empty key skips the lookup and goes straight to the true-entry test.
            return !whitelist.ContainsValue(true);
        }

        private static bool IsUnitMatchingState(PersistentEntity unitPersistent, CombatEntity unitCombat, DataBlockScenarioSubcheckUnitState state)
        {
            // Each set field compares one condition with its present flag; unset fields are
            // ignored.
            var pilot = IDUtility.GetLinkedPilot(unitPersistent);
            // unitActive uses the regular IsUnitActive test with no pilot allowances.
            if (state.unitActive != null && IsUnitActive(unitPersistent, unitCombat) != state.unitActive.present)
                return false;
            // Mobile is the negation of immobilized, so present true needs a unit that can move.
            if (state.unitMobile != null && !CombatUtilities.IsUnitImmobilized(unitPersistent) != state.unitMobile.present)
                return false;
            // Hidden counts when either the combat entity or the persistent entity is hidden.
            if (state.unitHidden != null && (unitCombat.isHidden || unitPersistent.isHidden) != state.unitHidden.present)
                return false;
            if (state.unitWrecked != null && unitPersistent.isWrecked != state.unitWrecked.present)
                return false;
            // Disabled is the absence of the functional flag.
            if (state.unitDisabled != null && !unitPersistent.isFunctional != state.unitDisabled.present)
                return false;
            // pilotMissing only tests for no linked pilot; an ejected pilot still counts as
            // present here, unlike in IsUnitActive.
            if (state.pilotMissing != null && (pilot == null) != state.pilotMissing.present)
                return false;
            if (state.pilotDead != null && (pilot != null && pilot.isDeceased) != state.pilotDead.present)
                return false;
            if (state.pilotConcussed != null && (pilot != null && pilot.isKnockedOut) != state.pilotConcussed.present)
                return false;
            if (state.pilotActive != null)
            {
                // An active pilot is linked, alive, conscious and not ejected.
                bool pilotActive = pilot != null && !pilot.isDeceased && !pilot.isKnockedOut && !pilot.isEjected;
                if (pilotActive != state.pilotActive.present)
                    return false;
            }
            return true;
        }

        private static bool IsActionInProgress(CombatEntity unitCombat, string actionKey)
        {
            // Actions are found through the owner index on the unit's combat ID.
            var actions = Contexts.sharedInstance.action.GetEntitiesWithActionOwner(unitCombat.id.id);
            if (actions == null)
                return false;

            float time = Contexts.sharedInstance.combat.simulationTime.f;
            foreach (var action in actions)
            {
                // Disposed and destroyed actions, actions without a data key and actions of other
                // keys are skipped.
                if (action.isDisposed || action.isDestroyed || !action.hasDataKeyAction || action.dataKeyAction.s != actionKey)
                    continue;
                // Half-open window: an action starting at 4 with duration 2 counts at 4 and at
                // 5.9, but not at 6.
                if (action.startTime.f <= time && time < action.startTime.f + action.duration.f)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Counts the unit's planned actions of the key, aimed at the required unit or inside the
        /// required circle; at least the required count (or one) must be found.
        /// </summary>
        private static bool IsActionPlannedMatching(CombatEntity unitCombat, DataBlockScenarioSubcheckUnitAction actionCheck)
        {
            var actions = Contexts.sharedInstance.action.GetEntitiesWithActionOwner(unitCombat.id.id);
            int count = 0;
            if (actions != null)
            {
                CombatEntity targetRequired = null;
                // The required target unit is resolved once before the loop. If it cannot be
                // resolved, every action then fails the target test.
                if (actionCheck.targetUnit != null && !string.IsNullOrEmpty(actionCheck.targetUnit.nameInternal))
                    targetRequired = IDUtility.GetLinkedCombatEntity(IDUtility.GetPersistentEntity(actionCheck.targetUnit.nameInternal));

                foreach (var action in actions)
                {
                    if (action.isDisposed || action.isDestroyed || !action.hasDataKeyAction)
                        continue;
                    // An empty key in the check counts actions of any key.
                    if (!string.IsNullOrEmpty(actionCheck.key) && action.dataKeyAction.s != actionCheck.key)
                        continue;

                    if (actionCheck.targetUnit != null)
                    {
                        // The action must target the required unit's combat ID through its
                        // targeted entity component.
                        if (targetRequired == null || !action.hasTargetedEntity || action.targetedEntity.combatID != targetRequired.id.id)
                            continue;
                    }

                    if (actionCheck.targetPosition != null)
                    {
                        // Point targets are tested on the ground plane only, through
                        // IsPointInCircle.
                        if (!action.hasTargetedPoint || !IsPointInCircle(action.targetedPoint.v, actionCheck.targetPosition.position, actionCheck.targetPosition.radius))
                            continue;
                    }

                    count += 1;
                }
            }

            // Without a count the requirement is one, and counts below one are raised to one, so
            // at least one matching action is always needed.
            int countRequired = actionCheck.actionCount != null ? actionCheck.actionCount.i : 1;
            return count >= Mathf.Max(1, countRequired);
        }

        private static bool IsPointInCircle(Vector3 point, Vector3 center, float radius)
        {
            Vector3 offset = point - center;
            // Height is dropped, so the circle acts as a vertical cylinder.
            offset.y = 0f;
            // Example: point (3, 10, 4) against centre (0, 0, 0) with radius 5 is inside, since 9
            // + 16 = 25 is not above 25.
            return offset.sqrMagnitude <= radius * radius;
        }

        /// <summary>
        /// A circular location holds points within its radius (sizeX); a rectangular one holds
        /// points within its sizeX by sizeY extent, turned by its rotation.
        /// </summary>
        public static bool IsPositionInLocation(Vector3 position, DataBlockAreaLocation location)
        {
            if (location == null)
                return false;

            // Circle locations use sizeX as the radius.
            if (!location.rect)
                return IsPointInCircle(position, location.point, location.sizeX);

            // The offset is turned back by the location's yaw so the test runs in the rectangle's
            // own axes; only local x and z are compared, so height is ignored.
            Vector3 local = Quaternion.Inverse(Quaternion.Euler(0f, location.rotation, 0f)) * (position - location.point);
            // Half sizes bound the test. Example: with sizeX 10, sizeY 4 and no rotation, a point
            // 5 along x and 2 along z from the centre is inside, and one 5.1 along x is not.
            return Mathf.Abs(local.x) <= location.sizeX * 0.5f && Mathf.Abs(local.z) <= location.sizeY * 0.5f;
        }

        private static DataBlockAreaLocation GetLocationFromSource(CombatLocationSource source, string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;

            // A State source maps a state key to a location key through the combat's state
            // locations; any other source treats the name as an area location key.
            if (source == CombatLocationSource.State)
            {
                var combat = Contexts.sharedInstance.combat;
                var stateLocations = combat.hasScenarioStateLocations ? combat.scenarioStateLocations.s : null;
                if (stateLocations == null || !stateLocations.TryGetValue(name, out var locationKey))
                    return null;
                return GetLocationFromCurrentArea(locationKey);
            }

            return GetLocationFromCurrentArea(name);
        }

        private static bool IsLocationOccupiedMatching(CombatEntity unitCombat, DataBlockScenarioSubcheckLocationOccupied check)
        {
            var location = GetLocationFromSource(check.locationSource, check.locationSourceName);
            if (location == null)
                return false;

            Vector3 position = unitCombat.position.v;
            // A distance test replaces the inside test; when both are set, only the distance is
            // checked.
            if (check.distance != null)
            {
                // Distance from the location's point on the ground plane, whatever the location's
                // shape or size.
                Vector3 offset = position - location.point;
                offset.y = 0f;
                if (!check.distance.IsPassed(true, offset.magnitude))
                    return false;
            }
            else if (check.occupied != null)
            {
                if (IsPositionInLocation(position, location) != check.occupied.present)
                    return false;
            }

            return true;
        }

        private static bool IsRelativeTransformMatching(CombatEntity unitCombat, DataBlockScenarioSubcheckUnitRelativeTransform check, Vector3 originPosition, Vector3 originDirection)
        {
            // A used origin target overrides the passed origin, and failing to resolve it fails
            // the check.
            if (check.origin != null && check.origin.IsTargetUsed)
            {
                if (!GetTarget(unitCombat, check.origin, out originPosition, out originDirection, out _))
                    return false;
            }

            // A near-zero facing falls back to world forward, so the default Vector3 argument
            // still gives a direction.
            if (originDirection.sqrMagnitude < 0.0001f)
                originDirection = Vector3.forward;

            // directionOriginRotation turns the facing by Euler angles before any direction test.
            originDirection = Quaternion.Euler(check.directionOriginRotation) * originDirection.normalized;
            Vector3 toUnit = unitCombat.position.v - originPosition;

            if (check.distance != null)
            {
                // Unlike the other tests, distance is compared with min and max directly, in 3D,
                // with both ends inclusive.
                float distance = toUnit.magnitude;
                if (distance < check.distance.min || distance > check.distance.max)
                    return false;
            }

            // The dot of two unit vectors: 1 straight ahead, 0 to the side and -1 behind.
            if (check.directionDot != null && !check.directionDot.IsPassed(true, Vector3.Dot(originDirection, toUnit.normalized)))
                return false;

            if (check.directionDotFlat != null)
            {
                // The flat dot ignores height, so a unit on a ledge above the origin still reads
                // as ahead.
                Vector3 directionFlat = new Vector3(originDirection.x, 0f, originDirection.z).normalized;
                Vector3 toUnitFlat = new Vector3(toUnit.x, 0f, toUnit.z).normalized;
                if (!check.directionDotFlat.IsPassed(true, Vector3.Dot(directionFlat, toUnitFlat)))
                    return false;
            }

            // Vector3.Angle gives degrees from 0 to 180, whatever the side.
            if (check.directionAngle != null && !check.directionAngle.IsPassed(true, Vector3.Angle(originDirection, toUnit)))
                return false;

            return true;
        }

        #endregion

        #region Targets

        /// <summary>
        /// Resolves a target source to a point and facing: the unit itself, a named unit, a unit
        /// from the blackboard, a state's location or volume, or an area location or volume.
        /// </summary>
        public static bool GetTarget(CombatEntity unitCombatSelf, TargetFromSource target, out Vector3 position, out Vector3 direction, out CombatEntity targetEntity)
        {
            // Outputs get their defaults before any early return: zero position, forward facing
            // and no entity.
            position = Vector3.zero;
            direction = Vector3.forward;
            targetEntity = null;

            if (target == null)
                return false;

            switch (target.type)
            {
                // The relative cases resolve the same entity as their plain ones; this method
                // treats them alike.
                case CombatTargetSource.Self:
                case CombatTargetSource.SelfRelative:
                    targetEntity = unitCombatSelf;
                    break;

                case CombatTargetSource.Unit:
                case CombatTargetSource.UnitRelative:
                    // Named units are found by persistent internal name, then through their linked
                    // combat entity.
                    targetEntity = IDUtility.GetLinkedCombatEntity(IDUtility.GetPersistentEntity(target.name));
                    break;

                case CombatTargetSource.UnitBlackboard:
                case CombatTargetSource.UnitBlackboardRelative:
                    // Blackboard lookups give the host's local entry priority over the global one.
                    targetEntity = GetEntityFromBlackboard(unitCombatSelf, target.name);
                    break;

                case CombatTargetSource.State:
                {
                    var combat = Contexts.sharedInstance.combat;
                    // A state resolves first to its location, then to its volume; a state with
                    // neither fails. Location and volume targets give no entity.
                    if (combat.hasScenarioStateLocations && combat.scenarioStateLocations.s != null && combat.scenarioStateLocations.s.TryGetValue(target.name ?? string.Empty, out var locationKey))
                        return GetLocationTarget(GetLocationFromCurrentArea(locationKey), out position, out direction);
                    // A volume gives a centre point but no facing, so direction keeps its forward
                    // default.
                    if (combat.hasScenarioStateVolume && combat.scenarioStateVolume.s != null && combat.scenarioStateVolume.s.TryGetValue(target.name ?? string.Empty, out var volumeKey))
                        return GetVolumeTarget(GetVolumeFromCurrentArea(volumeKey), out position);
                    return false;
                }

                case CombatTargetSource.Location:
                    return GetLocationTarget(GetLocationFromCurrentArea(target.name), out position, out direction);

                case CombatTargetSource.Volume:
                    return GetVolumeTarget(GetVolumeFromCurrentArea(target.name), out position);

                default:
                    return false;
            }

            // The unit cases end here. The entity needs a position; without a rotation component
            // the facing stays forward.
            if (targetEntity == null || !targetEntity.hasPosition)
                return false;

            position = targetEntity.position.v;
            if (targetEntity.hasRotation)
                direction = targetEntity.rotation.q * Vector3.forward;
            return true;
        }

        private static bool GetLocationTarget(DataBlockAreaLocation location, out Vector3 position, out Vector3 direction)
        {
            position = location != null ? location.point : Vector3.zero;
            // The location's facing is its yaw applied to world forward.
            direction = location != null ? Quaternion.Euler(0f, location.rotation, 0f) * Vector3.forward : Vector3.forward;
            return location != null;
        }

        /// <summary>
        /// The centre of a volume, whose origin and size count inclusive cells.
        /// </summary>
        private static bool GetVolumeTarget(DataBlockAreaVolume volume, out Vector3 position)
        {
            position = Vector3.zero;
            if (volume == null)
                return false;

            // Example: origin (2, 0, 4) with size (3, 1, 2) gives (3, 0, 4.5), the midpoint of
            // cells 2 to 4, 0 and 4 to 5.
            position = new Vector3
            (
                volume.origin.x + (volume.size.x - 1) * 0.5f,
                volume.origin.y + (volume.size.y - 1) * 0.5f,
                volume.origin.z + (volume.size.z - 1) * 0.5f
            );
            return true;
        }

        /// <summary>
        /// States in scope whose unit checks ask for a planned action of this key from this unit
        /// can fix its target: a unit check naming a target unit only accepts that unit.
        /// </summary>
        public static bool IsNewTargetEntityAllowed(string actionKey, PersistentEntity unitPersistent, CombatEntity unitCombat, string targetNameInternal)
        {
            foreach (var actionCheck in GetPlannedActionChecks(actionKey, unitPersistent))
            {
                // A check with no named target allows any target. Two in-scope checks naming
                // different units allow none, since each must match.
                if (actionCheck.targetUnit != null && !string.IsNullOrEmpty(actionCheck.targetUnit.nameInternal) && actionCheck.targetUnit.nameInternal != targetNameInternal)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// As above, for target points: a unit check with a target circle only accepts points
        /// inside it.
        /// </summary>
        public static bool IsNewTargetPositionAllowed(string actionKey, PersistentEntity unitPersistent, CombatEntity unitCombat, Vector3 position)
        {
            foreach (var actionCheck in GetPlannedActionChecks(actionKey, unitPersistent))
            {
                // Every applying check with a target circle must contain the point.
                if (actionCheck.targetPosition != null && !IsPointInCircle(position, actionCheck.targetPosition.position, actionCheck.targetPosition.radius))
                    return false;
            }
            return true;
        }

        private static List<DataBlockScenarioSubcheckUnitAction> GetPlannedActionChecks(string actionKey, PersistentEntity unitPersistent)
        {
            var result = new List<DataBlockScenarioSubcheckUnitAction>();
            // With restrictions switched off, no checks are returned, so every target is allowed.
            if (!actionRestrictionsUsed || string.IsNullOrEmpty(actionKey) || unitPersistent == null)
                return result;

            var scenario = GetCurrentScenario();
            var combat = Contexts.sharedInstance.combat;
            if (scenario == null || scenario.statesProc == null || !combat.hasScenarioStateScope || combat.scenarioStateScope.s == null)
                return result;

            // Only states currently in scope count; a state that leaves scope stops restricting
            // targets.
            foreach (var stateKey in combat.scenarioStateScope.s.Keys)
            {
                if (!scenario.statesProc.TryGetValue(stateKey, out var state) || state == null || state.unitChecks == null)
                    continue;

                foreach (var unitCheck in state.unitChecks)
                {
                    var actionCheck = unitCheck != null ? unitCheck.actionPlanned : null;
                    // Exact key match, so a check with an empty key never restricts here, whereas
                    // IsActionPlannedMatching counts every action for such a check.
                    if (actionCheck == null || actionCheck.key != actionKey)
                        continue;

                    // A check bound to another named unit is skipped; a check without a name
                    // applies to every unit.
                    if (unitCheck.name != null && !string.IsNullOrEmpty(unitCheck.name.nameInternal) &&
                        (!unitPersistent.hasNameInternal || unitPersistent.nameInternal.s != unitCheck.name.nameInternal))
                        continue;

                    result.Add(actionCheck);
                }
            }

            return result;
        }

        #endregion

        #region Arrival and retreat

        /// <summary>
        /// Sets the pose a unit lands into, with an optional custom approach (start offset and
        /// facing relative to the final pose, duration, easing).
        /// </summary>
        public static void AssignLandingData(CombatEntity unitCombat, Vector3 position, Quaternion rotation, DataBlockScenarioUnitCustomLandingData dataCustom = null)
        {
            if (unitCombat == null)
                return;

            // The rotation is stored as its forward direction.
            unitCombat.ReplaceLandingData(false, position, rotation * Vector3.forward);

            if (dataCustom != null)
            {
                // The start rotation is given as Euler angles and turned into a direction from
                // forward.
                Vector3 directionStart = Quaternion.Euler(dataCustom.rotationStart) * Vector3.forward;
                unitCombat.ReplaceLandingDataCustom(dataCustom.duration, dataCustom.positionStart, directionStart, dataCustom.easing, dataCustom.convertToAction);
            }
            else if (unitCombat.hasLandingDataCustom)
            {
                // Without custom data, any custom approach left from earlier is removed, so it
                // cannot carry over to this landing.
                unitCombat.RemoveLandingDataCustom();
            }
        }

        /// <summary>
        /// Arrival is now; a staggered arrival adds a small random landing delay so that units
        /// arriving together do not land in lockstep.
        /// </summary>
        public static void UpdateArrivalTime(CombatEntity unitCombat, bool staggered)
        {
            if (unitCombat == null)
                return;

            // Arrival counts from the current simulation time, not from the turn start.
            float time = Contexts.sharedInstance.combat.simulationTime.f;
            if (staggered)
                time += Random.Range(0f, Mathf.Clamp(DataShortcuts.anim.landingDelayRange, 0f, 0.5f));

            unitCombat.ReplaceArrivalTime(time);
        }

        private static DataBlockAreaLocation GetRetreatLocation(DataBlockScenarioRetreat retreat)
        {
            if (retreat == null || string.IsNullOrEmpty(retreat.stateKey))
                return null;
            // Retreat zones are reached through a state key in the combat's state locations.
            return GetLocationFromSource(CombatLocationSource.State, retreat.stateKey);
        }

        /// <summary>
        /// Retreat is open when the current step names a retreat state whose location is placed.
        /// Retreating counts as positive when the step fixes the state value to true or, without
        /// that, when the state currently holds.
        /// </summary>
        public static bool IsRetreatAvailable(out string summary, out bool retreatPositive)
        {
            summary = null;
            retreatPositive = false;

            var step = GetCurrentStep();
            var retreat = step != null ? step.retreat : null;
            if (retreat == null)
                return false;

            // The summary is built before the location test, so it is filled even when retreat is
            // unavailable.
            summary = retreat.GetReport();
            if (retreat.stateValueModified)
            {
                // A step that sets the state's value decides positivity by that value alone.
                retreatPositive = retreat.stateValue;
            }
            else
            {
                var combat = Contexts.sharedInstance.combat;
                // Otherwise the state's current value decides, and a state with no value counts as
                // negative.
                retreatPositive = combat.hasScenarioStateValues && combat.scenarioStateValues.s != null &&
                    combat.scenarioStateValues.s.TryGetValue(retreat.stateKey, out bool value) && value;
            }

            // Positivity and summary are filled even when the location does not resolve and the
            // result is false.
            return GetRetreatLocation(retreat) != null;
        }

        public static bool IsRetreatAvailable()
        {
            return IsRetreatAvailable(out _, out _);
        }

        public static bool IsRetreatAvailableAtPosition(Vector3 position)
        {
            if (!IsRetreatAvailable())
                return false;

            // The step cannot be null here, since IsRetreatAvailable returned true only with a
            // step and its retreat block.
            var location = GetRetreatLocation(GetCurrentStep().retreat);
            return IsPositionInLocation(position, location);
        }

        /// <summary>
        /// Planned actions of hostile units aimed at the given unit.
        /// </summary>
        public static List<ActionEntity> GetTargetWarningActionsForUnit(int unitCombatID)
        {
            var result = new List<ActionEntity>();
            var unitCombat = IDUtility.GetCombatEntity(unitCombatID);
            if (unitCombat == null)
                return result;

            // Friendliness is compared between sides, so hostile means any owner whose side
            // differs from the unit's.
            bool unitFriendly = CombatUIUtility.IsUnitFriendly(unitCombat);
            // Only actions with both an owner and a targeted entity are scanned, across every
            // unit's actions.
            var actions = Contexts.sharedInstance.action.GetGroup(ActionMatcher.AllOf(ActionMatcher.ActionOwner, ActionMatcher.TargetedEntity)).GetEntities();
            foreach (var action in actions)
            {
                if (action.isDisposed || action.isDestroyed || action.targetedEntity.combatID != unitCombatID)
                    continue;

                var owner = IDUtility.GetCombatEntity(action.actionOwner.combatID);
                // Self-targeted actions, actions with no owner and actions from the unit's own
                // side are left out.
                if (owner == null || owner == unitCombat || CombatUIUtility.IsUnitFriendly(owner) == unitFriendly)
                    continue;

                result.Add(action);
            }

            return result;
        }

        /// <summary>
        /// Hostile participants that never deployed before the combat ended.
        /// </summary>
        public static float GetTotalAvoidedEnemies()
        {
            int count = 0;
            foreach (var unitPersistent in GetParticipantUnitGroup().GetEntities())
            {
                // Only units still undeployed at the call count. Units that deployed and then died
                // or retreated do not, and the count comes back as a float.
                if (!CombatUIUtility.IsUnitFriendly(unitPersistent) && !unitPersistent.isUnitDeployed && !unitPersistent.isDestroyed)
                    count += 1;
            }
            return count;
        }

        #endregion

        #region After combat

        /// <summary>
        /// Timed overworld actions that answer combat results: an owner that won completes the
        /// action when its blueprint asks for it, an owner that lost has it terminated. Actions
        /// that require participation only react when their owner took part.
        /// </summary>
        public static void ClearActionsAfterCombat(bool victory, PersistentEntity combatSitePersistent)
        {
            // Every overworld action with a data key is fetched once; actions without a data link
            // are skipped.
            var actions = Contexts.sharedInstance.overworldAction.GetGroup(OverworldActionMatcher.DataKeyOverworldAction).GetEntities();
            foreach (var actionOW in actions)
            {
                if (!actionOW.hasDataLinkOverworldAction)
                    continue;

                var actionData = actionOW.dataLinkOverworldAction.data;
                // Actions that neither complete on victory nor end on defeat are left alone.
                if (!actionData.completeOnCombatVictory && !actionData.terminateOnCombatDefeat)
                    continue;

                var ownerOverworld = IDUtility.GetOverworldActionOwner(actionOW);
                var ownerPersistent = ownerOverworld != null ? IDUtility.GetLinkedPersistentEntity(ownerOverworld) : null;
                // Actions whose owner has no linked persistent entity are skipped.
                if (ownerPersistent == null)
                    continue;

                // The combat site itself counts as taking part even without the participant flag.
                if (actionData.requireCombatParticipation && ownerPersistent != combatSitePersistent && !ownerPersistent.isCombatParticipant)
                    continue;

                // An owner without a faction is treated as Invaders. The victory flag is the
                // player's result, so only the Phantoms faction shares it and every other faction
                // gets the reverse.
                string faction = ownerPersistent.hasFaction ? ownerPersistent.faction.s : "Invaders";
                // Example: with victory true, a Phantoms owner won and an Invaders owner lost.
                bool ownerWon = faction == "Phantoms" ? victory : !victory;

                if (ownerWon && actionData.completeOnCombatVictory)
                {
                    Debug.Log($"Completing timed action {IDUtility.ToLog(actionOW)}: its owner won the combat");
                    OverworldActionUtility.OnActionCompleted(actionOW);
                }
                else if (!ownerWon && actionData.terminateOnCombatDefeat)
                {
                    Debug.Log($"Terminating timed action {IDUtility.ToLog(actionOW)}: its owner lost the combat");
                    // Termination only sets the destroyed flag; completion goes through
                    // OverworldActionUtility.
                    actionOW.isDestroyed = true;
                }
            }
        }

        /// <summary>
        /// A defeated hostile site whose blueprint says so is removed from the world.
        /// </summary>
        public static void TryToDestroyCombatSite(bool victory, OverworldEntity combatSiteOverworld, PersistentEntity combatSitePersistent)
        {
            // victory is the player's result, so only a player win can remove the site.
            if (!victory || combatSiteOverworld == null || combatSitePersistent == null)
                return;

            if (!combatSiteOverworld.hasDataLinkOverworldEntityBlueprint)
                return;

            var blueprint = combatSiteOverworld.dataLinkOverworldEntityBlueprint.data;
            if (blueprint == null || blueprint.coreProcessed == null || !blueprint.coreProcessed.destroyOnDefeat)
                return;

            // A site of the Phantoms faction is never removed here, even if its blueprint asks for
            // it.
            if (combatSitePersistent.hasFaction && combatSitePersistent.faction.s == "Phantoms")
                return;

            Debug.Log($"Destroying combat site {IDUtility.ToLog(combatSitePersistent)}: its blueprint removes it on defeat");
            OverworldUtility.TryDestroySite(combatSiteOverworld);
        }

        /// <summary>
        /// Releases everything still flagged as a direct combat participant. Units and pilots that
        /// exist only for combat are destroyed; overworld participants are settled by the outcome.
        /// </summary>
        public static void FreeOrDestroyCombatParticipants(bool victory)
        {
            // The entities are taken as an array before the loop, so clearing the participant
            // flag, which drops them from the group, does not disturb the iteration.
            var participants = Contexts.sharedInstance.persistent.GetGroup(PersistentMatcher.CombatParticipant).GetEntities();
            foreach (var participant in participants)
            {
                participant.isCombatParticipant = false;

                // Overworld participants are settled by outcome and never destroyed directly here.
                if (participant.isOverworldTag)
                {
                    SettleOverworldParticipant(participant, victory);
                    continue;
                }

                // Only combat-only entities that still exist are destroyed; the others just lose
                // the participant flag.
                if (!participant.isDisposableOutsideCombat || participant.isDestroyed)
                    continue;

                Debug.Log($"Destroying combat-only participant {IDUtility.ToLog(participant)}");
                if (participant.isUnitTag)
                {
                    var pilot = IDUtility.GetLinkedPilot(participant);
                    // The pilot is destroyed only if it is also combat-only; a lasting pilot in a
                    // combat-only unit stays.
                    if (pilot != null && pilot.isDisposableOutsideCombat)
                        pilot.isDestroyed = true;
                    // Subsystems go first, then parts, each through a copied list so the
                    // destruction does not change the collection being walked.
                    EquipmentUtility.DestroySubsystems(new List<EquipmentEntity>(EquipmentUtility.GetSubsystemsInUnit(participant)));
                    EquipmentUtility.DestroyParts(new List<EquipmentEntity>(EquipmentUtility.GetPartsInUnit(participant)));
                }
                participant.isDestroyed = true;
            }
        }

        /// <summary>
        /// Releases the overworld entities drawn in through scenario states. Those whose state was
        /// activated fought in the combat and share its outcome like direct participants.
        /// </summary>
        public static void CheckIndirectParticipantActivation(bool victory)
        {
            foreach (var participant in GetIndirectParticipants())
            {
                // The activated flag is read before the component is removed.
                bool activated = participant.combatParticipantIndirect.activated;
                // Removing the component takes every indirect participant out of the group,
                // activated or not.
                participant.RemoveCombatParticipantIndirect();
                if (activated)
                    SettleOverworldParticipant(participant, victory);
            }
        }

        /// <summary>
        /// A losing participant loses its combat units and is destroyed when its blueprint says so
        /// (never the player's side); after a defeat, hostile participants go into recovery.
        /// </summary>
        static void SettleOverworldParticipant(PersistentEntity participant, bool victory)
        {
            var participantOverworld = IDUtility.GetLinkedOverworldEntity(participant);
            // The Phantoms faction is the player side; any other faction, or none, is hostile.
            bool player = participant.hasFaction && participant.faction.s == "Phantoms";
            // After a player defeat a hostile participant has won: it is sent into recovery, then
            // returns below and keeps its combat units.
            if (participantOverworld != null && !victory && !player)
                participantOverworld.ForceRecovery();

            // Winners return here: a player participant after a victory or a hostile one after a
            // defeat. Example: with victory true and a hostile participant, false differs from
            // true, so it goes on as a loser.
            if (player == victory)
                return;

            // Losers on either side are marked as having no combat units.
            participant.hasCombatUnits = false;
            var core = participantOverworld != null && participantOverworld.hasDataLinkOverworldEntityBlueprint ? participantOverworld.dataLinkOverworldEntityBlueprint.data?.coreProcessed : null;
            // Only hostile losers can be destroyed, and only when their blueprint core asks for
            // it.
            if (!player && core != null && core.destroyOnDefeat)
            {
                Debug.Log($"Destroying defeated participant {IDUtility.ToLog(participant)}: its blueprint removes it on defeat");
                OverworldUtility.TryDestroySite(participantOverworld);
            }
        }

        /// <summary>
        /// Home guard reputation: a victory at a battle site where at least one of the player's
        /// combat-only units came through intact raises it by one, up to 5.
        /// </summary>
        public static void CheckAllies(bool victory, OverworldEntity combatSiteOverworld)
        {
            // Only a win at an overworld entity with the battle site component can raise
            // reputation.
            if (!victory || combatSiteOverworld == null || !combatSiteOverworld.hasBattleSite)
                return;

            bool survivors = false;
            foreach (var unit in GetCombatParticipantUnits())
            {
                // Only deployed, visible, combat-only units of the Phantoms faction are
                // considered.
                if (!unit.isUnitDeployed || unit.isHidden || !unit.isDisposableOutsideCombat || !unit.hasFaction || unit.faction.s != "Phantoms")
                    continue;

                var pilot = IDUtility.GetLinkedPilot(unit);
                // A survivor is an unwrecked unit whose pilot is alive, conscious and not ejected;
                // the first one found ends the search.
                if (!unit.isWrecked && pilot != null && !pilot.isDeceased && !pilot.isKnockedOut && !pilot.isEjected)
                {
                    survivors = true;
                    break;
                }
            }

            if (!survivors)
                return;

            var playerBase = IDUtility.playerBasePersistent;
            // The stored memory value is read rounded to an integer.
            playerBase.TryGetMemoryRounded("world_reputation_guard", out int reputation);
            Debug.Log($"Allied survivors at battle site {IDUtility.ToLog(combatSiteOverworld)} | Home guard reputation {reputation} + 1");
            // Example: 4 becomes 5, and 5 stays 5 after the clamp; the result is written back as a
            // float.
            playerBase.SetMemoryFloat("world_reputation_guard", Mathf.Clamp(reputation + 1, 0, 5));
        }

        #endregion

        #region Spawn groups

        /// <summary>
        /// The area's spawn groups a slot can use: its named group, or groups matching its spawn
        /// tags, with enough free points for the units (an exact count when the slot is strict)
        /// and passing its distance filters. Points already claimed in the combat setup count as
        /// taken when points used are checked.
        /// </summary>
        public static List<DataBlockAreaSpawnGroup> GetSpawnGroups(DataContainerCombatArea area, DataBlockScenarioSlot slot, int unitCount, string context, bool pointsUsedChecked, bool log)
        {
            var result = new List<DataBlockAreaSpawnGroup>();
            if (area == null || area.spawnGroupsProc == null || slot == null)
            {
                if (log)
                    Debug.LogWarning($"Failed to find spawn groups ({context}): no area, no spawn groups or no slot");
                return result;
            }

            var persistent = Contexts.sharedInstance.persistent;
            // Used points come from the combat setup only when asked for; otherwise every point
            // counts as free.
            var pointsUsed = pointsUsedChecked && persistent.hasCombatSetupData ? persistent.combatSetupData.spawnPointsUsed : null;
            // Strict counts exist only on unit group slots; other slot kinds are never strict.
            bool strict = slot is DataBlockScenarioUnitGroup unitGroup && unitGroup.spawnCountStrict;

            foreach (var kvp in area.spawnGroupsProc)
            {
                var group = kvp.Value;
                if (group == null || group.points == null)
                    continue;

                // A named group overrides tag matching. Without a name, tags filter only when
                // spawnTagsUsed is set; otherwise every group is a candidate.
                if (!string.IsNullOrEmpty(slot.spawnGroupKey))
                {
                    if (kvp.Key != slot.spawnGroupKey)
                        continue;
                }
                else if (slot.spawnTagsUsed && !AreTagsPresent(slot.spawnTags, group.tags))
                {
                    continue;
                }

                // The setup data maps group keys to counts of points already taken.
                int pointsTaken = pointsUsed != null && pointsUsed.TryGetValue(kvp.Key, out int taken) ? taken : 0;
                int pointsFree = group.points.Count - pointsTaken;
                // The conditional operator binds last. An untouched group on a strict slot must
                // hold exactly unitCount points; any other case needs at least unitCount free.
                // Example: 6 points, 2 taken, 4 units passes; strict, 0 taken, 4 units fails
                // because 6 is not 4.
                if (strict && pointsTaken == 0 ? group.points.Count != unitCount : pointsFree < unitCount)
                    continue;

                // Distance filters run last, only on groups that have room.
                if (!IsSpawnGroupPassingDistanceFilters(area, slot, group))
                    continue;

                result.Add(group);
            }

            if (log)
                Debug.Log($"Found {result.Count} spawn groups for {unitCount} units ({context}) | Slot: {slot.GetReport()}");

            return result;
        }

        /// <summary>
        /// One spawn group for the slot, picked at random among the usable ones not excluded.
        /// </summary>
        public static DataBlockAreaSpawnGroup GetSpawnGroup(DataContainerCombatArea area, DataBlockScenarioSlot slot, int unitCount, string context, bool pointsUsedChecked, HashSet<string> groupKeysExcluded)
        {
            // Logging follows the scenario generation log setting.
            var groups = GetSpawnGroups(area, slot, unitCount, context, pointsUsedChecked, DataShortcuts.sim.logScenarioGeneration);
            if (groupKeysExcluded != null)
                groups.RemoveAll(group => groupKeysExcluded.Contains(group.key));

            if (groups.Count == 0)
            {
                Debug.LogWarning($"Failed to find a spawn group for {unitCount} units ({context})");
                return null;
            }

            return groups.GetRandomEntry();
        }

        private static bool IsSpawnGroupPassingDistanceFilters(DataContainerCombatArea area, DataBlockScenarioSlot slot, DataBlockAreaSpawnGroup group)
        {
            // Every distance is measured in 3D from the group's average position.
            Vector3 position = group.averagePosition;

            // The player and enemy filters are skipped while the matching last group is unset, so
            // a side's first placement is not constrained by them.
            if (slot.filterDistancePlayer != null && spawnGroupPlayerLast != null &&
                !slot.filterDistancePlayer.IsPassed(true, Vector3.Distance(position, spawnGroupPlayerLast.averagePosition)))
                return false;

            if (slot.filterDistanceEnemy != null && spawnGroupEnemyLast != null &&
                !slot.filterDistanceEnemy.IsPassed(true, Vector3.Distance(position, spawnGroupEnemyLast.averagePosition)))
                return false;

            if (slot.filterDistanceSpawn != null)
            {
                // Unlike those two, a named spawn, location, volume, state or retreat filter fails
                // the group when its reference cannot be found.
                if (area.spawnGroupsProc == null || !area.spawnGroupsProc.TryGetValue(slot.filterDistanceSpawn.key ?? string.Empty, out var other) || other == null)
                    return false;
                if (!slot.filterDistanceSpawn.IsPassed(true, Vector3.Distance(position, other.averagePosition)))
                    return false;
            }

            if (slot.filterDistanceLocation != null)
            {
                var location = area.GetLocation(slot.filterDistanceLocation.key);
                if (location == null || !slot.filterDistanceLocation.IsPassed(true, Vector3.Distance(position, location.point)))
                    return false;
            }

            if (slot.filterDistanceVolume != null)
            {
                DataBlockAreaVolume volume = null;
                if (area.volumesProc != null && area.volumesProc.TryGetValue(slot.filterDistanceVolume.key ?? string.Empty, out var volumeTagged) && volumeTagged != null)
                    volume = volumeTagged.data;
                // A volume filter measures to the volume's centre, computed as in GetVolumeTarget.
                if (!GetVolumeTarget(volume, out var volumeCenter) || !slot.filterDistanceVolume.IsPassed(true, Vector3.Distance(position, volumeCenter)))
                    return false;
            }

            if (slot.filterDistanceState != null)
            {
                // State and retreat filters resolve a state key through the combat's state
                // locations; each uses its own key.
                var location = GetLocationFromSource(CombatLocationSource.State, slot.filterDistanceState.key);
                if (location == null || !slot.filterDistanceState.IsPassed(true, Vector3.Distance(position, location.point)))
                    return false;
            }

            if (slot.filterDistanceRetreat != null)
            {
                var location = GetLocationFromSource(CombatLocationSource.State, slot.filterDistanceRetreat.key);
                if (location == null || !slot.filterDistanceRetreat.IsPassed(true, Vector3.Distance(position, location.point)))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Takes a point of the group and records its index as used: the point at the index when
        /// it is free, or with an index below zero the first free point (a random free one when
        /// asked). Returns null when the point is taken or the group has no free point.
        /// </summary>
        public static DataBlockAreaPoint GetAndRegisterSpawnPoint(DataBlockAreaSpawnGroup group, bool random, Dictionary<string, HashSet<int>> indexesUsedPerGroup, int index, bool log, string context)
        {
            if (group == null || group.points == null || group.points.Count == 0)
            {
                // This warning is logged whatever the log flag says.
                Debug.LogWarning($"Failed to get spawn point ({context}): no group or group has no points");
                return null;
            }

            // Without a caller's lookup, used indexes go into the combat's shared spawn lookup,
            // created on first use, so points stay taken across calls in the combat.
            if (indexesUsedPerGroup == null)
            {
                var combat = Contexts.sharedInstance.combat;
                if (!combat.hasSpawnLookupPerGroup)
                    combat.ReplaceSpawnLookupPerGroup(new Dictionary<string, HashSet<int>>());
                indexesUsedPerGroup = combat.spawnLookupPerGroup.indexesUsedPerGroup;
            }

            // A group with a null key shares the empty-string entry with any other such group.
            string groupKey = group.key ?? string.Empty;
            if (!indexesUsedPerGroup.TryGetValue(groupKey, out var indexesUsed))
            {
                indexesUsed = new HashSet<int>();
                indexesUsedPerGroup[groupKey] = indexesUsed;
            }

            int indexSelected = -1;
            if (index >= 0)
            {
                // A requested index is used only if it is in range and free; there is no fallback
                // to another point.
                if (index < group.points.Count && !indexesUsed.Contains(index))
                    indexSelected = index;
            }
            else
            {
                // Free indexes are gathered in ascending order. Without random the lowest is
                // taken. Example: 4 points with 0 and 2 used leave {1, 3}, and 1 is chosen.
                var indexesFree = new List<int>();
                for (int i = 0; i < group.points.Count; i++)
                {
                    if (!indexesUsed.Contains(i))
                        indexesFree.Add(i);
                }

                if (indexesFree.Count > 0)
                    indexSelected = random ? indexesFree.GetRandomEntry() : indexesFree[0];
            }

            if (indexSelected < 0)
            {
                if (log)
                    Debug.LogWarning($"Failed to get spawn point {index} from group {groupKey} ({context}): taken or out of range");
                return null;
            }

            // Registration happens only on success, so a failed request takes nothing.
            indexesUsed.Add(indexSelected);
            if (log)
                Debug.Log($"Registered spawn point {indexSelected} of group {groupKey} ({context})");

            return group.points[indexSelected];
        }

        /// <summary>
        /// A spawn group that exists only for this call: the layout of the current area's spawn
        /// group nearest the position that has enough points, moved to the position, turned by the
        /// rotation and scaled by the spacing.
        /// </summary>
        public static DataBlockAreaSpawnGroup GetVirtualSpawnGroupAt(Vector3 position, Vector3 rotation, int count, float spacing)
        {
            var area = GetCurrentArea();
            if (area == null || area.spawnGroupsProc == null || count <= 0)
                return null;

            DataBlockAreaSpawnGroup template = null;
            float distanceMin = float.MaxValue;
            foreach (var group in area.spawnGroupsProc.Values)
            {
                // Groups with fewer points than count cannot serve as the template.
                if (group == null || group.points == null || group.points.Count < count)
                    continue;

                // Squared distance is enough to rank; on a tie the earlier group is kept.
                float distance = (group.averagePosition - position).sqrMagnitude;
                if (distance < distanceMin)
                {
                    distanceMin = distance;
                    template = group;
                }
            }

            if (template == null)
            {
                Debug.LogWarning($"Failed to build a spawn group for {count} units: the area has no spawn group that large");
                return null;
            }

            // Only the first count points of the template shape the layout, and their own centre
            // is the pivot.
            var templateCenter = Vector3.zero;
            for (int i = 0; i < count; i++)
                templateCenter += template.points[i].point;
            templateCenter /= count;

            var turn = Quaternion.Euler(rotation);
            // The key is always "virtual", so two virtual groups share one entry in any
            // used-points lookup keyed by group.
            var result = new DataBlockAreaSpawnGroup { key = "virtual" };
            for (int i = 0; i < count; i++)
            {
                var source = template.points[i];
                // Each point is taken relative to the template centre, scaled, turned and moved.
                // Example: centre (10, 0, 10), point (12, 0, 10), spacing 2, no rotation and
                // position (0, 0, 0) give (4, 0, 0).
                result.points.Add(new DataBlockAreaPoint
                {
                    point = position + turn * ((source.point - templateCenter) * spacing),
                    rotation = (turn * Quaternion.Euler(source.rotation)).eulerAngles,
                    index = i
                });
            }

            // The average position is recomputed from the new points.
            result.RefreshAveragePosition();
            return result;
        }

        #endregion

        #region State reactions

        /// <summary>
        /// Advances a state's trigger counter when it holds its expected value and runs the
        /// reaction for that increment (or, without per-increment reactions, the one at the
        /// limit). Reports whether a reaction ran and whether this was the last trigger, after
        /// which the state leaves scope if its reactions say so.
        /// </summary>
        public static void TryTriggeringState(string stateKey, out bool triggered, out bool triggeredLastTime, List<CombatEntity> unitsCombatLinked)
        {
            triggered = false;
            triggeredLastTime = false;

            var state = GetStateDefinition(stateKey);
            var reactions = state != null ? state.reactions : null;
            // States without reactions never trigger.
            if (reactions == null)
                return;

            var combat = Contexts.sharedInstance.combat;
            var stateValues = combat.hasScenarioStateValues ? combat.scenarioStateValues.s : null;
            // A state with no value reads false, so a reaction expecting false can fire before the
            // state is ever set.
            bool value = stateValues != null && stateValues.TryGetValue(stateKey, out bool v) && v;
            if (value != reactions.expectedValue)
                return;

            // The counts dictionary is created once and then changed in place.
            if (!combat.hasScenarioStateTriggerCounts || combat.scenarioStateTriggerCounts.s == null)
                combat.ReplaceScenarioStateTriggerCounts(new SortedDictionary<string, int>());

            var triggerCounts = combat.scenarioStateTriggerCounts.s;
            // A limit below one is treated as one, so a reacting state can fire at least once.
            // Example: limit 0 becomes 1.
            int triggerLimit = Mathf.Max(1, reactions.triggerLimit);
            int triggerCount = triggerCounts.TryGetValue(stateKey, out int c) ? c : 0;
            // Once the count reaches the limit, the state never triggers again in this combat.
            if (triggerCount >= triggerLimit)
                return;

            triggerCount += 1;
            triggerCounts[stateKey] = triggerCount;
            // The new count is stored and replaced before any reaction runs, even when no reaction
            // follows.
            combat.ReplaceScenarioStateTriggerCounts(triggerCounts);

            bool limitReached = triggerCount >= triggerLimit;
            // triggeredLastTime is reported whether or not a reaction runs after this.
            triggeredLastTime = limitReached && reactions.scopeRemovalOnLimit;

            if (reactions.effectsPerIncrement == null)
                return;

            // Example: with limit 3 and no per-increment reactions, triggers 1 and 2 run nothing
            // and trigger 3 looks up reaction 3. With per-increment reactions, trigger 2 looks up
            // reaction 2.
            if (!reactions.triggerIncrement && !limitReached)
                return;

            int reactionKey = reactions.triggerIncrement ? triggerCount : triggerLimit;
            // An increment without a reaction entry still counts but runs nothing and leaves
            // triggered false.
            if (!reactions.effectsPerIncrement.TryGetValue(reactionKey, out var reaction) || reaction == null)
                return;

            Debug.Log($"State {stateKey} triggered ({triggerCount}/{triggerLimit}), running its reaction {reactionKey}");
            triggered = true;
            ApplyStateReaction(stateKey, reactionKey, reaction, unitsCombatLinked);
        }

        private static bool IsOutcomeMatchingMask(DataBlockScenarioStateOutcomeMask mask)
        {
            var persistent = Contexts.sharedInstance.persistent;
            // Before the combat resolves, every mask matches.
            if (!persistent.hasCombatResolved)
                return true;

            // Any outcome other than Victory is read as a defeat.
            bool victory = persistent.combatResolved.playerOutcome == CombatOutcome.Victory;
            bool early = persistent.combatResolved.early;
            // Both the outcome and the case must be ticked. Example: an early victory needs
            // outcomeVictory and caseEarly.
            bool outcomeMatch = victory ? mask.outcomeVictory : mask.outcomeDefeat;
            bool caseMatch = early ? mask.caseEarly : mask.caseTotal;
            return outcomeMatch && caseMatch;
        }

        private static void ApplyStateReaction(string stateKey, int reactionKey, DataBlockScenarioStateReaction reaction, List<CombatEntity> unitsCombatLinked)
        {
            // The outcome mask gates the whole reaction, not just one effect.
            if (reaction.executionOnOutcome != null && !IsOutcomeMatchingMask(reaction.executionOnOutcome))
                return;

            var combat = Contexts.sharedInstance.combat;
            var persistent = Contexts.sharedInstance.persistent;

            // Comms are scheduled first, before any state or unit change.
            if (reaction.commsOnStart != null && reaction.commsOnStart.Count > 0)
                CIViewCombatComms.ScheduleMessageGroup(reaction.commsOnStart);

            if (reaction.memoryChanges != null)
            {
                foreach (var group in reaction.memoryChanges)
                {
                    if (group == null || group.changes == null)
                        continue;
                    // Groups whose host cannot be resolved are skipped.
                    var host = GetMemoryChangeHost(group);
                    if (host != null)
                        OverworldUtility.ApplyEventMemoryChangeFloat(host, group.changes);
                }
            }

            // Scope, value and display changes apply in this order. Changing a value here does not
            // trigger other states' reactions.
            ApplyStateScopeChanges(reaction.stateScopeChanges);
            ApplyStateValueChanges(reaction.stateValueChanges);
            ApplyMemoryDisplayChanges(reaction.memoryDisplayChanges);
            ApplyUnitTagDisplayChanges(reaction.unitTagDisplayChanges);

            if (reaction.rewards != null && reaction.rewards.Count > 0)
            {
                var rewards = persistent.hasCombatScenarioStateRewardsDelayed && persistent.combatScenarioStateRewardsDelayed.s != null ? persistent.combatScenarioStateRewardsDelayed.s : new Dictionary<string, int>();
                foreach (var kvp in reaction.rewards)
                    rewards[kvp.Key] = (rewards.TryGetValue(kvp.Key, out int count) ? count : 0) + kvp.Value;
                persistent.ReplaceCombatScenarioStateRewardsDelayed(rewards);
            }

            var scenario = GetCurrentScenario();
            if (reaction.callsImmediate != null)
            {
                // Immediate calls get the combat site's overworld entity, the scenario and the
                // state key.
                var siteOverworld = IDUtility.GetLinkedOverworldEntity(GetCombatSite());
                foreach (var call in reaction.callsImmediate)
                    ScenarioStateFunctionUtility.InvokeFunction(call, siteOverworld, scenario, stateKey);
            }

            if (reaction.callsDelayed != null && reaction.callsDelayed.Count > 0)
            {
                // Delayed calls are appended to the stored list, each with the reaction's outcome
                // check and its required outcome as an int.
                var calls = persistent.hasCombatScenarioStateCallsDelayed && persistent.combatScenarioStateCallsDelayed.s != null ? persistent.combatScenarioStateCallsDelayed.s : new List<ScenarioStateCallDescription>();
                foreach (var call in reaction.callsDelayed)
                {
                    calls.Add(new ScenarioStateCallDescription
                    {
                        call = call,
                        state = stateKey,
                        outcomeChecked = reaction.callsDelayedOutcomeCheck,
                        outcomeRequired = (int)reaction.callsDelayedOutcomeRequired
                    });
                }
                persistent.ReplaceCombatScenarioStateCallsDelayed(calls);
            }

            // General functions are only queued here; the realtime playback system runs them
            // later.
            QueueFunctions(reaction.functions);

            // Per-unit functions run now, once per linked unit that has a persistent entity. The
            // untargeted ones also repeat per unit, so three units run them three times.
            if (reaction.functionsPerUnit != null && unitsCombatLinked != null)
            {
                foreach (var unitCombat in unitsCombatLinked)
                {
                    var unitPersistent = IDUtility.GetLinkedPersistentEntity(unitCombat);
                    if (unitPersistent == null)
                        continue;

                    if (reaction.functionsPerUnit.functions != null)
                    {
                        foreach (var function in reaction.functionsPerUnit.functions)
                            function?.Run();
                    }

                    if (reaction.functionsPerUnit.functionsTargeted != null)
                    {
                        foreach (var function in reaction.functionsPerUnit.functionsTargeted)
                            function?.Run(unitPersistent);
                    }
                }
            }

            // Units pre-created for this reaction are brought in only when it lists unit groups.
            if (reaction.unitGroups != null && reaction.unitGroups.Count > 0)
                ActivateUnitsForStateReaction(stateKey, reactionKey, reaction);

            // A step transition from a reaction consumes no states.
            if (reaction.stepTransition != null && !string.IsNullOrEmpty(reaction.stepTransition.stepKey))
                InvokeTransition(reaction.stepTransition.stepKey, null);

            // The outcome comes last, after every other effect of the reaction has been applied.
            if (reaction.outcome != null)
                EndCombatWithOutcome(reaction.outcome.type, reaction.outcome.early, reaction.outcome.instant);
        }

        /// <summary>
        /// Source is the player base, Target the combat site, Province the site's province of
        /// origin and SpecificProvince the named province.
        /// </summary>
        private static PersistentEntity GetMemoryChangeHost(DataBlockMemoryChangeGroupScenario group)
        {
            switch (group.context)
            {
                case MemoryChangeContextScenario.Source:
                    return IDUtility.playerBasePersistent;
                case MemoryChangeContextScenario.Target:
                    return GetCombatSite();
                case MemoryChangeContextScenario.Province:
                    return IDUtility.GetLinkedPersistentEntity(ScenarioUtilityGeneration.GetCombatSiteProvince());
                case MemoryChangeContextScenario.SpecificProvince:
                    // An empty province key gives no host, and the group's changes are skipped.
                    return string.IsNullOrEmpty(group.provinceKey) ? null : IDUtility.GetPersistentEntity(group.provinceKey);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Brings in the units pre-created for this state reaction's unit groups, like a step
        /// does for its own groups.
        /// </summary>
        private static void ActivateUnitsForStateReaction(string stateKey, int reactionKey, DataBlockScenarioStateReaction reaction)
        {
            var combat = Contexts.sharedInstance.combat;
            // Units for state reactions are created ahead and indexed by state key, then reaction
            // key, then the unit group's index in the reaction.
            if (!combat.hasScenarioUnitLookupStates || combat.scenarioUnitLookupStates.statesToActivationsToSlots == null)
                return;

            if (!combat.scenarioUnitLookupStates.statesToActivationsToSlots.TryGetValue(stateKey, out var activations) ||
                activations == null || !activations.TryGetValue(reactionKey, out var groups) || groups == null || groups.slotData == null)
            {
                Debug.LogWarning($"No units were registered for state {stateKey} reaction {reactionKey}");
                return;
            }

            int unitsFriendly = 0;
            int unitsEnemy = 0;
            for (int i = 0; i < reaction.unitGroups.Count; i++)
            {
                var unitGroup = reaction.unitGroups[i];
                // A group whose check fails stays out: its units remain hidden and undeployed.
                if (unitGroup == null || (unitGroup.check != null && !unitGroup.check.IsPassed()))
                    continue;

                // Slot data is keyed by the group's position in unitGroups, so that list's order
                // must match the one used when the units were created.
                if (!groups.slotData.TryGetValue(i, out var unitIDs) || unitIDs == null)
                    continue;

                foreach (int unitID in unitIDs)
                {
                    var unitCombat = IDUtility.GetCombatEntity(unitID);
                    var unitPersistent = IDUtility.GetLinkedPersistentEntity(unitCombat);
                    if (unitCombat == null || unitPersistent == null)
                        continue;

                    // Each unit is revealed, deployed and given a staggered arrival, then the
                    // replay and the overlays are told.
                    unitCombat.isHidden = false;
                    unitPersistent.isUnitDeployed = true;
                    UpdateArrivalTime(unitCombat, true);
                    CombatReplayHelper.OnUnitVisibilityChange(unitCombat);
                    CIHelperOverlays.OnUnitEligibilityChange(unitPersistent);

                    // Each arriving unit adds to the friendly or the hostile tally used in the log
                    // below.
                    if (CombatUIUtility.IsUnitFriendly(unitPersistent))
                        unitsFriendly += 1;
                    else
                        unitsEnemy += 1;
                }
            }

            // The wave sound plays only for hostile arrivals while the combat is still open.
            if (unitsEnemy > 0 && !IsCombatResolved())
                AudioUtility.CreateAudioEvent("ui_new_wave");

            Debug.Log($"State {stateKey} reaction {reactionKey} brought in {unitsFriendly} friendly and {unitsEnemy} hostile units");
        }

        #endregion

        #region Validation and selection

        /// <summary>
        /// A scenario can start when it has processed core data and steps that include its start
        /// step.
        /// </summary>
        public static bool IsScenarioValid(DataContainerScenario scenario)
        {
            if (scenario == null)
            {
                Debug.LogWarning("Scenario is invalid: no data");
                return false;
            }

            // Each failure logs its own reason and returns at once, so only the first problem is
            // reported.
            if (scenario.coreProc == null || scenario.stepsProc == null || scenario.stepsProc.Count == 0)
            {
                Debug.LogWarning($"Scenario {scenario.key} is invalid: no processed core data or steps");
                return false;
            }

            if (string.IsNullOrEmpty(scenario.coreProc.stepOnStart) || !scenario.stepsProc.ContainsKey(scenario.coreProc.stepOnStart))
            {
                Debug.LogWarning($"Scenario {scenario.key} is invalid: start step {scenario.coreProc.stepOnStart} is missing from its steps");
                return false;
            }

            return true;
        }

        /// <summary>
        /// An area can host combat when it has spawn groups to field units on.
        /// </summary>
        public static bool IsAreaValid(DataContainerCombatArea area)
        {
            if (area == null)
            {
                Debug.LogWarning("Area is invalid: no data");
                return false;
            }

            // An area whose spawn group table is null or empty cannot host combat.
            if (area.spawnGroupsProc == null || area.spawnGroupsProc.Count == 0)
            {
                Debug.LogWarning($"Area {area.key} is invalid: no spawn groups");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Scenarios whose tags match the site blueprint's scenario tag filter; hidden scenarios
        /// only when asked for.
        /// </summary>
        public static List<string> GetScenarioKeysFromSite(DataContainerOverworldEntityBlueprint siteBlueprint, bool includeHidden = false)
        {
            if (siteBlueprint == null || siteBlueprint.scenariosProcessed == null)
                return new List<string>();
            return GetScenarioKeysWithTags(siteBlueprint.scenariosProcessed.tags, includeHidden);
        }

        private static List<string> GetScenarioKeysWithTags(SortedDictionary<string, bool> tagFilter, bool includeHidden)
        {
            var result = new List<string>();
            // An empty filter matches no scenario here, whereas AreTagsPresent passes an empty
            // filter.
            if (tagFilter == null || tagFilter.Count == 0)
                return result;

            foreach (var kvp in DataMultiLinker<DataContainerScenario>.data)
            {
                var scenario = kvp.Value;
                // Null entries are skipped; hidden scenarios are skipped unless includeHidden is
                // set.
                if (scenario == null || (!includeHidden && scenario.IsHidden()))
                    continue;

                if (AreTagsPresent(tagFilter, scenario.tagsProc))
                    result.Add(kvp.Key);
            }

            return result;
        }

        /// <summary>
        /// Starts the combat an event option asks for: a random scenario matching the option's
        /// scenario tags (or the target's), on the target as combat site, with the modifiers
        /// chosen on the event screen.
        /// </summary>
        public static void StartCombatFromBlock(PersistentEntity basePersistent, PersistentEntity targetPersistent, DataContainerOverworldEvent eventData, DataBlockOverworldEventCombat combatData, HashSet<string> modifiersActive)
        {
            string context = $"event {(eventData != null ? eventData.key : "-")}, base {IDUtility.ToLog(basePersistent)}, target {IDUtility.ToLog(targetPersistent)}";
            if (combatData == null || targetPersistent == null)
            {
                Debug.LogWarning($"Failed to start combat from {context}: no combat data or target");
                return;
            }

            // The option's own tags are used unless it takes them from the target. A target
            // without a blueprint then gives a null filter, which matches no scenario.
            SortedDictionary<string, bool> tagFilter = combatData.scenarioTags;
            if (combatData.scenarioTagsFromTarget)
            {
                var targetOverworld = IDUtility.GetLinkedOverworldEntity(targetPersistent);
                var blueprint = targetOverworld != null && targetOverworld.hasDataLinkOverworldEntityBlueprint ? targetOverworld.dataLinkOverworldEntityBlueprint.data : null;
                tagFilter = blueprint != null && blueprint.scenariosProcessed != null ? blueprint.scenariosProcessed.tags : null;
            }

            var scenarioKeys = GetScenarioKeysWithTags(tagFilter, false);
            if (scenarioKeys.Count == 0)
            {
                Debug.LogWarning($"Failed to start combat from {context}: no scenario matches tags {(tagFilter != null ? tagFilter.ToStringFormattedKeyValuePairs() : "-")}");
                return;
            }

            string scenarioKey = scenarioKeys.GetRandomEntry();
            // A fresh seed from 0 to int.MaxValue - 1 is drawn for each start and logged with the
            // scenario key.
            int scenarioSeed = Random.Range(0, int.MaxValue);
            // The modifiers are copied, so later changes to the caller's set do not reach the
            // request.
            var modifiers = modifiersActive != null ? new HashSet<string>(modifiersActive) : new HashSet<string>();

            Debug.Log($"Starting combat from {context} | Scenario: {scenarioKey} | Seed: {scenarioSeed} | Optional: {combatData.optional}");
            Contexts.sharedInstance.persistent.ReplaceCombatRequest(false, scenarioKey, scenarioSeed, null, targetPersistent.id.id, modifiers, combatData.optional);
        }

        #endregion

        #region Unit changes

        /// <summary>
        /// Applies a step's unit changes to the named unit, or to every participant passing the
        /// change's check: control and visibility flags, a delayed destruction, a new pose,
        /// targeted functions and new actions.
        /// </summary>
        public static void ApplyUnitChanges(List<DataBlockScenarioUnitChangeChecked> unitChanges)
        {
            if (unitChanges == null)
                return;

            foreach (var change in unitChanges)
            {
                if (change == null)
                    continue;

                var units = new List<PersistentEntity>();
                // A named unit takes precedence. Without a name, the check selects from all
                // participants.
                if (!string.IsNullOrEmpty(change.nameInternal))
                {
                    var unitNamed = IDUtility.GetPersistentEntity(change.nameInternal);
                    if (unitNamed != null)
                        units.Add(unitNamed);
                }
                else if (change.check != null)
                {
                    foreach (var unitPersistent in GetCombatParticipantUnits())
                    {
                        // Selection by check includes retreated, immobile and inactive-limb units.
                        if (IsUnitMatchingCheck(unitPersistent, IDUtility.GetLinkedCombatEntity(unitPersistent), change.check, true, true, true))
                            units.Add(unitPersistent);
                    }
                }

                foreach (var unitPersistent in units)
                {
                    var unitCombat = IDUtility.GetLinkedCombatEntity(unitPersistent);
                    // Units without a combat entity are skipped.
                    if (unitCombat == null)
                        continue;

                    // A named unit must still pass the check when one is given; units chosen by
                    // the check have already passed it.
                    if (change.check != null && !string.IsNullOrEmpty(change.nameInternal) && !IsUnitMatchingCheck(unitPersistent, unitCombat, change.check, true, true, true))
                        continue;

                    ApplyUnitChange(unitPersistent, unitCombat, change);
                }
            }
        }

        private static void ApplyUnitChange(PersistentEntity unitPersistent, CombatEntity unitCombat, DataBlockScenarioUnitChange change)
        {
            if (change.flags != null)
            {
                // Flags set all four values at once, so fields left at their defaults in the flag
                // block still overwrite current control and visibility.
                unitCombat.isPlayerControllable = change.flags.playerControllable;
                unitCombat.isAIControllable = change.flags.aiControllable;
                unitCombat.isAIControllableNextTurn = change.flags.aiControllableNextTurn;
                unitCombat.isHidden = !change.flags.visible;
                CIHelperOverlays.OnUnitEligibilityChange(unitPersistent);
            }

            if (change.transform != null)
            {
                // A new pose takes a yaw in degrees, turned into a facing from forward.
                Vector3 direction = Quaternion.Euler(0f, change.transform.rotation, 0f) * Vector3.forward;
                unitCombat.ForceUnitTransform(change.transform.position, direction, true);
            }

            if (change.functions != null)
            {
                foreach (var function in change.functions)
                    function?.Run(unitPersistent);
            }

            if (change.actions != null && change.actions.Count > 0)
                Co.Run(CreateUnitActionsIE(unitCombat, unitPersistent, change.actions));

            if (change.destruction != null)
            {
                // The ID is captured instead of the entity, so the delayed callback looks the unit
                // up again and does nothing if it is gone.
                int unitCombatID = unitCombat.id.id;
                // Negative delays are treated as zero.
                Co.Delay(Mathf.Max(0f, change.destruction.delay), () =>
                {
                    var unitCombatDelayed = IDUtility.GetCombatEntity(unitCombatID);
                    if (unitCombatDelayed != null)
                        CombatActionEvent.OnDestruction(unitCombatDelayed, null, true);
                });
            }
        }

        /// <summary>
        /// Creates the given actions for a unit one frame apart, so each sees the ones before it.
        /// Local start times count from the start of the turn. Targets come from the action's
        /// target source: a unit becomes the targeted entity, anything else a targeted point.
        /// Movement actions need a navigation path, which only the path painting and AI planning
        /// produce, so they are skipped with a warning.
        /// </summary>
        public static IEnumerator CreateUnitActionsIE(CombatEntity unitCombat, PersistentEntity unitPersistent, List<DataBlockScenarioUnitChangeAction> actions)
        {
            if (unitCombat == null || actions == null)
                yield break;

            // The list is copied, so changes to the data list during the frames in between do not
            // affect this run.
            var actionsCopied = new List<DataBlockScenarioUnitChangeAction>(actions);
            foreach (var actionData in actionsCopied)
            {
                // Waits a frame before each action, including the first.
                yield return null;

                // A unit destroyed between frames gets no further actions.
                if (actionData == null || string.IsNullOrEmpty(actionData.key) || unitCombat.isDestroyed)
                    continue;

                var data = DataMultiLinker<DataContainerAction>.GetEntry(actionData.key, false);
                if (data == null)
                {
                    Debug.LogWarning($"Failed to create action {actionData.key} for unit {unitPersistent.ToLog()}: no such action");
                    continue;
                }

                if (data.dataMovement != null)
                {
                    Debug.LogWarning($"Skipping movement action {actionData.key} for unit {unitPersistent.ToLog()}: movement needs a navigation path");
                    continue;
                }

                float startTime = actionData.startTime;
                // Example: start time 1.5 marked local at simulation time 10 gives 11.5; a
                // non-local 1.5 is used as it is.
                if (actionData.startTimeIsLocal)
                    startTime += Contexts.sharedInstance.combat.simulationTime.f;

                var action = DataHelperAction.InstantiateAction(unitCombat, actionData.key, startTime, out bool valid);
                if (!valid || action == null)
                    continue;

                // A variable duration overrides the duration set when the action was instantiated.
                if (actionData.durationVariable != null)
                    action.ReplaceDuration(actionData.durationVariable.f);

                action.isLocked = actionData.locked;

                if (actionData.target != null && GetTarget(unitCombat, actionData.target, out var targetPosition, out _, out var targetEntity))
                {
                    // A target that resolves to the acting unit itself becomes a point at the
                    // unit's position.
                    if (targetEntity != null && targetEntity != unitCombat)
                        action.ReplaceTargetedEntity(targetEntity.id.id);
                    else
                        action.ReplaceTargetedPoint(targetPosition);
                }
            }
        }

        #endregion

        #region Scenario generation

        /// <summary>
        /// Rebuilds the processed form of the combat's scenario with the random generator seeded,
        /// so the same key and seed always give the same result: steps and states are fresh copies
        /// of their sources, then the unit blocks of the combat site's blueprint are inserted into
        /// the steps and reactions whose tags they name. Without arguments the current combat's
        /// key and seed are used.
        /// </summary>
        public static void RegenerateCurrentScenario(string scenarioKey = null, int scenarioSeed = 0)
        {
            var persistent = Contexts.sharedInstance.persistent;
            if (string.IsNullOrEmpty(scenarioKey))
            {
                // The stored seed is used only when no key is given; an explicit key keeps the
                // passed seed, 0 by default.
                if (!persistent.hasCombatScenarioKey)
                {
                    Debug.LogWarning("Failed to regenerate scenario: no scenario key given or stored");
                    return;
                }
                scenarioKey = persistent.combatScenarioKey.s;
                scenarioSeed = persistent.combatScenarioKey.seed;
            }

            var scenario = DataMultiLinker<DataContainerScenario>.GetEntry(scenarioKey, false);
            if (scenario == null)
            {
                Debug.LogWarning($"Failed to regenerate scenario {scenarioKey}: no such scenario");
                return;
            }

            // The global random state is saved and restored, so seeding here leaves later random
            // draws elsewhere as they were.
            var randomState = Random.state;
            Random.InitState(scenarioSeed);

            DataMultiLinkerScenario.ProcessRelated(scenario);
            // Entries are replaced by copies, so the unit block insertion below changes the
            // copies, not the entries processing produced.
            scenario.stepsProc = CloneEntries(scenario.stepsProc);
            scenario.statesProc = CloneEntries(scenario.statesProc);

            var siteOverworld = IDUtility.GetLinkedOverworldEntity(GetCombatSite());
            var siteBlueprint = siteOverworld != null && siteOverworld.hasDataLinkOverworldEntityBlueprint ? siteOverworld.dataLinkOverworldEntityBlueprint.data : null;
            // Only a combat site with a blueprint that has processed scenario units adds blocks.
            if (siteBlueprint != null && siteBlueprint.scenarioUnitsProcessed != null)
                ScenarioUtilityGeneration.InsertUnitBlocks(scenario, siteBlueprint.scenarioUnitsProcessed, $"site blueprint {siteBlueprint.key}");

            // Non-serialized data is refreshed after insertion, still under the seed.
            scenario.RefreshNonSerializedDataProcessed();
            Random.state = randomState;

            Debug.Log($"Regenerated scenario {scenarioKey} with seed {scenarioSeed}");
        }

        private static SortedDictionary<string, T> CloneEntries<T>(SortedDictionary<string, T> source) where T : class
        {
            if (source == null)
                return null;

            var result = new SortedDictionary<string, T>();
            foreach (var kvp in source)
                result[kvp.Key] = kvp.Value != null ? UtilitiesYAML.CloneThroughYaml(kvp.Value) : null;
            return result;
        }

        /// <summary>
        /// Debug start of a scenario on the test site, on the given area or, without one, on an
        /// area the scenario picks; the active combat modifiers carry over.
        /// </summary>
        public static void ForceScenarioAndArea(DataContainerScenario scenario, DataContainerCombatArea area, int seed = 0)
        {
            if (scenario == null)
                return;

            // Needs a persistent entity named site_intro, which serves as the combat site.
            var site = IDUtility.GetPersistentEntity("site_intro");
            if (site == null)
            {
                Debug.LogWarning($"Failed to start scenario {scenario.key}: test site site_intro is missing");
                return;
            }

            Debug.Log($"Forcing scenario {scenario.key} on area {(area != null ? area.key : "-")} with seed {seed}");
            // A copy of the current modifiers is sent, so later updates do not change this
            // request.
            Contexts.sharedInstance.persistent.ReplaceCombatRequest(true, scenario.key, seed, area != null ? area.key : null, site.id.id, new HashSet<string>(combatModifiers), false);
        }

        #endregion

        #region Briefing

        /// <summary>
        /// Opens the pre-combat briefing on the base: combat is marked incoming, the squad is
        /// filled for scenarios that field it, and the base state and briefing view are entered.
        /// </summary>
        public static void EnterCombatBriefing()
        {
            var persistent = Contexts.sharedInstance.persistent;
            // Combat is flagged incoming first; ValidateSquad reads that flag to cut the squad to
            // the scenario's size.
            persistent.isCombatIncoming = true;

            // Read-only lookup, so a key naming no scenario only warns.
            var scenario = GetCurrentScenario(true);
            if (scenario != null && scenario.entryProc != null && scenario.entryProc.squadUsed)
                OverworldUtility.AutofillPlayerSquad(scenario);

            CIViewOverworldNav.ins.SetCombatMode(true);
            CIViewOverworldNav.ins.OnClickBase(true);
            // The briefing view is entered one frame after the base click.
            Co.DelayFrames(1, () => CIViewBaseBriefingV2.ins.TryEntry());
        }

        /// <summary>
        /// Leaves the briefing without fighting: a smoke escape spends one charge, the site can be
        /// sent into recovery so it does not engage again at once, the combat request is undone and
        /// the game returns to the overworld.
        /// </summary>
        public static void ExitBriefing(bool consumeSmokeCharge = false, bool forceSiteRecovery = false)
        {
            // The site is resolved before the request is cancelled.
            var siteOverworld = IDUtility.GetLinkedOverworldEntity(GetCombatSite());

            if (consumeSmokeCharge && IDUtility.playerBasePersistent != null)
                EquipmentUtility.ModifyResourceInInventory(IDUtility.playerBasePersistent, "item_block_combat", -1f);

            if (forceSiteRecovery && siteOverworld != null)
                siteOverworld.ForceRecovery();

            CombatRequestSystem.CancelLoading("Player left the briefing");
            CIViewOverworldNav.ins.SetCombatMode(false);

            var game = Contexts.sharedInstance.game;
            // A pop back to the overworld is requested only from the basecrawler state, and only
            // when none is pending.
            if (IDUtility.IsGameState(GameStates.basecrawler) && !game.hasGameControllerStatePopRequest)
                game.ReplaceGameControllerStatePopRequest(GameStates.overworld);
        }

        #endregion

        #region Scenario visuals and squad

        /// <summary>
        /// Rebuilds the world markers of every scenario state and applies their visibility.
        /// </summary>
        public static void SetupScenarioVisuals(DataContainerScenario scenario)
        {
            // Old markers are cleared first, even for a null scenario, which leaves none.
            WorldUICombat.OnStateLocationCleanup();
            if (scenario == null || scenario.statesProc == null)
                return;

            foreach (var kvp in scenario.statesProc)
            {
                if (kvp.Value != null)
                    WorldUICombat.OnStateSetup(kvp.Key, kvp.Value);
            }

            WorldUICombat.RefreshStateVisibility();
        }

        /// <summary>
        /// Keeps the squad composition usable: slots lose units that are gone, wrecked or no
        /// longer on the player base and pilots that are gone or dead; a unit or pilot named in
        /// two slots keeps only the first; and with a scenario incoming the squad is cut to the
        /// size it fields.
        /// </summary>
        public static void ValidateSquad()
        {
            var persistent = Contexts.sharedInstance.persistent;
            if (!persistent.hasSquadComposition || persistent.squadComposition.slots == null)
                return;

            var slots = persistent.squadComposition.slots;
            var playerBase = IDUtility.playerBasePersistent;
            // A name already claimed by an earlier slot is cleared from later ones; unit and pilot
            // names share this one set.
            var namesUsed = new HashSet<string>();

            foreach (var slot in slots)
            {
                if (slot == null)
                    continue;

                if (!string.IsNullOrEmpty(slot.unitNameInternal))
                {
                    var unit = IDUtility.GetPersistentEntity(slot.unitNameInternal);
                    // A unit must belong to the player base when there is one; without a base, the
                    // parent is not checked.
                    bool unitValid = unit != null && !unit.isDestroyed && !unit.isWrecked && (playerBase == null || IDUtility.GetPersistentParent(unit) == playerBase);
                    // Short-circuit order: an invalid unit is cleared without claiming its name, a
                    // valid one claims it, and a later slot naming it is cleared.
                    if (!unitValid || !namesUsed.Add(slot.unitNameInternal))
                        slot.unitNameInternal = null;
                }

                if (!string.IsNullOrEmpty(slot.pilotNameInternal))
                {
                    var pilot = IDUtility.GetPersistentEntity(slot.pilotNameInternal);
                    // A pilot must exist, carry the pilot tag and be neither destroyed nor
                    // deceased.
                    bool pilotValid = pilot != null && !pilot.isDestroyed && pilot.isPilotTag && !pilot.isDeceased;
                    if (!pilotValid || !namesUsed.Add(slot.pilotNameInternal))
                        slot.pilotNameInternal = null;
                }
            }

            // Slots left without names stay; only null slots are dropped.
            slots.RemoveAll(slot => slot == null);

            var scenario = persistent.isCombatIncoming ? GetCurrentScenario() : null;
            // -1 means no limit: no incoming scenario, or one that fields no squad.
            int squadSize = scenario != null && scenario.entryProc != null && scenario.entryProc.squadUsed ? Mathf.Max(0, scenario.entryProc.squadSize) : -1;
            // Excess slots are cut from the end. Example: 6 slots with squad size 4 remove the
            // last two.
            if (squadSize >= 0 && slots.Count > squadSize)
                slots.RemoveRange(squadSize, slots.Count - squadSize);

            // The pruned list is replaced, so squad listeners see the result.
            persistent.ReplaceSquadComposition(slots);
        }

        #endregion

        #region Level destruction

        private static bool IsPointDestructible(Area.AreaVolumePoint point)
        {
            // A point counts when it is marked destructible, is not made indestructible indirectly
            // and is not empty.
            return point != null && point.destructible && !point.indestructibleIndirect && point.pointState != Area.AreaVolumePointState.Empty;
        }

        private static bool IsPointDestroyed(Area.AreaVolumePoint point)
        {
            // Destroyed means the full-destroyed state or an integrity at or below zero.
            return point.pointState == Area.AreaVolumePointState.FullDestroyed || point.integrity <= 0f;
        }

        /// <summary>
        /// The state of the level inside the volume tied to a scenario state: mean integrity of
        /// its destructible points (1 when it has none), how many are destroyed and how many
        /// there are. Volume origin and size count point cells, ends inclusive of the origin.
        /// </summary>
        public static void GetVolumeState(string stateKey, out float integrity, out int destroyedPoints, out int destructiblePoints)
        {
            integrity = 1f;
            destroyedPoints = 0;
            destructiblePoints = 0;

            var combat = Contexts.sharedInstance.combat;
            // With no volume tied to the state, the defaults stand: integrity 1 and no points.
            if (!combat.hasScenarioStateVolume || combat.scenarioStateVolume.s == null || !combat.scenarioStateVolume.s.TryGetValue(stateKey ?? string.Empty, out var volumeKey))
                return;

            var volume = GetVolumeFromCurrentArea(volumeKey);
            var areaManager = CombatSceneHelper.ins != null ? CombatSceneHelper.ins.areaManager : null;
            if (volume == null || areaManager == null || areaManager.points == null)
                return;

            Vector3Int min = volume.origin;
            // max is exclusive. Example: origin (0, 0, 0) with size (2, 1, 2) covers indexes 0 to
            // 1, 0 and 0 to 1.
            Vector3Int max = volume.origin + volume.size;
            float integritySum = 0f;

            foreach (var point in areaManager.points)
            {
                if (!IsPointDestructible(point))
                    continue;

                var index = point.pointPositionIndex;
                if (index.x < min.x || index.y < min.y || index.z < min.z || index.x >= max.x || index.y >= max.y || index.z >= max.z)
                    continue;

                destructiblePoints += 1;
                // Integrity is clamped to 0 to 1 before summing.
                integritySum += Mathf.Clamp01(point.integrity);
                if (IsPointDestroyed(point))
                    destroyedPoints += 1;
            }

            if (destructiblePoints > 0)
                integrity = integritySum / destructiblePoints;
        }

        /// <summary>
        /// How many destructible points of the level were destroyed in this combat.
        /// </summary>
        public static float GetTotalPointsDestroyed()
        {
            var areaManager = CombatSceneHelper.ins != null ? CombatSceneHelper.ins.areaManager : null;
            if (areaManager == null || areaManager.points == null)
                return 0f;

            int count = 0;
            foreach (var point in areaManager.points)
            {
                // Counts across the whole level with no volume bound; the total is returned as a
                // float.
                if (IsPointDestructible(point) && IsPointDestroyed(point))
                    count += 1;
            }
            return count;
        }


        /// <summary>
        /// Applies the combat biome to the freshly loaded area: the biome last applied (the one a
        /// save restores), or the neutral biome when none was.
        /// </summary>
        public static void RefreshBiome(DataContainerCombatArea area)
        {
            var sceneHelper = CombatSceneHelper.ins;
            if (sceneHelper == null || sceneHelper.materialHelper == null)
                return;

            // The biome last applied wins over the mossy_neutral entry. The area argument only
            // appears in the warning.
            var biome = CombatMaterialHelper.biomeLast ?? DataMultiLinker<DataContainerCombatBiome>.GetEntry("mossy_neutral", false);
            if (biome == null)
            {
                Debug.LogWarning($"Failed to apply a biome to area {(area != null ? area.key : "-")}: no biome data");
                return;
            }

            sceneHelper.materialHelper.ApplyBiome(biome, false);
        }
        #endregion

        #region Unit groups

        /// <summary>
        /// Chooses the units for a scenario slot before combat: a linked group by key, a filtered
        /// group at random among the listed groups matching its tags, or the slot's embedded
        /// units. Linked and filtered picks are saved by key and grade (the slot's base grade,
        /// held to the grades the group has) so the setup can be rebuilt; the count is the most
        /// units the chosen grade can field, which the spawn group must hold.
        /// </summary>
        public static void PickUnitGroup
        (
            DataContainerScenario scenario,
            DataContainerCombatArea area,
            int index,
            DataBlockScenarioUnitGroup slot,
            PersistentEntity combatSitePersistent,
            out bool unitGroupSaved,
            out string unitGroupKey,
            out int unitGroupGrade,
            out int unitCount
        )
        {
            unitGroupSaved = false;
            unitGroupKey = null;
            // The grade starts at the slot's base grade, never below zero, and stays there for
            // embedded slots and failed picks.
            unitGroupGrade = slot != null ? Mathf.Max(0, slot.baseGrade) : 0;
            unitCount = 0;

            if (slot == null)
                return;

            string context = $"scenario {(scenario != null ? scenario.key : "-")}, area {(area != null ? area.key : "-")}, slot {index}, site {IDUtility.ToLog(combatSitePersistent)}";

            if (slot is DataBlockScenarioUnitGroupEmbedded embedded)
            {
                // Embedded units are not saved by key; the count is the most units they can field.
                unitCount = GetUnitCountMax(embedded.units);
                return;
            }

            DataContainerCombatUnitGroup group = null;
            if (slot is DataBlockScenarioUnitGroupLink link)
            {
                // A linked slot loads its group by key.
                group = DataMultiLinker<DataContainerCombatUnitGroup>.GetEntry(link.key, false);
            }
            else if (slot is DataBlockScenarioUnitGroupFilter filter)
            {
                var candidates = new List<DataContainerCombatUnitGroup>();
                foreach (var candidate in DataMultiLinker<DataContainerCombatUnitGroup>.data.Values)
                {
                    // Candidates must be visible and listed, and have at least one grade.
                    if (candidate == null || candidate.hidden || !candidate.listed || candidate.unitsPerGrade == null || candidate.unitsPerGrade.Count == 0)
                        continue;

                    // A group without tags is tested as having none.
                    var candidateTags = candidate.tags != null ? candidate.tags : new HashSet<string>();
                    if (AreTagsPresent(filter.tags, candidateTags))
                        candidates.Add(candidate);
                }

                if (candidates.Count > 0)
                    group = candidates.GetRandomEntry();
            }

            if (group == null || group.unitsPerGrade == null || group.unitsPerGrade.Count == 0)
            {
                Debug.LogWarning($"Failed to pick a unit group ({context}): {slot.GetDescription()} resolves to no group with units");
                return;
            }

            unitGroupSaved = true;
            unitGroupKey = group.key;
            // The grade is held to the group's range. Example: base grade 4 on a group with grades
            // 0 to 2 gives 2.
            unitGroupGrade = Mathf.Clamp(unitGroupGrade, 0, group.unitsPerGrade.Count - 1);
            var grade = group.unitsPerGrade[unitGroupGrade];
            // A null grade entry gives zero units while the group still counts as saved.
            unitCount = grade != null ? GetUnitCountMax(grade.units) : 0;

            if (DataShortcuts.sim.logScenarioGeneration)
                Debug.Log($"Picked unit group {unitGroupKey} grade {unitGroupGrade} with up to {unitCount} units ({context})");
        }

        private static int GetUnitCountMax(List<DataBlockScenarioUnitResolver> units)
        {
            int count = 0;
            if (units == null)
                return count;

            foreach (var unit in units)
            {
                if (unit != null)
                    count += unit.countRandom ? unit.countMax : unit.countMin;
            }
            return count;
        }

        #endregion

        #region Unit group spawning

        /// <summary>
        /// Creates the units of a scenario slot at its prepared spawn group: the embedded units of
        /// the slot, or the saved unit group at the saved grade. A level below zero means the level
        /// of the unit host (1 without one). Units start hidden and undeployed until their step or
        /// state reaction brings them in; each combat ID goes into unitEntityIndexes.
        /// </summary>
        public static List<PersistentEntity> CreateUnitsFromGroup(DataContainerScenario scenario, DataContainerCombatArea area, PersistentEntity unitHostPersistent,
            DataBlockScenarioUnitGroup scenarioSubConfig, string spawnGroupKey, string unitGroupKey, int grade, int level, List<int> unitEntityIndexes)
        {
            string context = $"scenario {scenario?.key}, spawn group {spawnGroupKey}, unit group {unitGroupKey}, grade {grade}";
            DataBlockAreaSpawnGroup spawnGroup = null;
            // The spawn group is looked up by key in the area; an unknown key gives an empty list.
            if (area?.spawnGroupsProc == null || string.IsNullOrEmpty(spawnGroupKey) || !area.spawnGroupsProc.TryGetValue(spawnGroupKey, out spawnGroup))
            {
                Debug.LogWarning($"Failed to create units ({context}): spawn group not found in area {area?.key}");
                return new List<PersistentEntity>();
            }

            // Embedded slots use their own units and no group; other slots load the group by key.
            var group = scenarioSubConfig is DataBlockScenarioUnitGroupEmbedded ? null : DataMultiLinker<DataContainerCombatUnitGroup>.GetEntry(unitGroupKey, false);
            var units = scenarioSubConfig is DataBlockScenarioUnitGroupEmbedded embedded ? embedded.units : GetUnitGroupGradeUnits(group, grade, context);
            if (level < 0)
                level = unitHostPersistent != null && unitHostPersistent.hasCombatUnitLevel ? unitHostPersistent.combatUnitLevel.i : 1;

            string hostName = unitHostPersistent != null && unitHostPersistent.hasNameInternal ? unitHostPersistent.nameInternal.s : null;
            // Used points go to the combat's shared lookup (null), units start invisible, and the
            // host's name is passed on.
            return CreateUnitsAtSpawnGroup(units, group, scenarioSubConfig, null, level, spawnGroup, null, hostName, false, unitEntityIndexes, context);
        }

        /// <summary>
        /// Brings a unit group into the ongoing combat outside of the scenario (debug and tools):
        /// the units of the grade land at once on the given spawn group, deployed and visible, with
        /// charges reset. A level below zero means the combat site's level. Returns null when the
        /// group, grade or spawn group is missing.
        /// </summary>
        public static List<PersistentEntity> ActivateNewExternalUnitGroup(string unitGroupKey, DataBlockScenarioUnitGroup scenarioSubConfig, int grade, int level,
            DataBlockAreaSpawnGroup spawnGroup, string factionBranchKey)
        {
            string context = $"external unit group {unitGroupKey}, grade {grade}";
            var group = DataMultiLinker<DataContainerCombatUnitGroup>.GetEntry(unitGroupKey, false);
            var units = GetUnitGroupGradeUnits(group, grade, context);
            if (units == null || spawnGroup == null)
                return null;

            if (level < 0)
            {
                var site = GetCombatSite();
                level = site != null && site.hasCombatUnitLevel ? site.combatUnitLevel.i : 1;
            }

            // A separate lookup of used points, so that virtual groups sharing a key do not block
            // each other.
            var created = CreateUnitsAtSpawnGroup(units, group, scenarioSubConfig, factionBranchKey, level, spawnGroup,
                new Dictionary<string, HashSet<int>>(), null, true, null, context);

            foreach (var unitPersistent in created)
            {
                var unitCombat = IDUtility.GetLinkedCombatEntity(unitPersistent);
                // Units created visible are only now marked deployed and given a staggered
                // arrival.
                unitPersistent.isUnitDeployed = true;
                UpdateArrivalTime(unitCombat, true);
                CombatReplayHelper.OnUnitVisibilityChange(unitCombat);
                CIHelperOverlays.OnUnitEligibilityChange(unitPersistent);
            }

            // Charges are reset and barrier pools filled for free, since no host is passed.
            ResetUnitPartCharges(created);
            RefuelUnitBarrierCharges(created);
            return created;
        }

        private static List<DataBlockScenarioUnitResolver> GetUnitGroupGradeUnits(DataContainerCombatUnitGroup group, int grade, string context)
        {
            if (group?.unitsPerGrade == null || group.unitsPerGrade.Count == 0)
            {
                Debug.LogWarning($"Failed to create units ({context}): unit group not found or has no grades");
                return null;
            }

            // The grade is clamped, so an out-of-range grade gives the nearest end grade; a null
            // grade entry gives null.
            return group.unitsPerGrade[Mathf.Clamp(grade, 0, group.unitsPerGrade.Count - 1)]?.units;
        }

        /// <summary>
        /// Creates the units of each resolver (its count, at the level plus its offset) with a
        /// pilot unless uncrewed, each on its own point of the spawn group, and enters them into
        /// combat with the resolver's and slot's AI keys, landing, name, tags and functions.
        /// Faction: the resolver's custom one, else allied groups join the player, else invaders.
        /// </summary>
        private static List<PersistentEntity> CreateUnitsAtSpawnGroup(List<DataBlockScenarioUnitResolver> units, DataContainerCombatUnitGroup group, DataBlockScenarioUnitGroup slot,
            string branchKey, int level, DataBlockAreaSpawnGroup spawnGroup, Dictionary<string, HashSet<int>> pointsUsed, string hostName, bool visible, List<int> unitEntityIndexes, string context)
        {
            var created = new List<PersistentEntity>();
            if (units == null)
                return created;

            // Branch order: the slot's override, else the passed key, else the group's default. A
            // null or empty key gives no branch.
            if (slot != null && slot.factionBranchOverride)
                branchKey = slot.factionBranchKey;
            else if (string.IsNullOrEmpty(branchKey))
                branchKey = group?.factionBranchDefault;
            var branch = string.IsNullOrEmpty(branchKey) ? null : DataMultiLinker<DataContainerOverworldFactionBranch>.GetEntry(branchKey, false);
            bool log = DataShortcuts.sim.logScenarioGeneration;

            foreach (var resolver in units)
            {
                var preset = resolver != null ? DataMultiLinker<DataContainerUnitPreset>.GetEntry(resolver.key, false) : null;
                if (preset == null)
                {
                    Debug.LogWarning($"Skipping unit ({context}): preset {resolver?.key} not found");
                    continue;
                }

                var custom = resolver.custom;
                // A custom faction wins; otherwise an allied group joins Phantoms and anything
                // else is Invaders.
                string faction = !string.IsNullOrEmpty(custom?.faction?.faction) ? custom.faction.faction : group != null && group.factionAllied ? "Phantoms" : "Invaders";
                // Any custom uncrewed block, or the uncrewed flag, makes the unit pilotless.
                bool uncrewed = custom != null && (custom.uncrewed != null || (custom.flags != null && custom.flags.uncrewed));
                // Random counts include countMax: 1 to 3 gives 1, 2 or 3.
                int count = resolver.countRandom ? Random.Range(resolver.countMin, resolver.countMax + 1) : resolver.countMin;

                for (int i = 0; i < count; i++)
                {
                    // Point order is random unless the slot disables it. A custom spawn index pins
                    // each unit to that index, so from the second unit on that point is already
                    // taken and the request fails.
                    var point = GetAndRegisterSpawnPoint(spawnGroup, slot == null || slot.spawnOrderRandom, pointsUsed, custom?.spawn != null ? custom.spawn.index : -1, log, context);
                    // Running out of points ends this resolver; later resolvers still try and stop
                    // as well once the group is full.
                    if (point == null)
                        break;

                    int levelOffset = resolver.levelOffsetRandom ? Random.Range(resolver.levelOffsetMin, resolver.levelOffsetMax + 1) : resolver.levelOffsetMin;
                    // Level plus offset, never below 1. Example: level 2 with offset -3 gives 1.
                    int unitLevel = Mathf.Max(1, level + levelOffset);
                    string nameInternal = UnitUtilities.GetSafePersistentInternalName("unit_" + preset.key);
                    var unitPersistent = UnitUtilities.CreatePersistentUnit(preset, nameInternal, unitLevel, hostName, branch, resolver.liveryPreset, -1, log, null);
                    if (unitPersistent == null)
                        continue;

                    unitPersistent.ReplaceFaction(faction);
                    // Marked combat-only, so FreeOrDestroyCombatParticipants destroys it after
                    // combat.
                    unitPersistent.isDisposableOutsideCombat = true;
                    if (!uncrewed)
                        UnitUtilities.CreatePilotEntity(true, faction, null, unitPersistent);
                    if (unitPersistent.hasUnitIdentification && !string.IsNullOrEmpty(custom?.id?.nameOverride))
                    {
                        var identification = unitPersistent.unitIdentification;
                        // Only the display name and role change; the role stays as it was when the
                        // custom role is null.
                        unitPersistent.ReplaceUnitIdentification(identification.nameSerial, identification.nameIndex, custom.id.nameOverride, custom.role ?? identification.role);
                    }

                    var rotation = Quaternion.Euler(point.rotation);
                    bool playerControlled = custom?.flags != null && custom.flags.controlByPlayer;
                    // Without a flag block a unit is AI-controlled and not player-controlled.
                    bool aiControlled = custom?.flags == null || custom.flags.controlledByAI;
                    var unitCombat = UnitUtilities.CreateCombatUnit(unitPersistent, point.point, rotation, playerControlled, aiControlled, visible);
                    if (unitCombat == null)
                        continue;

                    UnitUtilities.RegisterUnitToCombat(unitPersistent);
                    if (!string.IsNullOrEmpty(resolver.aiBehavior))
                        unitCombat.ReplaceAIBehaviorKey(resolver.aiBehavior);
                    if (!string.IsNullOrEmpty(resolver.aiTargeting))
                        unitCombat.ReplaceAITargetingProfileKey(resolver.aiTargeting);
                    // Landing data is assigned unless a landing block turns it off.
                    if (custom?.landing == null || custom.landing.landingUsed)
                        AssignLandingData(unitCombat, point.point, rotation, custom?.landing?.landingData);

                    // Slot tags and functions apply before the resolver's own.
                    ApplyUnitTagsAndFunctions(unitPersistent, unitCombat, slot?.combatTags, slot?.functions);
                    ApplyUnitTagsAndFunctions(unitPersistent, unitCombat, custom?.combatTags, custom?.functions);

                    // The combat ID is recorded only when a list was passed.
                    unitEntityIndexes?.Add(unitCombat.id.id);
                    created.Add(unitPersistent);
                }
            }

            if (log)
                Debug.Log($"Created {created.Count} units ({context})");
            return created;
        }

        private static void ApplyUnitTagsAndFunctions(PersistentEntity unitPersistent, CombatEntity unitCombat, HashSet<string> tags, List<ICombatFunctionTargeted> functions)
        {
            if (tags != null)
            {
                // Tags are added one at a time, so each new tag replaces the component once.
                foreach (var tag in tags)
                    ChangeUnitScenarioTag(unitCombat, tag, true);
            }

            if (functions != null)
            {
                foreach (var function in functions)
                    function?.Run(unitPersistent);
            }
        }

        #endregion

        #region Outcome

        /// <summary>
        /// Resolves the combat once: an instant outcome leaves for the overworld at once, any other
        /// shows the end screen first.
        /// </summary>
        public static void EndCombatWithOutcome(CombatOutcome outcome, bool early, bool instant)
        {
            var persistent = Contexts.sharedInstance.persistent;
            // A second call after resolution does nothing, so the first outcome stands.
            if (persistent.hasCombatResolved)
                return;

            Debug.Log($"Ending combat with outcome {outcome} | Early: {early} | Instant: {instant}");
            // Resolution is recorded before any view or state change, so IsCombatResolved is
            // already true for what follows.
            persistent.ReplaceCombatResolved(outcome, early);

            if (instant)
                Contexts.sharedInstance.game.ReplaceGameControllerStatePopRequest(GameStates.overworld);
            else
                CIViewCombatEnd.ins.OnEnd(outcome, early);
        }

        #endregion
    }
}
