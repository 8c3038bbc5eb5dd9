/*
 * Cheat helpers that pick part presets and subsystems from the data linkers, create inventory
 * entities for them and attach those to the persistent player base. Parts get a random level and
 * rating from the given ranges, clamped to the preset's own rating range, plus a random faction
 * livery whose tier follows the rating. Bulk spawns gather matching presets into reusable static
 * lists, optionally narrow the list to one random entry, and log how many entities were made. The
 * faction list used for liveries is built on first use and then kept. ClearInventory destroys what
 * the base holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PhantomBrigade;
using PhantomBrigade.Data;
using UnityEngine;

public static class UtilityCheatInventory
{
    private struct SpawnedPartDescription
    {
        public DataContainerPartPreset preset;

        public int rating;

        public int level;
    }

    /// <summary>
    /// Factions eligible for random liveries, built once on first use and kept for the rest of the
    /// run.
    /// </summary>
    private static List<DataContainerOverworldFactionBranch> factionsUsedForLiveries;

    /// <summary>
    /// A subsystem qualifies only if it is visible, not a vehicle subsystem, and its first
    /// processed hardpoint names an editable, exposed, non-visual, internal hardpoint with
    /// duplication above zero. Any later hardpoints in the list are not checked.
    /// </summary>
    private static bool IsSubsystemSpawnable(DataContainerSubsystem data)
    {
        if (data == null)
            return false;

        if (data.hidden)
            return false;

        if (data.key.Contains("vhc")) // exclude vehicle subsystems
            return false;

        // A null list makes Count null, and null > 0 is false, so both a null and an empty list
        // leave hardpoint null.
        string hardpoint = data.hardpointsProcessed?.Count > 0 ? data.hardpointsProcessed[0] : null;

        if (string.IsNullOrEmpty(hardpoint))
            return false;

        var hardpointData = DataMultiLinker<DataContainerSubsystemHardpoint>.GetEntry(hardpoint);

        if (hardpointData == null || !hardpointData.editable || !hardpointData.exposed || hardpointData.visual || hardpointData.duplication <= 0 || !hardpointData.isInternal)
            return false;

        return true;
    }

    /// <summary>
    /// Rejects hidden presets and keys containing tank, vehicle or vhc; a null preset also fails,
    /// so callers need no separate null check.
    /// </summary>
    private static bool IsPartSpawnable(DataContainerPartPreset data)
    {
        if (data == null)
            return false;

        if (data.hidden)
            return false;

        string key = data.key;

        if (key.Contains("tank") || key.Contains("vehicle") || key.Contains("vhc")) //exclude vehicle parts
            return false;

        return true;
    }

    private static string GetRandomLivery(int rating)
    {
        if (factionsUsedForLiveries == null)
        {
            var factionData = DataMultiLinker<DataContainerOverworldFactionBranch>.data;
            factionsUsedForLiveries = new List<DataContainerOverworldFactionBranch>();

            foreach (var kvp in factionData)
            {
                DataContainerOverworldFactionBranch faction = kvp.Value;
                // Factions whose key contains training never supply a livery.
                if (kvp.Key.Contains("training"))
                    continue;
                factionsUsedForLiveries.Add(faction);
            }
        }

        var faction2 = UtilityCollections.GetRandomEntry(factionsUsedForLiveries);

        string tierSuffix;
        // The rating picks the tier: 3 or more gives g3, 2 gives g2 and anything lower gives g1.
        // For example, rating 4 produces the key liveryPrefix_g3.
        if (rating >= 3)
            tierSuffix = "g3";
        else if (rating == 2)
            tierSuffix = "g2";
        else
            tierSuffix = "g1";

        string liveryKey = faction2.liveryPrefix + "_" + tierSuffix;

        var livery = DataMultiLinker<DataContainerUnitLiveryPreset>.GetEntry(liveryKey, false);

        // Returns null when no livery preset exists for the built key, and callers then skip
        // adding a livery.
        return livery == null ? null : liveryKey;
    }

    public static void SpawnPart(string key, int level, int rating)
    {
        SpawnPart(key, level, level, rating, rating);
    }

    public static void SpawnPart(string key, int levelMin, int levelMax, int ratingMin, int ratingMax)
    {
        var partData = DataMultiLinker<DataContainerPartPreset>.GetEntry(key);

        if (!IsPartSpawnable(partData))
            return;

        // Negative minimums become 0, and a maximum below the minimum is raised to it, so a rating
        // range of -2..1 becomes 0..1.
        ratingMin = Mathf.Max(ratingMin, 0);
        ratingMax = Mathf.Max(ratingMax, ratingMin);

        // Random.Range with ints excludes its upper bound, hence the +1, so levels 1..3 can yield
        // 1, 2 or 3.
        int level = UnityEngine.Random.Range(levelMin, levelMax + 1);
        int rating = UnityEngine.Random.Range(ratingMin, ratingMax + 1);

        if (partData.ratingRange != null)
            rating = Mathf.Clamp(rating, partData.ratingRange.min, partData.ratingRange.max);

        var part = UnitUtilities.CreatePartEntityFromPreset(partData, 1.0f, 1.0f, level, rating);
        if (part == null)
            return;

        var playerBase = IDUtility.playerBasePersistent;
        EquipmentUtility.AttachPartToInventory(part, playerBase);

        string liveryKey = GetRandomLivery(rating);
        if (liveryKey != null)
            part.AddDataKeyEquipmentLivery(liveryKey);

        Debug.Log("Spawned part: " + key);
    }

    private static List<DataContainerPartPreset> filteredParts = new List<DataContainerPartPreset>();

    /// <summary>
    /// Collects every spawnable preset whose key contains filter, or all of them when filter is
    /// empty, and can narrow this to one random preset. It then spawns each preset with its own
    /// random level and rating.
    /// </summary>
    public static void SpawnParts(int levelMin, int levelMax, int ratingMin, int ratingMax, string filter = null, bool individual = false)
    {
        var playerBase = IDUtility.playerBasePersistent;

        bool useFilter = !string.IsNullOrEmpty(filter);

        ratingMin = Mathf.Max(ratingMin, 0);
        ratingMax = Mathf.Max(ratingMax, ratingMin);

        // filteredParts is a shared buffer reused across calls, and clearing it drops the previous
        // call's presets.
        filteredParts.Clear();

        foreach (var kvp in DataMultiLinker<DataContainerPartPreset>.data)
        {
            var preset = kvp.Value;

            if (!IsPartSpawnable(preset))
                continue;

            if (useFilter && !preset.key.Contains(filter))
                continue;

            filteredParts.Add(preset);
        }

        if (individual)
        {
            var preset = UtilityCollections.GetRandomEntry(filteredParts);
            filteredParts.Clear();
            filteredParts.Add(preset);
        }

        int count = 0;

        foreach (var preset in filteredParts)
        {
            int level = UnityEngine.Random.Range(levelMin, levelMax + 1);
            int rating = UnityEngine.Random.Range(ratingMin, ratingMax + 1);

            if (preset.ratingRange != null)
                rating = Mathf.Clamp(rating, preset.ratingRange.min, preset.ratingRange.max);

            int amount = 1;
            // Keys containing arm spawn two copies, which share the livery picked once per preset;
            // each copy counts toward the logged total.
            if (preset.key.Contains("arm")) // we have two of each attachment point, so why not spawn twice the arm?
                amount = 2;

            string liveryKey = GetRandomLivery(rating);

            for (int i = 0; i < amount; i++)
            {
                var part = UnitUtilities.CreatePartEntityFromPreset(preset, 1.0f, 1.0f, level, rating);
                if (part != null)
                {
                    EquipmentUtility.AttachPartToInventory(part, playerBase);
                    count++;


                    if (liveryKey != null)
                        part.AddDataKeyEquipmentLivery(liveryKey);
                }
            }
        }

        Debug.Log($"Spawned {count} parts");
    }

    public static void SpawnSubsystem(string key)
    {
        var subsystemData = DataMultiLinker<DataContainerSubsystem>.GetEntry(key);

        if (!IsSubsystemSpawnable(subsystemData))
            return;

        var subsystem = UnitUtilities.CreateSubsystemEntity(subsystemData.key);
        if (subsystem == null)
            return;

        var playerBase = IDUtility.playerBasePersistent;
        EquipmentUtility.AttachSubsystemToInventory(subsystem, playerBase);

        Debug.Log("Spawned subsystem: " + key);
    }

    private static List<DataContainerSubsystem> filteredSystems = new List<DataContainerSubsystem>();

    /// <summary>
    /// Follows the same flow as SpawnParts for subsystems, but without level, rating or livery.
    /// </summary>
    public static void SpawnSubsystems(string filter = null, bool individual = false)
    {
        var playerBase = IDUtility.playerBasePersistent;

        bool useFilter = !string.IsNullOrEmpty(filter);

        filteredSystems.Clear();

        foreach (var kvp in DataMultiLinker<DataContainerSubsystem>.data)
        {
            var preset = kvp.Value;

            if (!IsSubsystemSpawnable(preset))
                continue;

            if (useFilter && !preset.key.Contains(filter))
                continue;

            filteredSystems.Add(preset);
        }

        if (individual)
        {
            var preset = UtilityCollections.GetRandomEntry(filteredSystems);
            filteredSystems.Clear();
            filteredSystems.Add(preset);
        }

        int count = 0;

        foreach (var preset in filteredSystems)
        {
            var subsystem = UnitUtilities.CreateSubsystemEntity(preset.key);
            if (subsystem == null)
                continue;

            EquipmentUtility.AttachSubsystemToInventory(subsystem, playerBase);
            count++;
        }

        Debug.Log($"Spawned {count} subsystems");
    }

    /// <summary>
    /// Destroys every part and subsystem that the persistent player base reports in its inventory.
    /// </summary>
    public static void ClearInventory()
    {
        var playerBase = IDUtility.playerBasePersistent;
        EquipmentUtility.DestroyParts(EquipmentUtility.GetPartsInInventory(playerBase));
        EquipmentUtility.DestroySubsystems(EquipmentUtility.GetSubsystemsInInventory(playerBase));
    }

}
