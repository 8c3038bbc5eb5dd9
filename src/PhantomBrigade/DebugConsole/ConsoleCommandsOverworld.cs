/*
 * Registers Quantum Console debug commands that inspect and change live game state: pilot health
 * and personality, overworld events and timed actions, provinces, escalation, entity memory,
 * spawning, teleporting and lighting. Most commands first call a state guard, which logs a console
 * message and returns false outside the required game state. They then resolve a target from the
 * overworld selection, the cursor position, the base's pilot UI, or an ID or internal name typed
 * by the user. Changes are made by replacing ECS components on entities of the shared Contexts.
 * Many commands then raise refresh flags, redraw open UI panes or log the old and new values, and
 * most failed lookups log a reason and return without changing anything.
 */
using PhantomBrigade.Combat;
using PhantomBrigade.Data;
using PhantomBrigade.Overworld;
using Entitas;
using PhantomBrigade.AI;
using PhantomBrigade.AIOverworld;
using PhantomBrigade.Game;
using PhantomBrigade.Overworld.Systems;
using PhantomBrigade;
using QFSW.QC;
using QFSW.QC.Suggestors;
using QFSW.QC.Suggestors.Tags;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PhantomBrigade.DebugConsole
{
    /// <summary>
    /// Quantum Console prepends this prefix to the name of each command declared in the class.
    /// Commands that share a name are overloads told apart by how many arguments the user types, so
    /// the selection-based and ID-or-name variants below coexist under one command name.
    /// </summary>
    [CommandPrefix("ow.")]
    public static class ConsoleCommandsOverworld
    {
        /// <summary>
        /// These descriptions are constants because attribute arguments must be compile-time
        /// constants. They are shared by the command and parameter attributes of the health setters
        /// and by each ID-or-name parameter further down.
        /// </summary>
        private const string PilotHealthSetDesc = "Set health of the selected pilot to a given raw value, within range of HP values pilot can use in this fight (between concussion threshold and starting health)";
        private const string PilotHealthSetNormalizedDesc = "Set health of the selected pilot to a given normalized value (0-1), within range of HP values pilot can use in this fight (between concussion threshold and starting health)";
        private const string PilotIdOrNameDesc = "Internal name or persistent ID of the pilot";

        private static List<EquipmentEntity> parts = new List<EquipmentEntity>();
        private static List<PersistentEntity> unitsPersistentRandom = new List<PersistentEntity>();

        /// <summary>
        /// Moves the base's current-province record to another province without moving the base
        /// itself. The key is resolved to a persistent entity that must carry the province tag, and
        /// the entity's numeric ID, not the key, is what goes into the base's ProvinceCurrent
        /// component.
        /// </summary>
        private static void OverrideCurrentProvince(string provinceKey)
        {
            var provinceBase = IDUtility.GetPersistentEntity(provinceKey);

            if (provinceBase == null || !provinceBase.isProvinceTag)
            {
                // Failures here go to the Unity log through Debug.LogWarning, not to the console,
                // so a user typing commands will not see them in the console window.
                Debug.LogWarning("Failed to find province " + provinceKey);
                return;
            }

            var provinceID = provinceBase.id.id;
            IDUtility.playerBaseOverworld.ReplaceProvinceCurrent(provinceID);
        }

        /// <summary>
        /// Guard used by the memory commands, which work anywhere a game is loaded rather than only
        /// on the overworld. Like the other guards, it writes the reason to the console itself, so
        /// callers simply return on false.
        /// </summary>
        private static bool GameCheck()
        {
            if (!IDUtility.IsGameLoaded())
            {
                QuantumConsole.Instance.LogToConsole("Command only available from loaded game");
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// Guard for commands that need the overworld game state; it checks only the current state
        /// name, not that a game is loaded.
        /// </summary>
        private static bool OverworldStateCheck()
        {
            if (!IDUtility.IsGameState("overworld"))
            {
                QuantumConsole.Instance.LogToConsole("Command only available from the overworld");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Base-only guard with the same log-and-return-false contract as the other state checks.
        /// </summary>
        private static bool IsAtBase()
        {
            if (!IDUtility.IsGameState("basecrawler"))
            {
                QuantumConsole.Instance.LogToConsole("Command only available from the base");
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// Resolves the overworld selection to its overworld entity and linked persistent entity.
        /// Both outputs are reset to null first, so each early return leaves them defined. With
        /// baseAllowed false, selecting the player's mobile base is rejected with a message.
        /// </summary>
        private static bool TryGetSelectedEntity(bool baseAllowed, out OverworldEntity entitySelectedOverworld, out PersistentEntity entitySelectedPersistent)
        {
            entitySelectedOverworld = null;
            entitySelectedPersistent = null;
                    
            var overworld = Contexts.sharedInstance.overworld;
            if (!overworld.hasSelectedEntity)
            {
                QuantumConsole.Instance.LogToConsole("This command requires an overworld entity to be selected");
                return false;
            }

            var entityOW = IDUtility.GetOverworldEntity(overworld.selectedEntity.id);
            if (!baseAllowed && entityOW == IDUtility.playerBaseOverworld)
            {
                QuantumConsole.Instance.LogToConsole("This command requires an overworld entity that is not the mobile base to be selected");
                return false;
            }
            
            var entityPE = IDUtility.GetLinkedPersistentEntity(entityOW);

            entitySelectedOverworld = entityOW;
            entitySelectedPersistent = entityPE;
            
            // True only when both lookups produced an entity. A selection whose ID no longer
            // resolves, or that has no persistent link, returns false without a message of its
            // own, although the outputs keep whatever was found.
            return entitySelectedOverworld != null && entitySelectedPersistent != null;
        }

        /// <summary>
        /// Picks the pilot the user is currently looking at in the base UI. Only the basecrawler
        /// state is considered, and the pilot details view wins over the briefing view when both
        /// are entered: the details view supplies an internal name, the briefing view an entity
        /// from its current slot.
        /// </summary>
        private static PersistentEntity GetPilotFromSelections()
        {
            PersistentEntity pilotEntity = null;

            if (IDUtility.IsGameState("basecrawler"))
            {
                if (CIViewBasePilotInfo.ins.IsEntered())
                {
                    pilotEntity = IDUtility.GetPersistentEntity(CIViewBasePilotInfo.ins.cachedNameInternal);
                    QuantumConsole.Instance.LogToConsole("Retrieving pilot from the pilot details UI at the base");
                }
                else if (CIViewBaseBriefingV2.ins.IsEntered())
                {
                    pilotEntity = CIViewBaseBriefingV2.ins.GetPilotInCurrentSlot();
                    QuantumConsole.Instance.LogToConsole("Retrieving pilot from the currently selected briefing squad slot UI at the base");
                }
            }
                
            // Anything missing or lacking the pilot tag yields null after a console message. The
            // health, configuration and personality bodies treat null as a quiet stop, so the
            // failure is reported once.
            if (pilotEntity == null || !pilotEntity.isPilotTag)
            {
                QuantumConsole.Instance.LogToConsole("Failed to fetch a pilot automatically: there are no current UI selections that can provide one");
                return null;
            }

            return pilotEntity;
        }

        /// <summary>
        /// Name lookup that accepts only entities with the pilot tag; any other persistent entity
        /// with that name counts as not found and yields null after a message.
        /// </summary>
        private static PersistentEntity GetPilotFromName(string nameInternal)
        {
            var pilotEntity = IDUtility.GetPersistentEntity(nameInternal);
            if (pilotEntity == null || !pilotEntity.isPilotTag)
            {
                QuantumConsole.Instance.LogToConsole("Failed to fetch a pilot using internal name " + nameInternal);
                return null;
            }

            return pilotEntity;
        }

        /// <summary>
        /// Same rule as the name lookup, keyed by persistent ID instead.
        /// </summary>
        private static PersistentEntity GetPilotFromID(int persistentID)
        {
            var pilotEntity = IDUtility.GetPersistentEntity(persistentID);
            if (pilotEntity == null || !pilotEntity.isPilotTag)
            {
                QuantumConsole.Instance.LogToConsole($"Failed to fetch a pilot using ID {persistentID}");
                return null;
            }

            return pilotEntity;
        }

        /// <summary>
        /// Routes typed input: anything int.TryParse accepts is a persistent ID, everything else an
        /// internal name. "42" or "-7" look up IDs 42 and -7, while "pilot_a" is looked up by name,
        /// so an internal name made only of digits cannot be reached through this path.
        /// </summary>
        private static PersistentEntity GetPilotFromString(string input)
        {
            if (int.TryParse(input, out var id))
                return GetPilotFromID(id);
            else
                return GetPilotFromName(input);
        }

        /// <summary>
        /// Called after each pilot change in this class so open base UI shows the new values. The
        /// three panes are checked independently: the details pane redraws only when it shows this
        /// same pilot and keeps its current editing mode, while the briefing and the pilot list
        /// redraw in full whichever pilot changed.
        /// </summary>
        private static void RedrawPilotIfDisplayed(PersistentEntity pilot)
        {
            // - if the pane with this pilot is currently present, redraw it (update health, personality, etc. as needed)
            
            if (CIViewBasePilotInfo.ins.IsEntered() && CIViewBasePilotInfo.ins.cachedNameInternal == pilot.nameInternal.s)
            {
                CIViewBasePilotInfo.ins.RedrawForPilot(pilot, CIViewBasePilotInfo.ins.editing);
            }
            
            // - if we're in the briefing, refresh health display and yellow-red icons for this pilot
            
            if (CIViewBaseBriefingV2.ins.IsEntered())
            {
                CIViewBaseBriefingV2.ins.RefreshAllIssues();
                CIViewBaseBriefingV2.ins.RedrawSquad();
            }
                
            // - if the pilot list is open, redraw it to update health/ personality/ whatever has changed
            
            if (CIViewBasePilots.ins.IsEntered())
            {
                CIViewBasePilots.ins.RedrawPilotList();
            }
        }

        /// <summary>
        /// Selection-based variant: the pilot comes from the base UI, so outside the basecrawler
        /// state it logs a failure and changes nothing.
        /// </summary>
        [Command("p.set-health")]
        public static void PilotHealthSetRaw(float health)
        {
            PilotHealthSet(GetPilotFromSelections(), health, false);
        }
        
        /// <summary>
        /// ID-or-name variant; health is taken as a raw HP value and clamped in PilotHealthSet.
        /// </summary>
        [Command("p.set-health", PilotHealthSetDesc)]
        public static void PilotHealthSetRaw(float health, [CommandParameterDescription(PilotIdOrNameDesc)] string idOrName)
        {
            PilotHealthSet(GetPilotFromString(idOrName), health, false);
        }
        
        /// <summary>
        /// Normalized selection variant; the value is a fraction of the pilot's health limit.
        /// </summary>
        [Command("p.set-health-norm")]
        public static void PilotHealthSetNormalized(float health)
        {
            PilotHealthSet(GetPilotFromSelections(), health, true);
        }
        
        [Command("p.set-health-norm", PilotHealthSetNormalizedDesc)]
        public static void PilotHealthSetNormalized(float health, [CommandParameterDescription(PilotIdOrNameDesc)] string idOrName)
        {
            PilotHealthSet(GetPilotFromString(idOrName), health, true);
        }

        /// <summary>
        /// Shared body of the four health-setting commands. The new value is derived from
        /// pilotStats.healthLimit, written with ReplacePilotHealth, and
        /// UnitUtilities.UpdatePilotConcussionInputs then runs before the UI redraw, so anything it
        /// derives from health is current when the panes draw.
        /// </summary>
        public static void PilotHealthSet(PersistentEntity pilot, float value, bool normalized)
        {
            if (pilot == null)
                return;
            
            // Both components must be present: the stats hold the limit used below, and the
            // concussion inputs are recomputed after the change.
            if (!pilot.hasPilotConcussionInputs || !pilot.hasPilotStats)
            {
                QuantumConsole.Instance.LogToConsole("Pilot " + IDUtility.ToLog(pilot) + " doesn't have HP components");
                return;
            }

            var limit = pilot.pilotStats.healthLimit;
            var oldHealth = pilot.pilotHealth.f;
            var newHealth = oldHealth;

            if (normalized)
            {
                // Normalized input is scaled by the limit and rounded to a whole HP value: limit
                // 100 and value 0.456 give RoundToInt(45.6) = 46. This branch applies no clamp, so
                // value 1.5 with limit 100 gives 150 and a negative value gives negative health.
                newHealth = Mathf.RoundToInt(limit * value);
            }
            else
            {
                // Raw input is clamped into 0..limit: with limit 80, an input of 120 becomes 80
                // and -5 becomes 0.
                newHealth = Mathf.Clamp(value, 0f, limit);
            }

            // Raising health from zero or below to a positive value clears the deceased flag so
            // the pilot counts as alive again; lowering health to zero does not set the flag here.
            if (oldHealth <= 0f && newHealth > 0f)
            {
                QuantumConsole.Instance.LogToConsole("Pilot " + IDUtility.ToLog(pilot) + " revived!");
                pilot.isDeceased = false;
            }

            pilot.ReplacePilotHealth(newHealth);
            UnitUtilities.UpdatePilotConcussionInputs(pilot);
            RedrawPilotIfDisplayed(pilot);
            QuantumConsole.Instance.LogToConsole($"Pilot {(IDUtility.ToLog(pilot))} HP changed from {oldHealth}/{limit} to {newHealth}/{limit}");
        }
        
        /// <summary>
        /// Selection-based variant that sets both the current HP and the maximum.
        /// </summary>
        [Command("p.set-health-config")]
        public static void PilotHealthConfigure(
            [CommandParameterDescription("Current HP of the pilot")] float current,
            [CommandParameterDescription("Maximum HP for this pilot (e.g. 100)")] float limit)
        {
            PilotHealthConfigure(GetPilotFromSelections(), current, limit);
        }
        
        [Command("p.set-health-config")]
        public static void PilotHealthConfigure(
            [CommandParameterDescription("Current HP of the pilot")] float current,
            [CommandParameterDescription("Maximum HP for this pilot (e.g. 100)")] float limit,
            [CommandParameterDescription(PilotIdOrNameDesc)] string idOrName)
        {
            PilotHealthConfigure(GetPilotFromString(idOrName), current, limit);
        }
        
        /// <summary>
        /// Rewrites a pilot's maximum HP and current HP together. The limit is clamped to 50..150
        /// first and current HP to 1..limit afterwards, so the current value always fits the final
        /// limit and is never zero: limit 200 with current 180 becomes 150/150, limit 20 with
        /// current 0 becomes 50/1.
        /// </summary>
        public static void PilotHealthConfigure(PersistentEntity pilot, float current, float limit)
        {
            if (pilot == null)
                return;
            
            if (!pilot.hasPilotConcussionInputs || !pilot.hasPilotStats)
            {
                QuantumConsole.Instance.LogToConsole("Pilot " + IDUtility.ToLog(pilot) + " doesn't have HP components");
                return;
            }

            limit = Mathf.Clamp(limit, 50f, 150f);
            current = Mathf.Clamp(current, 1, limit);

            // Because current HP is at least 1 after clamping, a pilot at zero or below is revived
            // by every call that gets this far.
            if (pilot.pilotHealth.f <= 0f && current > 0f)
            {
                QuantumConsole.Instance.LogToConsole("Pilot " + IDUtility.ToLog(pilot) + " revived!");
                pilot.isDeceased = false;
            }
            
            // Stats and health are both replaced before the concussion update runs, so it sees the
            // final pair; the existing concussionOffset is passed back unchanged.
            pilot.ReplacePilotStats(limit, pilot.pilotStats.concussionOffset);
            pilot.ReplacePilotHealth(current);

            UnitUtilities.UpdatePilotConcussionInputs(pilot);
            RedrawPilotIfDisplayed(pilot);

            QuantumConsole.Instance.LogToConsole($"Pilot {(IDUtility.ToLog(pilot))} HP changed to {current}/{limit}");
        }
        
        /// <summary>
        /// Selection-based variant; the key is checked against the personality data in
        /// PilotPersonalitySet.
        /// </summary>
        [Command("p.set-personality")]
        public static void PilotPersonalitySet(string personalityKey)
        {
            PilotPersonalitySet(GetPilotFromSelections(), personalityKey);
        }
        
        [Command("p.set-personality")]
        public static void PilotPersonalitySet([DataLinkerAutocomplete(typeof(DataContainerPilotPersonality))] string personalityKey,
            [CommandParameterDescription(PilotIdOrNameDesc)] string idOrName)
        {
            PilotPersonalitySet(GetPilotFromString(idOrName), personalityKey);
        }
        
        /// <summary>
        /// Validates the key against the DataContainerPilotPersonality entries before writing, so
        /// an unknown key leaves the pilot untouched. The component stores the key string itself.
        /// </summary>
        public static void PilotPersonalitySet(PersistentEntity pilot, string personalityKey)
        {
            if (pilot == null)
                return;
            
            var personalityData = DataMultiLinker<DataContainerPilotPersonality>.GetEntry(personalityKey, false);
            if (personalityData == null)
            {
                QuantumConsole.Instance.LogToConsole($"Personality named {personalityKey} could not be found");
                return;
            }

            pilot.ReplacePilotPersonality(personalityKey);
            RedrawPilotIfDisplayed(pilot);
            QuantumConsole.Instance.LogToConsole($"Pilot {(IDUtility.ToLog(pilot))} personality changed to {personalityKey}");
        }

        /// <summary>
        /// Finds the single province entity under the cursor; the escalation commands use it on the
        /// overworld. The cursor must hit the world, the hit position must map to a non-empty
        /// province key, and exactly one overworld entity must carry that key.
        /// </summary>
        private static bool TryGetHoveredProvince(out OverworldEntity provinceOverworld, out PersistentEntity provincePersistent)
        {
            provinceOverworld = null;
            provincePersistent = null;
            
            // - get the cursor position in the world
            
            Vector3 position;
            Vector3 surface;
            // A cursor that hits nothing fails without any console message, unlike the later
            // steps.
            if (!GameCursorSystem.TryGetCursorPositionAndNormal(out position, out surface))
            {
                return false;
            }

            // - get the key of the corresponding province and check if it's present
            
            var provinceData = DataHelperProvince.GetProvinceKeyAtPositionExpensive(position);
            if (string.IsNullOrEmpty(provinceData))
            {
                QuantumConsole.Instance.LogToConsole("Error: Invalid location");
                return false;
            }
            
            // - using the key, get all province entities and process them

            var provincesOverworld = Contexts.sharedInstance.overworld.GetEntitiesWithDataKeyOverworldProvince(provinceData);
            // Zero or several entities with the key both count as failure and leave both outputs
            // null.
            if (provincesOverworld.Count == 0)
            {
                QuantumConsole.Instance.LogToConsole("Error: No entities found with key");
                return false;
            }

            if (provincesOverworld.Count > 1)
            {
                QuantumConsole.Instance.LogToConsole("Error: Multiple entities found with key");
                return false;
            }
            
            provinceOverworld = provincesOverworld.First();
            // The persistent output is returned as the link lookup gives it; the caller in this
            // class only uses the overworld output.
            provincePersistent = IDUtility.GetLinkedPersistentEntity(provinceOverworld);
            return true;
        }

        /// <summary>
        /// Resolves the target of the memory commands. A non-negative ID is looked up directly. A
        /// negative ID falls back first to the overworld selection and then to the province under
        /// the cursor; since those commands replace invalidID with the base's ID beforehand, only
        /// some other negative argument leads to this fallback.
        /// </summary>
        private static bool TryFindPersistentEntity(int persistentId, out PersistentEntity entity)
        {
            if (persistentId >= 0)
            {
                entity = IDUtility.GetPersistentEntity(persistentId);
                return entity != null;
            }
            else
            {
                // A present selection decides the result even when its persistent link is missing,
                // in which case the cursor is never consulted.
                if (Contexts.sharedInstance.overworld.hasSelectedEntity)
                {
                    entity = IDUtility.GetLinkedPersistentEntity(IDUtility.GetOverworldEntity(Contexts.sharedInstance.overworld.selectedEntity.id));
                    return entity != null;
                }

                if (GameCursorSystem.TryGetCursorPositionAndNormal(out var position, out var surface))
                {
                    // Unlike TryGetHoveredProvince, this path does not reject an empty key or
                    // several matching entities; it takes the first match.
                    string provinceData = DataHelperProvince.GetProvinceKeyAtPositionExpensive(position);
                    
                    var provincesOverworld = Contexts.sharedInstance.overworld.GetEntitiesWithDataKeyOverworldProvince(provinceData);
                    if (provincesOverworld.Count > 0)
                    {
                        entity = IDUtility.GetLinkedPersistentEntity(provincesOverworld.First());
                        return entity != null;
                    }
                }
            }

            entity = null;
            return false;
        }

        #region Overworld logic

        /// <summary>
        /// Forces the overworld time scale through the root view. Zero is accepted, negative values
        /// are refused with a message.
        /// </summary>
        public static void SetOverworldTimeScale(float timeScale)
        {
            if (!OverworldStateCheck()) return;

            if (timeScale < 0f)
            {
                QuantumConsole.Instance.LogToConsole("timeScale must be >= 0");
                return;
            }

            CIViewOverworldRoot.ForceTimeScale(timeScale);
        }

        /// <summary>
        /// The three event entry commands share EventTest and differ only in its two flags: this
        /// one keeps both checkUsed and enterIfPossible on.
        /// </summary>
        [Command("ow.e", "Roll an event using normal creation tests and associated update rate.")]
        public static void EventEntryNormal([DataLinkerAutocomplete(typeof(DataContainerOverworldEvent))] string eventKey)
        {
            EventTest(eventKey, true, true);
        }

        /// <summary>
        /// Keeps checkUsed on but passes false for enterIfPossible.
        /// </summary>
        [Command("ow.e-check", "Roll an event as if it was being selected on update after meeting all base requirements.")]
        public static void EventEntryCheck([DataLinkerAutocomplete(typeof(DataContainerOverworldEvent))] string eventKey)
        {
            EventTest(eventKey, true, false);
        }

        /// <summary>
        /// Passes false for checkUsed while keeping enterIfPossible on.
        /// </summary>
        [Command("ow.e-force", "Roll an event as if it was being selected on update excluding all requirements (emulates selection with an empty pool).")]
        public static void EventEntryForced([DataLinkerAutocomplete(typeof(DataContainerOverworldEvent))] string eventKey)
        {
            EventTest(eventKey, false, true);
        }

        /// <summary>
        /// Looks up the event key and hands the flags to the event's own Test method.
        /// </summary>
        private static void EventTest(string eventKey, bool checkUsed, bool enterIfPossible)
        {
            if (!OverworldStateCheck()) return;

            var entry = DataMultiLinker<DataContainerOverworldEvent>.GetEntry(eventKey, false);
            if (entry == null)
            {
                QuantumConsole.Instance.LogToConsole("Failed to find an event with key " + eventKey);
                return;
            }

            // A hidden event is still tested; the message only notes that it would not be picked
            // over time or on contact.
            if (entry.hidden)
            {
                QuantumConsole.Instance.LogToConsole("Event " + eventKey + " is hidden (would not be used over time or on contact and can only be used from other events)");
            }

            entry.Test(checkUsed, enterIfPossible);
        }

        [Command("ow.el-hidden", "List hidden events and their chances (excluding their forced status).")]
        public static void EventListHidden()
        {
            EventList(null, true);
        }

        [Command("ow.el", "List available events and their chances")]
        public static void EventList()
        {
            EventList(null, false);
        }

        /// <summary>
        /// Lists one event pool with each event's chance and whether it is enterable now. A
        /// selection counts as a target only when it is not the player base and its linked
        /// persistent entity has the overworld tag and a faction; otherwise entityTarget stays
        /// null.
        /// </summary>
        [Command("ow.el", "List current available events and their chances filtered by name.")]
        public static void EventList(string filter, bool hidden)
        {
            if (!OverworldStateCheck()) return;

            var overworld = Contexts.sharedInstance.overworld;
            var entityPlayer = IDUtility.playerBaseOverworld;
            OverworldEntity entityTarget = null;
            if (overworld.hasSelectedEntity)
            {
                var entityOW = IDUtility.GetOverworldEntity(overworld.selectedEntity.id);
                if (entityOW != entityPlayer)
                {
                    var entityLinkedPE = IDUtility.GetLinkedPersistentEntity(entityOW);
                    if (entityLinkedPE.isOverworldTag && entityLinkedPE.hasFaction)
                    {
                        entityTarget = entityOW;
                    }
                }
            }

            bool entityTargetPresent = entityTarget != null;
            bool filterPresent = !string.IsNullOrEmpty(filter);
            
            string selectionNote = entityTargetPresent ? "contact events" : "events over time";
            
            // The pool is chosen in order: hidden events when hidden is true, otherwise contact
            // events when there is a target, otherwise interval events. The filter still applies
            // in hidden mode.
            var eventPool = hidden ? DataMultiLinkerOverworldEvent.eventsHidden 
                : entityTargetPresent ? DataMultiLinkerOverworldEvent.eventsEvaluatedAtContact 
                : DataMultiLinkerOverworldEvent.eventsEvaluatedAtInterval;
            
            if (hidden)
                QuantumConsole.Instance.LogToConsole($"All hidden or forced events ({eventPool.Count}):");
            else if (filterPresent)
                QuantumConsole.Instance.LogToConsole($"All {selectionNote} with \"{filter}\" in their name and their selection chances:");
            else
                QuantumConsole.Instance.LogToConsole($"All {selectionNote} and their selection chances ({eventPool.Count}):");
            
            int eventsTotal = 0;
            int eventsPossible = 0;
            int eventsSkipped = 0;
            
            foreach (var eventData in eventPool)
            {
                // The filter is an ordinal, case-sensitive substring test on the event key.
                // Skipped events are counted separately and left out of the total.
                if (filterPresent && !eventData.key.Contains(filter))
                {
                    eventsSkipped += 1;
                    continue;
                }
                
                // Enterability is evaluated against the chosen target, or null when there is none;
                // the three boolean arguments are the same here and in EventScope.
                bool possible = OverworldEventUtility.IsEventEnterable(eventData, entityTarget, false, true, false);
                eventsTotal += 1;
                
                var chanceThreshold = OverworldEventUtility.GetEventChanceThreshold(eventData, entityTarget);
                // Hidden and forced events show a dash instead of a chance. Otherwise the chance
                // becomes a whole percent right-aligned to three characters: 0.255 rounds to 26
                // and prints as " 26%". The "###" custom format prints nothing for zero, so a zero
                // chance shows as blank spaces before the percent sign.
                string logChance = eventData.hidden || eventData.forced ? "<alpha=#44>- </color>" : $"<alpha=#44>- {Mathf.RoundToInt(chanceThreshold * 100),3:###}%</color>";
                // One tint marks enterable events with a positive chance, a second enterable
                // events at zero chance, and a third events that cannot be entered right now.
                string colorTint = possible ? (chanceThreshold > 0f ? "#57e3ff" : "#7dacb5") : "#ff4782";
                QuantumConsole.Instance.LogToConsole(logChance + " " + ConsoleCommandsShared.ToLink(eventData.key, colorTint) + " ");
                
                if (possible) eventsPossible += 1;
            }

            // The skipped count is only shown when a filter was given, since without one nothing
            // is skipped.
            if (filterPresent)
            {
                QuantumConsole.Instance.LogToConsole($"Total events: {eventsTotal} | Possible: {eventsPossible} | Skipped due to filter: {eventsSkipped}");
            }
            else
            {
                QuantumConsole.Instance.LogToConsole($"Total events: {eventsTotal} | Possible: {eventsPossible}");
            }
        }

        /// <summary>
        /// Uses the same target selection as EventList, but prints only events enterable right now,
        /// never the hidden pool and never with a filter; the final count covers just the printed
        /// events.
        /// </summary>
        [Command("ow.es")]
        public static void EventScope()
        {
            if (!OverworldStateCheck()) return;
            
            var overworld = Contexts.sharedInstance.overworld;
            var entityPlayer = IDUtility.playerBaseOverworld;
            OverworldEntity entityTarget = null;
            if (overworld.hasSelectedEntity)
            {
                var entityOW = IDUtility.GetOverworldEntity(overworld.selectedEntity.id);
                if (entityOW != entityPlayer)
                {
                    var entityLinkedPE = IDUtility.GetLinkedPersistentEntity(entityOW);
                    if (entityLinkedPE.isOverworldTag && entityLinkedPE.hasFaction)
                    {
                        entityTarget = entityOW;
                    }
                }
            }

            bool entityTargetPresent = entityTarget != null;
            
            QuantumConsole.Instance.LogToConsole(entityTargetPresent
                    ? $"Currently possible contact events for selected target {IDUtility.ToLog(entityTarget)} and their selection chances:"
                    : "Currently possible standalone events and their selection chances:");
            
            int eventsPossible = 0;
            
            // A target selects the contact pool, no target the interval pool, matching the
            // non-hidden branches of EventList.
            foreach (var eventData in entityTargetPresent ? DataMultiLinkerOverworldEvent.eventsEvaluatedAtContact : DataMultiLinkerOverworldEvent.eventsEvaluatedAtInterval)
            {
                bool possible = OverworldEventUtility.IsEventEnterable(eventData, entityTarget, false, true, false);
                
                if (possible)
                {
                    var chanceThreshold = OverworldEventUtility.GetEventChanceThreshold(eventData, entityTarget);
                    string logChance = $"<alpha=#44>- {Mathf.RoundToInt(chanceThreshold * 100),3:###}%</color>";
                    string colorTint = chanceThreshold > 0f ? "#57e3ff" : "#7dacb5";
                    QuantumConsole.Instance.LogToConsole(logChance + " " + ConsoleCommandsShared.ToLink(eventData.key, colorTint));
                    
                    eventsPossible += 1;
                }
            }
            
            QuantumConsole.Instance.LogToConsole($"Total events possible: {eventsPossible}");
        }

        #endregion

        #region Overworld setup

        /// <summary>
        /// Shifts the selected non-base entity's base threat rating by offset. A missing
        /// ThreatRatingBase component counts as 0, and the result is clamped into 0..1000: 950 with
        /// +100 gives 1000, 20 with -50 gives 0. The component is written even when it did not
        /// exist before.
        /// </summary>
        [Command("ow.tr-base-offset")]
        public static void ThreatRatingBaseOffset(int offset)
        {
            if (!OverworldStateCheck()) return;
            
            if (!TryGetSelectedEntity(false, out var entityOW, out var entityPE))
                return;

            var statePrev = entityPE.hasThreatRatingBase ? entityPE.threatRatingBase.f : 0;
            int stateLimit = 1000;
            var stateNew = Mathf.Clamp(statePrev + offset, 0, stateLimit);
            
            QuantumConsole.Instance.LogToConsole($"Entity {IDUtility.ToLog(entityPE)} changes base threat rating: {statePrev} → {stateNew}");
            entityPE.ReplaceThreatRatingBase(stateNew);
        }

        /// <summary>
        /// Swaps the visual asset of the selected entity, base included. The key is first checked
        /// by loading a prefab from Resources under Content/Overworld/, but ChangeTargetView
        /// receives only the bare key; a missing prefab logs the searched path and changes nothing.
        /// </summary>
        [Command("ow.tr")]
        public static void TargetSetView(string assetKey)
        {
            if (!OverworldStateCheck()) return;
            
            if (!TryGetSelectedEntity(true, out var entityOW, out var entityPE))
                return;

            var path = "Content/Overworld/" + assetKey;
            var asset = Resources.Load<GameObject>(path);
            if (asset == null)
            {
                QuantumConsole.Instance.LogToConsole($"Unable to find an overworld asset using the path: {path}");
                return;
            }

            OverworldIndirectFunctions.ChangeTargetView(entityOW, assetKey);
        }

        /// <summary>
        /// The decisive flag can only be on while the objective flag is on: passing objective false
        /// clears both, whatever critical says.
        /// </summary>
        [Command("ow.tw-set-objective")]
        public static void TargetSetObjective(bool objective, bool critical = false)
        {
            if (!OverworldStateCheck()) return;
            
            if (!TryGetSelectedEntity(true, out var entityOW, out var entityPE))
                return;
            
            entityOW.isWarObjective = objective;
            entityOW.isWarObjectiveDecisive = objective && critical;
        }

        #endregion

        /// <summary>
        /// Sets the time of day on the sky instance and refreshes lighting that depends on it. The
        /// hour wraps with the C# remainder, so 27 becomes 3 and 24 becomes 0, while a negative
        /// input keeps its sign, so -3 stays -3.
        /// </summary>
        [Command("ow.force-time-sky")]
        public static void ForceTimeSky(float value)
        {
            TOD_Sky sky = TOD_Sky.Instance;
            if (sky == null) return;

            float timeClamped = value % 24f;
            sky.Cycle.Hour = timeClamped;

            // The ambient and reflection refresh is scheduled two frames later through
            // Co.DelayFrames instead of running in this call.
            Co.DelayFrames(2, UpdateAmbientDelayed); 

            // Update visibility status 
            
            if (IDUtility.IsGameState("combat"))
            {
                // In combat, each enabled, not-destroyed unit with a view that ScenarioUtility
                // counts as active re-evaluates its light-based visibility for the new hour; units
                // without a linked persistent entity or view instance are skipped.
                foreach (var entityCombat in Contexts.sharedInstance.combat.GetEntities())
                {
                    if (entityCombat.isEnabled && !entityCombat.isDestroyed && entityCombat.isUnitTag && entityCombat.hasCombatView)
                    {
                        var entityPE = IDUtility.GetLinkedPersistentEntity(entityCombat);
                        if (entityPE != null && ScenarioUtility.IsUnitActive(entityPE, entityCombat, false, true, true))
                        {
                            var view = entityCombat.combatView.view;
                            if (view != null)
                            {
                                view.UpdateLightVisibility();
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Callback scheduled by ForceTimeSky. It fetches the sky again since it runs frames later,
        /// and re-renders combat probes only if the game is in combat at that moment.
        /// </summary>
        private static void UpdateAmbientDelayed()
        {
            TOD_Sky sky = TOD_Sky.Instance;
            if (sky == null) return;

            sky.UpdateAmbient();
            sky.UpdateReflection();

            if (IDUtility.IsGameState("combat"))
            {
                CombatSceneHelper.ins.RenderProbes();
            }
        }

        #region Overworld actions

        /// <summary>
        /// The action commands require only play mode and a loaded game, not the overworld state,
        /// and return silently otherwise. This one starts the action on the base with no target.
        /// </summary>
        [Command("ow.oact-base", "Start an action on base without a target.")]
        public static void StartActionOnBase(string actionKey)
        {
            if (!Application.isPlaying || !IDUtility.IsGameLoaded()) return;

            OverworldActionUtility.InstantiateOverworldActionForBase(actionKey);
        }

        /// <summary>
        /// Uses the overworld selection as the target of an action run by the base; a missing
        /// selection logs a Unity warning, not a console message.
        /// </summary>
        [Command("ow.oact-base-target", "Start an action by base on the selected entity as a target.")]
        public static void StartActionOnBaseToSelected(string actionKey)
        {
            if (!Application.isPlaying || !IDUtility.IsGameLoaded()) return;

            var overworld = Contexts.sharedInstance.overworld;
            if (!overworld.hasSelectedEntity)
            {
                Debug.LogWarning("No selected entity currently exists!");
                return;
            }

            var targetEntity = IDUtility.GetOverworldEntity(overworld.selectedEntity.id);
            OverworldActionUtility.InstantiateOverworldActionForBase(actionKey, targetEntity);
        }

        /// <summary>
        /// Starts the action with the selected entity as its owner and no target.
        /// </summary>
        [Command("ow.oact-selected", "Start an action on the selected entity without a target.")]
        public static void StartActionOnSelected(string actionKey)
        {
            if (!Application.isPlaying || !IDUtility.IsGameLoaded()) return;

            var overworld = Contexts.sharedInstance.overworld;
            if (!overworld.hasSelectedEntity)
            {
                Debug.LogWarning("No selected entity currently exists!");
                return;
            }

            OverworldActionUtility.InstantiateOverworldAction(IDUtility.GetOverworldEntity(overworld.selectedEntity.id), actionKey);
        }

        /// <summary>
        /// The selected entity is the operator and the hovered entity the target. Both must exist,
        /// and nothing compares them, so the same entity can fill both roles.
        /// </summary>
        [Command("ow.oact-selected-target", "Start an action with the selected entity as operator and the hovered entity as a target.")]
        public static void StartActionOnSelectedToHovered(string actionKey)
        {
            if (!Application.isPlaying || !IDUtility.IsGameLoaded()) return;

            var overworld = Contexts.sharedInstance.overworld;
            if (!overworld.hasSelectedEntity || !overworld.hasHoveredEntity)
            {
                Debug.LogWarning("No selected entity or hovered entity currently exists!");
                return;
            }

            var operatorEntity = IDUtility.GetOverworldEntity(overworld.selectedEntity.id);
            var targetOverworldEntity = IDUtility.GetOverworldEntity(overworld.hoveredEntity.id);
            OverworldActionUtility.InstantiateOverworldAction(operatorEntity, actionKey, targetOverworldEntity);
        }

        #endregion

        #region Overworld assets & effects

        /// <summary>
        /// Lists every key registered in the asset pool data as a clickable console link, after the
        /// total count.
        /// </summary>
        [Command("ow.a-list")]
        public static void ListPooledAssets()
        {
            QuantumConsole.Instance.LogToConsole($"{DataMultiLinker<DataContainerAssetPool>.data.Count} assets found:\n");

            foreach (var entry in DataMultiLinker<DataContainerAssetPool>.data)
            {
                QuantumConsole.Instance.LogToConsole(ConsoleCommandsShared.ToLink(entry.Key, "#57e3ff"));
            }
        }

        /// <summary>
        /// An empty or null filter prints nothing at all, not even the header; otherwise keys are
        /// matched with an ordinal, case-sensitive substring test.
        /// </summary>
        [Command("ow.a-list")]
        public static void ListPooledAssets(string filter)
        {
            if (string.IsNullOrEmpty(filter))
            {
                return;
            }
            
            QuantumConsole.Instance.LogToConsole("Filtered assets:\n");

            foreach (var entry in DataMultiLinker<DataContainerAssetPool>.data)
            {
                if(entry.Key.Contains(filter))
                {
                    QuantumConsole.Instance.LogToConsole(ConsoleCommandsShared.ToLink(entry.Key, "#57e3ff"));
                }
            }
        }

        /// <summary>
        /// Plays a pooled effect at the selected entity's position. The asset key is validated
        /// against the asset pool data first.
        /// </summary>
        public static void CreateVFXOnSelection([DataLinkerAutocomplete(typeof(DataContainerAssetPool))] string assetKey)
        {
            if (!Application.isPlaying || !IDUtility.IsGameLoaded()) return;

            var overworld = Contexts.sharedInstance.overworld;
            if (!overworld.hasSelectedEntity)
            {
                QuantumConsole.Instance.LogToConsole("No entity selected in overworld");
                return;
            }

            var dataEntryPool = DataMultiLinker<DataContainerAssetPool>.GetEntry(assetKey, true);
            if (dataEntryPool == null)
            {
                QuantumConsole.Instance.LogToConsole($"No asset named {assetKey} is registered by the game");
                return;
            }

            var targetOverworldEntity = IDUtility.GetOverworldEntity(overworld.selectedEntity.id);
            var position = targetOverworldEntity.position.v;
            var rotation = targetOverworldEntity.rotation.q;

            // The direction passed on is the entity's rotation applied to the forward axis, that
            // is, the way the entity faces.
            AssetPoolUtility.ActivateInstance(assetKey, position, rotation * Vector3.forward);
        }

        #endregion

        #region Overworld settings

        /// <summary>
        /// Without an argument, the cheat visibility flag is flipped from its current value; the
        /// setter refuses outside the overworld.
        /// </summary>
        [Command("ow.cheats-see-all")]
        public static void ToggleSeeAll()
        {
            ToggleSeeAll(!OverworldRangeSystem.cheatVisibilityOn);
        }

        [Command("ow.cheats-see-all")]
        public static void ToggleSeeAll(bool setting)
        {
            if (!OverworldStateCheck()) return;

            OverworldRangeSystem.cheatVisibilityOn = setting;
            QuantumConsole.Instance.LogToConsole($"Set to {setting}");
        }

        /// <summary>
        /// Toggle derived from the current state: an observable base gets hidden and a
        /// non-observable one made observable again. With no base the expression yields true, and
        /// SetBaseHidden then reports the base missing.
        /// </summary>
        [Command("ow.base-is-hidden")]
        public static void ToggleBaseHidden()
        {
            var baseEntity = IDUtility.playerBaseOverworld;
            SetBaseHidden(!(baseEntity != null && !baseEntity.isObservable));
        }

        [Command("ow.base-is-hidden")]
        public static void SetBaseHidden(bool hidden)
        {
            if (!OverworldStateCheck()) return;

            var baseEntity = IDUtility.playerBaseOverworld;
            if (baseEntity != null)
            {
                // Hidden and observable are exact opposites on the base entity.
                baseEntity.isObservable = !hidden;

                QuantumConsole.Instance.LogToConsole($"Player base is now {(hidden ? "hidden" : "observable")}");
            }
            else
            {
                QuantumConsole.Instance.LogToConsole($"Player base not found");
            }
        }
        
        /// <summary>
        /// Same toggle pattern as the hidden flag, reading isCloaked directly; with no base it asks
        /// for cloaking and the setter reports the base missing.
        /// </summary>
        [Command("ow.base-is-cloaked")]
        public static void ToggleBaseCloak()
        {
            var baseEntity = IDUtility.playerBaseOverworld;
            SetBaseCloak(!(baseEntity != null && baseEntity.isCloaked));
        }

        [Command("ow.base-is-cloaked")]
        public static void SetBaseCloak(bool cloaked)
        {
            if (!OverworldStateCheck()) return;

            var baseEntity = IDUtility.playerBaseOverworld;
            if (baseEntity != null)
            {
                baseEntity.isCloaked = cloaked;
                
                QuantumConsole.Instance.LogToConsole($"Player base is now {(cloaked ? "cloaked" : "uncloaked")}");
            }
            else
            {
                QuantumConsole.Instance.LogToConsole($"Player base not found");
            }
        }

        #endregion

        #region Overworld tools 

        /// <summary>
        /// Prints the overworld ID, blueprint key and processed blueprint tags of the selected
        /// entity, then the linked persistent ID and internal name when present. The persistent
        /// link is looked up before the overworld entity is null-checked, and each half prints
        /// independently.
        /// </summary>
        [Command("ow.print-tags")]
        public static void PrintTags()
        {
            if (!OverworldStateCheck()) return;

            var overworld = Contexts.sharedInstance.overworld;
            if (overworld.hasSelectedEntity)
            {
                var selectedOverworld = IDUtility.GetOverworldEntity(overworld.selectedEntity.id);
                var selectedPersistent = IDUtility.GetLinkedPersistentEntity(selectedOverworld);
                
                if (selectedOverworld != null)
                {
                    QuantumConsole.Instance.LogToConsole($"overworld id={selectedOverworld.id.id}");
                    
                    QuantumConsole.Instance.LogToConsole($"+ blueprint '{selectedOverworld.dataLinkOverworldEntityBlueprint.data.key}'");
                    foreach(var tag in selectedOverworld.dataLinkOverworldEntityBlueprint.data.tagsProcessed)
                        QuantumConsole.Instance.LogToConsole($"+ tag '{tag}'");
                }
                
                if (selectedPersistent != null)
                {
                    QuantumConsole.Instance.LogToConsole($"persistent id={selectedPersistent.id.id}");

                    if (selectedPersistent.hasNameInternal)
                    {
                        QuantumConsole.Instance.LogToConsole($"+ name='{selectedPersistent.nameInternal.s}'");
                    }
                }
            }
            else
            {
                QuantumConsole.Instance.LogToConsole("No entity selected.");
            }
        }

        /// <summary>
        /// Resolves a fight against the selected entity as an immediate player victory without
        /// loading combat. The steps follow post-combat processing: record the outcome, move the
        /// base into contact, pause the simulation, settle timed actions, apply province and war
        /// effects, destroy the site, then refresh selection and UI.
        /// </summary>
        [Command("ow.force-combat")]
        public static void ForceCombat()
        {
            if (!OverworldStateCheck()) return;

            var persistent = Contexts.sharedInstance.persistent;
            var overworld = Contexts.sharedInstance.overworld;
            OverworldEntity entityOW = overworld.hasSelectedEntity ? IDUtility.GetOverworldEntity(overworld.selectedEntity.id) : null;
            if (entityOW == null || entityOW == IDUtility.playerBaseOverworld)
            {
                QuantumConsole.Instance.LogToConsole("Can't force combat: no selected entity or selected player base");
                return;
            }

            var entityPE = IDUtility.GetLinkedPersistentEntity(entityOW);
            // Only a target whose linked persistent faction is Invaders is accepted.
            if (entityPE == null || entityPE.faction.s != "Invaders")
            {
                QuantumConsole.Instance.LogToConsole("Can't force combat: no selected entity or selected entity is not hostile");
                return;
            }
            
            // The outcome is fixed to Victory, and the same value feeds the AI notification and
            // each outcome-processing call below.
            var outcome = CombatOutcome.Victory;
            
            bool victory = outcome == CombatOutcome.Victory;
            
            persistent.ReplaceCombatOutcomeAINotification(outcome, entityPE.id.id);

            if (victory)
            {
                // The victory level record is raised only when the base already has the memory
                // entry and its rounded value is below the last combat level: stored 3 and last
                // level 5 writes 5. When the entry is absent the record is not created and the
                // else branch logs instead.
                var combatLevel = persistent.combatLevelLast.i;
                if (OverworldUtility.TryGetMemoryRounded(IDUtility.playerBasePersistent, "world_auto_combat_victory_level_record", out int levelScoreMinTest) && levelScoreMinTest < combatLevel)
                {
                    Debug.LogWarning($"Reached new record of defeated enemy level: {levelScoreMinTest} -> {combatLevel}");
                    var basePersistent = IDUtility.playerBasePersistent;
                    if (basePersistent != null)
                        OverworldUtility.SetMemoryFloat(basePersistent, "world_auto_combat_victory_level_record", combatLevel);
                }
                else
                {
                    Debug.LogWarning($"No new record of defeated enemy level: last one of {combatLevel} is not higher than {levelScoreMinTest}");
                }
            }

            var entityOWBase = IDUtility.playerBaseOverworld;
            var entityOWBasePos = entityOWBase.position.v;
            var entityOWPos = entityOW.position.v;
            // The base is placed on the line from the target toward the base's old position, at
            // the mean of the two interaction ranges: base range 10 and target range 6 put it 8
            // units from the target. The direction is flattened before normalizing, so the offset
            // stays horizontal.
            var forward = UtilityVector3.FlattenAndNormalize(entityOWBasePos - entityOWPos);

            var blueprintData = entityOW.dataLinkOverworldEntityBlueprint.data;
            var entityOWBaseRange = entityOWBase.dataLinkOverworldEntityBlueprint.data.coreProcessed.interactionRange;
            var blueprintRange = blueprintData.coreProcessed.interactionRange;

            var newInteractionRange = (entityOWBaseRange + blueprintRange) * 0.5f;
            var newPosition = entityOWPos + forward * newInteractionRange;
            
            // Movement is stopped before the position and its target are overwritten, and the
            // position is flagged unchecked. The target is made known, recognized and in vision
            // range.
            OverworldUtility.StopMovement(entityOWBase);
            entityOWBase.ReplacePosition(newPosition);
            entityOWBase.ReplacePositionTarget(newPosition);
            entityOWBase.isPositionUnchecked = true;
            entityOW.isPlayerKnown = true;
            entityOW.isPlayerRecognized = true;
            entityOW.isInPlayerVisionRange = true;
            
            // The simulation is paused with time scale 0 and a backup scale of 1, and the
            // simulation time is replaced with its own current value.
            overworld.ReplaceSimulationTime(overworld.simulationTime.f);
            overworld.ReplaceSimulationTimeScale(0f);
            overworld.ReplaceSimulationTimeScaleBackUp(1f);
            
            // The target loses its combat units flag, is stopped, gets its event availability
            // refreshed and has any interaction cooldown removed.
            entityPE.hasCombatUnits = false;
            OverworldUtility.StopMovement(entityOW);
            entityOW.isEventAvailabilityRefresh = true;
            if (entityOW.hasInteractionCooldown) entityOW.RemoveInteractionCooldown();

            // This faction change happens before the timed actions are read, so a captured
            // target's own actions are then judged as Phantoms-owned in the loop below.
            if (blueprintData.coreProcessed.capturable)
            {
                Debug.LogWarning($"Defeated entity {IDUtility.ToLog(entityPE)} is captured by faction player based on blueprint preferences");
                entityPE.ReplaceFaction("Phantoms");
            }

            // - timed actions
            
            var entities = Contexts.sharedInstance.overworldAction.GetGroup(OverworldActionMatcher.DataKeyOverworldAction).GetEntities();
            Debug.LogWarning($"Iterating through {entities.Length} timed action currently in progress");
            
            // Each timed action is settled by its owner's faction. Actions whose owner cannot be
            // resolved are skipped with a warning.
            foreach (var actionOW in entities)
            {
                // skip if we can't find related entities

                var owDataOW = IDUtility.GetOverworldActionOwner(actionOW);
                if (owDataOW == null)
                {
                    Debug.LogWarning($"Failed to find overworld owner of overworld timed action {IDUtility.ToLog(actionOW)}");
                    continue;
                }

                // skip if required conditions do not apply

                var actionData = actionOW.dataLinkOverworldAction.data;

                // Actions flagged neither to complete on victory nor to terminate on defeat are
                // left alone, as are actions with requireCombatParticipation whose owner is not
                // the defeated entity.
                if (!actionData.completeOnCombatVictory && !actionData.terminateOnCombatDefeat)
                    continue;

                var actionOWDataPE = IDUtility.GetLinkedPersistentEntity(owDataOW);
                if (actionOWDataPE == null)
                {
                    Debug.LogWarning($"Failed to find persistent owner of overworld timed action {IDUtility.ToLog(actionOW)}");
                    continue;
                }
                
                // skip action owned by the entity if one is required
                if (actionData.requireCombatParticipation && actionOWDataPE != entityPE)
                    continue;

                // An owner without a faction is treated as Invaders. Completion is tested first,
                // so a Phantoms-owned action with completeOnCombatVictory completes, an
                // Invaders-owned one with terminateOnCombatDefeat is destroyed, and an action
                // owned by any other faction keeps running.
                var factionActionOW = actionOWDataPE.hasFaction ? actionOWDataPE.faction.s : "Invaders";
                
                if (actionData.completeOnCombatVictory && factionActionOW == "Phantoms")
                {
                    Debug.LogWarning($"Completing timed action {IDUtility.ToLog(actionOW)} due to its blueprint requiring completion on owner victory");
                    OverworldActionUtility.OnActionCompleted(actionOW);
                    continue;
                }

                if (actionData.terminateOnCombatDefeat && factionActionOW == "Invaders")
                {
                    Debug.LogWarning($"Terminating timed action {IDUtility.ToLog(actionOW)} due to its blueprint requiring termination on owner defeat");
                    actionOW.isDestroyed = true;
                    continue;
                }
            }

            // - do the same stuff as after combat
            
            OverworldCombatOutcomeProcessingSystem.CalculateProvinceEffectsFromCombat(entityOW, outcome, false, 0, out var provinceDeltaPlayer, out var provinceDeltaEnemy, out var provinceReduction);

            // - update war objectives 
            
            OverworldCombatOutcomeProcessingSystem.UpdateWarObjectives(outcome, entityOW);

            // - calculate final province war score changes
            
            OverworldCombatOutcomeProcessingSystem.ApplyProvinceEffectsFromCombat(provinceDeltaPlayer, provinceReduction, provinceDeltaEnemy);
            // The province deltas are calculated first, war objectives updated, and only then the
            // deltas applied; the ownership refresh flag is raised after the new values are in
            // place.
            overworld.isProvinceOwnershipRefresh = true;
            
            // - destroy combat site logic

            ScenarioUtility.TryToDestroyCombatSite(victory, entityOW, entityPE);
            // Runs after site destruction, on the target's persistent entity, with the same
            // outcome.
            OverworldCombatOutcomeProcessingSystem.CheckForSimpleCapture(outcome, entityPE);

            // Both base ability refresh flags are raised after all outcome processing.
            overworld.isBaseAbilitiesUnlockedRefresh = true;
            overworld.isBaseAbilitiesAvailableRefresh = true;
            
            // A destroyed target is deselected here. A selection that remains afterwards gets its
            // info panel and overlay refreshed only if the target survived.
            if (entityOW.isDestroyed && overworld.hasSelectedEntity)
                overworld.RemoveSelectedEntity();
                
            // Update any visible overlays
            if (overworld.hasSelectedEntity)
            {
                if (!entityOW.isDestroyed)
                {
                    CIViewOverworldSelectionInfo.ins.OnEntityRefreshIfCurrent(entityPE.id.id);
                    CIViewOverworldOverlays.ins.OnEntityChange(entityOW);
                }
                else
                {
                    overworld.RemoveSelectedEntity();
                }
            }

            // The memory flag is written last, on the target's persistent entity, after every
            // state change above.
            OverworldUtility.SetMemoryFloat(entityPE, "world_auto_combat_entered", 1f);
        }

        #endregion

        #region Load area debugging

        /// <summary>
        /// Starts the debug_empty_anyarea scenario in a chosen area. It requires a persistent
        /// entity named site_intro to exist, though that entity is not passed on; each missing
        /// piece aborts with its own message.
        /// </summary>
        [Command("load-area", "Load an area on an empty site.")]
        public static void LoadArea([DataLinkerAutocomplete(typeof(DataContainerCombatArea))] string areaKey)
        {
            if (!OverworldStateCheck()) return;

            var overworld = Contexts.sharedInstance.overworld;

            // Can't spawn if the site doesn't exist

            var entityOWIntro = IDUtility.GetPersistentEntity("site_intro");
            if (entityOWIntro == null)
            {
                QuantumConsole.Instance.LogToConsole("Failed to find site_intro used for untargeted combat tests.");
                return;
            }

            var scenario = DataMultiLinker<DataContainerScenario>.GetEntry("debug_empty_anyarea", true);
            if (scenario == null)
            {
                QuantumConsole.Instance.LogToConsole("Scenario debug_empty_anyarea used for direct area testing was not found.");
                return;
            }

            var area = DataMultiLinker<DataContainerCombatArea>.GetEntry(areaKey, false);
            if (area == null)
            {
                QuantumConsole.Instance.LogToConsole($"Area {areaKey} not found.");
                return;
            }

            // Start the scenario
            ScenarioUtility.ForceScenarioAndArea(scenario, area);
        }

        /// <summary>
        /// Shares the site_intro and scenario checks with LoadArea, then builds the list of
        /// candidate areas.
        /// </summary>
        [Command("load-area-filtered", "Load the first area that matches the filter on an empty site.")]
        public static void LoadAreaFiltered([DataLinkerAutocomplete(typeof(DataContainerCombatArea))] string areaKeyFilter = null)
        {
            if (!OverworldStateCheck()) return;

            var overworld = Contexts.sharedInstance.overworld;

            // Can't spawn if the site doesn't exist

            var entityOWIntro = IDUtility.GetPersistentEntity("site_intro");
            if (entityOWIntro == null)
            {
                QuantumConsole.Instance.LogToConsole("Failed to find site_intro used for untargeted combat tests.");
                return;
            }

            var scenario = DataMultiLinker<DataContainerScenario>.GetEntry("debug_empty_anyarea", true);
            if (scenario == null)
            {
                QuantumConsole.Instance.LogToConsole("Scenario debug_empty_anyarea used for direct area testing was not found.");
                return;
            }
            
            bool hasFilter = !string.IsNullOrEmpty(areaKeyFilter);

            // Find correct areas

            var areas = DataMultiLinker<DataContainerCombatArea>.data;
            var areasFiltered = new List<DataContainerCombatArea>();

            // Every area whose key contains the filter is collected, with an ordinal,
            // case-sensitive test and null entries skipped; a null or empty filter matches all
            // areas.
            foreach (var kvp in areas)
            {
                var dataArea = kvp.Value;
                if (dataArea == null) continue;

                // Filter is empty or matched
                if (!hasFilter || kvp.Key.Contains(areaKeyFilter))
                {
                    areasFiltered.Add(dataArea);
                }
            }

            // Can't spawn area if no such entries are found
            if (areasFiltered.Count == 0)
            {
                QuantumConsole.Instance.LogToConsole(hasFilter ? "No areas found matching filter" : "No areas found");
                return;
            }
            
            // Pick a random valid area and launch combat

            var areaPicked = UtilityCollections.GetRandomEntry(areasFiltered);

            // Start the scenario
            ScenarioUtility.ForceScenarioAndArea(scenario, areaPicked);
        }

        /// <summary>
        /// Unlike the area commands, this one does not need site_intro. The seed is forwarded as
        /// given, 0 by default.
        /// </summary>
        [Command("load-scenario", "Start a scenario on an empty site.")]
        public static void LoadScenario([DataLinkerAutocomplete(typeof(DataContainerScenario))] string scenarioKey,
            [DataLinkerAutocomplete(typeof(DataContainerCombatArea))] string areaKey = null, int seed = 0)
        {
            if (!OverworldStateCheck()) return;

            var scenario = DataMultiLinker<DataContainerScenario>.GetEntry(scenarioKey, true);
            if (scenario == null)
            {
                QuantumConsole.Instance.LogToConsole($"Scenario {scenarioKey} not found.");
                return;
            }

            // An empty area key passes null as the area, and so does a key that is not found,
            // without any message.
            DataContainerCombatArea area = !string.IsNullOrEmpty(areaKey) 
                ? DataMultiLinker<DataContainerCombatArea>.GetEntry(areaKey, false)
                : null;

            // Start the scenario
            ScenarioUtility.ForceScenarioAndArea(scenario, area, seed);
        }
        
        /// <summary>
        /// Toggles on presence alone: if the feature_check memory exists on the base it is removed,
        /// otherwise set to 1. The stored value is never read here.
        /// </summary>
        [Command("ow.tf-check", "Feature check on or off, player base-related features that can be unlocked later having dedicated memory flags")]
        public static void ToggleFeatureCheck()
        {
            if (!OverworldStateCheck()) 
                return;
            
            var persistent = IDUtility.playerBasePersistent;
            if (OverworldUtility.IsMemoryPresent(persistent, "feature_check"))
            {
                OverworldUtility.RemoveMemoryFloat(persistent, "feature_check");
                QuantumConsole.Instance.LogToConsole("Disabling feature locking (memory flag feature_check): all features should be available now!");
            }
            else
            {
                OverworldUtility.SetMemoryFloat(persistent, "feature_check", 1f);
                QuantumConsole.Instance.LogToConsole("Enabling feature locking (memory flag feature_check): all features are now gated by associated feature_* memory flags");
            }
        }

        /// <summary>
        /// Lists every scenario key as a clickable link after the count; no state guard applies.
        /// </summary>
        [Command("ls", "List all scenarios")]
        public static void ListScenarios()
        {
            QuantumConsole.Instance.LogToConsole($"{DataMultiLinker<DataContainerScenario>.data.Count} scenarios found:\n");

            foreach (var entry in DataMultiLinker<DataContainerScenario>.data)
            {
                QuantumConsole.Instance.LogToConsole(ConsoleCommandsShared.ToLink(entry.Key, "#57e3ff"));
            }
        }

        /// <summary>
        /// Same listing for combat areas.
        /// </summary>
        [Command("la", "List all areas")]
        public static void ListAreas()
        {
            QuantumConsole.Instance.LogToConsole($"{DataMultiLinker<DataContainerCombatArea>.data.Count} areas found:\n");

            foreach (var entry in DataMultiLinker<DataContainerCombatArea>.data)
            {
                QuantumConsole.Instance.LogToConsole(ConsoleCommandsShared.ToLink(entry.Key, "#57e3ff"));
            }
        }

        #endregion

        #region Overworld position functions

        /// <summary>
        /// Moves the base to the world point under the cursor; a missed cursor hit does nothing,
        /// without a message.
        /// </summary>
        [Command("t")]
        public static void Teleport()
        {
            if (!OverworldStateCheck()) return;

            if (!GameCursorSystem.TryGetCursorPositionAndNormal(out var position, out var surface))           
                return;
                
            OverworldUtility.TeleportBaseToPosition(position);
        }
        
        /// <summary>
        /// The two teleport-to-type variants differ only in the second argument passed to
        /// TeleportBaseToType: false here, true for t.in.
        /// </summary>
        [Command("t.out")]
        public static void TeleportToTypeOutsideRange([DataLinkerAutocomplete(typeof(DataContainerOverworldEntityBlueprint))] string blueprintKey)
        {
            if (!OverworldStateCheck()) return;
            
            OverworldUtility.TeleportBaseToType(blueprintKey, false, true);
        }
        
        [Command("t.in")]
        public static void TeleportToTypeInRange([DataLinkerAutocomplete(typeof(DataContainerOverworldEntityBlueprint))] string blueprintKey)
        {
            if (!OverworldStateCheck()) return;
            
            OverworldUtility.TeleportBaseToType(blueprintKey, true, true);
        }
        
        /// <summary>
        /// Moves the base to the position stored in the target province's data, found through its
        /// overworld entity, which must carry a province data link.
        /// </summary>
        [Command("t-province", "Teleport base to another province entity at the default position.")]
        public static void TeleportToProvince([DataLinkerAutocomplete(typeof(DataContainerOverworldProvinceBlueprint))] string provinceKey)
        {
            if (!OverworldStateCheck()) return;
            
            var overworldEntity = IDUtility.playerBaseOverworld;
            if (overworldEntity == null)
                return;

            var overworldTarget = IDUtility.GetOverworldEntity(provinceKey);
            if (overworldTarget == null || !overworldTarget.hasDataLinkOverworldProvince)
            {
                QuantumConsole.Instance.LogToConsole($"Can't find an province entity named {provinceKey}!");
                return;
            }
            
            var blueprintData = overworldTarget.dataLinkOverworldProvince.data;
            var overworldWorld = Contexts.sharedInstance.overworld;

            var newPosition = blueprintData.position;
            // Movement is stopped and the position target set to the same point as the position,
            // and the position is flagged unchecked, the same sequence ForceCombat uses.
            OverworldUtility.StopMovement(overworldEntity);
            overworldEntity.ReplacePosition(newPosition);
            overworldEntity.ReplacePositionTarget(newPosition);
            overworldEntity.isPositionUnchecked = true;
            QuantumConsole.Instance.LogToConsole($"Moving the base to province {provinceKey} | Position: ({newPosition.x:F1}, {newPosition.y:F1})");

            // Only while the simulation is paused is the simulation time replaced with its own
            // current value.
            if (overworldWorld.simulationTimeScale.f <= 0f)
            {
                overworldWorld.ReplaceSimulationTime(overworldWorld.simulationTime.f);
            }
        }

        #endregion
        
        #region Overworld spawning
        
        /// <summary>
        /// Creates an entity from a blueprint at the cursor, after checking that the blueprint key
        /// exists.
        /// </summary>
        [Command("sp", "Spawn entity from an OW blueprint")]
        public static void SpawnEntity([DataLinkerAutocomplete(typeof(DataContainerOverworldEntityBlueprint))] string blueprintKey, bool friendly = false)
        {
            if (!OverworldStateCheck()) return;
            
            if (!GameCursorSystem.TryGetCursorPositionAndNormal(out var position, out var surface))           
                return;

            var blueprintEntry = DataMultiLinker<DataContainerOverworldEntityBlueprint>.GetEntry(blueprintKey, true);
            if (blueprintEntry == null)
            {
                QuantumConsole.Instance.LogToConsole($"Failed to find an overworld entity blueprint named {blueprintKey}");
                return;
            }

            var entity = OverworldUtility.InstantiateFromBlueprint(blueprintKey, position);
            if (entity == null)
            {
                QuantumConsole.Instance.LogToConsole($"Failed to create an entity using blueprint {blueprintKey}");
                return;
            }

            // friendly chooses the Phantoms faction, otherwise Invaders; the entity is then
            // flagged known and recognized by the player.
            IDUtility.GetLinkedPersistentEntity(entity).ReplaceFaction(friendly ? "Phantoms" : "Invaders");
            entity.isPlayerKnown = true;
            entity.isPlayerRecognized = true;
            
            QuantumConsole.Instance.LogToConsole($"Created an entity {IDUtility.ToLog(entity)} using blueprint {blueprintKey}");
        }
        
        /// <summary>
        /// Spawns a squad from the patrol profile's tags at the cursor; a null result logs the tags
        /// that were used.
        /// </summary>
        [Command("sp.patrol")]
        public static void SpawnPatrol([DataLinkerAutocomplete(typeof(DataBlockOverworldPatrol))] string profileKey)
        {
            if (!OverworldStateCheck()) return;
            
            if (!GameCursorSystem.TryGetCursorPositionAndNormal(out var position, out var surface))           
                return;
                
            var profile = DataMultiLinker<DataBlockOverworldPatrol>.GetEntry(profileKey, true);
            if (profile == null)
            {
                QuantumConsole.Instance.LogToConsole($"Failed to find patrol spawn profile {profileKey}");
                return;
            }

            var entity = OverworldSpawningUtility.CreateOverworldSquad(profile.patrolTags, position);
            if (entity == null)
            {
                QuantumConsole.Instance.LogToConsole($"Failed to create an entity using profile {profileKey} with tags {UtilityString.ToStringFormattedKeyValuePairs(profile.patrolTags, false)}");
                return;
            }

            entity.isPlayerKnown = true;
            entity.isPlayerRecognized = true;

            QuantumConsole.Instance.LogToConsole($"Created an entity {IDUtility.ToLog(entity)} using profile {profileKey}");
        }
        
        /// <summary>
        /// Spawns a convoy at the cursor and sends it to the nearest stationary Invaders entity.
        /// The destination is searched before the squad is created, so a failed search spawns
        /// nothing.
        /// </summary>
        [Command("sp.convoy")]
        public static void SpawnConvoy([DataLinkerAutocomplete(typeof(DataBlockOverworldConvoy))] string profileKey)
        {
            if (!OverworldStateCheck()) return;

            if (!GameCursorSystem.TryGetCursorPositionAndNormal(out var position, out var surface))
                return;

            var profile = DataMultiLinker<DataBlockOverworldConvoy>.GetEntry(profileKey, true);
            if (profile == null)
            {
                QuantumConsole.Instance.LogToConsole($"Failed to find convoy spawn profile {profileKey}");
                return;
            }

            // - locate destination

            var entityGroup = Contexts.sharedInstance.overworld.GetGroup(OverworldMatcher.AllOf(OverworldMatcher.Position, OverworldMatcher.DataLinkOverworldEntityBlueprint));
            float distanceBest = float.MaxValue;

            OverworldEntity destinationBestOW = null;
            
            // A candidate qualifies when its linked persistent entity has the Invaders faction and
            // its blueprint has no processed movement data. Squared distance is enough for
            // comparing: candidates 3 and 4 units away compare as 9 and 16, so the 3-unit one
            // wins, and ties keep the first seen.
            foreach (var entityCandidate in entityGroup)
            {
                var entityPE = IDUtility.GetLinkedPersistentEntity(entityCandidate);
                if (entityPE != null && entityPE.hasFaction && string.Equals("Invaders", entityPE.faction.s) && entityCandidate.dataLinkOverworldEntityBlueprint.data.movementProcessed == null)
                {
                    var vector = entityCandidate.position.v - position;
                    var distance = vector.sqrMagnitude;
                    if (distance < distanceBest)
                    {
                        destinationBestOW = entityCandidate;
                        distanceBest = distance;
                    }
                }
            }
            
            // - create entity 

            if (destinationBestOW == null)
            {
                QuantumConsole.Instance.LogToConsole($"Failed to find a suitable convoy destination");
                return;
            }
            
            var convoyOW = OverworldSpawningUtility.CreateOverworldSquad(profile.convoyTags, position);
            if (convoyOW == null)
            {
                QuantumConsole.Instance.LogToConsole($"Failed to create an entity using profile {profileKey} with tags {UtilityString.ToStringFormattedKeyValuePairs(profile.convoyTags, false)}");
                return;
            }

            // The destination goes into the blackboard's movement_destination entry as the
            // target's position at this moment, then the convoy flag and the convoy state machine
            // from DataHelperOverworldFSM are set on the squad.
            convoyOW.agentDataBlackboard.vectorData.Add("movement_destination", destinationBestOW.position.v);
            convoyOW.isConvoySquad = true;
            convoyOW.ReplaceAgentStateMachine(DataHelperOverworldFSM.GetFSM("convoy"), FastFSM.InvalidID, 0);
            convoyOW.isPlayerKnown = true;
            convoyOW.isPlayerRecognized = true;

            QuantumConsole.Instance.LogToConsole($"Created an entity {IDUtility.ToLog(convoyOW)} using profile {profileKey}");
        }
        
        #endregion
        
        #region Provinces
        
        /// <summary>
        /// Reports the awake flag of the province under the cursor, using the same
        /// exactly-one-entity rule as TryGetHoveredProvince and logging the key before the entities
        /// are checked.
        /// </summary>
        [Command("ow.tp-check-awake", "View province awaken status at cursor.")]
        public static void ProvinceGetAwake()
        {
            if (!OverworldStateCheck()) return;
            
            if (!GameCursorSystem.TryGetCursorPositionAndNormal(out var position, out var surface))           
                return;

            var provinceKey = DataHelperProvince.GetProvinceKeyAtPositionExpensive(position);
            if (string.IsNullOrEmpty(provinceKey))
            {
                QuantumConsole.Instance.LogToConsole("Error: Invalid location");
                return;
            }
            
            QuantumConsole.Instance.LogToConsole($"Province Key: {provinceKey}");

            var provincesOverworld = Contexts.sharedInstance.overworld.GetEntitiesWithDataKeyOverworldProvince(provinceKey);
            if (provincesOverworld.Count == 0)
            {
                QuantumConsole.Instance.LogToConsole("Error: No entities found with key");
                return;
            }

            if (provincesOverworld.Count > 1)
            {
                QuantumConsole.Instance.LogToConsole("Error: Multiple entities found with key");
                return;
            }

            var provinceOW = provincesOverworld.First();
            
            QuantumConsole.Instance.LogToConsole($"isProvinceSimulationAwake = {provinceOW.isProvinceSimulationAwake}");
        }
        
        /// <summary>
        /// Same lookup as the check command. p_value defaults to true, so calling it without an
        /// argument wakes the province rather than toggling it.
        /// </summary>
        [Command("ow.tp-set-awake", "Toggle province awaken status at cursor.")]
        public static void ProvinceSetAwake(bool p_value = true)
        {
            if (!OverworldStateCheck()) return;
            
            if (!GameCursorSystem.TryGetCursorPositionAndNormal(out var position, out var surface))           
                return;
            
            var provinceKey = DataHelperProvince.GetProvinceKeyAtPositionExpensive(position);
            if (string.IsNullOrEmpty(provinceKey))
            {
                QuantumConsole.Instance.LogToConsole("Error: Invalid location");
                return;
            }
            
            QuantumConsole.Instance.LogToConsole($"Province Key: {provinceKey}");

            var provincesOverworld = Contexts.sharedInstance.overworld.GetEntitiesWithDataKeyOverworldProvince(provinceKey);
            if (provincesOverworld.Count == 0)
            {
                QuantumConsole.Instance.LogToConsole("Error: No entities found with key");
                return;
            }

            if (provincesOverworld.Count > 1)
            {
                QuantumConsole.Instance.LogToConsole("Error: Multiple entities found with key");
                return;
            }

            var provinceOW = provincesOverworld.First();
            provinceOW.isProvinceSimulationAwake = p_value;
            
            QuantumConsole.Instance.LogToConsole($"isProvinceSimulationAwake = {provinceOW.isProvinceSimulationAwake}");
        }
        
        /// <summary>
        /// Resolves the base's current province by persistent ID and passes its internal name to
        /// CaptureProvince, which resolves it again by name and applies its own checks. Without a
        /// current province it returns silently.
        /// </summary>
        [Command("ow.capture", "Toggle province currently occupied by base as captured by the player.")]
        public static void ProvinceCaptureAtBase()
        {
            if (!OverworldStateCheck()) return;

            var entityOWBase = IDUtility.playerBaseOverworld;
            if (!entityOWBase.hasProvinceCurrent) return;

            CaptureProvince(IDUtility.GetPersistentEntity(entityOWBase.provinceCurrent.persistentID).nameInternal.s);
        }

        /// <summary>
        /// Uses the province key at the cursor as the internal name, so it depends on province keys
        /// matching the internal names of the persistent province entities.
        /// </summary>
        [Command("ow.capture-cursor", "Toggle province located at cursor position as captured by the player.")]
        public static void ProvinceCaptureAtCursor()
        {
            if (!OverworldStateCheck()) return;
            
            if (!GameCursorSystem.TryGetCursorPositionAndNormal(out var position, out var surface))           
                return;
            
            string data = DataHelperProvince.GetProvinceKeyAtPositionExpensive(position);
            if (string.IsNullOrEmpty(data))
            {
                QuantumConsole.Instance.LogToConsole("Couldn't find a province at cursor position");
                return;
            }
            
            CaptureProvince(data);
        }
        
        /// <summary>
        /// Refuses empty names and unknown names before calling OverworldUtility.CaptureProvince.
        /// </summary>
        [Command("ow.capture", "Toggle province defined by its internal name as captured by the player")]
        public static void CaptureProvince([DataLinkerAutocomplete(typeof(DataContainerOverworldProvinceBlueprint))] string nameInternal)
        {
            if (!OverworldStateCheck()) return;

            if (string.IsNullOrEmpty(nameInternal))
            {
                QuantumConsole.Instance.LogToConsole("Internal name of the province can't be null or empty");
                return;
            }
            
            var entity = IDUtility.GetPersistentEntity(nameInternal);
            if (entity == null)
            {
                QuantumConsole.Instance.LogToConsole($"Failed to find province with internal name {nameInternal}");
                return;
            }
            
            // A province already owned by Phantoms is reported and left as it is, so this command
            // only ever captures.
            if (entity.faction.s == "Phantoms")
            {
                QuantumConsole.Instance.LogToConsole($"Province with internal name {nameInternal} is already captured by player");
                return;
            }

            OverworldUtility.CaptureProvince(entity);
        }
        #endregion
        
        #region Overwatch
        
        /// <summary>
        /// The cloud commands have no state guard and write the WeatherManager instance directly;
        /// each setter echoes the value read back after writing.
        /// </summary>
        [Command("ow.cloud-speed", "Set speed of the clouds")]
        public static void SetCloudSpeed(float speed)
        {
            WeatherManager.instance.cloudSpeed = speed;
            QuantumConsole.Instance.LogToConsole($"{WeatherManager.instance.cloudSpeed}");
        }
        
        [Command("ow.cloud-speed", "Get speed of the clouds")]
        public static void GetCloudSpeed()
        {
            QuantumConsole.Instance.LogToConsole($"{WeatherManager.instance.cloudSpeed}");
        }
        
        [Command("ow.cloud-ev-speed", "Set evolution speed of the clouds")]
        public static void SetCloudEvolutionSpeed(float speed)
        {
            WeatherManager.instance.cloudEvolutionSpeed = speed;
            QuantumConsole.Instance.LogToConsole($"{WeatherManager.instance.cloudEvolutionSpeed}");
        }
        
        [Command("ow.cloud-ev-speed", "Get evolution speed of the clouds")]
        public static void GetCloudEvolutionSpeed()
        {
            QuantumConsole.Instance.LogToConsole($"{WeatherManager.instance.cloudEvolutionSpeed}");
        }
        
        /// <summary>
        /// The three system switches store the inverse of the argument in a static debugDisable
        /// field, so true enables the system and false disables it; the static value stays until
        /// changed again.
        /// </summary>
        [Command("ow.sys-spawn-convoy", "Enable convoy spawning")]
        public static void SystemEnableConvoySpawning(bool p_value)
        {
            if (!OverworldStateCheck()) return;

            OverworldAIConvoySystem.debugDisable = !p_value;
            QuantumConsole.Instance.LogToConsole($"{(p_value ? "Enabled" : "Disabled")}");
        }
        
        [Command("ow.sys-spawn-patrol", "Enable patrol spawning")]
        public static void SystemEnablePatrolSpawning(bool p_value)
        {
            if (!OverworldStateCheck()) return;
            
            OverworldAIPatrolSystem.debugDisable = !p_value;
            QuantumConsole.Instance.LogToConsole($"{(p_value ? "Enabled" : "Disabled")}");
        }
        
        [Command("ow.sys-sleep", "Enable province sleeping")]
        public static void SystemEnableProvinceSleep(bool p_value)
        {
            if (!OverworldStateCheck()) return;
            
            OverworldAIProvinceSleepSystem.debugDisable = !p_value;
            QuantumConsole.Instance.LogToConsole($"{(p_value ? "Enabled" : "Disabled")}");
        }
        
        [Command("ow.sp.patrol-client", "Summon patrol at cursor position")]
        public static void SummonPatrol()
        {
            if (!OverworldStateCheck()) return;
            
            if (!GameCursorSystem.TryGetCursorPositionAndNormal(out var position, out var surface))           
                return;
            
            var entityOW = OverworldUtility.SummonPatrol(position);
            if (entityOW != null)
            {  
                ShapesDrawer.DrawLine(entityOW.position.v, entityOW.position.v + Vector3.up * 50f, Color.yellow, 1f, 5f);
            }
        }
        #endregion
        #region Debugging tools
        
        /// <summary>
        /// First lists province entities whose key matches the province under the cursor, if the
        /// cursor hits, then every entity with a province key, so the one under the cursor appears
        /// twice, once with the prefix.
        /// </summary>
        [Command("ow.province-list")]
        public static void ProvinceList()
        {
            if (!OverworldStateCheck()) return;
            
            if (GameCursorSystem.TryGetCursorPositionAndNormal(out var position, out var surface))
            {
                var provinceKey = DataHelperProvince.GetProvinceKeyAtPositionExpensive(position);
                var entitiesProvinceUnderCursor = Contexts.sharedInstance.overworld.GetEntitiesWithDataKeyOverworldProvince(provinceKey);
                foreach (var entityOW in entitiesProvinceUnderCursor)
                {
                    QuantumConsole.Instance.LogToConsole($"(under cursor) name: {entityOW.nameInternal.s}, o-id: {entityOW.id.id}, p-id: {IDUtility.GetLinkedPersistentEntity(entityOW).id.id}");
                }
            }
            
            var entityGroup = Contexts.sharedInstance.overworld.GetGroup(OverworldMatcher.DataKeyOverworldProvince);
            foreach (var entityOW in entityGroup)
            {
                QuantumConsole.Instance.LogToConsole($"name: {entityOW.nameInternal.s}, o-id: {entityOW.id.id}, p-id: {IDUtility.GetLinkedPersistentEntity(entityOW).id.id}");
            }
        }
        
        /// <summary>
        /// Logs every pilot-tagged persistent entity, whatever its faction or parent.
        /// </summary>
        [Command("ow.pilot-list")]
        public static void PilotList()
        {
            if (!OverworldStateCheck()) return;
            
            var entityGroup = Contexts.sharedInstance.persistent.GetGroup(PersistentMatcher.PilotTag);
            foreach (var entityPE in entityGroup)
            {
                LogPilot(entityPE);
            }
        }

        /// <summary>
        /// One line per pilot: log ID, the two identification texts, the personality key or a
        /// placeholder, and home settlement with province or a placeholder.
        /// </summary>
        private static void LogPilot(PersistentEntity pilot)
        {
            TextUtility.GetPilotIdentificationText(pilot, out var first, out var last);
            
            var personality = pilot.hasPilotPersonality ? pilot.pilotPersonality.key : "No Personality";
            var origin = pilot.hasPilotOrigin ? pilot.pilotOrigin.homeSettlement + " in " + pilot.pilotOrigin.homeProvince : "No Home";
            
            QuantumConsole.Instance.LogToConsole($"- {IDUtility.ToLog(pilot)} | {first} ({last}) | {personality} | {origin}");
        }
        
        #endregion

        #region Debug memory and associated cooldowns
        
        /// <summary>
        /// Defaults to the base's persistent entity when no ID is given. The whole memory
        /// dictionary is printed as formatted key-value pairs, or a note that the entity has no
        /// memory component.
        /// </summary>
        [Command("ow.mem-list")]
        public static void MemoryList(int idPersistent = IDUtility.invalidID)
        {
            if (!GameCheck()) return;

            if (idPersistent == IDUtility.invalidID)
                idPersistent = IDUtility.playerBasePersistent.id.id;

            if (TryFindPersistentEntity(idPersistent, out var entity))
            {
                if (entity.hasEventMemory)
                {
                    var memory = entity.eventMemory.s;

                    QuantumConsole.Instance.LogToConsole($"{IDUtility.ToLog(entity)} | Memory present ({memory.Count}):\n" + UtilityString.ToStringFormattedKeyValuePairs(memory, true));
                }
                else
                {
                    QuantumConsole.Instance.LogToConsole($"{IDUtility.ToLog(entity)} | Memory absent");
                }
            }
            else
            {
                QuantumConsole.Instance.LogToConsole($"Couldn't find entity using ID {idPersistent}");
            }
        }

        /// <summary>
        /// Reads one memory entry as a float. The log flag only decides whether the not-present
        /// message is printed.
        /// </summary>
        [Command("ow.mem-get")]
        public static void MemoryGet([DataLinkerAutocomplete(typeof(DataContainerOverworldMemory))] string key, int idPersistent = IDUtility.invalidID)
        {
            if (!GameCheck()) return;

            if (idPersistent == IDUtility.invalidID)
                idPersistent = IDUtility.playerBasePersistent.id.id;
            
            if (TryFindPersistentEntity(idPersistent, out var entity))
            {
                bool log = false;
                if (OverworldUtility.TryGetMemoryFloat(entity, key, out var valueRegular))
                {
                    QuantumConsole.Instance.LogToConsole($"{IDUtility.ToLog(entity)} | Memory {key} equals {valueRegular:0.##}");
                    log = true;
                }

                if (!log)
                {
                    QuantumConsole.Instance.LogToConsole($"{IDUtility.ToLog(entity)} | Memory {key} not present");
                }
            }
            else
            {
                QuantumConsole.Instance.LogToConsole($"Couldn't find entity using ID {idPersistent}");
            }
        }
        
        /// <summary>
        /// Writes the value under the key on the resolved entity and echoes it with up to two
        /// decimals.
        /// </summary>
        [Command("ow.mem-set")]
        public static void MemorySet([DataLinkerAutocomplete(typeof(DataContainerOverworldMemory))] string key, float value, int idPersistent = IDUtility.invalidID)
        {
            if (!GameCheck()) return;
            
            if (idPersistent == IDUtility.invalidID)
                idPersistent = IDUtility.playerBasePersistent.id.id;
            
            if (TryFindPersistentEntity(idPersistent, out var entity))
            {
                OverworldUtility.SetMemoryFloat(entity, key, value);
                QuantumConsole.Instance.LogToConsole($"{IDUtility.ToLog(entity)} | Memory {key} set to {value:0.##}");
            }
            else
            {
                QuantumConsole.Instance.LogToConsole($"Couldn't find entity using ID {idPersistent}");
            }
        }
        
        /// <summary>
        /// The offset is applied through OffsetMemoryFloat and the value read back afterwards for
        /// the log, so the message shows the stored result: 2 offset by 0.5 reads back as 2.5.
        /// </summary>
        [Command("ow.mem-offset")]
        public static void MemoryOffset([DataLinkerAutocomplete(typeof(DataContainerOverworldMemory))] string key, float offset, int idPersistent = IDUtility.invalidID)
        {
            if (!GameCheck()) return;
            
            if (idPersistent == IDUtility.invalidID)
                idPersistent = IDUtility.playerBasePersistent.id.id;
            
            if (TryFindPersistentEntity(idPersistent, out var entity))
            {
                OverworldUtility.OffsetMemoryFloat(entity, key, offset);
                OverworldUtility.TryGetMemoryFloat(entity, key, out var value);
                QuantumConsole.Instance.LogToConsole($"{IDUtility.ToLog(entity)} | Memory {key} offset by {offset:0.##}, now {value:0.##}");
            }
            else
            {
                QuantumConsole.Instance.LogToConsole($"Couldn't find entity using ID {idPersistent}");
            }
        }
        
        /// <summary>
        /// Removes the key through RemoveMemoryFloat and reports it as removed whether or not it
        /// was present.
        /// </summary>
        [Command("ow.mem-remove")]
        public static void MemoryRemove([DataLinkerAutocomplete(typeof(DataContainerOverworldMemory))] string key, int idPersistent = IDUtility.invalidID)
        {
            if (!GameCheck()) return;
            
            if (idPersistent == IDUtility.invalidID)
                idPersistent = IDUtility.playerBasePersistent.id.id;
            
            if (TryFindPersistentEntity(idPersistent, out var entity))
            {
                OverworldUtility.RemoveMemoryFloat(entity, key);
                QuantumConsole.Instance.LogToConsole($"{IDUtility.ToLog(entity)} | Memory {key} removed");
            }
            else
            {
                QuantumConsole.Instance.LogToConsole($"Couldn't find entity using ID {idPersistent}");
            }
        }

        #endregion
        
        #region Common cheats

        /// <summary>
        /// Sets escalation on a province chosen by game state: on the overworld the province under
        /// the cursor, at the base the province of origin of the linked combat site. Other states
        /// or a missing link find nothing and abort. The local overworld here is the persistent
        /// context, which holds the combat site link and the incoming-combat flag.
        /// </summary>
        [Command("set-escalation", "Set the province escalation to a given value.")]
        public static void SetEscalation(float escalation)
        {
            var overworld = Contexts.sharedInstance.persistent;
            
            OverworldEntity provinceOverworld = null;

            if (IDUtility.IsGameState("overworld"))
            {
                // The return value is ignored; a failed lookup leaves provinceOverworld null,
                // which the check below catches.
                TryGetHoveredProvince(out provinceOverworld, out var _);
            }
            else if (IDUtility.IsGameState("basecrawler"))
            {
                var siteRef = overworld.hasCombatSiteLink ? IDUtility.GetPersistentEntity(overworld.combatSiteLink.persistentID) : null;
                provinceOverworld = siteRef != null && siteRef.hasProvinceOfOrigin ? IDUtility.GetOverworldEntity(siteRef.provinceOfOrigin.s) : null;
            }

            if (provinceOverworld == null)
            {
                QuantumConsole.Instance.LogToConsole("Failed to find the current province");
                return;
            }
            
            var escalationThresholds = DataShortcuts.escalation.escalationThresholds;
            var escalationLimit = escalationThresholds.Count;
            // The value is clamped between 0 and the last threshold, which needs at least one
            // threshold in the list: with thresholds 10, 30, 60 an input of 75 becomes 60.
            escalation = Mathf.Clamp(escalation, 0, escalationThresholds[escalationLimit - 1]);
            
            provinceOverworld.ReplaceProvinceEscalation(escalation);

            QuantumConsole.Instance.LogToConsole($"Province {IDUtility.ToLog(provinceOverworld)} escalation set to {escalation}");

            // When a combat is already incoming, the basecrawler scenario is reset after the
            // escalation change.
            if (overworld.isCombatIncoming)
            {
                QuantumConsole.Instance.LogToConsole($"Forcing scenario reset due to escalation changes");
                ConsoleCommandsBasecrawler.ScenarioReset();
            }
        }
        
        /// <summary>
        /// Converts a level index into an escalation value inside that level's band, using the same
        /// province lookup as SetEscalation.
        /// </summary>
        [Command("sl", "Set the province escalation to a given level.")]
        public static void SetEscalationLevel(int level)
        {
            var overworld = Contexts.sharedInstance.persistent;
            
            OverworldEntity provinceOverworld = null;

            if (IDUtility.IsGameState("overworld"))
            {
                TryGetHoveredProvince(out provinceOverworld, out var _);
            }
            else if (IDUtility.IsGameState("basecrawler"))
            {
                var siteRef = overworld.hasCombatSiteLink ? IDUtility.GetPersistentEntity(overworld.combatSiteLink.persistentID) : null;
                provinceOverworld = siteRef != null && siteRef.hasProvinceOfOrigin ? IDUtility.GetOverworldEntity(siteRef.provinceOfOrigin.s) : null;
            }

            if (provinceOverworld == null)
            {
                QuantumConsole.Instance.LogToConsole("Failed to find the current province");
                return;
            }
            
            var escalationThresholds = DataShortcuts.escalation.escalationThresholds;
            var escalationLimit = escalationThresholds.Count;

            float escalation = 0f;
            
            // Levels at or below 0 give 0 and levels at or past the threshold count give the last
            // threshold; otherwise the midpoint of thresholds level-1 and level is used. With
            // thresholds 10, 30, 60: level 0 gives 0, level 1 gives (10+30)/2 = 20, level 2 gives
            // (30+60)/2 = 45, level 3 or higher gives 60.
            if (level <= 0)
            {
                escalation = 0f;
            }
            else if (level >= escalationLimit)
            {
                escalation = escalationThresholds[escalationLimit - 1];
            }
            else
            {
                var levelMin = escalationThresholds[level - 1];
                var levelMax = escalationThresholds[level];
                var levelMid = (levelMin + levelMax) * 0.5f;
                
                Debug.Log($"Indexes: {level - 1}-{level} | From/to: {levelMin}/{levelMax}");
                escalation = levelMid;
            }
            
            provinceOverworld.ReplaceProvinceEscalation(escalation);

            QuantumConsole.Instance.LogToConsole($"Province {IDUtility.ToLog(provinceOverworld)} escalation set to {escalation} based on level {level}");

            if (overworld.isCombatIncoming)
            {
                QuantumConsole.Instance.LogToConsole($"Forcing scenario reset due to escalation changes");
                ConsoleCommandsBasecrawler.ScenarioReset();
            }
        }
        
        /// <summary>
        /// The multiplier is clamped to 0.01..10, so 0 becomes 0.01 and 25 becomes 10, and stored
        /// in OverworldEscalationSystem's static debugMultiplier.
        /// </summary>
        [Command("esc-mul", "Set the debug multiplier for escalation rates, use for debugging only!")]
        public static void SetEscalationMultiplier(float multiplier)
        {
            if (!OverworldStateCheck()) return;
            
            var limit = 10f;
            var multiplierClamped = Mathf.Clamp(multiplier, 0.01f, limit);
            OverworldEscalationSystem.debugMultiplier = multiplierClamped;
            QuantumConsole.Instance.LogToConsole($"Escalation will now change at the following speed: {multiplierClamped:0.##}x");
        }

        /// <summary>
        /// Each war score setter replaces only its own half of the WarScores component and carries
        /// the other score over unchanged.
        /// </summary>
        [Command("war.p")]
        public static void WarSetPlayerScore(float score)
        {
            if (OverworldStateCheck())
            {
                var overworld = Contexts.sharedInstance.overworld;
                overworld.ReplaceWarScores(score, overworld.warScores.enemyWarScore);
            }
        }

        [Command("war.e")]
        public static void WarSetEnemyScore(float score)
        {
            if (OverworldStateCheck())
            {
                var overworld = Contexts.sharedInstance.overworld;
                overworld.ReplaceWarScores(overworld.warScores.playerWarScore, score);
            }
        }

        /// <summary>
        /// Losing and winning go through the scores: a player score of 0 for a loss, an enemy score
        /// of 0 for a win, with the other score kept and the overworld guard applied by the setter.
        /// </summary>
        [Command("war.lose")]
        public static void LoseWar()
        {
            WarSetPlayerScore(0f);
        }

        [Command("war.win")]
        public static void WinWar()
        {
            WarSetEnemyScore(0f);
        }
        
        /// <summary>
        /// Passes false to RefreshUnitRepairFromParts; neither repair command has a state guard.
        /// </summary>
        [Command("repair.refresh", "Sync contextual unit repair with parts 0 - once unit part changes have been done this is useful to estimate repair costs.")]
        public static void RepairRefreshFromParts()
        {
            EquipmentUtility.RefreshUnitRepairFromParts(false);
        }
        
        [Command("repair.apply", "Apply total repair to unit parts.")]
        public static void RepairApplyToParts()
        {
            EquipmentUtility.RefreshUnitPartsFromRepair();
        }
		
        /// <summary>
        /// Forwards the unit count, the proportion of parts and the new HP fraction unchanged to
        /// EquipmentUtility.
        /// </summary>
        [Command("units-health-modify", "Modify unit parts health by a given proportion")]
        public static void ModifyUnitsHealth([CommandParameterDescription("How many units can be affected")] int units,
            [CommandParameterDescription("What proportion of random unit parts (0-1) will be affected")] float proportion,
            [CommandParameterDescription("What the new HP would be (0-1)")] float hp)
        {
            EquipmentUtility.ModifyPlayerUnitHealth(units, proportion, hp);
        }

        /// <summary>
        /// Hope is clamped to the escalation data's minHope..maxHope range before it replaces the
        /// component.
        /// </summary>
        [Command("hope", "Set hope value.")]
        public static void HopeSet(int value)
        {
            if (!OverworldStateCheck()) return;

            var overworld = Contexts.sharedInstance.overworld;
            overworld.ReplaceHope(Mathf.Clamp(value, DataShortcuts.escalation.minHope, DataShortcuts.escalation.maxHope));     
        }
        
        /// <summary>
        /// Base province level and workshop level receive the same unclamped value on the
        /// persistent context, and province levels are recomputed right after.
        /// </summary>
        [Command("base-level", "Set base provinces and workshop level.")]
        public static void BaseLevelSet(int value)
        {
            if (!OverworldStateCheck()) return;

            var overworld = Contexts.sharedInstance.persistent;
            overworld.ReplaceBaseProvinceLevel(value);     
            overworld.ReplaceWorkshopLevel(value);     
            OverworldUtility.UpdateProvinceLevels();
        }
        
        /// <summary>
        /// Replaces each entity's current AI order with its own behavior key, without a state
        /// guard; only entities that already have an order are touched.
        /// </summary>
        [Command("ai-reload", "Update overworld AI state machines")]
        public static void AIReload()
        {    
            var overworld = Contexts.sharedInstance.overworld;
            foreach (var oworld in overworld.GetGroup(OverworldMatcher.CurrentAIOrder))
            {
                oworld.ReplaceCurrentAIOrder(oworld.currentAIOrder.behaviorKey);
            }
        }

        /// <summary>
        /// Creates a new Phantoms pilot parented to the base's persistent entity. A given
        /// personality must exist in the personality data; null keeps whatever CreatePilotEntity
        /// assigned.
        /// </summary>
        [Command("p:add")]
        public static void PilotAdd(string personality = null)
        {
            if (!OverworldStateCheck()) return;

            if (personality != null && !DataMultiLinker<DataContainerPilotPersonality>.data.ContainsKey(personality))
            {
                QuantumConsole.Instance.LogToConsole($"Couldn't find personality {personality}, use ow.pilot-personality-list to see possible options");
                return;
            }
            
            // The internal name comes from GetSafePersistentInternalName with "pilot" as its base.
            var safeNamePilot = UnitUtilities.GetSafePersistentInternalName("pilot");
            var pilotPhantom = UnitUtilities.CreatePilotEntity(false, "Phantoms", safeNamePilot);
            var entityPlayerOW = IDUtility.playerBasePersistent;
            pilotPhantom.ReplaceEntityLinkPersistentParent(entityPlayerOW.id.id);
            if (personality != null)
            {
                pilotPhantom.ReplacePilotPersonality(personality);
            }
            
            LogPilot(pilotPhantom);
        }
        #endregion
    }
}
