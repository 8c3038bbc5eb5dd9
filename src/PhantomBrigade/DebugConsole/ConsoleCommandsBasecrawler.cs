/*
 * Registers Quantum Console debug commands for the mobile base. They cover regenerating and
 * previewing the pre-combat scenario, live-editing the visual attachments of one subsystem,
 * spawning inventory, and changing resources, workshop charges and installed base parts, along
 * with simulation speed and batch screenshots of the inventory list. Each command first passes a
 * state gate, either directly or through the method it forwards to. The gate logs the reason it
 * fails, except IsInSubsystemEditing, which fails silently. Attachment editing works in two steps
 * that share static state: EditSubsystem stores the chosen subsystem in editSystemID, and every
 * later attachment command looks that entity up again, edits its processed data in memory and
 * calls EditVisualRefresh. The screenshot command runs as a coroutine on the base helper object,
 * and it switches DebugHelper console logging on until the run ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using QFSW.QC;
using QFSW.QC.Suggestors;
using QFSW.QC.Suggestors.Tags;
using PhantomBrigade.Data;
using PhantomBrigade.Game;
using PhantomBrigade.Overworld;
using PhantomBrigade.Combat.Systems;

namespace PhantomBrigade.DebugConsole
{
    /// <summary>
    /// Quantum Console puts this prefix in front of every command name in the class, so the
    /// commands are typed as cr.EscapeCombat, cr.ScenarioReset and so on.
    /// </summary>
    [CommandPrefix("cr.")]
    public static class ConsoleCommandsBasecrawler
    {
        /// <summary>
        /// Gate for the scenario and briefing commands. It passes only when the game state is
        /// "basecrawler", a combat is incoming, and that combat has not started loading. In any
        /// other case it logs why and returns false, and the caller simply returns without doing
        /// anything.
        /// </summary>
        static bool IsInBriefing()
        {
            var persistentContext = Contexts.sharedInstance.persistent;
            if (!IDUtility.IsGameState("basecrawler") || !persistentContext.isCombatIncoming || persistentContext.isCombatLoading)
            {
                QuantumConsole.Instance.LogToConsole("Command only available from the pre-combat state on the base", true);
                return false;
            }

            return true;
        }

        [Command]
        public static void EscapeCombat()
        {
            if (!IsInBriefing()) return;

            ScenarioUtility.ExitBriefing();
        }

        /// <summary>
        /// Toggles one combat modifier on the last combat request and then regenerates the
        /// scenario. Calling it twice with the same key turns the modifier on and then off again.
        /// An unknown key is rejected with the list of valid keys. If no combat request has been
        /// stored yet, meaning scenario generation has never run, nothing changes.
        /// </summary>
        [Command]
        public static void ScenarioResetWithModifier([DataLinkerAutocomplete(typeof(DataContainerCombatModifier))] string modifierKey)
        {
            if (!IsInBriefing()) return;

            var modifierData = DataMultiLinkerCombatModifier.GetEntry(modifierKey);
            if (modifierData == null)
            {
                QuantumConsole.Instance.LogToConsole($"Can't find combat modifier {modifierKey} | Valid keys: {UtilityString.ToStringFormattedKeys(DataMultiLinkerCombatModifier.data)}", true);
                return;
            }

            var persistentContext = Contexts.sharedInstance.persistent;
            var combatRequestLast = CombatRequestSystem.combatRequestLast;
            if (combatRequestLast == null)
            {
                QuantumConsole.Instance.LogToConsole($"Can't find last combat request, this command can't execute without it. Try running scenario generation at least once", true);
                return;
            }

            // A request that has no modifier set gets an empty one here, so the toggle below
            // always has a set to add to or remove from.
            if (combatRequestLast.modifiersActive == null) combatRequestLast.modifiersActive = new HashSet<string>();
            if (combatRequestLast.modifiersActive.Contains(modifierKey))
            {
                QuantumConsole.Instance.LogToConsole($"Disabled modifier {modifierKey}", true);
                combatRequestLast.modifiersActive.Remove(modifierKey);
            }
            else
            {
                QuantumConsole.Instance.LogToConsole($"Enabled modifier {modifierKey}", true);
                combatRequestLast.modifiersActive.Add(modifierKey);
            }

            // Regeneration runs only after the toggle, so the rebuilt request already includes the
            // updated modifier set. ScenarioReset checks the briefing state again before it writes
            // anything.
            ScenarioReset();
        }

        /// <summary>
        /// Picks a random scenario from those that fit the current combat site, then regenerates
        /// using that scenario as the override key. The site entity comes from the persistent
        /// combat site link. Its linked overworld entity supplies the blueprint, and
        /// ScenarioUtility turns that blueprint into the list of compatible scenario keys.
        /// </summary>
        [Command]
        public static void ScenarioReroll()
        {
            if (!IsInBriefing()) return;

            var persistentContext = Contexts.sharedInstance.persistent;
            var combatRequestLast = CombatRequestSystem.combatRequestLast;

            var playerBase = IDUtility.playerBasePersistent;
            var combatSite = IDUtility.GetPersistentEntity(persistentContext.combatSiteLink.persistentID);
            var combatSiteAgent = IDUtility.GetLinkedOverworldEntity(combatSite);

            // The blueprint is read from the site's overworld counterpart, so that entity must
            // exist as well as the player base.
            if (playerBase == null || combatSiteAgent == null)
            {
                QuantumConsole.Instance.LogToConsole($"Can't find persistent entity for player base ({playerBase.ToStringNullCheck()}) or combat site ({combatSite.ToStringNullCheck()}), cancelling attempt...", true);
                return;
            }

            var siteBlueprint = combatSiteAgent.dataLinkOverworldEntityBlueprint.data;
            var scenarioKeys = ScenarioUtility.GetScenarioKeysFromSite(siteBlueprint);
            if (scenarioKeys == null || scenarioKeys.Count == 0)
            {
                QuantumConsole.Instance.LogToConsole($"Can't find any scenarios compatible with site blueprint ({siteBlueprint.key}), cancelling attempt...", true);
                return;
            }

            // Passed as scenarioKeyOverride, which outranks both the stored request key and the
            // context key in ScenarioReset. For example, with three compatible keys one is picked
            // at random and the log reads "... out of 3 compatible ...".
            var scenarioKeyRandomized = scenarioKeys.GetRandomEntry();
            QuantumConsole.Instance.LogToConsole($"Selected scenario {scenarioKeyRandomized} out of {scenarioKeys.Count} compatible with site blueprint {siteBlueprint.key} {scenarioKeys.ToStringFormatted()}", true);

            ScenarioReset(scenarioKeyRandomized);
        }

        /// <summary>
        /// A null override keeps whichever scenario key ScenarioReset resolves from stored state.
        /// The result is the same scenario regenerated with its stored seed.
        /// </summary>
        [Command]
        public static void ScenarioReset()
        {
            ScenarioReset(null);
        }

        /// <summary>
        /// Rebuilds the combat request from stored state and writes it to the persistent context.
        /// The seed is always carried over from the context and is never rerolled. The area
        /// override, modifiers, createCombatSite and optional come from the last request, and they
        /// fall back to null or false when no request exists.
        /// </summary>
        [Command]
        public static void ScenarioReset(string scenarioKeyOverride)
        {
            if (!IsInBriefing()) return;

            var persistentContext = Contexts.sharedInstance.persistent;
            var combatRequestLast = CombatRequestSystem.combatRequestLast;

            var playerBase = IDUtility.playerBasePersistent;
            var combatSite = IDUtility.GetPersistentEntity(persistentContext.combatSiteLink.persistentID);
            if (playerBase == null || combatSite == null)
            {
                QuantumConsole.Instance.LogToConsole($"Can't find persistent entity for player base ({playerBase.ToStringNullCheck()}) or combat site ({combatSite.ToStringNullCheck()}), cancelling attempt...", true);
                return;
            }

            // Scenario key precedence, from lowest to highest: the context's current key, then the
            // last request's key, then the override. For example, context "a", last request "b"
            // and no override give "b", while an override "c" gives "c". A null or empty value
            // never replaces an earlier choice.
            string scenarioKey = persistentContext.hasCombatScenarioKey ? persistentContext.combatScenarioKey.s : null;
            if (!String.IsNullOrEmpty(combatRequestLast?.scenarioKey)) scenarioKey = combatRequestLast?.scenarioKey;
            if (!String.IsNullOrEmpty(scenarioKeyOverride)) scenarioKey = scenarioKeyOverride;

            // When there is no scenario key component, the seed is 0.
            int scenarioSeed = persistentContext.hasCombatScenarioKey ? persistentContext.combatScenarioKey.seed : 0;
            string areaKeyOverride = null;
            if (!String.IsNullOrEmpty(combatRequestLast?.areaOverrideKey)) areaKeyOverride = combatRequestLast?.areaOverrideKey;
            // Takes a copy of the modifier set so the new request does not share the set that
            // ScenarioResetWithModifier keeps toggling on combatRequestLast.
            var modifierKeys = combatRequestLast != null && combatRequestLast.modifiersActive != null ? new HashSet<string>(combatRequestLast.modifiersActive) : null;
            bool createCombatSite = combatRequestLast != null ? combatRequestLast.createCombatSite : false;
            bool optional = combatRequestLast != null ? combatRequestLast.optional : false;

            QuantumConsole.Instance.LogToConsole($"Regenerating combat data | Scenario: {scenarioKey} | Seed: {scenarioSeed} | Area: {areaKeyOverride} | Modifiers: {modifierKeys.ToStringFormatted()}", true);
            // The combat site's entity id becomes the request's target. The remaining values are
            // passed exactly as resolved above.
            persistentContext.ReplaceCombatRequest(createCombatSite, scenarioKey, scenarioSeed, areaKeyOverride, combatSite.id.id, modifierKeys, optional);
        }

        /// <summary>
        /// Switches the briefing table by passing the opposite of its current collapsed flag to
        /// ScenarioPreviewShowSquads.
        /// </summary>
        [Command]
        public static void ScenarioPreviewToggleSquads()
        {
            if (!IsInBriefing()) return;
            ScenarioPreviewShowSquads(!HQHelperRoot.ins.helperBriefingTable.showUnitGroupsCollapsed);
        }

        /// <summary>
        /// true groups units at the average position of their spawn groups, and false shows
        /// individual units. The table is refreshed at once so the change shows without waiting for
        /// another trigger.
        /// </summary>
        [Command]
        public static void ScenarioPreviewShowSquads(bool enabled)
        {
            if (!IsInBriefing()) return;

            var helperBriefingTable = HQHelperRoot.ins.helperBriefingTable;
            QuantumConsole.Instance.LogToConsole($"Briefing table will now show {(enabled ? "unit groups at average position of spawn groups" : "individual units")}", true);
            helperBriefingTable.showUnitGroupsCollapsed = enabled;
            helperBriefingTable.Refresh();
        }

        [Command]
        public static void ScenarioPreviewCameraRotationReset()
        {
            if (!IsInBriefing()) return;
            HQHelperRoot.ins.helperCameras.ResetBriefingCameraRotation();
        }

        [Command]
        public static void ScenarioPreviewCameraRotationToggle()
        {
            if (!IsInBriefing()) return;
            HQHelperRoot.ins.helperCameras.ToggleBriefingCameraRotation();
        }

        /// <summary>
        /// Gated only on being at the base. OverrideMovementMode below also needs the pre-combat
        /// briefing state.
        /// </summary>
        [Command]
        public static void OverrideMovementActive()
        {
            if (!IsAtBase()) return;
            HQHelperRoot.ins.OverrideMovementToggle();
        }

        /// <summary>
        /// Maps 0, 1 and 2 to stealth, normal and fast movement on the base helper. Any other
        /// value, negative ones included, only logs the valid choices and changes nothing.
        /// </summary>
        [Command]
        public static void OverrideMovementMode(int modeIndex)
        {
            if (!IsInBriefing()) return;

            var root = HQHelperRoot.ins;
            if (modeIndex == 0)
                root.OverrideMovementModeStealth();
            else if (modeIndex == 1)
                root.OverrideMovementModeNormal();
            else if (modeIndex == 2)
                root.OverrideMovementModeFast();
            else
                QuantumConsole.Instance.LogToConsole($"Movement mode index {modeIndex} is not valid, use 0 (stealth), 1 (normal) or 2 (fast)", true);
        }

        /// <summary>
        /// Prints every step key of the current scenario in the order stepsProc is enumerated. The
        /// starting step, coreProc.stepOnStart, is tagged "(start)". Steps whose unitGroups list is
        /// not empty are tagged "contains units". The scenario name in the header comes from the
        /// persistent context, while the steps come from ScenarioUtility.GetCurrentScenario.
        /// </summary>
        [Command]
        public static void ScenarioListSteps()
        {
            if (!IsInBriefing()) return;

            var persistentContext = Contexts.sharedInstance.persistent;
            string scenarioKey = persistentContext.hasCombatScenarioKey ? persistentContext.combatScenarioKey.s : null;

            var scenarioData = ScenarioUtility.GetCurrentScenario();
            if (scenarioData == null || scenarioData.stepsProc == null)
            {
                QuantumConsole.Instance.LogToConsole($"No active scenario present or active scenario doesn't contain steps", true);
                return;
            }

            StringBuilder sBuilder = new StringBuilder();
            sBuilder.Append("Steps in active scenario ");
            sBuilder.Append(scenarioKey);
            sBuilder.Append(":");

            foreach (var kvp in scenarioData.stepsProc)
            {
                string stepKey = kvp.Key;
                var stepData = kvp.Value;

                sBuilder.Append("\n- ");
                sBuilder.Append(stepKey);
                if (stepKey == scenarioData.coreProc.stepOnStart) sBuilder.Append(" (start)");
                if (stepData.unitGroups != null && stepData.unitGroups.Count > 0) sBuilder.Append(" - contains units");
            }

            QuantumConsole.Instance.LogToConsole(sBuilder.ToString(), true);
        }

        /// <summary>
        /// Sets or clears CombatRequestSystem.combatStepPreviewOverride, which is the step the
        /// briefing table previews. A null or empty key clears the override so the starting step is
        /// shown. Any other key must exist in the current scenario's stepsProc, otherwise the
        /// override is left as it was. Every change that succeeds refreshes the briefing table.
        /// </summary>
        [Command]
        public static void ScenarioPreviewStepOverride(string stepKey = null)
        {
            if (!IsInBriefing()) return;

            if (stepKey == null || String.IsNullOrEmpty(stepKey))
            {
                QuantumConsole.Instance.LogToConsole($"Briefing table will now show starting step of the scenario - no override active", true);
                CombatRequestSystem.combatStepPreviewOverride = null;
                HQHelperRoot.ins.helperBriefingTable.Refresh();
            }
            else
            {
                var persistentContext = Contexts.sharedInstance.persistent;
                var scenarioData = ScenarioUtility.GetCurrentScenario();
                if (scenarioData == null ||
                    scenarioData.stepsProc == null ||
                    !scenarioData.stepsProc.ContainsKey(stepKey))
                {
                    QuantumConsole.Instance.LogToConsole($"No active scenario present or active scenario doesn't contain step key {stepKey} - can't refresh briefing using that step", true);
                    return;
                }

                QuantumConsole.Instance.LogToConsole($"Briefing table will now show step {stepKey} as an override - call this command with no arguments or name of starting step to reset to default view of starting step", true);
                CombatRequestSystem.combatStepPreviewOverride = stepKey;
                HQHelperRoot.ins.helperBriefingTable.Refresh();
            }
        }

        /// <summary>
        /// Moves the preview override to the step after the current one, in the order stepsProc is
        /// enumerated. The current step is the override if one is set, and otherwise the scenario's
        /// start step. The key found is applied through ScenarioPreviewStepOverride, so the same
        /// validation and refresh apply.
        /// </summary>
        [Command]
        public static void ScenarioPreviewStepOverrideNext()
        {
            if (!IsInBriefing()) return;

            var persistentContext = Contexts.sharedInstance.persistent;
            var scenarioData = ScenarioUtility.GetCurrentScenario();
            if (scenarioData == null ||
                scenarioData.stepsProc == null ||
                scenarioData.stepsProc.Count == 0)
            {
                QuantumConsole.Instance.LogToConsole($"No active scenario present or active scenario doesn't contain steps - can't refresh briefing to next override step", true);
                return;
            }

            var stepKeyCurrent = !String.IsNullOrEmpty(CombatRequestSystem.combatStepPreviewOverride) ? CombatRequestSystem.combatStepPreviewOverride : scenarioData.coreProc.stepOnStart;
            // If the current key is not among the steps, this index stays 0, so the advance starts
            // from the first enumerated step.
            int stepIndexCurrent = 0;
            int stepIndex = 0;
            // Both passes enumerate stepsProc without changing it, so the index found in this pass
            // lines up with the same entry order used in the lookup pass below.
            foreach (var kvp in scenarioData.stepsProc)
            {
                if (kvp.Key == stepKeyCurrent)
                {
                    stepIndexCurrent = stepIndex;
                }
                stepIndex++;
            }

            string stepKeyNext = null;
            // Receives the current index, a forward flag and the last valid index, which is Count
            // - 1. Whatever index comes back is turned into a key by the second pass. If no step
            // has that index, stepKeyNext stays null and ScenarioPreviewStepOverride then clears
            // the override.
            int stepIndexNext = UtilityMath.OffsetAndWrap(stepIndexCurrent, true, scenarioData.stepsProc.Count - 1);
            Debug.Log($"Index (last/next): {stepIndexCurrent} -> {stepIndexNext}");
            stepIndex = 0;
            foreach (var kvp in scenarioData.stepsProc)
            {
                string stepKeyIter = kvp.Key;
                if (stepIndexNext == stepIndex) stepKeyNext = stepKeyIter;
                stepIndex++;
            }

            ScenarioPreviewStepOverride(stepKeyNext);
        }

        /// <summary>
        /// Gate for the inventory, resource and base-part commands. It accepts either the
        /// "basecrawler" or the "overworld" game state.
        /// </summary>
        private static bool IsAtBaseOrOverworld()
        {
            if (!IDUtility.IsGameState("basecrawler") && !IDUtility.IsGameState("overworld"))
            {
                QuantumConsole.Instance.LogToConsole("Command only available from the base or overworld", true);
                return false;
            }

            return true;
        }

        private static bool IsAtBase()
        {
            if (!IDUtility.IsGameState("basecrawler"))
            {
                QuantumConsole.Instance.LogToConsole("Command only available from the base", true);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Passes only on the base while the loadout view is entered, because EditSubsystem reads
        /// its unit, socket and hardpoint selection from that view.
        /// </summary>
        private static bool IsInUnitEditing()
        {
            if (!IDUtility.IsGameState("basecrawler") || !CIViewBaseLoadout.ins.IsEntered())
            {
                QuantumConsole.Instance.LogToConsole("Command only available from unit editing", true);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same as IsInUnitEditing, plus editSystemID must still resolve to an equipment entity,
        /// meaning EditSubsystem succeeded and the subsystem has not been removed since. It logs
        /// nothing. Callers either reset state through EditExit or, through
        /// GetSelectedSubsystemAttachmentBlock, just return null, so a failure here is silent in
        /// the attachment commands.
        /// </summary>
        private static bool IsInSubsystemEditing()
        {
            if (!IDUtility.IsGameState("basecrawler") || !CIViewBaseLoadout.ins.IsEntered() || IDUtility.GetEquipmentEntity(editSystemID) == null)
            {
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Shared editing state. editSystemID holds the equipment id chosen by EditSubsystem and is
        /// invalidID when nothing is selected. editAttachmentKeyLast holds the attachment key last
        /// looked up, created or copied. EditExit resets both. The commands read editSystemID on
        /// every call rather than keeping an entity reference.
        /// </summary>
        public static int editSystemID = IDUtility.invalidID;
        public static string editAttachmentKeyLast = null;

        /// <summary>
        /// Chooses the subsystem to edit from the loadout screen. It takes the part in the selected
        /// unit's selected socket, then the subsystem in the selected hardpoint, or in
        /// hardpointOverride when one is given. Previous state is cleared first, so any failure
        /// along the way leaves nothing selected. When the hardpoint lookup fails, the log lists
        /// the part blueprint's hardpoints so a valid override can be picked.
        /// </summary>
        [Command]
        public static void EditSubsystem([DataLinkerAutocomplete(typeof(DataContainerSubsystemHardpoint))] string hardpointOverride = null)
        {
            editSystemID = IDUtility.invalidID;
            editAttachmentKeyLast = null;
            if (!IsInUnitEditing())
            {
                EditExit();
                return;
            }

            var unitEntity = IDUtility.GetPersistentEntity(CIViewBaseLoadout.selectedUnitName);
            var unitSocket = CIViewBaseLoadout.selectedUnitSocket;
            // With no socket selected, the part lookup is skipped entirely. The error message
            // therefore tells "No socket selected" apart from a selected socket that holds no
            // part.
            bool unitSelected = !String.IsNullOrEmpty(unitSocket);

            var equipmentPart = unitSelected ? EquipmentUtility.GetPartInUnit(unitEntity, unitSocket) : null;
            if (equipmentPart == null)
            {
                QuantumConsole.Instance.LogToConsole(unitSelected ? $"No part found in socket {unitSocket}" : $"No socket selected", true);
                EditExit();
                return;
            }

            string hardpoint = CIViewBaseLoadout.selectedUnitHardpoint;
            // A non-empty override replaces the hardpoint selected in the UI. An empty override
            // keeps the UI selection.
            if (!String.IsNullOrEmpty(hardpointOverride)) hardpoint = hardpointOverride;
            bool hardpointValid = !String.IsNullOrEmpty(hardpoint);
            var subsystem = hardpointValid ? EquipmentUtility.GetSubsystemInPart(equipmentPart, hardpoint) : null;
            if (subsystem == null)
            {
                var hardpoints = equipmentPart.partBlueprint.hardpoints;
                QuantumConsole.Instance.LogToConsole(hardpointValid ? $"No subsystem found in hardpoint {unitSocket}/{hardpoint}. Hardpoints in selected part: {hardpoints.ToStringFormatted()}" : $"No hardpoint selected or no hardpoint override provided. Hardpoints in selected part: {hardpoints.ToStringFormatted()}", true);
                EditExit();
                return;
            }

            QuantumConsole.Instance.LogToConsole($"Editing subsystem {unitSocket}/{hardpoint} {IDUtility.ToLog(subsystem)}", true);
            editSystemID = subsystem.id.id;
        }

        /// <summary>
        /// With no key, dumps the whole blueprint through the keyed overload.
        /// </summary>
        [Command]
        public static void EditSubsystemAttachmentDump()
        {
            EditSubsystemAttachmentDump(null);
        }

        /// <summary>
        /// Without a key, writes the subsystem blueprint's processed legacy visuals and attachments
        /// as YAML-style text under "visuals:" and "attachments:", ready to paste into mod data.
        /// With a key, writes a short readable summary of that one attachment. Either way the text
        /// is logged and also placed on the system clipboard, replacing whatever was there.
        /// </summary>
        [Command]
        public static void EditSubsystemAttachmentDump(string attachmentKey)
        {
            if (!IsInSubsystemEditing())
            {
                EditExit();
                return;
            }

            var subsystem = IDUtility.GetEquipmentEntity(editSystemID);
            var subsystemData = subsystem.dataLinkSubsystem.data;
            var sb = new StringBuilder();
            // Indent for the vector lines nested under each attachment's position, rotation and
            // scale fields. Those fields sit four spaces deep, so the nested values need six.
            string statePrefix = "      ";

            if (String.IsNullOrEmpty(attachmentKey))
            {

                sb.Append($"Copying visual data in blueprint {subsystemData.key}. Make sure to paste this into mod YAML to preserve the changes - the modifications done at runtime are not saved.");

                bool hasVisuals = subsystemData.visualsProcessed != null && subsystemData.visualsProcessed.Count > 0;
                if (hasVisuals)
                {
                    sb.Append("\n\nvisuals:");
                    foreach (string visualKey in subsystemData.visualsProcessed)
                    {
                        sb.Append($"\n- {visualKey}");
                    }
                }

                bool hasAttachments = subsystemData.attachmentsProcessed != null && subsystemData.attachmentsProcessed.Count > 0;
                if (hasAttachments)
                {
                    sb.Append("\n\nattachments:");
                    var attachmentKeys = subsystemData.attachmentsProcessed.Keys.ToList();
                    // Keys are sorted so repeated dumps list attachments in the same order, no
                    // matter what order they were added in.
                    attachmentKeys.Sort();
                    foreach (string attachmentKeyIter in attachmentKeys)
                    {
                        var attachmentBlock = subsystemData.attachmentsProcessed[attachmentKeyIter];
                        // Null blocks produce no output. The braces that follow only group the
                        // writes for one attachment.
                        if (attachmentBlock == null) continue;
                        {
                            sb.Append($"\n  {attachmentKeyIter}:");
                            sb.Append($"\n    key: {attachmentBlock.key}");
                            sb.Append($"\n    centered: {(attachmentBlock.centered ? "true" : "false")}");
                            sb.Append($"\n    activated: {(attachmentBlock.activated ? "true" : "false")}");
                            sb.Append($"\n    position:\n{attachmentBlock.position.ToStringMultilineYAML(statePrefix)}");
                            sb.Append($"\n    rotation:\n{attachmentBlock.rotation.ToStringMultilineYAML(statePrefix)}");
                            sb.Append($"\n    scale:\n{attachmentBlock.scale.ToStringMultilineYAML(statePrefix)}");
                        }
                    }
                }

                // Adds a note when both collections are missing or empty, so the output is never
                // just the header line.
                if (!hasVisuals && !hasAttachments)
                {
                    sb.Append("\n\n- no attachments or legacy visual list found");
                }

                sb.Append("\n\n");
            }
            else
            {
                // Prints the summary only if the dictionary exists and contains the key. Otherwise
                // a single not-found line is written and copied instead.
                if (subsystemData.attachmentsProcessed != null &&
                    subsystemData.attachmentsProcessed.Count > 0 &&
                    subsystemData.attachmentsProcessed.TryGetValue(attachmentKey, out var attachmentBlock))
                {
                    sb.Append($"{attachmentKey}: {attachmentBlock.key}");
                    if (attachmentBlock.activated) sb.Append(" (activated)");
                    sb.Append($"\n  position: {attachmentBlock.position.ToStringDetailed()}");
                    if (attachmentBlock.centered) sb.Append(" (centered)");
                    sb.Append($"\n  rotation: {attachmentBlock.rotation.ToStringDetailed()}");
                    sb.Append($"\n  scale: {attachmentBlock.scale.ToStringDetailed()}");
                    sb.Append($"\n");
                }
                else
                {
                    sb.Append($"Attachment {attachmentKey} could not be found on blueprint {subsystemData.key}");
                }
            }

            QuantumConsole.Instance.LogToConsole(sb.ToString(), true);
            GUIUtility.systemCopyBuffer = sb.ToString();
        }

        /// <summary>
        /// Copies the runtime-edited processed visuals and attachments into the blueprint's visuals
        /// and attachments fields through CloneThroughYaml. It then saves the whole subsystem
        /// database with DataMultiLinkerSubsystem.SaveData and finally prints and copies the full
        /// dump. A processed collection that is null or empty is not copied, so the matching field
        /// keeps its previous contents.
        /// </summary>
        [Command]
        public static void EditSubsystemAttachmentSave()
        {
            if (!IsInSubsystemEditing())
            {
                EditExit();
                return;
            }

            QuantumConsole.Instance.LogToConsole($"Saving subsystem database to YAML...\n\n<color=yellow>Warning! This command is only intended for generating modified YAML for reference purposes. Back up game files before running this command or run storefront file integrity check after. This command will save any currently loaded config modifications affecting the subsystem DB to the game folder.</color>", true);

            var subsystem = IDUtility.GetEquipmentEntity(editSystemID);
            var subsystemData = subsystem.dataLinkSubsystem.data;
            if (subsystemData.visualsProcessed != null && subsystemData.visualsProcessed.Count > 0)
            {
                subsystemData.visuals = subsystemData.visualsProcessed.CloneThroughYaml();
                QuantumConsole.Instance.LogToConsole($"Saved {subsystemData.visuals.Count} legacy visual keys into {subsystemData.key}.yaml", true);
            }

            if (subsystemData.attachmentsProcessed != null && subsystemData.attachmentsProcessed.Count > 0)
            {
                subsystemData.attachments = subsystemData.attachmentsProcessed.CloneThroughYaml();
                QuantumConsole.Instance.LogToConsole($"Saved {subsystemData.attachments.Count} visual attachments into {subsystemData.key}.yaml", true);
            }

            DataMultiLinkerSubsystem.SaveData();
            EditSubsystemAttachmentDump();
        }

        /// <summary>
        /// Exposes the keys of ItemHelper.GetAllVisuals as a sequence of visual keys.
        /// </summary>
        public static IEnumerable<string> GetKeys => ItemHelper.GetAllVisuals().Keys;

        /// <summary>
        /// Adds a new attachment under lookupKeyCopy, holding CloneThroughYaml of the source block.
        /// The source must pass the usual editing gate and lookup. An existing lookupKeyCopy is
        /// never overwritten, and in that case the full key list is logged. On success the copy is
        /// printed, the model is rebuilt, and the copy becomes the last selected attachment.
        /// </summary>
        [Command]
        public static void EditSubsystemAttachmentCopy(string lookupKeySource, string lookupKeyCopy)
        {
            var source = GetSelectedSubsystemAttachmentBlock(lookupKeySource);
            if (source == null)
            {
                return;
            }

            // GetSelectedSubsystemAttachmentBlock has just confirmed that the subsystem, its data
            // and its attachment dictionary exist, so these lookups are not null here.
            var subsystem = IDUtility.GetEquipmentEntity(editSystemID);
            var subsystemData = subsystem.dataLinkSubsystem.data;
            if (subsystemData.attachmentsProcessed.ContainsKey(lookupKeyCopy))
            {
                QuantumConsole.Instance.LogToConsole($"Lookup key {lookupKeyCopy} is already in use. Full list: {subsystemData.attachmentsProcessed.Keys.ToStringFormatted()}", true);
                return;
            }

            subsystemData.attachmentsProcessed.Add(lookupKeyCopy, source.CloneThroughYaml());
            QuantumConsole.Instance.LogToConsole($"Lookup key {lookupKeySource} now copied under key {lookupKeyCopy}", true);
            EditVisualRefresh(lookupKeyCopy);
            editAttachmentKeyLast = lookupKeyCopy;
        }

        /// <summary>
        /// Copies position, rotation and scale together. The Pos, Rot and Scale variants below each
        /// copy only one of them. The first argument is the attachment being changed and the second
        /// is the one it copies from.
        /// </summary>
        [Command]
        public static void EditSubsystemAttachmentMatchAll(string lookupKeyModified, string lookupKeySource)
        {
            EditSubsystemAttachmentMatch(lookupKeyModified, lookupKeySource, true, true, true);
        }

        [Command]
        public static void EditSubsystemAttachmentMatchPos(string lookupKeyModified, string lookupKeySource)
        {
            EditSubsystemAttachmentMatch(lookupKeyModified, lookupKeySource, true, false, false);
        }

        [Command]
        public static void EditSubsystemAttachmentMatchRot(string lookupKeyModified, string lookupKeySource)
        {
            EditSubsystemAttachmentMatch(lookupKeyModified, lookupKeySource, false, true, false);
        }

        [Command]
        public static void EditSubsystemAttachmentMatchScale(string lookupKeyModified, string lookupKeySource)
        {
            EditSubsystemAttachmentMatch(lookupKeyModified, lookupKeySource, false, false, true);
        }

        /// <summary>
        /// Copies the chosen transform parts from the source attachment to the modified one.
        /// Vector3 is a struct, so each assigned value is independent of later edits to the source.
        /// Because of the check below, the last selected attachment afterwards is the source key,
        /// while the modified attachment is the one refreshed and printed.
        /// </summary>
        [Command]
        public static void EditSubsystemAttachmentMatch(string lookupKeyModified, string lookupKeySource, bool position, bool rotation, bool scale)
        {
            // Runs the editing gate and logs if the source key is missing. As a side effect it
            // records the source key in editAttachmentKeyLast.
            if (GetSelectedSubsystemAttachmentBlock(lookupKeySource) == null) return;

            var subsystem = IDUtility.GetEquipmentEntity(editSystemID);
            var subsystemData = subsystem.dataLinkSubsystem.data;
            if (!subsystemData.attachmentsProcessed.TryGetValue(lookupKeySource, out var source))
            {
                QuantumConsole.Instance.LogToConsole($"Lookup key {lookupKeySource} for source attachment could not be found. Full list: {subsystemData.attachmentsProcessed.Keys.ToStringFormatted()}", true);
                return;
            }

            if (!subsystemData.attachmentsProcessed.TryGetValue(lookupKeyModified, out var modified))
            {
                QuantumConsole.Instance.LogToConsole($"Lookup key {lookupKeyModified} for modified attachment could not be found. Full list: {subsystemData.attachmentsProcessed.Keys.ToStringFormatted()}", true);
                return;
            }

            if (position) modified.position = source.position;
            if (rotation) modified.rotation = source.rotation;
            if (scale) modified.scale = source.scale;

            QuantumConsole.Instance.LogToConsole($"Attachment {lookupKeyModified} is now matched to attachment {lookupKeySource}", true);
            EditVisualRefresh(lookupKeyModified);
        }

        /// <summary>
        /// Assigns a visual to an attachment slot, creating the slot, and the subsystem's
        /// attachment dictionary if needed. An existing slot only has its visual key replaced, so
        /// its position, rotation, scale and flags are kept. A new slot starts centered, with every
        /// other field at the block's default. The slot then becomes the last selected attachment.
        /// </summary>
        [Command]
        public static void EditSubsystemAttachmentVisual(string lookupKey, [LookupString(typeof(ItemHelper), "GetAllVisualKeys")] string visualKey)
        {
            // Cleared before the checks so that a failed call leaves no stale selection behind.
            editAttachmentKeyLast = null;
            if (!IsInSubsystemEditing())
            {
                EditExit();
                return;
            }

            if (String.IsNullOrEmpty(lookupKey))
            {
                QuantumConsole.Instance.LogToConsole($"Lookup key {lookupKey} is null or empty", true);
                return;
            }

            var subsystem = IDUtility.GetEquipmentEntity(editSystemID);
            var subsystemData = subsystem.dataLinkSubsystem.data;
            // A blueprint with no processed attachments gets an empty dictionary, so its first
            // slot can be added below.
            if (subsystemData.attachmentsProcessed == null)
            {
                subsystemData.attachmentsProcessed = new Dictionary<string, DataBlockSubsystemAttachment>();
                QuantumConsole.Instance.LogToConsole($"Added attachment dictionary to subsystem {subsystemData.key}", true);
            }

            var attachmentDictionary = subsystemData.attachmentsProcessed;
            if (attachmentDictionary.TryGetValue(lookupKey, out var attachmentBlock))
            {
                QuantumConsole.Instance.LogToConsole($"Set attachment with key {lookupKey} to visual {visualKey} in subsystem {subsystemData.key}", true);
                attachmentBlock.key = visualKey;
            }
            else
            {
                QuantumConsole.Instance.LogToConsole($"Added attachment with key {lookupKey} and visual {visualKey} in subsystem {subsystemData.key}", true);
                attachmentDictionary.Add(lookupKey, new DataBlockSubsystemAttachment()
                {
                    key = visualKey,
                    centered = true
                });
            }

            editAttachmentKeyLast = lookupKey;
            EditVisualRefresh(lookupKey);
        }

        /// <summary>
        /// Switches where the attachment is anchored. As the log text says, true places it relative
        /// to the visual's center and false relative to its pivot. The model is rebuilt to show the
        /// change.
        /// </summary>
        [Command]
        public static void EditSubsystemAttachmentCentering(string lookupKey, bool centered)
        {
            var value = GetSelectedSubsystemAttachmentBlock(lookupKey);
            if (value == null) return;

            value.centered = centered;
            QuantumConsole.Instance.LogToConsole($"Attachment with key {lookupKey} and visual {value.key} is now placed {(centered ? "relative to visual center" : "relative to true pivot")}", true);
            EditVisualRefresh(lookupKey);
        }

        /// <summary>
        /// Deletes one attachment. The refresh is called without a key because there is no entry
        /// left to print, so only the model is rebuilt. editAttachmentKeyLast still holds the
        /// removed key, so the parameterless GetSelectedSubsystemAttachmentBlock would now log it
        /// as not found.
        /// </summary>
        [Command]
        public static void EditSubsystemAttachmentVisualRemove(string lookupKey)
        {
            var value = GetSelectedSubsystemAttachmentBlock(lookupKey);
            if (value == null) return;

            var subsystem = IDUtility.GetEquipmentEntity(editSystemID);
            var subsystemData = subsystem.dataLinkSubsystem.data;
            subsystemData.attachmentsProcessed.Remove(lookupKey);
            EditVisualRefresh();
        }

        /// <summary>
        /// Clears every processed attachment on the blueprint. An already empty dictionary is
        /// reported and left alone. Saving afterwards does not copy the empty dictionary, as
        /// EditSubsystemAttachmentSave skips empty collections.
        /// </summary>
        [Command]
        public static void EditSubsystemAttachmentVisualRemoveAll()
        {
            if (!IsInSubsystemEditing())
            {
                EditExit();
                return;
            }

            var subsystem = IDUtility.GetEquipmentEntity(editSystemID);
            var subsystemData = subsystem.dataLinkSubsystem.data;
            if (subsystemData.attachmentsProcessed == null || subsystemData.attachmentsProcessed.Count == 0)
            {
                QuantumConsole.Instance.LogToConsole($"Subsystem {subsystemData.key} has no attachments already", true);
                return;
            }

            subsystemData.attachmentsProcessed.Clear();
            EditVisualRefresh();
        }

        /// <summary>
        /// Same as RemoveAll, but for the processed legacy visual key list instead of the
        /// attachments.
        /// </summary>
        [Command]
        public static void EditSubsystemAttachmentVisualRemoveLegacy()
        {
            if (!IsInSubsystemEditing())
            {
                EditExit();
                return;
            }

            var subsystem = IDUtility.GetEquipmentEntity(editSystemID);
            var subsystemData = subsystem.dataLinkSubsystem.data;
            if (subsystemData.visualsProcessed == null || subsystemData.visualsProcessed.Count == 0)
            {
                QuantumConsole.Instance.LogToConsole($"Subsystem {subsystemData.key} has no legacy visuals already", true);
                return;
            }

            subsystemData.visualsProcessed.Clear();
            EditVisualRefresh();
        }

        /// <summary>
        /// Sets the position absolutely, using mode 0 with offset false. The Offset variant below
        /// passes true.
        /// </summary>
        [Command]
        public static void EditSubsystemAttachmentPosition(string lookupKey, Vector3 position)
        {
            EditSubsystemVector(lookupKey, 0, false, position);
        }

        [Command]
        public static void EditSubsystemAttachmentPositionOffset(string lookupKey, Vector3 position)
        {
            EditSubsystemVector(lookupKey, 0, true, position);
        }

        /// <summary>
        /// Changes one axis only. The axis name is passed through to SetVectorAxis unchanged.
        /// </summary>
        [Command]
        public static void EditSubsystemAttachmentPositionAxis(string lookupKey, string axis, float position)
        {
            EditSubsystemVectorAxis(lookupKey, 0, false, position, axis);
        }

        [Command]
        public static void EditSubsystemAttachmentPositionAxisOffset(string lookupKey, string axis, float position)
        {
            EditSubsystemVectorAxis(lookupKey, 0, true, position, axis);
        }

        /// <summary>
        /// The only command that uses mode -1, always paired with offset true. The value and axis
        /// go to SetVectorAxis unchanged.
        /// </summary>
        [Command]
        public static void EditSubsystemAttachmentPositionAxisOffsetLocal(string lookupKey, string axis, float position)
        {
            EditSubsystemVectorAxis(lookupKey, -1, true, position, axis);
        }

        /// <summary>
        /// Rotation commands use mode 1 and follow the same set and offset pattern as position.
        /// </summary>
        [Command]
        public static void EditSubsystemAttachmentRotation(string lookupKey, Vector3 rotation)
        {
            EditSubsystemVector(lookupKey, 1, false, rotation);
        }

        [Command]
        public static void EditSubsystemAttachmentRotationOffset(string lookupKey, Vector3 rotation)
        {
            EditSubsystemVector(lookupKey, 1, true, rotation);
        }

        [Command]
        public static void EditSubsystemAttachmentRotationAxis(string lookupKey, string axis, float rotation)
        {
            EditSubsystemVectorAxis(lookupKey, 1, false, rotation, axis);
        }

        [Command]
        public static void EditSubsystemAttachmentRotationAxisOffset(string lookupKey, string axis, float rotation)
        {
            EditSubsystemVectorAxis(lookupKey, 1, true, rotation, axis);
        }

        /// <summary>
        /// Uniform scale spreads one value over all three axes, so 1.5 becomes (1.5, 1.5, 1.5). It
        /// then goes through the mode 2 absolute path.
        /// </summary>
        [Command]
        public static void EditSubsystemAttachmentScale(string lookupKey, float scaleUniform)
        {
            EditSubsystemVector(lookupKey, 2, false, new Vector3(scaleUniform, scaleUniform, scaleUniform));
        }

        [Command]
        public static void EditSubsystemAttachmentScale(string lookupKey, Vector3 scale)
        {
            EditSubsystemVector(lookupKey, 2, false, scale);
        }

        [Command]
        public static void EditSubsystemAttachmentScaleOffset(string lookupKey, Vector3 scale)
        {
            EditSubsystemVector(lookupKey, 2, true, scale);
        }

        [Command]
        public static void EditSubsystemAttachmentScaleAxis(string lookupKey, string axis, float scale)
        {
            EditSubsystemVectorAxis(lookupKey, 2, false, scale, axis);
        }

        [Command]
        public static void EditSubsystemAttachmentScaleAxisOffset(string lookupKey, string axis, float scale)
        {
            EditSubsystemVectorAxis(lookupKey, 2, true, scale, axis);
        }

        /// <summary>
        /// Mirror is called with the axis alone here. MirrorLocal below also passes false as a
        /// second argument.
        /// </summary>
        [Command]
        public static void EditSubsystemAttachmentMirror(string lookupKey, string axis)
        {
            var attachmentBlock = GetSelectedSubsystemAttachmentBlock(lookupKey);
            if (attachmentBlock == null) return;

            attachmentBlock.Mirror(axis);
            EditVisualRefresh(lookupKey);
        }

        [Command]
        public static void EditSubsystemAttachmentMirrorLocal(string lookupKey, string axis)
        {
            var attachmentBlock = GetSelectedSubsystemAttachmentBlock(lookupKey);
            if (attachmentBlock == null) return;

            attachmentBlock.Mirror(axis, false);
            EditVisualRefresh(lookupKey);
        }

        /// <summary>
        /// Shared path for the position, rotation and scale wrappers. The wrappers pass mode 0 for
        /// position, 1 for rotation and 2 for scale, and offset selects between their set and
        /// offset variants. It is also a command itself, so any mode typed by hand reaches
        /// SetVector unchanged.
        /// </summary>
        [Command]
        public static void EditSubsystemVector(string lookupKey, int mode, bool offset, Vector3 input)
        {
            var attachmentBlock = GetSelectedSubsystemAttachmentBlock(lookupKey);
            if (attachmentBlock == null) return;

            attachmentBlock.SetVector(mode, offset, input);
            EditVisualRefresh(lookupKey);
        }

        /// <summary>
        /// Axis version of EditSubsystemVector. The wrappers use the same mode numbers as above,
        /// plus -1 for the local position offset.
        /// </summary>
        [Command]
        public static void EditSubsystemVectorAxis(string lookupKey, int mode, bool offset, float input, string axis)
        {
            var attachmentBlock = GetSelectedSubsystemAttachmentBlock(lookupKey);
            if (attachmentBlock == null) return;

            attachmentBlock.SetVectorAxis(mode, offset, input, axis);
            EditVisualRefresh(lookupKey);
        }

        /// <summary>
        /// Returns the attachment named by editAttachmentKeyLast, using the same checks and logging
        /// as the keyed overload.
        /// </summary>
        public static DataBlockSubsystemAttachment GetSelectedSubsystemAttachmentBlock()
        {
            return GetSelectedSubsystemAttachmentBlock(editAttachmentKeyLast);
        }

        /// <summary>
        /// Central lookup used by the attachment commands. It first runs IsInSubsystemEditing,
        /// which is silent on failure. It then requires a non-empty key and an existing subsystem
        /// data and attachment dictionary, and finally the key itself, logging each failure and
        /// returning null. A successful lookup records the key in editAttachmentKeyLast, so even a
        /// read-only lookup changes the selection.
        /// </summary>
        public static DataBlockSubsystemAttachment GetSelectedSubsystemAttachmentBlock(string lookupKey)
        {
            if (!IsInSubsystemEditing()) return null;

            var subsystem = IDUtility.GetEquipmentEntity(editSystemID);
            var subsystemData = subsystem.dataLinkSubsystem.data;
            if (String.IsNullOrEmpty(lookupKey) || subsystemData == null || subsystemData.attachmentsProcessed == null)
            {
                QuantumConsole.Instance.LogToConsole($"Lookup key {lookupKey} is null or empty or attachment collection on subsystem {IDUtility.ToLog(subsystem)} couldn't be found", true);
                return null;
            }

            if (!subsystemData.attachmentsProcessed.TryGetValue(lookupKey, out var value))
            {
                QuantumConsole.Instance.LogToConsole($"Couldn't find attachment with lookup key {lookupKey} in subsystem blueprint {subsystemData.key}", true);
                return null;
            }

            editAttachmentKeyLast = lookupKey;
            return value;
        }

        /// <summary>
        /// Prints the given attachment when a key is passed, using the keyed dump, which also
        /// copies it to the clipboard. It then asks the customization view to rebuild the
        /// subsystem's model at its socket and hardpoint. A subsystem with no parent part is not
        /// rebuilt, and a part that is not mounted on a unit passes a null socket.
        /// </summary>
        public static void EditVisualRefresh(string attachmentKeyLogged = null)
        {
            if (!String.IsNullOrEmpty(attachmentKeyLogged))
            {
                EditSubsystemAttachmentDump(attachmentKeyLogged);
            }

            var subsystem = IDUtility.GetEquipmentEntity(editSystemID);
            if (subsystem != null && subsystem.hasSubsystemParentPart)
            {
                var hardpoint = subsystem.subsystemParentPart.hardpoint;
                var partEntity = IDUtility.GetEquipmentEntity(subsystem.subsystemParentPart.equipmentID);
                var socket = partEntity.hasPartParentUnit ? partEntity.partParentUnit.socket : null;
                CIViewBaseCustomizationRoot.ins.UpdateSubsystemModel(socket, hardpoint, subsystem.id.id, true);
            }
        }

        /// <summary>
        /// Returns editing to the "nothing selected" state, so the attachment commands fail their
        /// gate until EditSubsystem succeeds again.
        /// </summary>
        private static void EditExit()
        {
            editSystemID = IDUtility.invalidID;
            editAttachmentKeyLast = null;
        }

        /// <summary>
        /// Spawns subsystems with no blueprint filter. The overload below narrows the spawn to
        /// blueprint keys that match the given filter.
        /// </summary>
        [Command]
        public static void InvSpawnSubsystems()
        {
            if (!IsAtBaseOrOverworld()) return;
            UtilityCheatInventory.SpawnSubsystems();
        }

        [Command]
        public static void InvSpawnSubsystems([DataLinkerAutocomplete(typeof(DataContainerSubsystem))] string blueprintKeyFilter)
        {
            if (!IsAtBaseOrOverworld()) return;
            UtilityCheatInventory.SpawnSubsystems(blueprintKeyFilter);
        }

        /// <summary>
        /// An unknown blueprint key returns silently, before UtilityCheatInventory is called.
        /// </summary>
        [Command]
        public static void InvSpawnSubsystem([DataLinkerAutocomplete(typeof(DataContainerSubsystem))] string blueprintKey)
        {
            if (!IsAtBaseOrOverworld()) return;

            var subsystemData = DataMultiLinkerSubsystem.GetEntry(blueprintKey);
            if (subsystemData == null) return;

            UtilityCheatInventory.SpawnSubsystem(blueprintKey);
        }

        /// <summary>
        /// Level and rating are used as both minimum and maximum, so every spawned part has exactly
        /// that level and rating. "body_set" is passed as the preset key filter.
        /// </summary>
        [Command]
        public static void InvSpawnPartsBodies(int level, int rating)
        {
            if (!IsAtBaseOrOverworld()) return;
            UtilityCheatInventory.SpawnParts(level, level, rating, rating, "body_set");
        }

        /// <summary>
        /// The key is appended to "body_set_", so key k filters on "body_set_k".
        /// </summary>
        [Command]
        public static void InvSpawnPartsBodies(string bodySetKey, int level, int rating)
        {
            if (!IsAtBaseOrOverworld()) return;
            UtilityCheatInventory.SpawnParts(level, level, rating, rating, $"body_set_{bodySetKey}");
        }

        /// <summary>
        /// Spawns weapon parts at exactly one level and rating, using "wpn_" as the filter.
        /// </summary>
        [Command]
        public static void InvSpawnPartsWeapons(int level, int rating)
        {
            if (!IsAtBaseOrOverworld()) return;
            UtilityCheatInventory.SpawnParts(level, level, rating, rating, $"wpn_");
        }

        /// <summary>
        /// The filter text follows "wpn_", so a filter f becomes "wpn_f".
        /// </summary>
        [Command]
        public static void InvSpawnPartsWeapons(string weaponFilter, int level, int rating)
        {
            if (!IsAtBaseOrOverworld()) return;
            UtilityCheatInventory.SpawnParts(level, level, rating, rating, $"wpn_{weaponFilter}");
        }

        /// <summary>
        /// Makes three unfiltered spawns at level 1, one for each rating: 1, 2 and 3.
        /// </summary>
        [Command]
        public static void InvSpawnPartsAllRatings()
        {
            if (!IsAtBaseOrOverworld()) return;
            UtilityCheatInventory.SpawnParts(1, 1, 1, 1, null);
            UtilityCheatInventory.SpawnParts(1, 1, 2, 2, null);
            UtilityCheatInventory.SpawnParts(1, 1, 3, 3, null);
        }

        /// <summary>
        /// Spawns unfiltered parts across levels 1 to 20, all at rating 1.
        /// </summary>
        [Command]
        public static void InvSpawnPartsAllLevels()
        {
            if (!IsAtBaseOrOverworld()) return;
            UtilityCheatInventory.SpawnParts(1, 20, 1, 1, null);
        }

        /// <summary>
        /// Passes the level and rating ranges straight through with no preset filter. The order is
        /// levelMin, levelMax, ratingMin, ratingMax.
        /// </summary>
        [Command]
        public static void InvSpawnParts(int levelMin, int levelMax, int ratingMin, int ratingMax)
        {
            if (!IsAtBaseOrOverworld()) return;
            UtilityCheatInventory.SpawnParts(levelMin, levelMax, ratingMin, ratingMax, null);
        }

        [Command]
        public static void InvSpawnParts([DataLinkerAutocomplete(typeof(DataContainerPartPreset))] string presetKeyFilter, int levelMin, int levelMax, int ratingMin, int ratingMax)
        {
            if (!IsAtBaseOrOverworld()) return;
            UtilityCheatInventory.SpawnParts(levelMin, levelMax, ratingMin, ratingMax, presetKeyFilter);
        }

        /// <summary>
        /// Spawns filtered presets at level 1 and rating 1.
        /// </summary>
        [Command]
        public static void InvSpawnParts([DataLinkerAutocomplete(typeof(DataContainerPartPreset))] string presetKeyFilter)
        {
            if (!IsAtBaseOrOverworld()) return;
            UtilityCheatInventory.SpawnParts(1, 1, 1, 1, presetKeyFilter);
        }

        /// <summary>
        /// Spawns one preset at the given level and rating. An unknown key returns silently.
        /// </summary>
        [Command]
        public static void InvSpawnPart([DataLinkerAutocomplete(typeof(DataContainerPartPreset))] string presetKey, int level, int rating)
        {
            if (!IsAtBaseOrOverworld()) return;

            var presetData = DataMultiLinkerPartPreset.GetEntry(presetKey);
            if (presetData == null) return;

            UtilityCheatInventory.SpawnPart(presetKey, level, rating);
        }

        [Command]
        public static void InvSpawnPart([DataLinkerAutocomplete(typeof(DataContainerPartPreset))] string presetKey)
        {
            if (!IsAtBaseOrOverworld()) return;

            var presetData = DataMultiLinkerPartPreset.GetEntry(presetKey);
            if (presetData == null) return;

            UtilityCheatInventory.SpawnPart(presetKey, 1, 1);
        }

        /// <summary>
        /// Logs the text that GenerateToText produces for the preset at this rating. Nothing is
        /// added to the inventory.
        /// </summary>
        [Command]
        public static void InvGeneratePart([DataLinkerAutocomplete(typeof(DataContainerPartPreset))] string presetKey, int rating)
        {
            if (!IsAtBaseOrOverworld()) return;

            var presetData = DataMultiLinkerPartPreset.GetEntry(presetKey);
            if (presetData == null) return;

            string partYAML = presetData.GenerateToText(rating, true);
            QuantumConsole.Instance.LogToConsole(partYAML + "\n", true);
        }

        [Command]
        public static void InvClear()
        {
            if (!IsAtBaseOrOverworld()) return;
            UtilityCheatInventory.ClearInventory();
            QuantumConsole.Instance.LogToConsole("Inventory cleared", true);
        }

        /// <summary>
        /// Logs every resource definition as its key followed by its display name.
        /// </summary>
        [Command]
        public static void ResourcesList()
        {
            if (!IsAtBaseOrOverworld()) return;

            foreach (var kvp in DataMultiLinkerResource.data)
            {
                var data = kvp.Value;
                QuantumConsole.Instance.LogToConsole($"- {data.key} ({data.textName})", true);
            }
        }

        /// <summary>
        /// Adds each resource's debugAmount to the player base inventory and logs the change in the
        /// rounded amount. For example, a resource at 10 with a debugAmount of 50 that reads 60
        /// afterwards logs 50. If the rounded value does not move, nothing is logged for that
        /// resource. Open workshop and parts views are refreshed at the end.
        /// </summary>
        [Command]
        public static void AddResourcesAll()
        {
            if (!IsAtBaseOrOverworld()) return;

            var persistentEntity = IDUtility.playerBasePersistent;
            if (persistentEntity == null || !persistentEntity.hasInventoryResources) return;

            var inventoryResources = persistentEntity.inventoryResources.s;
            foreach (var kvp in DataMultiLinkerResource.data)
            {
                string key = kvp.Key;
                var data = kvp.Value;
                int valuePre = data.debugAmount;
                int value = EquipmentUtility.GetResourceInInventoryRounded(persistentEntity, key);
                EquipmentUtility.ModifyResourceInInventory(persistentEntity, key, valuePre);
                int valuePost = EquipmentUtility.GetResourceInInventoryRounded(persistentEntity, key);
                if (valuePost != value)
                {
                    int valueDifference = valuePost - value;
                    QuantumConsole.Instance.LogToConsole($"- Modified {data.key} ({data.textName}): {valueDifference}", true);
                }
            }

            if (CIViewBaseWorkshopV2.ins != null && CIViewBaseWorkshopV2.ins.IsEntered()) CIViewBaseWorkshopV2.ins.RefreshList();
            if (CIViewBaseParts.ins != null && CIViewBaseParts.ins.IsEntered()) CIViewBaseParts.ins.RedrawStatus();
        }

        /// <summary>
        /// Adds the resource's own debugAmount through the two-argument overload. An unknown key is
        /// reported here, before any change is made.
        /// </summary>
        [Command]
        public static void AddResource([DataLinkerAutocomplete(typeof(DataContainerResource))] string key)
        {
            if (!IsAtBaseOrOverworld()) return;

            var resourceData = DataMultiLinkerResource.GetEntry(key);
            if (resourceData == null)
            {
                QuantumConsole.Instance.LogToConsole($"- Couldn't find resource named {key}", true);
                return;
            }

            AddResource(key, resourceData.debugAmount);
        }

        /// <summary>
        /// Passes the amount unchanged to ModifyResourceInInventory. The logged figure is the
        /// change in the rounded inventory value, not the amount requested, and nothing is logged
        /// when the rounded value stays the same. IssueWorkshopResources calls this once per input,
        /// so each call repeats the gate and the UI refresh.
        /// </summary>
        [Command]
        public static void AddResource([DataLinkerAutocomplete(typeof(DataContainerResource))] string key, int amount)
        {
            if (!IsAtBaseOrOverworld()) return;

            var persistentEntity = IDUtility.playerBasePersistent;
            if (persistentEntity == null || !persistentEntity.hasInventoryResources) return;

            var resourceData = DataMultiLinkerResource.GetEntry(key);
            if (resourceData == null)
            {
                QuantumConsole.Instance.LogToConsole($"- Couldn't find resource named {key}", true);
                return;
            }

            int value = EquipmentUtility.GetResourceInInventoryRounded(persistentEntity, key);
            EquipmentUtility.ModifyResourceInInventory(persistentEntity, key, amount);
            int valueNow = EquipmentUtility.GetResourceInInventoryRounded(persistentEntity, key);
            if (valueNow != value)
            {
                int valueModif = valueNow - value;
                QuantumConsole.Instance.LogToConsole($"- Modified {resourceData.key} ({resourceData.textName}): {valueModif}", true);
            }

            if (CIViewBaseWorkshopV2.ins != null && CIViewBaseWorkshopV2.ins.IsEntered()) CIViewBaseWorkshopV2.ins.RefreshList();
            if (CIViewBaseParts.ins != null && CIViewBaseParts.ins.IsEntered()) CIViewBaseParts.ins.RedrawStatus();
        }

        /// <summary>
        /// Flips the lock on the key, then reports the state read back afterwards. The log text
        /// says a locked resource cannot be subtracted from.
        /// </summary>
        [Command]
        public static void ToggleResourceLock([DataLinkerAutocomplete(typeof(DataContainerResource))] string key)
        {
            if (!IsAtBaseOrOverworld()) return;

            var persistentEntity = IDUtility.playerBasePersistent;
            if (persistentEntity == null || !persistentEntity.hasInventoryResources) return;

            var resourceData = DataMultiLinkerResource.GetEntry(key);
            if (resourceData == null)
            {
                QuantumConsole.Instance.LogToConsole($"- Couldn't find resource named {key}", true);
                return;
            }

            EquipmentUtility.ToggleResourceLock(key);
            bool lockNow = EquipmentUtility.IsResourceLocked(key);
            QuantumConsole.Instance.LogToConsole($"Resource {key} now {(lockNow ? "locked (can't be subtracted from)" : "unlocked")}", true);
        }

        /// <summary>
        /// Works with no filter, so resources are issued for every workshop project.
        /// </summary>
        [Command]
        public static void IssueWorkshopResources()
        {
            IssueWorkshopResources(null);
        }

        /// <summary>
        /// For each workshop project whose key contains the filter, adds all of its input resources
        /// through AddResource. A null or empty filter matches every project. Projects with no
        /// inputs are skipped without a message. Inputs shared by several projects add up, so two
        /// projects that each need 5 of one resource add 10.
        /// </summary>
        [Command]
        public static void IssueWorkshopResources([DataLinkerAutocomplete(typeof(DataContainerWorkshopProject))] string filter)
        {
            if (!IsAtBaseOrOverworld()) return;

            var persistentEntity = IDUtility.playerBasePersistent;
            if (persistentEntity == null || !persistentEntity.hasInventoryResources) return;

            var inventoryResources = persistentEntity.inventoryResources.s;
            bool filterActive = !String.IsNullOrEmpty(filter);
            foreach (var kvp in DataMultiLinkerWorkshopProject.data)
            {
                // string.Contains is ordinal and case-sensitive, so the filter "abc" matches
                // "abc_1" and "x_abc" but not "ABC".
                if (filterActive && !kvp.Key.Contains(filter)) continue;

                var data = kvp.Value;
                if (data == null || data.inputResources == null || data.inputResources.Count == 0) continue;

                QuantumConsole.Instance.LogToConsole($"Adding resources for workshop project {data.key} ({data.textName}):", true);
                foreach (var entry in data.inputResources)
                {
                    AddResource(entry.key, entry.amount);
                }
            }
        }

        [Command]
        public static void IssueWorkshopCharges()
        {
            IssueWorkshopCharges(null);
        }

        /// <summary>
        /// Adds one charge for each matching project key, creating the entry at 1 when it is
        /// missing. Unlike IssueWorkshopResources, only a null project value is skipped, so
        /// projects with no input resources still get a charge. Calling it twice leaves matching
        /// keys at two more than before.
        /// </summary>
        [Command]
        public static void IssueWorkshopCharges([DataLinkerAutocomplete(typeof(DataContainerWorkshopProject))] string filter)
        {
            if (!IsAtBaseOrOverworld()) return;

            var persistentEntity = IDUtility.playerBasePersistent;
            if (persistentEntity == null || !persistentEntity.hasInventoryWorkshopCharges) return;

            var inventoryWorkshopCharges = persistentEntity.inventoryWorkshopCharges.s;
            bool filterActive = !String.IsNullOrEmpty(filter);
            foreach (var kvp in DataMultiLinkerWorkshopProject.data)
            {
                if (filterActive && !kvp.Key.Contains(filter)) continue;

                var data = kvp.Value;
                if (data == null) continue;

                string key = kvp.Key;
                if (inventoryWorkshopCharges.ContainsKey(key))
                {
                    inventoryWorkshopCharges[key] += 1;
                }
                else
                {
                    inventoryWorkshopCharges.Add(key, 1);
                }

                QuantumConsole.Instance.LogToConsole($"- Added workshop charge: {key}", true);
            }

            if (CIViewBaseWorkshopV2.ins != null && CIViewBaseWorkshopV2.ins.IsEntered()) CIViewBaseWorkshopV2.ins.RefreshList();
        }
        
        [Command]
        public static void InstallBasePartsAll()
        {
            InstallBasePartsFiltered(null);
        }

        /// <summary>
        /// Installs enough copies of each matching base part to reach its limit. For example, a
        /// part with limit 3 and 1 installed gets 2 TryInstallPart calls, adding 2 to count and 1
        /// to countUnique. Parts already at or above their limit are skipped. The filter is matched
        /// against the part block's key field, not the dictionary key.
        /// </summary>
        [Command]
        public static void InstallBasePartsFiltered([DataLinkerAutocomplete(typeof(DataContainerBasePart))] string partKeyFilter)
        {
            if (!IsAtBaseOrOverworld()) return;

            bool filterActive = !String.IsNullOrEmpty(partKeyFilter);
            var baseParts = DataMultiLinkerBasePart.data;
            var overworldContext = Contexts.sharedInstance.overworld;
            var installedParts = overworldContext.hasBasePartsInstalled ? overworldContext.basePartsInstalled.s : null;
            bool hasInstalledParts = (installedParts != null) && (installedParts.Count > 0);

            int count = 0;
            int countUnique = 0;
            foreach (var kvp in baseParts)
            {
                string key = kvp.Key;
                var partBlock = kvp.Value;

                if (filterActive && !partBlock.key.Contains(partKeyFilter)) continue;

                // A missing installed collection, or a key not in it, counts as zero installed.
                int amountInstalled = hasInstalledParts && installedParts.ContainsKey(key) ? installedParts[key] : 0;
                int amountLimit = partBlock.limit;
                if (amountInstalled >= amountLimit) continue;

                int countRequired = (amountLimit - amountInstalled);
                count += countRequired;
                countUnique++;
                for (int i = 0; i < countRequired; i++)
                {
                    BasePartUtility.TryInstallPart(partBlock);
                }
                // The count logged is the limit itself, not a value read back after installing.
                QuantumConsole.Instance.LogToConsole($"- Installed {partBlock.key} ({partBlock.ui?.textName ?? "?"}) | New count: {amountLimit}", true);
            }

            // count is 0 when nothing matched the filter or every matching part was already at its
            // limit. Both cases are reported with the same message.
            if (count == 0)
            {
                QuantumConsole.Instance.LogToConsole(filterActive ? $"Failed to find any parts matching filter {partKeyFilter}" : $"Failed to find any parts", true);
            }
            else
            {
                QuantumConsole.Instance.LogToConsole(filterActive ? $"Installed {countUnique} unique parts ({count} total) matching filter {partKeyFilter}" : $"Installed {countUnique} unique parts ({count} total)", true);
            }

            // Flags the unlocked base abilities for refresh and recomputes base stats after the
            // batch. This happens even when nothing was installed.
            overworldContext.isBaseAbilitiesUnlockedRefresh = true;
            BasePartUtility.RefreshBaseStats();

            if (CIViewBaseParts.ins.IsEntered()) CIViewBaseParts.ins.RedrawGrid(false);
        }

        /// <summary>
        /// Installs a single copy when the part is below its limit, then refreshes abilities, stats
        /// and the parts grid. The logged count is the amount before installing plus one, so 2 of 3
        /// is reported as 3.
        /// </summary>
        [Command]
        public static void InstallBasePart([DataLinkerAutocomplete(typeof(DataContainerBasePart))] string partKey)
        {
            if (!IsAtBaseOrOverworld()) return;

            var partData = DataMultiLinkerBasePart.GetEntry(partKey, false);
            if (partData == null)
            {
                QuantumConsole.Instance.LogToConsole($"Failed to find part named {partKey}", true);
                return;
            }

            var overworldContext = Contexts.sharedInstance.overworld;
            var installedParts = overworldContext.hasBasePartsInstalled ? overworldContext.basePartsInstalled.s : null;
            bool hasInstalledParts = (installedParts != null) && (installedParts.Count > 0);
            int amountInstalled = hasInstalledParts && installedParts.ContainsKey(partKey) ? installedParts[partKey] : 0;
            int amountLimit = partData.limit;
            if (amountInstalled >= amountLimit)
            {
                QuantumConsole.Instance.LogToConsole($"This part is at limit: {amountInstalled} / {amountLimit}", true);
                return;
            }

            BasePartUtility.TryInstallPart(partData);
            overworldContext.isBaseAbilitiesUnlockedRefresh = true;
            BasePartUtility.RefreshBaseStats();

            if (CIViewBaseParts.ins.IsEntered()) CIViewBaseParts.ins.RedrawGrid(false);
            QuantumConsole.Instance.LogToConsole($"- Installed {partData.key} ({partData.ui?.textName ?? "?"}) | New count: {amountInstalled + 1}", true);
        }

        [Command]
        public static void RemoveBasePartsAll()
        {
            RemoveBasePartsFiltered(null);
        }

        /// <summary>
        /// Removes every installed copy of each part whose key contains the filter, or of all parts
        /// when the filter is empty. Keys are gathered into a set first and removed in a second
        /// loop, so the installed collection is not changed while it is being enumerated.
        /// </summary>
        [Command]
        public static void RemoveBasePartsFiltered([DataLinkerAutocomplete(typeof(DataContainerBasePart))] string partKeyFilter)
        {
            if (!IsAtBaseOrOverworld()) return;

            bool filterActive = !String.IsNullOrEmpty(partKeyFilter);
            var overworldContext = Contexts.sharedInstance.overworld;
            var installedParts = overworldContext.hasBasePartsInstalled ? overworldContext.basePartsInstalled.s : null;
            bool hasInstalledParts = (installedParts != null) && (installedParts.Count > 0);
            // A missing or empty installed collection ends the command here, before any stats
            // refresh or grid redraw.
            if (installedParts == null || installedParts.Count <= 0)
            {
                QuantumConsole.Instance.LogToConsole("Mobile base has no currently installed parts", true);
                return;
            }

            HashSet<string> partKeysToRemove = new HashSet<string>();
            foreach (var kvp in installedParts)
            {
                string key = kvp.Key;
                if (filterActive && !key.Contains(partKeyFilter)) continue;

                var partData = DataMultiLinkerBasePart.GetEntry(key, false);
                partKeysToRemove.Add(key);
                QuantumConsole.Instance.LogToConsole($"- Removed {partData.key} ({partData.ui?.textName ?? "?"})", true);
            }

            foreach (var key in partKeysToRemove)
            {
                installedParts.Remove(key);
            }

            // The same collection is written back through ReplaceBasePartsInstalled after being
            // changed in place.
            overworldContext.ReplaceBasePartsInstalled(installedParts);

            if (partKeysToRemove.Count == 0)
            {
                QuantumConsole.Instance.LogToConsole(filterActive ? $"Failed to find any parts matching filter {partKeyFilter}" : $"Failed to find any parts to remove", true);
            }
            else
            {
                QuantumConsole.Instance.LogToConsole(filterActive ? $"Removed {partKeysToRemove.Count} parts matching filter {partKeyFilter}" : $"Removed {partKeysToRemove.Count} parts", true);
            }

            overworldContext.isBaseAbilitiesUnlockedRefresh = true;
            BasePartUtility.RefreshBaseStats();

            if (CIViewBaseParts.ins.IsEntered()) CIViewBaseParts.ins.RedrawGrid(false);
        }

        /// <summary>
        /// Removes one copy of the part. The entry is deleted at a count of 1 rather than set to 0,
        /// so stored counts stay positive: 3 becomes 2, and 1 removes the key.
        /// </summary>
        [Command]
        public static void RemoveBasePart([DataLinkerAutocomplete(typeof(DataContainerBasePart))] string partKey)
        {
            if (!IsAtBaseOrOverworld()) return;

            var partData = DataMultiLinkerBasePart.GetEntry(partKey, false);
            if (partData == null)
            {
                QuantumConsole.Instance.LogToConsole($"Failed to find part named {partKey}", true);
                return;
            }

            var overworldContext = Contexts.sharedInstance.overworld;
            var installedParts = overworldContext.hasBasePartsInstalled ? overworldContext.basePartsInstalled.s : null;
            bool hasInstalledParts = (installedParts != null) && (installedParts.Count > 0);
            int amountInstalled = hasInstalledParts && installedParts.ContainsKey(partKey) ? installedParts[partKey] : 0;
            if (!hasInstalledParts || amountInstalled <= 0)
            {
                QuantumConsole.Instance.LogToConsole($"Part {partKey} is not currently installed", true);
                return;
            }

            if (amountInstalled == 1)
            {
                installedParts.Remove(partKey);
            }
            else
            {
                installedParts[partKey] = amountInstalled - 1;
            }

            overworldContext.ReplaceBasePartsInstalled(installedParts);
            overworldContext.isBaseAbilitiesUnlockedRefresh = true;
            BasePartUtility.RefreshBaseStats();

            if (CIViewBaseParts.ins.IsEntered()) CIViewBaseParts.ins.RedrawGrid(false);
            QuantumConsole.Instance.LogToConsole($"- Removed {partData.key} ({partData.ui?.textName ?? "?"}) | New count: {amountInstalled - 1}", true);
        }

        /// <summary>
        /// Logs every known base part as installed over limit, marking preinstalled parts. For
        /// example: "- key (name): 1 / 3  | Preinstalled". Parts that are not installed show 0. The
        /// parts grid is redrawn if it is open.
        /// </summary>
        [Command]
        public static void ListBaseParts()
        {
            if (!IsAtBaseOrOverworld()) return;

            var overworldContext = Contexts.sharedInstance.overworld;
            var baseParts = DataMultiLinkerBasePart.data;
            var installedParts = overworldContext.hasBasePartsInstalled ? overworldContext.basePartsInstalled.s : null;
            bool hasInstalledParts = (installedParts != null) && (installedParts.Count > 0);
            var partsPreinstalled = DataMultiLinkerBasePart.dataKeysPreinstalled;
            foreach (var kvp in baseParts)
            {
                string key = kvp.Key;
                var partBlock = kvp.Value;
                // Holds the part's preinstalled flag, which only controls the " | Preinstalled"
                // suffix in the log line.
                bool canBeRemoved = partBlock.preinstalled;

                bool isInstalled = BasePartUtility.IsPartInstalled(partBlock);
                int amountInstalled = hasInstalledParts && installedParts.ContainsKey(key) ? installedParts[key] : 0;
                int amountLimit = partBlock.limit;
                QuantumConsole.Instance.LogToConsole($"- {partBlock.key} ({partBlock.ui?.textName ?? "?"}): {amountInstalled} / {amountLimit} {(canBeRemoved ? $" | Preinstalled" : "")}", true);
            }

            if (CIViewBaseParts.ins.IsEntered()) CIViewBaseParts.ins.RedrawGrid(false);
        }

        [Command]
        public static void ToggleBasePartCost()
        {
            if (!IsAtBaseOrOverworld()) return;

            // A process-wide flag that stays set until the command is run again.
            BasePartUtility.skipCosts = !BasePartUtility.skipCosts;
            QuantumConsole.Instance.LogToConsole(BasePartUtility.skipCosts ? "All base part costs are now skipped" : "All base part costs are now enabled", true);
        }

        /// <summary>
        /// Clamps the speed to 0..2 before setting the UI time scale target: 5 becomes 2, -1
        /// becomes 0, and 0.5 is kept.
        /// </summary>
        [Command]
        public static void SetBaseSimulationSpeed(float timeScale)
        {
            if (!IsAtBaseOrOverworld()) return;

            var timeScaleTarget = Mathf.Clamp(timeScale, 0f, 2f);
            Contexts.sharedInstance.game.ReplaceUITimeScaleTarget(timeScaleTarget);
            QuantumConsole.Instance.LogToConsole($"Base simulation speed set to: {timeScaleTarget} ", true);
        }

        /// <summary>
        /// Restores the default speed, using 0.66 while the units or customization view is entered
        /// and 1 otherwise.
        /// </summary>
        [Command]
        public static void ResetBaseSimulationSpeed()
        {
            if (!IsAtBaseOrOverworld()) return;

            float scale = 1f;
            if (CIViewBaseUnits.ins.IsEntered() || CIViewBaseCustomizationRoot.ins.IsEntered())
            {
                scale = 0.66f;
            }
            else
            {
                scale = 1f;
            }

            Contexts.sharedInstance.game.ReplaceUITimeScaleTarget(scale);
            QuantumConsole.Instance.LogToConsole($"Base simulation speed reset to: {scale}", true);
        }

        /// <summary>
        /// Stopping needs the base state, while InventoryRotationStart below also accepts the
        /// overworld.
        /// </summary>
        [Command]
        public static void InventoryRotationStop()
        {
            if (!IsAtBase()) return;

            EquipmentVisualHelper.StopRotation();
        }

        [Command]
        public static void InventoryRotationStart()
        {
            if (!IsAtBaseOrOverworld()) return;

            EquipmentVisualHelper.StartRotation();
        }

        /// <summary>
        /// Guard for the screenshot run: while it is not null, IsUtilityCoroutineAvailable refuses
        /// to start another run. OnUtilityCoroutineEnd clears it and also switches DebugHelper
        /// console logging back off.
        /// </summary>
        private static Coroutine utilityCoroutine = null;
        private static bool IsUtilityCoroutineAvailable()
        {
            if (utilityCoroutine != null)
            {
                QuantumConsole.Instance.LogToConsole("Another asynchronous operation is ongoing, can't start a new one!", true);
                return false;
            }

            return true;
        }

        private static void OnUtilityCoroutineEnd()
        {
            DebugHelper.logToConsole = false;
            utilityCoroutine = null;
        }

        /// <summary>
        /// Checks the state and starts ScreenshotInventoryListIE on the base helper object, which
        /// then runs the capture. Each early failure calls OnUtilityCoroutineEnd so console logging
        /// is turned off again. lossless picks PNG over JPG, appendIndex and appendDateTime add to
        /// each file name, and cropList keeps the right two thirds of the screen.
        /// </summary>
        [Command]
        public static void ScreenshotInventoryList(string folderName, bool lossless, bool appendIndex, bool appendDateTime, bool cropList)
        {
            if (!IsAtBase()) return;
            if (!IsUtilityCoroutineAvailable()) return;

            // Turned on before the checks below so their warnings also reach the console.
            DebugHelper.logToConsole = true;
            var root = HQHelperRoot.ins;
            if (root == null)
            {
                DebugHelper.LogWarning("Failed to find the base helper object: ensure you're in the right scene");
                OnUtilityCoroutineEnd();
                return;
            }

            if (String.IsNullOrEmpty(folderName))
            {
                DebugHelper.LogWarning("No folder name provided");
                OnUtilityCoroutineEnd();
                return;
            }

            root.StartCoroutine(ScreenshotInventoryListIE(folderName, lossless, appendIndex, appendDateTime, cropList));
        }

        /// <summary>
        /// Copies a sub-rectangle of any texture into a new Texture2D. x and y are width and height
        /// as fractions of the source, clamped to 0..1, and values at or below zero are rejected. z
        /// and w place the rectangle within the space left over, from 0 at one edge to 1 at the
        /// other. For example, 1920x1080 with (0.6666, 1, 1, 0) gives width round(1279.87) = 1280,
        /// height 1080, x = 640 and y = 0.
        /// </summary>
        private static Texture2D CropTexture(Texture texture, Vector4 normalizedInputs)
        {
            if (texture == null) return null;
            if (normalizedInputs.x <= 0f || normalizedInputs.y <= 0f)
            {
                Debug.LogWarning($"Invalid normalized inputs: {normalizedInputs}");
                return null;
            }

            int cropWidth = (int)Mathf.Round(texture.width * Mathf.Clamp01(normalizedInputs.x));
            int cropHeight = (int)Mathf.Round(texture.height * Mathf.Clamp01(normalizedInputs.y));
            float cropX = normalizedInputs.z * (texture.width - cropWidth);
            float cropY = normalizedInputs.w * (texture.height - cropHeight);
            Rect rectCrop = new Rect(cropX, cropY, cropWidth, cropHeight);

            Debug.Log($"Cropping {texture.width}x{texture.height} texture to size {normalizedInputs.x:0.##}x{normalizedInputs.y:0.##} ({cropWidth}x{cropHeight}) and offset {normalizedInputs.z:0.##}x{normalizedInputs.w} ({cropX}x{cropY})");

            // ReadPixels reads from the active render target, so the source is blitted into a
            // temporary render texture that is made active. The previous active target is kept so
            // it can be restored afterwards.
            RenderTexture mTmp = RenderTexture.active;
            RenderTexture renderTextureNew = RenderTexture.GetTemporary(texture.width, texture.height, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default, 8);
            RenderTexture.active = renderTextureNew;
            // sRGB writes are turned off for the clear and the blit, and the previous setting is
            // restored further down. The clear fills the target with transparent white before the
            // source is copied in.
            bool sRGBWritePre = GL.sRGBWrite;
            GL.sRGBWrite = false;
            GL.Clear(false, true, new Color(1f, 1f, 1f, 0f));
            Graphics.Blit(texture, renderTextureNew);

            // ReadPixels copies the crop rectangle from the active render texture to the new
            // texture's origin, and Apply uploads the result.
            Texture2D tex = new Texture2D((int)rectCrop.width, (int)rectCrop.height, TextureFormat.ARGB32, true);
            tex.filterMode = FilterMode.Point;
            tex.ReadPixels(rectCrop, 0, 0);
            tex.Apply();

            // Restores the global render state and releases the temporary texture before
            // returning, so the caller's render state is unchanged. The returned texture belongs
            // to the caller.
            GL.sRGBWrite = sRGBWritePre;
            RenderTexture.active = mTmp;
            RenderTexture.ReleaseTemporary(renderTextureNew);
            return tex;
        }

        /// <summary>
        /// Runs across several frames. It checks that the item selector is open and not empty, then
        /// for each listed item it selects it, waits, captures the screen, makes the capture
        /// opaque, optionally crops it and writes a file. The console is hidden at the start.
        /// Equipment rotation is stopped during the run and started again at the end.
        /// </summary>
        private static IEnumerator ScreenshotInventoryListIE(string folderName, bool lossless, bool appendIndex, bool appendDateTime, bool cropList = false)
        {
            var wait = new WaitForEndOfFrame();
            // Starts only after the current frame has finished rendering.
            yield return wait;

            var view = CIViewBaseCustomizationSelector.ins;
            if (view == null || !view.IsEntered())
            {
                DebugHelper.LogWarning("Item selector UI is not entered: navigate to the base and open the inventory screen");
                OnUtilityCoroutineEnd();
                yield break;
            }

            var entries = view.GetEntriesByID();
            if (entries == null || entries.Count == 0)
            {
                DebugHelper.LogWarning("Item selector UI is empty, ensure it displays at least one item first");
                OnUtilityCoroutineEnd();
                yield break;
            }

            DebugHelper.Log($"Attempting to collect screenshots of {entries.Count} items displayed through the item selector UI. Screenshots will be saved to AppData/Local/PhantomBrigade/Screenshots/{folderName}");
            QuantumConsole.Instance.Deactivate();

            // A snapshot of the entries, so changes the view makes to its own dictionary while
            // items are selected do not disturb the loop below.
            var entriesCopy = new Dictionary<int, CIHelperLoadoutEntry>();
            foreach (var kvp in entries)
            {
                entriesCopy.Add(kvp.Key, kvp.Value);
            }

            int screenshotIndex = 0;
            string pathFolder = $"{DataPathHelper.GetScreenshotFolder()}{folderName}/";
            // A failure to create the folder is only logged. The run continues, and each file
            // write then fails and is logged on its own.
            try
            {
                if (!System.IO.Directory.Exists(pathFolder))
                {
                    System.IO.Directory.CreateDirectory(pathFolder);
                }
            }
            catch (Exception e)
            {
                DebugHelper.LogWarning($"- Encountered an exception: {e}");
            }

            EquipmentVisualHelper.StopRotation();
            foreach (var kvp in entriesCopy)
            {
                // Incremented before the validity check, so skipped items still use up an index
                // and numbered file names can have gaps.
                screenshotIndex++;
                int equipmentID = kvp.Key;
                var equipmentEntry = kvp.Value;

                var item = IDUtility.GetEquipmentEntity(equipmentID);
                if (item == null || item.isDestroyed || !item.hasNameInternal) continue;

                // The item is selected through the view, then three end-of-frame waits follow
                // before the capture so the screen shows the selected item.
                view.OnEquipmentSelectionExternal(equipmentID);
                yield return wait;
                yield return wait;
                yield return wait;

                // Taken at the end of a frame, after the waits above.
                var tex = ScreenCapture.CaptureScreenshotAsTexture();
                if (tex != null)
                {
                    // Forces every pixel's alpha to 1, so the saved images carry no transparency
                    // from the rendered frame.
                    var colors = tex.GetPixels();
                    for (int i = 0, iCount = colors.Length; i < iCount; i++)
                    {
                        var color = colors[i];
                        colors[i] = color.WithAlpha(1f);
                    }
                    // SetPixels changes only the CPU copy; Apply uploads it so CropTexture's Blit
                    // reads the same opaque pixels that EncodeToPNG/JPG read.
                    tex.SetPixels(0, 0, tex.width, tex.height, colors);
                    tex.Apply();
                }

                if (cropList)
                {
                    // Keeps the right two thirds of the screen at full height: x is 0.6666, y is
                    // 1, z of 1 pushes the rectangle against the right edge, and w is 0. If
                    // cropping returns null, the uncropped capture is kept.
                    var texCrop = CropTexture(tex, new Vector4(0.6666f, 1f, 1f, 0f));
                    if (texCrop != null)
                    {
                        UnityEngine.Object.Destroy(tex);
                        tex = texCrop;
                    }
                }

                // Three more end-of-frame waits before the file is written.
                yield return wait;
                yield return wait;
                yield return wait;

                // The name begins with "SM" for subsystems and "PT" for parts. With index 7 and
                // rating 2, a subsystem with internal name n becomes "I007 SM n R2". The optional
                // date suffix uses the month.day.hour.minute.second pattern.
                string pathFile = item.isSubsystem ? $"SM {item.nameInternal.s}" : $"PT {item.nameInternal.s}";
                if (appendIndex) pathFile = $"I{screenshotIndex:000} {pathFile}";
                if (item.hasRating) pathFile = $"{pathFile} R{item.rating.i}";
                if (appendDateTime) pathFile = $"{pathFile} {DateTime.Now:MM.dd.HH.mm.ss}";

                DebugHelper.Log($"- Saving screenshot {screenshotIndex}/{entriesCopy.Count} ({pathFile})");

                // A failure to encode or write is logged, and the loop moves on to the next item.
                try
                {
                    if (lossless)
                    {
                        byte[] bytes = tex.EncodeToPNG();
                        File.WriteAllBytes(Path.Combine(pathFolder, $"{pathFile}.png"), bytes);
                    }
                    else
                    {
                        byte[] bytes = tex.EncodeToJPG();
                        File.WriteAllBytes(Path.Combine(pathFolder, $"{pathFile}.jpg"), bytes);
                    }
                }
                catch (Exception e)
                {
                    DebugHelper.LogWarning($"Encountered an exception: {e}");
                }

                // Each capture, or its cropped replacement, is destroyed once it is written.
                if (tex != null) UnityEngine.Object.Destroy(tex);
            }

            EquipmentVisualHelper.StartRotation();
            // The count in this message is the number of entries listed, skipped items included.
            DebugHelper.Log($"Done capturing {entries.Count} screenshots! Folder: AppData/Local/PhantomBrigade/Screenshots/{folderName}");
            OnUtilityCoroutineEnd();
        }
    }
}
