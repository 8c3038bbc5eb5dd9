/*
 * Rewrites the string keys stored in the loaded save data so they match the current keys of the
 * game's data entries, and prunes saved parts, hardpoints and subsystems that no longer resolve.
 * TryKeyUpgrading walks the sections of the static data container in turn: provinces, crawler
 * parts, overworld entities with their inventories, units, pilots, the world's in-progress event,
 * overworld actions, combat setup and combat actions. For keyed collections it first gathers
 * old-to-new pairs or removal targets into shared static scratch collections while enumerating. It
 * then passes them to the ProcessReplacement and ProcessRemoval overloads after the loop, because
 * changing a collection during its own enumeration throws. Those scratch collections are cleared
 * before each use, and UpgradeKeysInSubsystems also clears keysToReplace, so no caller may hold
 * pending pairs across that call.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PhantomBrigade.Data
{
    public partial class DataManagerSave : MonoBehaviour
    {
        /// <summary>
        /// Returns false only when no save data is loaded. Otherwise it upgrades everything it can
        /// reach and returns true, even when some renames were skipped or entries were deleted with
        /// a warning. Each section has its own null check, so a save that lacks a section is left
        /// as it is. Single string fields go through the one-argument GetUpgradedKey and are
        /// assigned back directly. Collection keys use the overload whose out flag marks a rename,
        /// so only changed keys reach the replacement step.
        /// </summary>
        public static bool TryKeyUpgrading()
        {
            string name = saveName;
            // Reads the static data field once into a local, so every section below works on the
            // same container reference.
            var container = data;
            if (container == null)
                return false;

            if (container.provinces != null)
            {
                // Province keys are collected first and swapped after the loop, since renaming
                // inside the foreach would invalidate the dictionary enumerator.
                keysToReplace.Clear();
                foreach (var kvp in container.provinces)
                {
                    var key = kvp.Key;
                    var keyUpgraded = DataMultiLinker<DataContainerOverworldProvinceBlueprint>.GetUpgradedKey(key, out bool upgraded);
                    if (upgraded)
                        keysToReplace.Add(key, keyUpgraded);
                }

                ProcessReplacement(container.provinces, keysToReplace);
                // Runs after the replacement, so each province is visited once under its upgraded
                // key. eventMemory is passed by ref so the callee can reassign the field itself,
                // not only edit its contents.
                foreach (var kvp in container.provinces)
                {
                    TryMemoryUpgrading(ref kvp.Value.eventMemory);
                }
            }

            if (container.crawler != null && container.crawler.partsInstalled != null)
            {
                // Installed crawler parts get the same collect-then-replace pass, with keys looked
                // up against the base part data. The stored values are moved unchanged to their
                // new keys.
                keysToReplace.Clear();
                foreach (var kvp in container.crawler.partsInstalled)
                {
                    var key = kvp.Key;
                    var keyUpgraded = DataMultiLinker<DataContainerBasePart>.GetUpgradedKey(key, out bool upgraded);
                    if (upgraded)
                        keysToReplace.Add(key, keyUpgraded);
                }

                ProcessReplacement(container.crawler.partsInstalled, keysToReplace);
            }

            if (container.overworldEntities != null)
            {
                foreach (var kvp in container.overworldEntities)
                {
                    var ent = kvp.Value;
                    if (ent != null)
                    {
                        // Blueprint, province of origin and faction branch are single string
                        // fields, so each is overwritten in place with its upgraded form.
                        ent.blueprint = DataMultiLinker<DataContainerOverworldEntityBlueprint>.GetUpgradedKey(ent.blueprint);
                        ent.provinceOfOrigin = DataMultiLinker<DataContainerOverworldProvinceBlueprint>.GetUpgradedKey(ent.provinceOfOrigin);
                        ent.factionBranch = DataMultiLinker<DataContainerOverworldFactionBranch>.GetUpgradedKey(ent.factionBranch);

                        if (ent.eventsAvailable != null)
                        {
                            // The three event collections are handled the same way, each starting
                            // from a cleared keysToReplace; a pair left over from one collection
                            // would otherwise be applied to the next.
                            keysToReplace.Clear();
                            foreach (var s in ent.eventsAvailable)
                            {
                                var key = s;
                                var keyUpgraded = DataMultiLinker<DataContainerOverworldEvent>.GetUpgradedKey(key, out bool upgraded);
                                if (upgraded)
                                    keysToReplace.Add(key, keyUpgraded);
                            }
                            ProcessReplacement(ent.eventsAvailable, keysToReplace);
                        }
                        if (ent.eventsEntered != null)
                        {
                            keysToReplace.Clear();
                            foreach (var s in ent.eventsEntered)
                            {
                                var key = s;
                                var keyUpgraded = DataMultiLinker<DataContainerOverworldEvent>.GetUpgradedKey(key, out bool upgraded);
                                if (upgraded)
                                    keysToReplace.Add(key, keyUpgraded);
                            }
                            ProcessReplacement(ent.eventsEntered, keysToReplace);
                        }
                        if (ent.eventsCompleted != null)
                        {
                            keysToReplace.Clear();
                            foreach (var s in ent.eventsCompleted)
                            {
                                var key = s;
                                var keyUpgraded = DataMultiLinker<DataContainerOverworldEvent>.GetUpgradedKey(key, out bool upgraded);
                                if (upgraded)
                                    keysToReplace.Add(key, keyUpgraded);
                            }
                            ProcessReplacement(ent.eventsCompleted, keysToReplace);
                        }

                        if (ent.eventHistory != null)
                        {
                            // History records hold their event key in a field rather than as a
                            // collection member. The key is therefore rewritten on the record
                            // directly, and no replacement pass is needed.
                            foreach (var record in ent.eventHistory)
                            {
                                var key = record.key;
                                var keyUpgraded = DataMultiLinker<DataContainerOverworldEvent>.GetUpgradedKey(key, out bool upgraded);
                                if (upgraded)
                                    record.key = keyUpgraded;
                            }
                        }

                        var inv = ent.inventory;
                        if (inv != null)
                        {
                            // Empty resource and charge dictionaries are skipped outright. Charges
                            // are keyed by workshop project, so they use that data type's renames
                            // rather than the resource renames.
                            if (inv.resources != null && inv.resources.Count > 0)
                            {
                                keysToReplace.Clear();
                                foreach (var kvpInv in inv.resources)
                                {
                                    var key = kvpInv.Key;
                                    var keyUpgraded = DataMultiLinker<DataContainerResource>.GetUpgradedKey(key, out bool upgraded);
                                    if (upgraded)
                                        keysToReplace.Add(key, keyUpgraded);
                                }
                                ProcessReplacement(inv.resources, keysToReplace);
                            }

                            if (inv.charges != null && inv.charges.Count > 0)
                            {
                                keysToReplace.Clear();
                                foreach (var kvpInv in inv.charges)
                                {
                                    var key = kvpInv.Key;
                                    var keyUpgraded = DataMultiLinker<DataContainerWorkshopProject>.GetUpgradedKey(key, out bool upgraded);
                                    if (upgraded)
                                        keysToReplace.Add(key, keyUpgraded);
                                }
                                ProcessReplacement(inv.charges, keysToReplace);
                            }

                            if (inv.parts != null)
                            {
                                // This first pass only records indexes to delete. The list is not
                                // touched until ProcessRemoval, so i keeps matching the original
                                // positions.
                                indexesToRemove.Clear();

                                for (int i = 0, iCount = inv.parts.Count; i < iCount; i++)
                                {
                                    var part = inv.parts[i];
                                    if (part == null)
                                    {
                                        indexesToRemove.Add(i);
                                        continue;
                                    }

                                    // A part with no preset is dropped. The warning names its
                                    // first subsystem, if there is one, to help identify what was
                                    // lost.
                                    if (string.IsNullOrEmpty(part.preset))
                                    {
                                        // The ternary avoids calling FirstOrDefault on a null
                                        // dictionary. When there are no systems, default yields a
                                        // pair with a null key and value, which leads to the
                                        // no-subsystems message. A first entry whose value is null
                                        // reaches the same message.
                                        var subsystemRef = part.systems != null && part.systems.Count > 0 ? part.systems.FirstOrDefault() : default;
                                        var subsystemKey = subsystemRef.Key;
                                        var subsystem = subsystemRef.Value;
                                        if (subsystem != null)
                                        {
                                            Debug.LogWarning($"Deleting part {i} in entity {kvp.Key} - no preset present (first subsystem: {subsystemKey}/{subsystem.blueprint}");
                                        }
                                        else
                                        {
                                            Debug.LogWarning($"Deleting part {i} in entity {kvp.Key} - no preset present (no subsystems)");
                                        }
                                        indexesToRemove.Add(i);
                                        continue;
                                    }
                                }

                                ProcessRemoval(inv.parts, indexesToRemove);

                                // This second pass runs over the pruned list and upgrades the
                                // parts that remain.
                                foreach (var part in inv.parts)
                                {
                                    if (part != null && !string.IsNullOrEmpty(part.preset))
                                    {
                                        // The preset is upgraded only after the empty check above.
                                        // A part is therefore kept or dropped based on whether a
                                        // preset string exists, not on whether that string
                                        // resolves to an entry.
                                        part.preset = DataMultiLinker<DataContainerPartPreset>.GetUpgradedKey(part.preset);

                                        if (part.sockets != null)
                                        {
                                            keysToReplace.Clear();
                                            foreach (var s in part.sockets)
                                            {
                                                var key = s;
                                                var keyUpgraded = DataMultiLinker<DataContainerPartSocket>.GetUpgradedKey(key, out bool upgraded);
                                                if (upgraded)
                                                    keysToReplace.Add(key, keyUpgraded);
                                            }
                                            ProcessReplacement(part.sockets, keysToReplace);
                                        }

                                        if (part.hardpoints != null)
                                        {
                                            keysToReplace.Clear();
                                            foreach (var s in part.hardpoints)
                                            {
                                                var key = s;
                                                var keyUpgraded = DataMultiLinker<DataContainerSubsystemHardpoint>.GetUpgradedKey(key, out bool upgraded);
                                                if (upgraded)
                                                    keysToReplace.Add(key, keyUpgraded);
                                            }
                                            // Renames are applied before the validity check below.
                                            // A renamed hardpoint is looked up under its new name
                                            // and is kept if that name has data.
                                            ProcessReplacement(part.hardpoints, keysToReplace);

                                            keysToRemove.Clear();
                                            foreach (var s in part.hardpoints)
                                            {
                                                var key = s;
                                                // GetEntry is called with false as its second
                                                // argument. A null result marks the hardpoint for
                                                // removal.
                                                bool invalid = DataMultiLinker<DataContainerSubsystemHardpoint>.GetEntry(key, false) == null;
                                                if (invalid)
                                                {
                                                    Debug.LogWarning("Deleting hardpoint " + key + " from part " + part.preset + " - no hardpoint data found");
                                                    keysToRemove.Add(key);
                                                }
                                            }
                                            ProcessRemoval(part.hardpoints, keysToRemove);
                                        }

                                        if (part.systems != null)
                                        {
                                            // Subsystem hardpoint keys are upgraded before they
                                            // are compared with part.hardpoints, so both sides use
                                            // current names. This call reuses keysToReplace, so no
                                            // pending pairs may be left in it at this point.
                                            UpgradeKeysInSubsystems(part.systems);
                                            keysToRemove.Clear();
                                            foreach (var kvpInv in part.systems)
                                            {
                                                var key = kvpInv.Key;
                                                // A subsystem stays only if its hardpoint is listed
                                                // on the part. When the part has no hardpoint list
                                                // at all, every subsystem is marked for removal.
                                                // Example: hardpoints {h1} with systems {h1, h2}
                                                // leaves only h1.
                                                if (part.hardpoints == null || !part.hardpoints.Contains(key))
                                                {
                                                    Debug.LogWarning("Deleting subsystem in hardpoint " + key + " from part " + part.preset + " - no such hardpoint is present in the blueprint");
                                                    keysToRemove.Add(key);
                                                    continue;
                                                }

                                                var subsystem = kvpInv.Value;
                                                // A null subsystem value passes this check and is
                                                // kept. Only a non-null subsystem whose blueprint
                                                // has no entry is deleted.
                                                if (subsystem != null && DataMultiLinker<DataContainerSubsystem>.GetEntry(subsystem.blueprint, false) == null)
                                                {
                                                    Debug.LogWarning("Deleting subsystem in hardpoint " + key + " from part " + part.preset + " - no subsystem blueprint " + subsystem.blueprint + " found");
                                                    keysToRemove.Add(key);
                                                    continue;
                                                }
                                            }
                                            ProcessRemoval(part.systems, keysToRemove);
                                        }
                                    }
                                }
                            }

                            // Loose inventory subsystems are a list, so the list overload only
                            // rewrites blueprint and livery and removes nothing.
                            if (inv.subsystems != null)
                            {
                                UpgradeKeysInSubsystems(inv.subsystems);
                            }
                        }

                        // Entity event memory is upgraded last, after all inventory work, and is
                        // passed by ref so the callee can replace the field.
                        TryMemoryUpgrading(ref ent.eventMemory);
                    }
                }
            }

            if (container.units != null)
            {
                foreach (var kvp in container.units)
                {
                    var ent = kvp.Value;
                    if (ent != null)
                    {
                        // The unit's preset, blueprint and livery are overwritten in place with
                        // their upgraded keys.
                        ent.preset = DataMultiLinker<DataContainerUnitPreset>.GetUpgradedKey(ent.preset);
                        ent.blueprint = DataMultiLinker<DataContainerUnitBlueprint>.GetUpgradedKey(ent.blueprint);
                        ent.livery = DataMultiLinker<DataContainerEquipmentLivery>.GetUpgradedKey(ent.livery);

                        // Unit parts are keyed by socket. Socket renames move each part to its new
                        // key before any part content is checked.
                        if (ent.parts != null)
                        {
                            keysToReplace.Clear();
                            foreach (var kvpInv in ent.parts)
                            {
                                var key = kvpInv.Key;
                                var keyUpgraded = DataMultiLinker<DataContainerPartSocket>.GetUpgradedKey(key, out bool upgraded);
                                if (upgraded)
                                    keysToReplace.Add(key, keyUpgraded);
                            }
                            ProcessReplacement(ent.parts, keysToReplace);

                            keysToRemove.Clear();
                            // Null parts are removed after the socket renames, so a null part
                            // under an old socket key is removed under its new key.
                            foreach (var kvpInv in ent.parts)
                            {
                                var part = kvpInv.Value;
                                if (part == null)
                                {
                                    var key = kvpInv.Key;
                                    keysToRemove.Add(key);
                                }
                            }
                            ProcessRemoval(ent.parts, keysToRemove);

                            // Unit parts are not deleted for an empty preset; only null parts were
                            // pruned above.
                            foreach (var kvpInv in ent.parts)
                            {
                                var part = kvpInv.Value;
                                if (part != null)
                                {
                                    part.preset = DataMultiLinker<DataContainerPartPreset>.GetUpgradedKey(part.preset);

                                    if (part.sockets != null)
                                    {
                                        keysToReplace.Clear();
                                        foreach (var s in part.sockets)
                                        {
                                            var key = s;
                                            var keyUpgraded = DataMultiLinker<DataContainerPartSocket>.GetUpgradedKey(key, out bool upgraded);
                                            if (upgraded)
                                                keysToReplace.Add(key, keyUpgraded);
                                        }
                                        ProcessReplacement(part.sockets, keysToReplace);
                                    }

                                    // Hardpoint handling matches the inventory branch: rename
                                    // first, then drop any name that has no hardpoint data.
                                    if (part.hardpoints != null)
                                    {
                                        keysToReplace.Clear();
                                        foreach (var s in part.hardpoints)
                                        {
                                            var key = s;
                                            var keyUpgraded = DataMultiLinker<DataContainerSubsystemHardpoint>.GetUpgradedKey(key, out bool upgraded);
                                            if (upgraded)
                                                keysToReplace.Add(key, keyUpgraded);
                                        }
                                        ProcessReplacement(part.hardpoints, keysToReplace);

                                        keysToRemove.Clear();
                                        foreach (var s in part.hardpoints)
                                        {
                                            var key = s;
                                            bool invalid = DataMultiLinker<DataContainerSubsystemHardpoint>.GetEntry(key, false) == null;
                                            if (invalid)
                                            {
                                                Debug.LogWarning("Deleting hardpoint " + key + " from part " + part.preset + " - no hardpoint data found");
                                                keysToRemove.Add(key);
                                            }
                                        }
                                        ProcessRemoval(part.hardpoints, keysToRemove);
                                    }

                                    if (part.systems != null)
                                    {
                                        // Same rule as for inventory parts: upgrade the subsystem
                                        // keys, then drop entries whose hardpoint is missing from
                                        // the part or whose blueprint has no entry.
                                        UpgradeKeysInSubsystems(part.systems);
                                        keysToRemove.Clear();
                                        foreach (var kvpSystem in part.systems)
                                        {
                                            var key = kvpSystem.Key;
                                            if (part.hardpoints == null || !part.hardpoints.Contains(key))
                                            {
                                                Debug.LogWarning("Deleting subsystem in hardpoint " + key + " from part " + part.preset + " - no such hardpoint is present in the blueprint");
                                                keysToRemove.Add(key);
                                                continue;
                                            }

                                            var subsystem = kvpSystem.Value;
                                            if (subsystem != null && DataMultiLinker<DataContainerSubsystem>.GetEntry(subsystem.blueprint, false) == null)
                                            {
                                                Debug.LogWarning("Deleting subsystem in hardpoint " + key + " from part " + part.preset + " - no subsystem blueprint " + subsystem.blueprint + " found");
                                                keysToRemove.Add(key);
                                                continue;
                                            }
                                        }
                                        ProcessRemoval(part.systems, keysToRemove);
                                    }
                                }
                            }
                        }

                        TryMemoryUpgrading(ref ent.eventMemory);
                    }
                }
            }

            if (container.pilots != null)
            {
                foreach (var kvp in container.pilots)
                {
                    var pilot = kvp.Value;
                    if (pilot != null)
                    {
                        // Pilots carry only single-field keys plus event memory, so no collection
                        // passes are needed.
                        pilot.personality = DataMultiLinker<DataContainerPilotPersonality>.GetUpgradedKey(pilot.personality);
                        pilot.homeProvince = DataMultiLinker<DataContainerOverworldProvinceBlueprint>.GetUpgradedKey(pilot.homeProvince);

                        TryMemoryUpgrading(ref pilot.eventMemory);
                    }
                }
            }

            if (container.world != null)
            {
                if (container.world.eventInProgress != null)
                {
                    // Only the key of an event already in progress is upgraded; nothing else in
                    // the world section is handled here.
                    container.world.eventInProgress.key = DataMultiLinker<DataContainerOverworldEvent>.GetUpgradedKey(container.world.eventInProgress.key);
                }
            }

            // ! OVERWORLD ACTIONS

            if (container.overworldActions != null)
            {
                foreach (var kvpAction in container.overworldActions)
                {
                    var action = kvpAction.Value;
                    if (action != null)
                    {
                        // The action blueprint is rewritten first. Invested resources and invested
                        // charges each then get their own collect-then-replace pass.
                        action.blueprint = DataMultiLinker<DataContainerOverworldAction>.GetUpgradedKey(action.blueprint);

                        if (action.investedResources != null && action.investedResources.Count > 0)
                        {
                            keysToReplace.Clear();
                            foreach (var kvpInv in action.investedResources)
                            {
                                var key = kvpInv.Key;
                                var keyUpgraded = DataMultiLinker<DataContainerResource>.GetUpgradedKey(key, out bool upgraded);
                                if (upgraded)
                                    keysToReplace.Add(key, keyUpgraded);
                            }
                            ProcessReplacement(action.investedResources, keysToReplace);
                        }

                        if (action.investedCharges != null && action.investedCharges.Count > 0)
                        {
                            keysToReplace.Clear();
                            foreach (var kvpInv in action.investedCharges)
                            {
                                var key = kvpInv.Key;
                                // Invested charges are keyed by workshop project, matching
                                // inventory charges.
                                var keyUpgraded = DataMultiLinker<DataContainerWorkshopProject>.GetUpgradedKey(key, out bool upgraded);
                                if (upgraded)
                                    keysToReplace.Add(key, keyUpgraded);
                            }
                            ProcessReplacement(action.investedCharges, keysToReplace);
                        }

                        if (action.payloadWorkshop != null)
                        {
                            // The workshop payload's project key is a single field and is
                            // rewritten in place.
                            var oldKey = action.payloadWorkshop.projectKey;
                            action.payloadWorkshop.projectKey = DataMultiLinker<DataContainerWorkshopProject>.GetUpgradedKey(oldKey);
                        }
                    }
                }
            }

            // ! COMBAT SETUP

            if (container.combatSetup != null)
            {
                // Area and scenario keys are single fields, rewritten before the per-step spawn
                // slots are visited.
                container.combatSetup.areaKey = DataMultiLinker<DataContainerCombatArea>.GetUpgradedKey(container.combatSetup.areaKey);
                container.combatSetup.scenarioKey = DataMultiLinker<DataContainerScenario>.GetUpgradedKey(container.combatSetup.scenarioKey);

                if (container.combatSetup.spawnsAndGroupsPerStep != null)
                {
                    foreach (var kvpSpawner in container.combatSetup.spawnsAndGroupsPerStep)
                    {
                        var slotsPerSpawner = kvpSpawner.Value;
                        foreach (var kvpEncounter in slotsPerSpawner)
                        {
                            var slot = kvpEncounter.Value;
                            // Only slots flagged unitGroupSaved have their unit group key
                            // rewritten; all other slots are left as they are.
                            if (slot.unitGroupSaved)
                            {
                                slot.unitGroupKey = DataMultiLinker<DataContainerCombatUnitGroup>.GetUpgradedKey(slot.unitGroupKey);
                            }
                        }
                    }
                }
            }
            
            // ! COMBAT ACTIONS

            if (container.combatActions != null && container.combatActions != null)
            {
                foreach (var kvpAction in container.combatActions)
                {
                    var action = kvpAction.Value;
                    if (action != null)
                    {
                        // Each non-null combat action has its blueprint key upgraded in place;
                        // null actions are skipped.
                        action.blueprint = DataMultiLinker<DataContainerAction>.GetUpgradedKey(action.blueprint);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Dictionary overload, keyed by hardpoint. It renames keys through the hardpoint data and
        /// rewrites each subsystem's blueprint and livery in the same loop. Editing the values
        /// during enumeration is fine because only the key renames are deferred to
        /// ProcessReplacement. It clears the shared keysToReplace on entry, so callers must apply
        /// their own pending replacements before calling it.
        /// </summary>
        static void UpgradeKeysInSubsystems(Dictionary<string, DataBlockSavedSubsystem> systems)
        {
            if (systems == null)
                return;

            keysToReplace.Clear();
            foreach (var kvp in systems)
            {
                var key = kvp.Key;
                var keyUpgraded = DataMultiLinker<DataContainerSubsystemHardpoint>.GetUpgradedKey(key, out bool upgraded);
                if (upgraded)
                    keysToReplace.Add(key, keyUpgraded);

                var subsystem = kvp.Value;
                if (subsystem != null)
                {
                    subsystem.blueprint = DataMultiLinker<DataContainerSubsystem>.GetUpgradedKey(subsystem.blueprint);
                    subsystem.livery = DataMultiLinker<DataContainerEquipmentLivery>.GetUpgradedKey(subsystem.livery);
                }
            }
            ProcessReplacement(systems, keysToReplace);
        }

        /// <summary>
        /// List overload. It has no keys to move, so it only rewrites each non-null subsystem's
        /// blueprint and livery, and it leaves keysToReplace alone.
        /// </summary>
        static void UpgradeKeysInSubsystems(List<DataBlockSavedSubsystem> systems)
        {
            if (systems == null)
                return;

            foreach (var subsystem in systems)
            {
                if (subsystem != null)
                {
                    subsystem.blueprint = DataMultiLinker<DataContainerSubsystem>.GetUpgradedKey(subsystem.blueprint);
                    subsystem.livery = DataMultiLinker<DataContainerEquipmentLivery>.GetUpgradedKey(subsystem.livery);
                }
            }
        }

        /// <summary>
        /// Removes the first element equal to each old value and appends the new value at the end,
        /// so list order changes. Example: [a, b, c] with a mapped to x becomes [b, c, x]. If the
        /// list holds the old value twice, only the first copy is replaced.
        /// </summary>
        static void ProcessReplacement(List<string> target, Dictionary<string, string> replacements)
        {
            if (target == null || replacements == null || replacements.Count == 0)
                return;

            foreach (var kvp in replacements)
            {
                target.Remove(kvp.Key);
                target.Add(kvp.Value);
            }
        }

        /// <summary>
        /// On a set, if the new name is already present, Add does nothing, so the two entries
        /// merge. Example: {a, x} with a mapped to x becomes {x}.
        /// </summary>
        static void ProcessReplacement(HashSet<string> target, Dictionary<string, string> replacements)
        {
            if (target == null || replacements == null || replacements.Count == 0)
                return;

            foreach (var kvp in replacements)
            {
                target.Remove(kvp.Key);
                target.Add(kvp.Value);
            }
        }

        /// <summary>
        /// Moves each value from its old key to its new one. The indexer read assumes the old key
        /// is present, which holds when the replacements were built from this dictionary's own
        /// keys. When the new key already exists, the old entry is still removed and its value is
        /// dropped with a warning. Example: {a:1, x:2} with a mapped to x ends as {x:2}.
        /// </summary>
        static void ProcessReplacement<T>(IDictionary<string, T> target, Dictionary<string, string> replacements)
        {
            if (target == null || replacements == null || replacements.Count == 0)
                return;

            foreach (var kvp in replacements)
            {
                var previousValue = target[kvp.Key];
                target.Remove(kvp.Key);
                if (target.ContainsKey(kvp.Value))
                {
                    Debug.LogWarning("Failed to perform key upgrading for dictionary of type " + typeof(T).Name + ": can't move value from " + kvp.Key + " to " + kvp.Value + " as the latter already exists");
                }
                else
                {
                    target.Add(kvp.Value, previousValue);
                }
            }
        }

        /// <summary>
        /// Deletes by index from the highest down, so earlier removals do not shift the positions
        /// still to be removed. Example: five parts with indexes [1, 3] removes 3 and then 1. Going
        /// upward, removing 1 first would move the part at 3 to position 2, and the wrong part
        /// would be deleted. The caller's index list is sorted in place.
        /// </summary>
        static void ProcessRemoval<T>(List<T> target, List<int> removals)
        {
            if (target == null || removals == null || removals.Count == 0 || target.Count == 0)
                return;

            removals.Sort();
            for (int i = removals.Count - 1; i >= 0; i--)
            {
                int removalIndex = removals[i];
                // Indexes that fail IsValidIndex against the current list are skipped instead of
                // being passed to RemoveAt.
                if (removalIndex.IsValidIndex(target))
                {
                    target.RemoveAt(removalIndex);
                }

            }
        }
        /// <summary>
        /// Removing a name that is not in the set does nothing, so a stale removal name has no
        /// effect.
        /// </summary>
        static void ProcessRemoval(HashSet<string> target, HashSet<string> removals)
        {
            if (target == null || removals == null || removals.Count == 0)
                return;

            foreach (var key in removals)
            {
                target.Remove(key);
            }
        }

        /// <summary>
        /// Dictionary form of the same removal. Keys already missing from the target are ignored by
        /// Remove, and the values of removed keys are simply discarded.
        /// </summary>
        static void ProcessRemoval<T>(IDictionary<string, T> target, HashSet<string> removals)
        {
            if (target == null || removals == null || removals.Count == 0)
                return;

            foreach (var key in removals)
            {
                target.Remove(key);
            }
        }
    }
}
