using System;
using System.Text;
using Entitas;
using System.Collections.Generic;
using PhantomBrigade.Combat;
using PhantomBrigade.Combat.Components;
using PhantomBrigade.Data;
using PhantomBrigade.Overworld;
using UnityEngine;

namespace PhantomBrigade
{
    // Utility methods that center around transferring/modifying/accessing entities that exist in equipment context

    public static class EquipmentUtility
    {
        #region Base class accessors
        /// <summary>
        /// Resolves the unit that carries a part by looking up the persistent ID stored in the
        /// part's parent-unit component. Returns null for a null entity, for an equipment entity
        /// that is not a part, and for a part that is not installed on a unit, such as one held
        /// loose in an inventory.
        /// </summary>
        public static PersistentEntity GetPartParentUnit(EquipmentEntity part)
        {
            if (part == null || !part.isPart || !part.hasPartParentUnit)
                return null;
            return IDUtility.GetPersistentEntity(part.partParentUnit.persistentID);
        }

        /// <summary>
        /// Same lookup for a subsystem's own unit link, which is stored separately from its parent
        /// part. When AttachPartToInventory moves a part to an inventory, it strips this link from
        /// the part's subsystems, so those subsystems return null here while still pointing at
        /// their part.
        /// </summary>
        public static PersistentEntity GetSubsystemParentUnit(EquipmentEntity subsystem)
        {
            if (subsystem == null || !subsystem.isSubsystem || !subsystem.hasSubsystemParentUnit)
                return null;
            return IDUtility.GetPersistentEntity(subsystem.subsystemParentUnit.persistentID);
        }

        /// <summary>
        /// Resolves the part a subsystem is plugged into through the equipment ID in its
        /// parent-part component. Returns null when that link is absent, for example after
        /// AttachSubsystemToInventory has removed it.
        /// </summary>
        public static EquipmentEntity GetSubsystemParentPart(EquipmentEntity subsystem)
        {
            if (subsystem == null || !subsystem.isSubsystem || !subsystem.hasSubsystemParentPart)
                return null;
            return IDUtility.GetEquipmentEntity(subsystem.subsystemParentPart.equipmentID);
        }
        #endregion

        #region Private fields
        /// <summary>
        /// Single empty set returned by every Get...In... accessor when its input is null or of the
        /// wrong kind, so callers can enumerate the result without a null check. Every such
        /// accessor hands out this same instance, so nothing may ever be added to it.
        /// </summary>
        static HashSet<EquipmentEntity> fallbackSet = new HashSet<EquipmentEntity>();
        /// <summary>
        /// Parts to flag as destroyed, filled during a collection pass and flagged only afterwards.
        /// The methods that start such a pass clear it first, so its contents are only meaningful
        /// within one call.
        /// </summary>
        static HashSet<EquipmentEntity> partsToDestroy = new HashSet<EquipmentEntity>();
        /// <summary>
        /// Subsystem counterpart of partsToDestroy, also used by AttachSubsystemToPart and
        /// DestroySubsystems. ProcessSalvageOfEntity appends to it without clearing, and relies on
        /// ProcessSalvageSelections having cleared it beforehand.
        /// </summary>
        static HashSet<EquipmentEntity> subsystemsToDestroy = new HashSet<EquipmentEntity>();
        /// <summary>
        /// Parts waiting to be moved into an inventory. Copying them here first matters when the
        /// source is a live index set such as the one from GetPartsInInventory, whose contents
        /// change as soon as a part's parent component is replaced.
        /// </summary>
        static HashSet<EquipmentEntity> partsToTransfer = new HashSet<EquipmentEntity>();
        /// <summary>
        /// Subsystems waiting to be moved into an inventory. It is filled and cleared by the same
        /// methods that handle subsystem transfers, under the same copy-first rule as
        /// partsToTransfer.
        /// </summary>
        static HashSet<EquipmentEntity> subsystemsToTransfer = new HashSet<EquipmentEntity>();
        /// <summary>
        /// Persistent IDs of units whose stat cache ApplyQueuedStatUpdates rebuilds. Because it is
        /// a set, a unit touched several times within one operation is refreshed only once.
        /// </summary>
        static HashSet<int> unitsToUpdate = new HashSet<int>();
        /// <summary>
        /// Equipment IDs of parts whose stat cache ApplyQueuedStatUpdates rebuilds. Ownership
        /// changes queue the part they move, and queuing a unit also queues every part currently on
        /// it.
        /// </summary>
        static HashSet<int> partsToUpdate = new HashSet<int>();
        /// <summary>
        /// Damageable parts gathered by ModifyPlayerUnitHealth. The list is shuffled before the
        /// first proportion-sized slice is taken, and shuffled again before the barrier pass.
        /// </summary>
        static List<EquipmentEntity> partsRandom = new List<EquipmentEntity>();
        /// <summary>
        /// Units of the player base that ModifyPlayerUnitHealth may draw parts from. They are
        /// shuffled before the unit limit is applied, and later used for squad checks.
        /// </summary>
        static List<PersistentEntity> unitsPersistentRandom = new List<PersistentEntity>();
        /// <summary>
        /// Reused list that the unit-tag group copies its entities into. This lets both repair-sync
        /// methods walk a snapshot instead of the live group.
        /// </summary>
        static List<PersistentEntity> unitBuffer = new List<PersistentEntity>();
        /// <summary>
        /// Parts of one unit that contribute to its effective HP in RefreshUnitPartsFromRepair. It
        /// is cleared at the start of each unit.
        /// </summary>
        static List<EquipmentEntity> partsFiltered = new List<EquipmentEntity>();
        /// <summary>
        /// Shared builder for log lines and the ToLog helpers. Each user clears it before writing,
        /// so its text must be taken out with ToString before another user runs.
        /// </summary>
        static StringBuilder sb = new StringBuilder();
        /// <summary>
        /// Part preset keys that survive the hidden and incompatibility filters for one tag-based
        /// part reward block. It is refilled for every block.
        /// </summary>
        static List<string> partPresetsFiltered = new List<string>();
        /// <summary>
        /// Subsystem blueprint keys that survive the hidden, rating-range, incompatibility and
        /// hardpoint filters for one tag-based subsystem reward block.
        /// </summary>
        static List<string> subsystemsFiltered = new List<string>();
        /// <summary>
        /// Workshop project keys eligible for one tag-based project reward block. A key is kept
        /// only when it is visible, marked as rewarded and not already present in the base's
        /// workshop charges.
        /// </summary>
        static List<string> projectsFiltered = new List<string>();
        static SortedDictionary<string, bool> tmpTags = new SortedDictionary<string, bool>();
        /// <summary>
        /// Resources granted at the end of ProcessSalvageSelections. It holds the host's own stock
        /// when the host is under control, plus everything extracted from dismantled equipment.
        /// </summary>
        static Dictionary<string, float> resourcesAdded = new Dictionary<string, float>();
        /// <summary>
        /// Workshop charges copied from a controlled host in ProcessSalvageSelections. They are
        /// granted to the receiving inventory only once the budget check has passed.
        /// </summary>
        static Dictionary<string, int> chargesAdded = new Dictionary<string, int>();
        /// <summary>
        /// New clamped amounts found by ClampResourcesInInventory. They are written back after
        /// enumeration ends, because a SortedDictionary can not be changed while it is being
        /// enumerated.
        /// </summary>
        static Dictionary<string, float> resourcesModified = new Dictionary<string, float>();
        /// <summary>
        /// Resource keys toggled by ToggleResourceLock. A locked key ignores decreases in
        /// ModifyResourceInInventory and any non-increasing assignment in SetResourceInInventory,
        /// while increases still apply. The set is static and is not stored on any entity.
        /// </summary>
        static readonly HashSet<string> resourcesLocked = new HashSet<string>();
        /// <summary>
        /// Scratch totals for ExtractResourcesToInventory. It is cleared before each extraction,
        /// because ExtractResourcesToDictionary only adds to whatever is already in the dictionary.
        /// </summary>
        static Dictionary<string, float> resourcesExtracted = new Dictionary<string, float>();
        /// <summary>
        /// Every part the player base owns, loose in its inventory or mounted on one of its units,
        /// gathered by GetPartSalvageInfo for comparison.
        /// </summary>
        static List<EquipmentEntity> partsFound = new List<EquipmentEntity>();
        /// <summary>
        /// Preview part entities keyed by preset key plus rating, storing equipment IDs.
        /// GetPreviewPart reuses an entry instead of creating a new entity on each request, and
        /// ClearPreviewEntities destroys them all.
        /// </summary>
        static Dictionary<string, int> previewEntitiesPart = new Dictionary<string, int>();
        /// <summary>
        /// Preview subsystem entities keyed by blueprint key, storing equipment IDs. They are
        /// reused by GetPreviewSubsystem and destroyed by ClearPreviewEntities.
        /// </summary>
        static Dictionary<string, int> previewEntitiesSubsystem = new Dictionary<string, int>();
        #endregion

        #region Part/unit entity interactions / accessors
        /// <summary>
        /// Finds the part mounted in a named socket of a unit. A null unit or an empty socket key
        /// logs a warning and returns null. A socket with no part returns null, and logs only when
        /// logAbsence is set.
        /// </summary>
        public static EquipmentEntity GetPartInUnit(this PersistentEntity unit, string socket, bool logAbsence = false, HashSet<EquipmentEntity> parts = null)
        {
            if (unit == null)
            {
                Debug.LogWarning("Failed to get part due to null target entity");
                return null;
            }

            if (string.IsNullOrEmpty(socket))
            {
                Debug.LogWarning("Failed to get part from unit " + unit.nameInternal.s + " due to null or empty socket key");
                return null;
            }

            // Callers that probe several sockets can fetch the unit's part set once and pass it
            // in, which avoids repeating the index lookup. For a unit without the unit tag, the
            // lookup returns the shared empty set, so the search simply finds nothing.
            if (parts == null)
            {
                parts = EquipmentUtility.GetPartsInUnit(unit);
            }

            if (parts == null)
            {
                Debug.LogWarning("Failed to get part from unit " + unit.nameInternal.s + " due to no parts attached to that unit");
                return null;
            }

            // Returns the first part whose stored socket equals the requested key. The comparison
            // is ordinary string equality, so socket keys are case sensitive.
            foreach (var part in parts)
            {
                if (part.partParentUnit.socket == socket)
                    return part;
            }

            if (logAbsence)
                Debug.LogWarning("Failed to get part from unit " + unit.nameInternal.s + " due to no parts attached to socket " + socket);
            return null;
        }

        /// <summary>
        /// Reads the equipment context's part-parent-unit index with the unit's persistent ID. The
        /// set belongs to the Entitas index, so replacing a part's parent component while iterating
        /// it changes the set; the methods below copy it into a buffer before moving anything.
        /// </summary>
        public static HashSet<EquipmentEntity> GetPartsInUnit(this PersistentEntity unit)
        {
            if (unit == null || !unit.isUnitTag)
                return (fallbackSet);

            return ContextsExtensions.GetEntitiesWithPartParentUnit(Contexts.sharedInstance.equipment, unit.id.id);
        }

        /// <summary>
        /// Same lookup through the part-parent-inventory index, for parts stored loose in an
        /// inventory. Entities that are not inventories get the shared empty set.
        /// </summary>
        public static HashSet<EquipmentEntity> GetPartsInInventory(this PersistentEntity inventory)
        {
            if (inventory == null || !inventory.isEquipmentInventory)
                return (fallbackSet);

            return ContextsExtensions.GetEntitiesWithPartParentInventory(Contexts.sharedInstance.equipment, inventory.id.id);
        }

        /// <summary>
        /// Clears the "new" marker (isInventoryAddition) that the Attach...ToInventory methods set
        /// when markAsAddition is true. It covers the inventory's loose parts and subsystems, and
        /// the parts and subsystems on units whose persistent parent is this inventory. Only
        /// enabled, non-destroyed entities are touched.
        /// </summary>
        public static void ClearNewFlags(PersistentEntity inventory)
        {
            if (inventory == null || !inventory.isEquipmentInventory)
                return;

            var contextPersistent = Contexts.sharedInstance.persistent;
            var partsInInventory = GetPartsInInventory(inventory);
            var subsystemsInInventory = GetSubsystemsInInventory(inventory);
            // Units count as belonging to the inventory through the persistent parent link. This
            // is how TransferFullInventory and PrepareUnitForSalvage hand whole units over.
            var unitTransferredToInventory = ContextsExtensions.GetEntitiesWithEntityLinkPersistentParent(contextPersistent, inventory.id.id);
            if (partsInInventory != null && partsInInventory.Count > 0)
            {
                foreach (var part in partsInInventory)
                {
                    if (part.isEnabled && !part.isDestroyed && part.isInventoryAddition)
                        part.isInventoryAddition = false;
                }
            }

            if (subsystemsInInventory != null && subsystemsInInventory.Count > 0)
            {
                foreach (var sub in subsystemsInInventory)
                {
                    if (sub.isEnabled && !sub.isDestroyed && sub.isInventoryAddition)
                        sub.isInventoryAddition = false;
                }
            }

            // Mounted equipment is reached unit by unit and then part by part, because subsystems
            // on a mounted part carry no inventory link of their own.
            foreach (var unitPersistent in unitTransferredToInventory)
            {
                if (unitPersistent.isEnabled && !unitPersistent.isDestroyed && unitPersistent.isUnitTag)
                {
                    var partsInUnit = GetPartsInUnit(unitPersistent);
                    if (partsInUnit != null)
                    {
                        foreach (var part in partsInUnit)
                        {
                            if (part.isEnabled && !part.isDestroyed && part.isInventoryAddition)
                                part.isInventoryAddition = false;

                            var subsystemsInPart = GetSubsystemsInPart(part);
                            if (subsystemsInPart != null)
                            {
                                foreach (var subsystem in subsystemsInPart)
                                {
                                    if (subsystem.isEnabled && !subsystem.isDestroyed && subsystem.isInventoryAddition)
                                        subsystem.isInventoryAddition = false;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mounts a part into a unit socket. An empty socket is filled directly. An occupied socket
        /// aborts unless conflictResolution is set; in that case the occupant goes whole to
        /// conflictInventory when one is valid, or else it is destroyed together with its
        /// subsystems. The part then takes the unit link, drops any inventory link, and carries its
        /// subsystems' unit links along. The unit's stats refresh when refreshUnitStatCache is set,
        /// and the part's livery can optionally be copied from the occupant.
        /// </summary>
        public static void AttachPartToUnit(EquipmentEntity part, PersistentEntity unit, string socket, bool conflictResolution = false, PersistentEntity conflictInventory = null, bool refreshUnitStatCache = true, bool conflictLiveryPreservation = false)
        {
            if (part == null || !part.isPart || unit == null || !unit.isUnitTag)
            {
                Debug.LogWarning("Failed to attach part to unit");
                return;
            }

            // Drops queued IDs left over from an earlier operation, so the apply step at the end
            // refreshes only what this call touches.
            ClearQueuedStatUpdates();
            // The shared buffers are reset at the start rather than the end, so whatever a
            // previous caller left behind can not leak into this call's destroy and transfer
            // passes.
            if (partsToDestroy.Count > 0)
                partsToDestroy.Clear();
            if (subsystemsToDestroy.Count > 0)
                subsystemsToDestroy.Clear();
            if (partsToTransfer.Count > 0)
                partsToTransfer.Clear();
            if (subsystemsToTransfer.Count > 0)
                subsystemsToTransfer.Clear();

            // Looks up whatever part currently occupies the target socket; absence is not logged
            // here.
            var partConflict = GetPartInUnit(unit, socket);
            if (partConflict != null)
            {
                string dataKeyLivery = null;
                // The livery key is read before the occupant is moved or destroyed, while its
                // component is still reachable.
                if (conflictLiveryPreservation && partConflict.hasDataKeyEquipmentLivery)
                {
                    dataKeyLivery = partConflict.dataKeyEquipmentLivery.s;
                }

                if (conflictResolution)
                {
                    // The occupant's subsystems are fetched before either branch runs, but only
                    // the destroy branch uses them.
                    var subsystemsInConflictPart = GetSubsystemsInPart(partConflict);
                    // With a valid fallback inventory, the occupant is moved whole. Its subsystems
                    // keep their part link and travel with it, because AttachPartToInventory
                    // strips only their unit link.
                    if (conflictInventory != null && conflictInventory.isEquipmentInventory)
                    {
                        Debug.LogWarning("Removing part " + partConflict.nameInternal.s + " to fallback inventory " + conflictInventory.nameInternal.s + " to attach part " + part.nameInternal.s + " to unit " + IDUtility.ToLog(unit) + " socket " + socket);
                        partsToTransfer.Add(partConflict);
                    }
                    else
                    {
                        Debug.LogWarning("Destroying part " + partConflict.nameInternal.s + " to attach part " + part.nameInternal.s + " to unit " + unit + " socket " + socket);
                        // With no valid fallback inventory, the occupant and every subsystem on it
                        // are queued for destruction, so no orphaned subsystem stays linked to a
                        // destroyed part.
                        partsToDestroy.Add(partConflict);

                        foreach (var sub in subsystemsInConflictPart)
                        {
                            Debug.LogWarning("Destroying subsystem " + sub.nameInternal.s + " under destroyed part");
                            subsystemsToDestroy.Add(sub);
                        }
                    }

                    // The livery is copied only on the conflict-resolution path. With no occupant
                    // there is nothing to copy, and without resolution the method has already
                    // returned.
                    if (conflictLiveryPreservation && !string.IsNullOrEmpty(dataKeyLivery))
                    {
                        part.ReplaceDataKeyEquipmentLivery(dataKeyLivery);
                    }
                }
                else
                {
                    // Without conflict resolution, an occupied socket aborts before any entity is
                    // changed, so the incoming part stays exactly where it was.
                    Debug.LogWarning("Failed to attach part " + part.nameInternal.s + " to unit " + unit + " due to socket " + socket + " already being taken by part " + partConflict.nameInternal.s);
                    return;
                }
            }

            // Destruction flags are applied only after collection, so the index sets enumerated
            // above are not altered mid-loop.
            foreach (var partChange in partsToDestroy)
                partChange.isDestroyed = true;

            foreach (var subChange in subsystemsToDestroy)
                subChange.isDestroyed = true;

            // Transfers run before the unit's refresh is queued. Each AttachPartToInventory call
            // clears and then applies the shared stat queue, so anything queued earlier would be
            // lost.
            foreach (var partChange in partsToTransfer)
                AttachPartToInventory(partChange, conflictInventory);

            foreach (var subChange in subsystemsToTransfer)
                AttachSubsystemToInventory(subChange, conflictInventory);

            // Queuing the unit also queues every part the unit carries at this moment.
            if (refreshUnitStatCache)
                QueueUnitStatUpdate(unit.id.id);

            // The socket string stored here is what GetPartInUnit and GetSubsystemInUnit match on
            // later.
            part.ReplacePartParentUnit(unit.id.id, socket);
            // A part is owned by either a unit or an inventory, so the inventory link is dropped
            // once the unit link is set.
            if (part.hasPartParentInventory)
                part.RemovePartParentInventory();

            // The part's subsystems keep their part link; only their unit link and socket are
            // rewritten to follow the part.
            var subs = GetSubsystemsInPart(part);
            foreach (var sub in subs)
                sub.ReplaceSubsystemParentUnit(unit.id.id, socket);

            // Rebuilds the unit's stats first and then every queued part's stats, including the
            // parts of any unit touched by a transfer.
            ApplyQueuedStatUpdates();
        }
        #endregion

        /// <summary>
        /// Sets the health of a random slice of the player's parts. units caps how many base units
        /// contribute parts, proportion is the share of the gathered parts changed, and target is
        /// the normalized value written. Example: three units with four damageable parts each give
        /// 12 parts; proportion 0.5 selects ceil(6) = 6 parts, which get integrity 0.5 when target
        /// is 0.5. A target of 0 wrecks and destroys the chosen parts and their subsystems instead,
        /// and skips the barrier pass.
        /// </summary>
        public static void ModifyPlayerUnitHealth(int units, float proportion, float target)
        {
            // A negative unit count or a missing player base aborts. Proportion and target are
            // clamped into 0..1 before use.
            if (IDUtility.playerBasePersistent == null || units < 0)
                return;

            proportion = Mathf.Clamp01(proportion);
            target = Mathf.Clamp01(target);

            // The shared buffers are reset because they may still hold entries from another
            // caller.
            partsRandom.Clear();
            unitsPersistentRandom.Clear();
            partsToDestroy.Clear();
            subsystemsToDestroy.Clear();

            var contextPersistent = Contexts.sharedInstance.persistent;
            int idPlayerBase = IDUtility.playerBasePersistent.id.id;
            var entities = ContextsExtensions.GetEntitiesWithEntityLinkPersistentParent(contextPersistent, idPlayerBase);
            int unitsAdded = 0;
            // Collects every living, unwrecked unit parented to the player base before the unit
            // limit is applied.
            foreach (var unitPersistent in entities)
            {
                if (unitPersistent == null || !unitPersistent.isUnitTag || unitPersistent.isDestroyed || unitPersistent.isWrecked)
                    continue;

                unitsPersistentRandom.Add(unitPersistent);
                Debug.LogWarning("Adding unit " + unitPersistent.ToLog() + " to set of units to modify HP");
            }

            // The units are reordered before the loop below stops at the limit, so the units that
            // contribute parts can vary between calls.
            unitsPersistentRandom.Shuffle();
            foreach (var unitPersistent in unitsPersistentRandom)
            {
                var partsInUnit = GetPartsInUnit(unitPersistent);
                foreach (var part in partsInUnit)
                {
                    // Only enabled, non-destroyed parts that have an integrity component and the
                    // type_damageable tag are eligible.
                    if (part == null || !part.isEnabled || part.isDestroyed || !part.hasIntegrityNormalized || !part.IsPartTaggedAs("type_damageable"))
                        continue;

                    Debug.LogWarning("Adding part " + part.ToLog() + " of unit " + unitPersistent.ToLog() + " to set of parts to modify HP");
                    partsRandom.Add(part);
                }

                // The count is checked after a unit's parts are added. A limit of 0 therefore
                // still gathers the first unit's parts: unitsAdded becomes 1, and 1 >= 0 stops the
                // loop.
                if (++unitsAdded >= units)
                    break;
            }

            partsRandom.Shuffle();
            // CeilToInt rounds up, so any positive proportion changes at least one part when parts
            // exist. Example: 12 parts at 0.01 gives ceil(0.12) = 1, while 0 gives none.
            int partsModify = Mathf.CeilToInt((float)partsRandom.Count * proportion);
            // A clamped target of 0 (or less before clamping) selects the destruction path.
            bool destroyParts = target <= 0f;
            for (int i = 0; i < partsModify; i++)
            {
                var part = partsRandom[i];
                // The cached HP stat must be positive; parts with no HP keep their integrity
                // untouched.
                float partHP = DataHelperStats.GetCachedStatForPart("hp", part);
                if (partHP > 0f)
                {
                    // Every selected part with HP gets integrity equal to the target. On the
                    // destroy path that value is 0 again, and the part is also marked
                    // non-functional and wrecked.
                    part.ReplaceIntegrityNormalized(target);

                    if (destroyParts)
                    {
                        part.ReplaceIntegrityNormalized(0f);
                        part.isFunctional = false;
                        part.isWrecked = true;

                        // Wrecked parts and all their subsystems are collected here and flagged as
                        // destroyed only after the loop.
                        partsToDestroy.Add(part);

                        Debug.LogWarning("Destroying part " + part.nameInternal.s + " on unit " + part.partParentUnit.persistentID);

                        var subsInPart = GetSubsystemsInPart(part);
                        foreach (var sub in subsInPart)
                        {
                            Debug.LogWarning("Destroying subsystem " + sub.nameInternal.s + " under destroyed part " + part.id.id);
                            subsystemsToDestroy.Add(sub);
                        }
                    }
                }
            }

            // The list is reshuffled, so the barrier pass hits a possibly different random set of
            // the same size as the integrity pass.
            if (!destroyParts)
            {
                partsRandom.Shuffle();

                for (int i = 0; i < partsModify; i++)
                {
                    var part = partsRandom[i];
                    // Parts without a barrier stat keep their barrier value unchanged.
                    float partBarrier = DataHelperStats.GetCachedStatForPart("barrier", part);
                    if (partBarrier > 0f)
                    {
                        part.ReplaceBarrierNormalized(target);
                    }
                }
            }

            foreach (var partChange in partsToDestroy)
                partChange.isDestroyed = true;

            foreach (var subChange in subsystemsToDestroy)
                subChange.isDestroyed = true;

            // Recomputes each base unit's repair status from the new part values, so damaged units
            // get a status and fully healthy ones lose it.
            RefreshUnitRepairFromParts();

            // The squad checks run for every collected unit, including units past the limit whose
            // parts were not changed.
            foreach (var unitPersistent in unitsPersistentRandom)
                SquadValidation.RunUnitChecks(unitPersistent);

            // Views are refreshed only if the player currently has them open.
            if (CIViewOverworldRoster.ins.IsEntered())
                CIViewOverworldRoster.ins.OnUnitListChange();

            if (CIViewBaseUnits.ins.IsEntered())
                CIViewBaseUnits.ins.RedrawUnitListPartially();
        }

        #region Partial masking/damage of base unit or override of base unit composition via queued parts in unit repair context

        /// <summary>
        /// Derives each base unit's repair status from its parts. EHP equals the sum of
        /// hp*integrity + barrier*barrierNormalized divided by the sum of hp+barrier, over
        /// non-destroyed damageable parts. Example: part A (hp 100 at 0.5, barrier 50 at 1.0) gives
        /// 100 of 150, and part B (hp 200 at 1.0, barrier 0) gives 200 of 200. That totals 300/350
        /// ≈ 0.86, so the unit gets an unpaused status of 0.86. Units parented elsewhere, wrecked
        /// units and salvageable units are skipped.
        /// </summary>
        public static void RefreshUnitRepairFromParts(bool skipUnitsWithComponent = false)
        {
            var basePersistent = IDUtility.playerBasePersistent;
            if (basePersistent == null)
                return;
            int idPlayerBase = basePersistent.id.id;

            // All unit-tagged persistent entities are scanned, and each one is filtered by its
            // persistent parent below.
            var unitsPersistent = Contexts.sharedInstance.persistent.GetGroup(PersistentMatcher.UnitTag);

            // GetEntities copies the group into the shared buffer, so changing repair components
            // inside the loop does not disturb the iteration.
            foreach (var unitPersistent in unitsPersistent.GetEntities(unitBuffer))
            {
                //~ Main persistent checks

                if (!unitPersistent.hasEntityLinkPersistentParent || unitPersistent.entityLinkPersistentParent.persistentID != idPlayerBase || unitPersistent.isWrecked || unitPersistent.isUnitSalvageable)
                    continue;

                //~ Determine overall HP based on part statuses

                if (skipUnitsWithComponent && unitPersistent.hasRepairStatus)
                {
                    // With skipUnitsWithComponent set, a unit that already has a repair status
                    // keeps it exactly as it is, paused flag included, instead of having it
                    // recomputed from its parts.
                    Debug.Log($"Skipping repair status refresh, component already present | Unit {unitPersistent.ToLog()} | Normalized EHP: {unitPersistent.repairStatus.ehpNormalized:0.##} | Paused: {unitPersistent.repairStatus.paused}");
                    continue;
                }

                // Includes every part linked to the unit; the damageable filter is applied inside
                // the loop.
                var damageableParts = EquipmentUtility.GetPartsInUnit(unitPersistent);
                int partsDamageable = 0;
                float partStatSummary = 0f;
                float partEHPSummary = 0f;
                foreach (var equipmentEntity in damageableParts)
                {
                    // Parts without the type_damageable tag and destroyed parts do not count
                    // toward the unit's condition.
                    if (equipmentEntity == null || !equipmentEntity.IsPartTaggedAs("type_damageable") || equipmentEntity.isDestroyed)
                        continue;

                    float partHP = DataHelperStats.GetCachedStatForPart("hp", equipmentEntity);
                    float partBarrier = DataHelperStats.GetCachedStatForPart("barrier", equipmentEntity);
                    // The counter rises before the zero-stat check, so a damageable part with no
                    // HP and no barrier still counts as damageable but adds nothing to either sum.
                    partsDamageable++;

                    if (partHP <= 0f && partBarrier <= 0f)
                        continue;

                    // The weights are the stats themselves, so a big part's damage moves the unit
                    // fraction more than a small part's.
                    partStatSummary += (partHP + partBarrier);
                    partEHPSummary += partHP * equipmentEntity.integrityNormalized.f + partBarrier * equipmentEntity.barrierNormalized.f;
                }

                //~ Create or remove repair status based on overall percentage condition of unit parts

                float ehpNormalized = partStatSummary > 0f ? partEHPSummary / partStatSummary : 1f;
                // A zero stat total yields 1, which means no status. A status is kept only when
                // the fraction is below 1 and at least one damageable part exists.
                if (ehpNormalized < 1f && partsDamageable > 0)
                {
                    // A new or replaced status always starts unpaused with the computed fraction,
                    // overwriting any paused state the unit had.
                    unitPersistent.ReplaceRepairStatus(false, ehpNormalized);
                    Debug.Log($"Repair status derived from parts | Unit {unitPersistent.ToLog()} | Normalized EHP is {ehpNormalized:0.##} ({partEHPSummary:F0}/{partStatSummary:F0}), requires repairs");
                }
                else
                {
                    // A fully intact unit loses any existing status, so the repair list drops it.
                    if (unitPersistent.hasRepairStatus)
                        unitPersistent.RemoveRepairStatus();

                    Debug.Log($"Repair status derived from parts | Unit {unitPersistent.ToLog()} | Parts damageable: {partsDamageable}/{damageableParts.Count} | Normalized EHP: {ehpNormalized} | No repairs needed");
                }
            }
        }
        
        /// <summary>
        /// Pushes a repair status back onto parts, the reverse of RefreshUnitRepairFromParts. Every
        /// damageable part with HP or barrier gets both its integrity and its barrier set to the
        /// status fraction. Because every part shares one fraction t, the unit's weighted EHP
        /// becomes exactly t: with t = 0.6, each part's hp*0.6 + barrier*0.6 sums to 0.6 of the
        /// total. The status is then removed at 1 or above, or reported to the roster view
        /// otherwise.
        /// </summary>
        public static void RefreshUnitPartsFromRepair()
        {
            var basePersistent = IDUtility.playerBasePersistent;
            if (basePersistent == null)
                return;
            int idPlayerBase = basePersistent.id.id;

            var entitiesPersistent = Contexts.sharedInstance.persistent.GetGroup(PersistentMatcher.UnitTag).GetEntities(unitBuffer);
            for (int i = 0, iCount = entitiesPersistent.Count; i < iCount; i++)
            {
                var unitPersistent = entitiesPersistent[i];
                // Only base units that are neither wrecked nor salvageable and that already hold a
                // repair status are processed.
                if (!unitPersistent.hasEntityLinkPersistentParent || unitPersistent.entityLinkPersistentParent.persistentID != idPlayerBase || unitPersistent.isWrecked || unitPersistent.isUnitSalvageable || !unitPersistent.hasRepairStatus)
                    continue;

                // Parts are filtered exactly as in RefreshUnitRepairFromParts, so both directions
                // agree on which parts define a unit's condition.
                var damageableParts = EquipmentUtility.GetPartsInUnit(unitPersistent);
                partsFiltered.Clear();
                float partStatSummary = 0f;
                float partEHPSummary = 0f;
                foreach (var equipmentEntity in damageableParts)
                {
                    if (equipmentEntity == null || !equipmentEntity.IsPartTaggedAs("type_damageable") || equipmentEntity.isDestroyed)
                        continue;

                    float partHP = DataHelperStats.GetCachedStatForPart("hp", equipmentEntity);
                    float partBarrier = DataHelperStats.GetCachedStatForPart("barrier", equipmentEntity);

                    if (partHP <= 0f && partBarrier <= 0f)
                        continue;

                    // The sums repeat the forward calculation for this unit's current part values.
                    partStatSummary += (partHP + partBarrier);
                    partEHPSummary += partHP * equipmentEntity.integrityNormalized.f + partBarrier * equipmentEntity.barrierNormalized.f;
                    partsFiltered.Add(equipmentEntity);
                }

                // The current fraction, computed the same way as in RefreshUnitRepairFromParts; 1
                // when no part has stats.
                float ehpNormalized = partStatSummary > 0f ? partEHPSummary / partStatSummary : 1f;
                float ehpNormalizedTarget = unitPersistent.hasRepairStatus ? unitPersistent.repairStatus.ehpNormalized : 1f;
                float target = (ehpNormalizedTarget * partStatSummary - partEHPSummary) / partsFiltered.Count;

                foreach (var equipmentEntity in partsFiltered)
                {
                    float partHP = DataHelperStats.GetCachedStatForPart("hp", equipmentEntity);
                    float partBarrier = DataHelperStats.GetCachedStatForPart("barrier", equipmentEntity);
                    float partBTH = partHP <= 0f ? 1f : Mathf.Clamp01(partBarrier / partHP);
                    // Integrity and barrier both get the unit-level fraction, so damage is spread
                    // evenly over the unit's parts rather than kept where it was.
                    float targetPartIntegrity = ehpNormalizedTarget;
                    float targetPartBarrier = ehpNormalizedTarget;

                    equipmentEntity.ReplaceIntegrityNormalized(targetPartIntegrity);
                    equipmentEntity.ReplaceBarrierNormalized(targetPartBarrier);
                }

                // A target of 1 or more means fully repaired, so the status component is removed.
                if (ehpNormalizedTarget >= 1f)
                {
                    unitPersistent.RemoveRepairStatus();
                }
                else
                {
                    // A unit that is still damaged stays in the repair list, and the roster view
                    // is told its state changed.
                    CIViewOverworldRoster.ins.OnUnitStateChange(unitPersistent.id.id);
                }
            }
        }
        #endregion
        #region Inventory interactions
        /// <summary>
        /// Moves a part into an inventory. The part loses any unit link, its subsystems lose their
        /// unit links but stay plugged into the part, and it can be marked as a new addition or
        /// announced in the overworld log. Stats are refreshed for the former unit (and that unit's
        /// parts) and for the part itself.
        /// </summary>
        public static void AttachPartToInventory(EquipmentEntity part, PersistentEntity inventory, bool markAsAddition = false, bool log = false)
        {
            if (part == null || !part.isPart || inventory == null || !inventory.isEquipmentInventory)
            {
                Debug.LogWarning("Failed to attach part to inventory");
                return;
            }

            // A part already in this inventory returns at once, so no refresh, addition mark or
            // log message is produced.
            if (part.hasPartParentInventory && part.partParentInventory.persistentID == inventory.id.id)
                return;

            // Drops stale queued IDs before this move queues its own.
            ClearQueuedStatUpdates();

            // Setting the inventory parent first and then removing the unit link keeps the part
            // owned by something at every step.
            part.ReplacePartParentInventory(inventory.id.id);

            if (part.hasPartParentUnit)
            {
                // The unit is queued before its link is removed, while the persistent ID can still
                // be read; queuing also adds that unit's parts, including this one.
                QueueUnitStatUpdate(part.partParentUnit.persistentID);
                part.RemovePartParentUnit();
            }

            // The mark is what ClearNewFlags later removes.
            if (markAsAddition && !part.isInventoryAddition)
                part.isInventoryAddition = true;

            // Subsystems keep their part link and move with the part, but lose their unit link
            // because the part is no longer on a unit.
            var subs = GetSubsystemsInPart(part);
            foreach (var sub in subs)
            {
                if (sub.hasSubsystemParentUnit)
                    sub.RemoveSubsystemParentUnit();
            }

            if (log)
            {
                sb.Clear();
                // The message text comes from the ui_overworld table, followed by the part's model
                // name and group name.
                sb.Append(Txt.Get("ui_overworld", "log_inventory_part_received"));
                sb.Append(": \n + ");
                // A part with no rating is coloured as rating 1.
                string colorText = UtilityColor.ToHexTagRGB(DataHelperStats.GetRatingColor(part.hasRating ? part.rating.i : 1, true));
                sb.Append(colorText);
                sb.Append(DataHelperEquipment.GetPartModelName(part, true));
                sb.Append(" / ");
                sb.Append(DataHelperEquipment.GetEquipmentGroupName(part, null));
                // Closes the colour tag opened by colorText above.
                sb.Append("[-]");
                Debug.Log(sb.ToString());
                CIViewOverworldLog.AddMessage(sb.ToString());
            }

            // The part is queued here and refreshed together with the former unit in one apply
            // step.
            QueuePartStatUpdate(part.id.id);
            ApplyQueuedStatUpdates();
        }

        /// <summary>
        /// Moves many parts into one inventory. Valid parts are copied into partsToTransfer first
        /// and moved afterwards, because the input may be a live index set, such as another
        /// inventory's parts, which shrinks as each part's parent changes.
        /// </summary>
        public static void AttachPartsToInventory(IEnumerable<EquipmentEntity> parts, PersistentEntity inventory, bool markAsAddition = false, bool log = false)
        {
            if (parts == null || inventory == null || !inventory.isEquipmentInventory)
            {
                Debug.LogWarning("Failed to attach parts to inventory");
                return;
            }

            // The shared transfer buffer is reset here, so this method must not be called while
            // another loop is iterating partsToTransfer.
            partsToTransfer.Clear();
            foreach (var part in parts)
            {
                if (part == null || !part.isPart)
                    continue;

                partsToTransfer.Add(part);

                // The log lines here are written as the parts are collected, without the rating
                // colour tags used by the single-part path.
                if (log)
                {
                    sb.Clear();
                    sb.Append(Txt.Get("ui_overworld", "log_inventory_part_received"));
                    sb.Append(": \n + ");
                    sb.Append(DataHelperEquipment.GetPartModelName(part, true));
                    sb.Append(" / ");
                    sb.Append(DataHelperEquipment.GetEquipmentGroupName(part, null));
                    Debug.Log(sb.ToString());
                    CIViewOverworldLog.AddMessage(sb.ToString());
                }
            }

            // The inner call gets markAsAddition but not log, so each part is announced once.
            foreach (var partChange in partsToTransfer)
                AttachPartToInventory(partChange, inventory, markAsAddition);
        }

        /// <summary>
        /// Flags the given parts and every subsystem plugged into them as destroyed. Entries that
        /// are null or not parts are skipped.
        /// </summary>
        public static void DestroyParts(IEnumerable<EquipmentEntity> parts)
        {
            if (parts == null)
                return;

            // Everything is collected before any destroyed flag is set, so a live index set passed
            // in is not changed while it is enumerated.
            partsToDestroy.Clear();
            subsystemsToDestroy.Clear();
            foreach (var part in parts)
            {
                if (part == null || !part.isPart)
                    continue;

                // Subsystems are destroyed with their part, so none stays linked to a destroyed
                // part.
                var subsystemsInPart = GetSubsystemsInPart(part);
                foreach (var subsystem in subsystemsInPart)
                {
                    subsystemsToDestroy.Add(subsystem);
                }

                partsToDestroy.Add(part);
            }

            // Destroying the collected entities is left to whatever handles the isDestroyed flag;
            // here only the flag is set.
            foreach (var partChange in partsToDestroy)
                partChange.isDestroyed = true;

            foreach (var subChange in subsystemsToDestroy)
                subChange.isDestroyed = true;
        }
        #endregion

        #region Part/subsystem entity interactions / accessors
        /// <summary>
        /// Finds a subsystem by unit socket plus hardpoint: it locates the part in the socket, then
        /// delegates to GetSubsystemInPart. A null unit or an empty socket logs a warning and
        /// returns null.
        /// </summary>
        public static EquipmentEntity GetSubsystemInUnit(PersistentEntity unit, string socket, string hardpoint, bool logAbsence = false)
        {
            if (unit == null)
            {
                Debug.LogWarning("Failed to get subsystem due to null target entity");
                return null;
            }

            if (string.IsNullOrEmpty(socket))
            {
                Debug.LogWarning("Failed to get subsystem from unit " + unit.nameInternal.s + " due to null or empty socket key");
                return null;
            }

            // A unit without the unit tag yields the shared empty set, so no part matches and the
            // next step receives null.
            var partsInUnit = GetPartsInUnit(unit);
            if (partsInUnit == null)
            {
                Debug.LogWarning("Failed to get subsystem from unit " + unit.nameInternal.s + " due to no parts attached to that unit");
                return null;
            }

            EquipmentEntity partMatching = null;
            foreach (var part in partsInUnit)
            {
                if (part.partParentUnit.socket == socket)
                    partMatching = part;
            }

            // If no part sits in the socket, null is passed on, and GetSubsystemInPart returns
            // null, logging only when logAbsence is set.
            return GetSubsystemInPart(partMatching, hardpoint, logAbsence);
        }

        /// <summary>
        /// Finds the subsystem in a given hardpoint of a part by scanning its subsystems for a
        /// matching stored hardpoint key. Callers that probe several hardpoints can pass the
        /// subsystem set in once.
        /// </summary>
        public static EquipmentEntity GetSubsystemInPart(this EquipmentEntity part, string hardpoint, bool logAbsence = false, HashSet<EquipmentEntity> subsystems = null)
        {
            if (part == null)
            {
                if (logAbsence)
                    Debug.LogWarning("Failed to get subsystem due to null target entity");
                return null;
            }

            // An empty hardpoint key always logs, while a null part logs only when logAbsence is
            // set.
            if (string.IsNullOrEmpty(hardpoint))
            {
                Debug.LogWarning("Failed to get subsystem from part " + part.nameInternal.s + " due to null or empty hardpoint key");
                return null;
            }

            // Without a supplied set, the part's subsystems come from the subsystem-parent-part
            // index; a non-part gets the shared empty set.
            if (subsystems == null)
            {
                subsystems = GetSubsystemsInPart(part);
            }

            if (subsystems == null)
            {
                Debug.LogWarning("Failed to get subsystem from part " + part.nameInternal.s + " due to no subsystems attached to that part");
                return null;
            }

            // Returns the first subsystem whose hardpoint string matches with case-sensitive
            // equality.
            foreach (var sub in subsystems)
            {
                if (sub.subsystemParentPart.hardpoint == hardpoint)
                    return sub;
            }

            if (logAbsence)
                Debug.LogWarning("Failed to get subsystem from part " + part.nameInternal.s + " hardpoint " + hardpoint + " (no match in " + subsystems.Count + " subsystems)");

            return null;
        }

        /// <summary>
        /// Subsystems linked directly to a unit through their own unit link. This link is kept in
        /// step with their part by AttachPartToUnit and AttachSubsystemToPart.
        /// </summary>
        public static HashSet<EquipmentEntity> GetSubsystemsInUnit(PersistentEntity unit)
        {
            if (unit == null || !unit.isUnitTag)
                return (fallbackSet);

            return ContextsExtensions.GetEntitiesWithSubsystemParentUnit(Contexts.sharedInstance.equipment, unit.id.id);
        }

        /// <summary>
        /// Subsystems plugged into a part, read from the subsystem-parent-part index; used by every
        /// transfer and destruction pass that must move or destroy subsystems with their part.
        /// </summary>
        public static HashSet<EquipmentEntity> GetSubsystemsInPart(EquipmentEntity part)
        {
            if (part == null || !part.isPart)
                return (fallbackSet);

            return ContextsExtensions.GetEntitiesWithSubsystemParentPart(Contexts.sharedInstance.equipment, part.id.id);
        }

        /// <summary>
        /// Subsystems stored loose in an inventory, read from the subsystem-parent-inventory index.
        /// </summary>
        public static HashSet<EquipmentEntity> GetSubsystemsInInventory(this PersistentEntity inventory)
        {
            if (inventory == null || !inventory.isEquipmentInventory)
                return (fallbackSet);

            return ContextsExtensions.GetEntitiesWithSubsystemParentInventory(Contexts.sharedInstance.equipment, inventory.id.id);
        }

        /// <summary>
        /// Returns the part's cached list of subsystem blueprints, which RefreshPartSubsystemLookup
        /// rebuilds. The event dispatchers at the end read this list instead of the live entities,
        /// and a part without the list returns null.
        /// </summary>
        public static List<DataContainerSubsystem> GetSubsystemBlueprintsInPart(EquipmentEntity part)
        {
            if (part == null || !part.isPart || !part.hasDataLinkSubsystemsInPart)
                return null;

            return part.dataLinkSubsystemsInPart.s;
        }

        /// <summary>
        /// Plugs a subsystem into a part's hardpoint. A taken hardpoint either aborts or, with
        /// conflictResolution, sends the occupant to conflictInventory or destroys it. The attach
        /// itself needs a known hardpoint that appears in the blueprint's processed hardpoint list.
        /// On success the subsystem takes the part link, takes the part's unit and socket or loses
        /// its unit link, loses any inventory link, and becomes fused when the hardpoint is not
        /// both exposed and editable or when fused is requested.
        /// </summary>
        public static void AttachSubsystemToPart(EquipmentEntity subsystem, EquipmentEntity part, string hardpoint, bool conflictResolution = false, PersistentEntity conflictInventory = null, bool fused = false, bool refreshStats = true)
        {
            if (subsystem == null || !subsystem.isSubsystem || part == null || !part.isPart)
            {
                Debug.LogWarning("Failed to attach subsystem to part");
                return;
            }

            // Only the subsystem buffers are reset, because this method never touches parts.
            if (subsystemsToDestroy.Count > 0)
                subsystemsToDestroy.Clear();
            if (subsystemsToTransfer.Count > 0)
                subsystemsToTransfer.Clear();

            // Drops stale queued IDs before this call queues its own.
            ClearQueuedStatUpdates();

            // The occupant lookup uses the part's live subsystems, so an occupant found here
            // really sits in the requested hardpoint.
            var subsystemConflict = GetSubsystemInPart(part, hardpoint);
            if (subsystemConflict != null)
            {
                if (conflictResolution)
                {
                    // With a valid fallback inventory the occupant is moved there; otherwise it is
                    // destroyed.
                    if (conflictInventory != null && conflictInventory.isEquipmentInventory)
                    {
                        Debug.LogWarning("Conflict on attachment of subsystem " + subsystem.nameInternal.s + " to part " + part.nameInternal.s + " due to hardpoint " + hardpoint + " already being taken by subsystem " + subsystemConflict.nameInternal.s + "; previous subsystem sent to fallback inventory " + conflictInventory.nameInternal.s);
                        subsystemsToTransfer.Add(subsystemConflict);
                    }
                    else
                    {
                        Debug.LogWarning("Conflict on attachment of subsystem " + subsystem.nameInternal.s + " to part " + part.nameInternal.s + " due to hardpoint " + hardpoint + " already being taken by subsystem " + subsystemConflict.nameInternal.s + "; no fallback inventory, destroying previous subsystem!");
                        subsystemsToDestroy.Add(subsystemConflict);
                    }
                }
                else
                {
                    // Without conflict resolution, a taken hardpoint aborts before any entity is
                    // changed.
                    Debug.LogWarning("Failed to attach subsystem " + subsystem.nameInternal.s + " to part " + part.nameInternal.s + " due to hardpoint " + hardpoint + " already being taken by subsystem " + subsystemConflict.nameInternal.s);
                    return;
                }
            }

            foreach (var subChange in subsystemsToDestroy)
                subChange.isDestroyed = true;

            // The occupant is moved before this call queues anything, because
            // AttachSubsystemToInventory clears and applies the shared stat queue itself.
            foreach (var subChange in subsystemsToTransfer)
                AttachSubsystemToInventory(subChange, conflictInventory);

            // The subsystem's previous part and unit are queued before their links are overwritten
            // below, so the stats that lose the subsystem are rebuilt too.
            if (subsystem.hasSubsystemParentPart)
                QueuePartStatUpdate(subsystem.subsystemParentPart.equipmentID);

            if (subsystem.hasSubsystemParentUnit)
                QueueUnitStatUpdate(subsystem.subsystemParentUnit.persistentID);

            // The blueprint holds the processed hardpoint list that decides compatibility.
            var blueprint = subsystem.dataLinkSubsystem.data;
            bool attachedToPart = false;
            var hardpointData = DataMultiLinkerSubsystemHardpoint.GetEntry(hardpoint);
            // Attaching needs both a known hardpoint entry and the hardpoint key in the
            // blueprint's processed list. Otherwise the subsystem keeps its previous part, unit
            // and inventory links, and only a warning is logged.
            bool hardpointProcessed = blueprint.hardpointsProcessed.Contains(hardpoint);
            if (hardpointData != null && hardpointProcessed)
            {
                attachedToPart = true;
                subsystem.ReplaceSubsystemParentPart(part.id.id, hardpoint);
                // Hardpoints that are hidden or not editable always fuse their subsystem, and the
                // caller can force fusing. Nothing here ever clears the flag.
                if (!(hardpointData.exposed && hardpointData.editable) || fused)
                    subsystem.isFused = true;
            }
            else
            {
                Debug.LogWarning("Subsystem " + subsystem.ToLog() + " (" + blueprint.key + ") can not be installed into hardpoint " + hardpoint + " | Hardpoint info: " + hardpointData.ToStringNullCheck() + " | Compatible: " + hardpointProcessed);
            }

            // The target part's owner is refreshed whether or not the attach succeeded.
            if (part.hasPartParentUnit)
            {
                QueueUnitStatUpdate(part.partParentUnit.persistentID);

                // A subsystem on a mounted part mirrors that part's unit and socket, which is what
                // GetSubsystemsInUnit relies on.
                if (attachedToPart)
                    subsystem.ReplaceSubsystemParentUnit(part.partParentUnit.persistentID, part.partParentUnit.socket);
            }
            else
            {
                QueuePartStatUpdate(part.id.id);

                // On a loose part, a successfully attached subsystem drops any unit link left from
                // its previous placement.
                if (attachedToPart && subsystem.hasSubsystemParentUnit)
                    subsystem.RemoveSubsystemParentUnit();
            }

            // After a successful attach the subsystem is no longer counted as loose inventory.
            if (attachedToPart && subsystem.hasSubsystemParentInventory)
                subsystem.RemoveSubsystemParentInventory();

            // With refreshStats false the queued IDs are left unapplied. The next method that
            // calls ClearQueuedStatUpdates discards them, so the caller takes over refreshing
            // stats.
            if (refreshStats)
                ApplyQueuedStatUpdates();
        }

        /// <summary>
        /// Rebuilds the part's cached blueprint list from the subsystems currently plugged into it,
        /// skipping entries without a blueprint link or blueprint. The event dispatchers read this
        /// cache, so it reflects the part's subsystems only as of the last rebuild.
        /// </summary>
        public static void RefreshPartSubsystemLookup(EquipmentEntity part)
        {
            if (part == null || !part.isPart)
                return;

            var subsystems = GetSubsystemsInPart(part);
            // An existing list instance is reused and cleared instead of being reallocated; a new
            // list is sized to the current subsystem count.
            var arrayNew = part.hasDataLinkSubsystemsInPart ? part.dataLinkSubsystemsInPart.s : new List<DataContainerSubsystem>(subsystems.Count);
            arrayNew.Clear();
            foreach (var subsystem in subsystems)
            {
                // Subsystems without a blueprint link contribute nothing to the lookup.
                if (subsystem == null || !subsystem.hasDataLinkSubsystem)
                    continue;

                var blueprint = subsystem.dataLinkSubsystem.data;
                if (blueprint == null)
                    continue;

                arrayNew.Add(blueprint);
            }

            // The component is replaced even when the same list instance is reused, so its
            // replacement is still signalled for that component.
            part.ReplaceDataLinkSubsystemsInPart(arrayNew);
        }

        /// <summary>
        /// Moves a subsystem into an inventory, cutting it from any part and unit and queuing stat
        /// refreshes for both. It can optionally mark the subsystem as a new addition and announce
        /// it in the overworld log.
        /// </summary>
        public static void AttachSubsystemToInventory(EquipmentEntity subsystem, PersistentEntity inventory, bool markAsAddition = false, bool log = false)
        {
            if (subsystem == null || !subsystem.isSubsystem || inventory == null || !inventory.isEquipmentInventory)
            {
                Debug.LogWarning("Failed to attach subsystem to inventory");
                return;
            }

            // A subsystem already in this inventory returns at once, with no refresh, mark or log.
            if (subsystem.hasSubsystemParentInventory && subsystem.subsystemParentInventory.persistentID == inventory.id.id)
                return;

            ClearQueuedStatUpdates();

            // The inventory link is set before the other links are removed, so the subsystem
            // always has an owner.
            subsystem.ReplaceSubsystemParentInventory(inventory.id.id);

            // The old part is queued before its link is removed, so the part loses the subsystem's
            // contribution to its stats.
            if (subsystem.hasSubsystemParentPart)
            {
                QueuePartStatUpdate(subsystem.subsystemParentPart.equipmentID);
                subsystem.RemoveSubsystemParentPart();
            }

            // The old unit and its parts are queued the same way, before the unit link goes.
            if (subsystem.hasSubsystemParentUnit)
            {
                QueueUnitStatUpdate(subsystem.subsystemParentUnit.persistentID);
                subsystem.RemoveSubsystemParentUnit();
            }

            // The mark is what ClearNewFlags later removes.
            if (markAsAddition && !subsystem.isInventoryAddition)
                subsystem.isInventoryAddition = true;

            if (log)
            {
                var blueprint = subsystem.dataLinkSubsystem.data;
                // The log line names the subsystem by its processed name and its first hardpoint.
                // It is skipped silently when either is missing.
                var hardpoint = GetHardpointInfoForSubsystem(subsystem);
                if (hardpoint != null && blueprint.textNameProcessed != null)
                {
                    sb.Clear();
                    sb.Append(Txt.Get("ui_overworld", "log_inventory_subsystem_received"));
                    sb.Append(": \n + ");
                    sb.Append(blueprint.textNameProcessed.s);
                    sb.Append(" / ");
                    sb.Append(hardpoint.textName);
                    Debug.Log(sb.ToString());
                    CIViewOverworldLog.AddMessage(sb.ToString());
                }
            }

            // Applies the part and unit refreshes queued above in one pass.
            ApplyQueuedStatUpdates();
        }

        /// <summary>
        /// Moves many subsystems into one inventory, copying them into subsystemsToTransfer first
        /// because the input may be a live index set that shrinks as parents change.
        /// </summary>
        public static void AttachSubsystemsToInventory(IEnumerable<EquipmentEntity> subsystems, PersistentEntity inventory, bool markAsAddition = false, bool log = false)
        {
            if (subsystems == null || inventory == null || !inventory.isEquipmentInventory)
            {
                Debug.LogWarning("Failed to attach subsystems to inventory");
                return;
            }

            // The shared transfer buffer is reset, so this must not run while another loop
            // iterates subsystemsToTransfer.
            subsystemsToTransfer.Clear();
            foreach (var subsystem in subsystems)
            {
                if (subsystem == null || !subsystem.isSubsystem)
                    continue;

                subsystemsToTransfer.Add(subsystem);

                if (log)
                {
                    var blueprint = subsystem.dataLinkSubsystem.data;
                    var hardpoint = GetHardpointInfoForSubsystem(subsystem);
                    if (hardpoint != null && blueprint.textNameProcessed != null)
                    {
                        sb.Clear();
                        sb.Append(Txt.Get("ui_overworld", "log_inventory_subsystem_received"));
                        sb.Append(": \n + ");
                        sb.Append(blueprint.textNameProcessed.s);
                        sb.Append(" / ");
                        sb.Append(hardpoint.textName);
                        Debug.Log(sb.ToString());
                        CIViewOverworldLog.AddMessage(sb.ToString());
                    }
                }
            }

            // The inner call gets markAsAddition but not log, so each subsystem is announced once
            // by the loop above.
            foreach (var subChange in subsystemsToTransfer)
                AttachSubsystemToInventory(subChange, inventory, markAsAddition);
        }

        /// <summary>
        /// Flags the given subsystems as destroyed. Entries that are null or not subsystems are
        /// skipped.
        /// </summary>
        public static void DestroySubsystems(IEnumerable<EquipmentEntity> subsystems)
        {
            if (subsystems == null)
                return;

            // The entities are collected first and flagged afterwards, so a live index set passed
            // in is not changed mid-enumeration.
            subsystemsToDestroy.Clear();
            foreach (var subsystem in subsystems)
            {
                if (subsystem == null || !subsystem.isSubsystem)
                    continue;

                subsystemsToDestroy.Add(subsystem);
            }

            // Only the destroyed flag is set here; the subsystems' links are left as they are.
            foreach (var subChange in subsystemsToDestroy)
                subChange.isDestroyed = true;

        }
        #endregion

        #region Post-combat rewards and salvage transfer
        /// <summary>
        /// Fires the post-combat rewards defined on the blueprint of the overworld entity linked to
        /// an inventory. Each after-combat trigger fires when it accepts the battle outcome and the
        /// timing case. Example: a victory that is not early fires triggers whose outcomeVictory
        /// and caseTotal flags are both set. Several triggers may fire in one call, each once.
        /// </summary>
        public static void TriggerPostCombatRewards(PersistentEntity inventoryPersistent, bool victory, bool early)
        {
            if (inventoryPersistent == null || !inventoryPersistent.isEquipmentInventory)
            {
                Debug.LogWarning("Failed to unpack virtual components on entry " + inventoryPersistent.ToLog());
                return;
            }

            // Reward data lives on the overworld side, so an inventory with no linked overworld
            // entity yields nothing.
            OverworldEntity inventoryOverworld = IDUtility.GetLinkedOverworldEntity(inventoryPersistent);
            if (inventoryOverworld == null)
                return;

            var blueprint = inventoryOverworld.dataLinkOverworldEntityBlueprint.data;
            var rewards = blueprint.rewardsProcessed;

            // Missing processed rewards, triggers or blocks end the call silently.
            if (rewards == null || rewards.triggersAfterCombat == null || rewards.blocks == null || rewards.blocks.Count == 0)
                return;

            // Victory needs outcomeVictory and defeat needs outcomeDefeat; early needs caseEarly
            // and otherwise caseTotal is needed.
            for (int i = 0, iCount = rewards.triggersAfterCombat.Count; i < iCount; i++)
            {
                var trigger = rewards.triggersAfterCombat[i];
                if (victory && !trigger.outcomeVictory)
                    continue;
                if (!victory && !trigger.outcomeDefeat)
                    continue;
                if (early && !trigger.caseEarly)
                    continue;
                if (!early && !trigger.caseTotal)
                    continue;

                Debug.Log("Triggering post combat reward " + i + " on entity " + inventoryPersistent.ToLog());
                // The trigger's key-to-repeat map picks which named block lists are rolled and how
                // often.
                PrepareRewardsFromDictionary(inventoryPersistent, rewards.blocks, trigger.rewards);
            }
        }

        /// <summary>
        /// Rolls reward blocks into an inventory. Each key names a list of alternative blocks; for
        /// each key, one block is picked from that list per repeat and resolved by
        /// PrepareRewardsForSalvage, with the province level added to part levels. Unknown or empty
        /// keys are logged and skipped.
        /// </summary>
        public static void PrepareRewardsFromDictionary(PersistentEntity inventoryPersistent, SortedDictionary<string, List<DataBlockOverworldEntityRewardBlock>> rewardBlocks, Dictionary<string, int> keysAndRepeats)
        {
            if (inventoryPersistent == null || !inventoryPersistent.isEquipmentInventory)
            {
                Debug.LogWarning("Failed to prepare rewards from dictionary: received null or invalid target inventory entity");
                return;
            }

            if (rewardBlocks == null || rewardBlocks.Count == 0)
            {
                Debug.LogWarning("Failed to prepare rewards from dictionary for inventory " + inventoryPersistent.ToLog() + ": received null or empty reward block dictionary");
                return;
            }

            if (keysAndRepeats == null || keysAndRepeats.Count == 0)
            {
                Debug.LogWarning("Failed to prepare rewards from dictionary for inventory " + inventoryPersistent.ToLog() + ": received null or empty reward keys/repeats dictionary");
                return;
            }

            // The faction branch is resolved once and reused for every block.
            var factionBranch = GetFactionBranchOfEntity(inventoryPersistent);

            // The index counts every key, including skipped ones, and is used only in log
            // messages.
            int rewardIndex = -1;
            foreach (var kvp in keysAndRepeats)
            {
                rewardIndex++;
                string keyDataBlock = kvp.Key;
                // Invalid keys are logged and skipped, so one bad key does not cancel the
                // remaining rewards.
                if (string.IsNullOrEmpty(keyDataBlock) || !rewardBlocks.ContainsKey(keyDataBlock))
                {
                    Debug.Log("Failed to issue reward " + rewardIndex + ": Key " + keyDataBlock + " is not valid");
                    continue;
                }

                var listDataBlocks = rewardBlocks[keyDataBlock];
                if (listDataBlocks == null || listDataBlocks.Count == 0)
                {
                    Debug.LogWarning("Failed to issue reward " + rewardIndex + ": Key " + keyDataBlock + " is empty");
                    continue;
                }

                // The repeat count is clamped to 1..10. Example: 0 or a negative value still gives
                // one roll, and 25 gives 10.
                int times = Mathf.Clamp(kvp.Value, 1, 10);
                for (int i = 0; i < times; i++)
                {
                    // Each repeat draws its block independently, so the same block can be chosen
                    // more than once.
                    var randomBlock = listDataBlocks.GetRandomEntry();
                    PrepareRewardsForSalvage(randomBlock, inventoryPersistent, true, factionBranch);
                }
            }
        }

        /// <summary>
        /// Returns the faction branch of a persistent entity. The entity's own faction branch
        /// component wins; otherwise the branch named by the blueprint of its province of origin is
        /// used. With neither, the lookup runs with a null key.
        /// </summary>
        public static DataContainerOverworldFactionBranch GetFactionBranchOfEntity(this PersistentEntity entityPersistent)
        {
            if (entityPersistent == null)
                return null;

            string keyFactionBranch = null;

            // An explicit faction branch on the entity takes priority over anything inherited from
            // its province.
            if (entityPersistent.hasFactionBranch)
                keyFactionBranch = entityPersistent.factionBranch.s;
            else if (entityPersistent.hasProvinceOfOrigin)
            {
                // The province of origin names a province blueprint, and that blueprint carries
                // the default faction branch.
                string keyProvinceBase = entityPersistent.provinceOfOrigin.s;
                var provinceBase = DataMultiLinkerOverworldProvinceBlueprint.GetEntry(keyProvinceBase);
                if (provinceBase != null)
                {
                    keyFactionBranch = provinceBase.factionBranch;
                }
            }

            // The second argument to GetEntry is false.
            var factionBranch = DataMultiLinkerOverworldFactionBranch.GetEntry(keyFactionBranch, false);
            return factionBranch;
        }

        /// <summary>
        /// Overworld overload: it resolves the linked persistent entity and reuses the persistent
        /// version.
        /// </summary>
        public static DataContainerOverworldFactionBranch GetFactionBranchOfEntity(OverworldEntity entityOverworld)
        {
            if (entityOverworld == null)
                return null;

            return GetFactionBranchOfEntity(IDUtility.GetLinkedPersistentEntity(entityOverworld));
        }

        /// <summary>
        /// Empties one inventory into another. Salvageable, non-destroyed units parented to the
        /// source are either dismantled or reparented to the target. Then loose parts, loose
        /// subsystems, resources and workshop charges follow; every moved item is marked as an
        /// addition and optionally logged.
        /// </summary>
        public static void TransferFullInventory(PersistentEntity source, PersistentEntity target, bool dismantleSalvageableUnits, bool log = false)
        {
            if (source == null || !source.isEquipmentInventory || target == null || !target.isEquipmentInventory)
            {
                Debug.LogWarning("Failed to transfer everything from one inventory to another due to null reference or one/both not being inventories");
                return;
            }

            // Moving an inventory into itself is rejected before anything is collected.
            if (source == target)
            {
                Debug.LogWarning("Failed to transfer everything from one inventory to another due to source " + source.ToLog() + " and target " + target.ToLog() + " being one and the same");
                return;
            }

            Debug.LogWarning("Transferring full inventory from " + source);

            var contextPersistent = Contexts.sharedInstance.persistent;
            // The unit list is a fresh local rather than a shared buffer, so the nested Attach
            // calls, which reset shared buffers, can not clobber it.
            var unitsToTransfer = new List<PersistentEntity>();
            foreach (var unitPersistent in ContextsExtensions.GetEntitiesWithEntityLinkPersistentParent(contextPersistent, source.id.id))
            {
                // Only units marked salvageable by PrepareUnitForSalvage are moved. Other units
                // linked to the source stay where they are.
                if (unitPersistent.isUnitTag && unitPersistent.isUnitSalvageable && !unitPersistent.isDestroyed)
                    unitsToTransfer.Add(unitPersistent);
            }

            var partsSalvageableFromUnits = new HashSet<EquipmentEntity>();
            var subsSalvageableFromUnits = new HashSet<EquipmentEntity>();

            // Process units
            if (dismantleSalvageableUnits)
            {
                // Immediately salvage parts and subsystems that can be directly salvaged
                foreach (var unitPersistent in unitsToTransfer)
                {
                    var partsInUnit = GetPartsInUnit(unitPersistent);
                    foreach (var part in partsInUnit)
                    {
                        // Whole salvageable parts are taken as they are, subsystems included.
                        if (part.isSalvageable)
                            partsSalvageableFromUnits.Add(part);
                    }

                    foreach (var part in partsInUnit)
                    {
                        // Only parts that are not salvageable whole are searched for individually
                        // salvageable subsystems, so no subsystem is counted twice.
                        if (!part.isSalvageable)
                        {
                            var subsInPart = GetSubsystemsInPart(part);
                            foreach (var subsystem in subsInPart)
                            {
                                if (subsystem.isSalvageable)
                                    subsSalvageableFromUnits.Add(subsystem);
                            }
                        }
                    }
                }

                // Salvage moves before destruction. Moved parts lose their unit link and moved
                // subsystems lose their part link, so the destroy pass below no longer finds them
                // through the unit.
                AttachPartsToInventory(partsSalvageableFromUnits, target, true, log);
                AttachSubsystemsToInventory(subsSalvageableFromUnits, target, true, log);

                // Destroy the units that are then gone for good
                foreach (var unitPersistent in unitsToTransfer)
                {
                    // Everything still attached to the units after the salvage move is destroyed
                    // along with them.
                    var partsInUnit = GetPartsInUnit(unitPersistent);
                    foreach (var part in partsInUnit)
                    {
                        var subsInPart = GetSubsystemsInPart(part);
                        foreach (var subsystem in subsInPart)
                            subsystem.isDestroyed = true;

                        part.isDestroyed = true;
                    }

                    // The unit itself is flagged destroyed last, after its equipment.
                    unitPersistent.isDestroyed = true;
                }
            }
            // Simply transfer the units' persistent entities over as-is, so they are still known to exist
            else
            {
                // Without dismantling, units keep all their equipment and only change persistent
                // parent, which ClearNewFlags and GetPartSalvageInfo then follow.
                int targetPersistentID = target.id.id;
                foreach (var unitPersistent in unitsToTransfer)
                    unitPersistent.ReplaceEntityLinkPersistentParent(targetPersistentID);
            }

            // Run transfers for loose parts and subsystems + all resources and charges
            AttachPartsToInventory(GetPartsInInventory(source), target, true, log);
            // Loose subsystems move after loose parts; subsystems plugged into moved parts travel
            // with those parts and do not appear in this set.
            AttachSubsystemsToInventory(GetSubsystemsInInventory(source), target, true, log);
            // Resources are added to the target through ModifyResourceInInventory, so the target's
            // limits apply, and the source's resource and charge components are removed
            // afterwards.
            TransferResourcesToInventory(source, target, log);
            Debug.Log("Finished full inventory transfer from " + source.ToLog() + " to " + target.ToLog() + " | Salvageable units dismantled: " + unitsToTransfer.Count);
        }

        /// <summary>
        /// Materializes one reward block into an inventory: resources, workshop charges, newly
        /// created parts and newly created subsystems. Tag-based entries pick random keys from
        /// filtered candidates, while direct entries use a fixed key. With provinceLevelAdded, the
        /// level of the source's province of origin is added to every generated part's level.
        /// </summary>
        public static void PrepareRewardsForSalvage(DataBlockOverworldEntityRewardBlock block, PersistentEntity source, bool provinceLevelAdded, DataContainerOverworldFactionBranch factionBranch)
        {
            if (block == null || source == null || !source.isEquipmentInventory)
            {
                Debug.LogWarning("Failed to transfer rewards to inventory due to missing data block (" + block.ToStringNullCheck() + ") or issue with source (" + source.ToLog() + ")");
                return;
            }

            // Each resource is added through ModifyResourceInInventory, so the inventory's limits
            // and resource locks apply.
            if (block.resources != null)
            {
                foreach (var kvp in block.resources)
                {
                    string keyRes = kvp.Key;
                    var resourceData = DataMultiLinkerResource.GetEntry(kvp.Key);
                    if (resourceData == null)
                        return;

                    var resourceBounds = kvp.Value;
                    // Unity's integer Random.Range excludes its upper bound, so resource amounts
                    // here range from amountMin to amountMax - 1. Example: bounds 5 and 10 give
                    // 5..9.
                    int resAmountRandom = resourceBounds.amountRandom ? UnityEngine.Random.Range(resourceBounds.amountMin, resourceBounds.amountMax) : resourceBounds.amountMin;
                    ModifyResourceInInventory(source, keyRes, resAmountRandom);
                }
            }

            if (block.projects != null)
            {
                var basePersistent = IDUtility.playerBasePersistent;
                // The base's current workshop charges are used to skip projects the player already
                // holds.
                var workshopDl = basePersistent != null && basePersistent.hasInventoryWorkshopCharges ? basePersistent.inventoryWorkshopCharges.s : null;
                bool uniqueProjectsOnly = true;

                foreach (var projectBlock in block.projects)
                {
                    // Project counts also use the exclusive integer range: countMin 1 and countMax
                    // 3 give 1 or 2.
                    int amountProjects = projectBlock.countRandom ? UnityEngine.Random.Range(projectBlock.countMin, projectBlock.countMax) : projectBlock.countMin;

                    if (projectBlock.tagsUsed)
                    {
                        // Candidates come from the workshop project data by tag match.
                        var keysWithTags = DataTagUtility.GetKeysWithTags(DataMultiLinkerWorkshopProject.data, projectBlock.tags, true, false, true, 0);
                        projectsFiltered.Clear();
                        foreach (var keyProject in keysWithTags)
                        {
                            var dataProject = DataMultiLinkerWorkshopProject.GetEntry(keyProject);
                            if (dataProject == null || dataProject.hidden)
                                continue;

                            // Projects already present in the base's charges are excluded, so tag
                            // rolls give projects the player does not hold yet.
                            if (uniqueProjectsOnly && workshopDl != null && workshopDl.ContainsKey(keyProject))
                                continue;

                            // Only projects flagged as rewarded can be granted through tag groups.
                            if (dataProject.rewarded)
                                projectsFiltered.Add(keyProject);
                        }

                        if (projectsFiltered.Count == 0)
                        {
                            Debug.LogWarning("Failed to resolve virtual subsystem group with tags " + projectBlock.tags.ToStringFormattedKeyValuePairs());
                            continue;
                        }
                        else
                        {
                            for (int i = 0; i < amountProjects; i++)
                            {
                                // Each draw adds one charge of a randomly chosen key, so several
                                // draws may repeat the same project.
                                string keyRandom = projectsFiltered.GetRandomEntry();
                                var dataProject = DataMultiLinkerWorkshopProject.GetEntry(keyRandom);
                                if (dataProject == null)
                                    continue;

                                ModifyChargesInInventory(source, keyRandom, 1);
                            }
                        }
                    }
                    else
                    {
                        // A direct project key bypasses the hidden, rewarded and uniqueness
                        // filters and grants the whole count at once.
                        string keyProject = projectBlock.key;
                        var dataProject = DataMultiLinkerWorkshopProject.GetEntry(keyProject);
                        if (dataProject == null)
                            continue;

                        ModifyChargesInInventory(source, keyProject, amountProjects);
                    }
                }
            }

            // The refund is the province overworld entity's current level, and it stays 0 unless
            // provinceLevelAdded is set and the source has a valid province of origin.
            int provinceLevelRefund = 0;
            if (provinceLevelAdded)
            {
                if (source.hasProvinceOfOrigin)
                {
                    string provinceKey = source.provinceOfOrigin.s;
                    var blueprint = DataMultiLinkerOverworldProvinceBlueprint.GetEntry(provinceKey);
                    if (blueprint != null)
                    {
                        var provinceData = IDUtility.GetOverworldEntity(provinceKey);
                        provinceLevelRefund = provinceData.provinceLevel.level;
                    }
                }
            }

            bool training = factionBranch?.training ?? false;
            if (block.parts != null)
            {
                foreach (var partBlock in block.parts)
                {
                    DataContainerQualityTable qualityTable = null;
                    if (!string.IsNullOrEmpty(partBlock.qualityTableKey))
                        DataMultiLinker<DataContainerQualityTable>.data.TryGetValue(partBlock.qualityTableKey, out qualityTable);

                    // Part counts add 1 to the upper bound, so countMin 1 and countMax 3 give 1..3
                    // inclusive, unlike the resource and project ranges above.
                    int amountParts = partBlock.countRandom ? UnityEngine.Random.Range(partBlock.countMin, partBlock.countMax + 1) : partBlock.countMin;
                    if (partBlock.tagsUsed)
                    {
                        // Candidates are part presets matching the block's tags; hidden and
                        // incompatible presets are then dropped.
                        var keysWithTags = DataTagUtility.GetKeysWithTags(DataMultiLinkerEquipment.data, partBlock.tags, true, true, true, 0);
                        partPresetsFiltered.Clear();
                        foreach (var keyPartPreset in keysWithTags)
                        {
                            var dataPartPreset = DataMultiLinkerEquipment.GetEntry(keyPartPreset);
                            if (dataPartPreset == null || dataPartPreset.hidden)
                                continue;

                            if (dataPartPreset.tagsProcessed != null)
                            {
                                if (dataPartPreset.tagsProcessed.Contains("type_incompatible"))
                                    continue;
                            }

                            partPresetsFiltered.Add(keyPartPreset);
                        }

                        int presetsFound = partPresetsFiltered.Count;
                        if (presetsFound > 0)
                        {
                            for (int i = 0; i < amountParts; i++)
                            {
                                // Rating defaults to 1 and is rolled from the block's quality
                                // table when one is named.
                                int rating = 1;
                                if (qualityTable != null)
                                {
                                    rating = qualityTable.RollRandomQuality();
                                }

                                string key = partPresetsFiltered.GetRandomEntry();
                                // Example: levels 2..4 inclusive with a province level of 3 give a
                                // final part level of 5..7.
                                int level = partBlock.levelRandom ? UnityEngine.Random.Range(partBlock.levelMin, partBlock.levelMax + 1) : partBlock.levelMin;
                                level += provinceLevelRefund;
                                var eq = UnitUtilities.CreatePartEntityFromPreset(key, 1f, 1f, level, rating);
                                if (eq != null)
                                {
                                    // The single argument false is read back as the dismantle
                                    // field by ProcessSalvageSelections. Rewards therefore arrive
                                    // pre-selected to be taken whole, not broken down into
                                    // resources.
                                    eq.ReplaceSalvageSelection(false);

                                    // The new part is attached loose to the source inventory, so
                                    // salvage processing later finds it among the host's parts.
                                    AttachPartToInventory(eq, source);
                                }
                            }
                        }
                        else
                        {
                            Debug.LogWarning("Failed to resolve virtual part group with tags " + partBlock.tags.ToStringFormattedKeyValuePairs());
                            continue;
                        }
                    }
                    else
                    {
                        // A direct preset key skips the hidden and incompatibility filters and
                        // only requires that the preset exists.
                        var dataPartPreset = DataMultiLinkerEquipment.GetEntry(partBlock.preset);
                        if (dataPartPreset == null)
                            continue;

                        for (int i = 0; i < amountParts; i++)
                        {
                            int rating = 1;
                            if (qualityTable != null)
                            {
                                rating = qualityTable.RollRandomQuality();
                            }

                            string key = partBlock.preset;
                            int level = partBlock.levelRandom ? UnityEngine.Random.Range(partBlock.levelMin, partBlock.levelMax + 1) : partBlock.levelMin;
                            level += provinceLevelRefund;
                            var eq = UnitUtilities.CreatePartEntityFromPreset(key, 1f, 1f, level, rating);
                            if (eq != null)
                            {
                                eq.ReplaceSalvageSelection(false);

                                AttachPartToInventory(eq, source);
                            }
                        }
                    }
                }
            }

            // Convert subsystem virtual parts into actual ones

            if (block.subsystems != null)
            {
                foreach (var subsystemBlock in block.subsystems)
                {
                    // Subsystem counts use the inclusive range, like parts.
                    int amountSubsystems = subsystemBlock.countRandom ? UnityEngine.Random.Range(subsystemBlock.countMin, subsystemBlock.countMax + 1) : subsystemBlock.countMin;
                    if (subsystemBlock.tagsUsed)
                    {
                        // Candidates are subsystem blueprints matching the block's tags.
                        var keysWithTags = DataTagUtility.GetKeysWithTags(DataMultiLinkerSubsystem.data, subsystemBlock.tags, true, true, true, 0);
                        subsystemsFiltered.Clear();
                        foreach (var keySubsystem in keysWithTags)
                        {
                            var dataSubsystem = DataMultiLinkerSubsystem.GetEntry(keySubsystem);

                            // Blocked by hidden flag or outside of allowed rating range
                            if (dataSubsystem == null || dataSubsystem.hidden)
                                continue;
                            // An optional rating range limits candidates. Example: min 2 and max 3
                            // keep ratings 2 and 3 and drop 1 and 4.
                            if (subsystemBlock.ratingRange != null && (dataSubsystem.rating < subsystemBlock.ratingRange.min || (dataSubsystem.rating > subsystemBlock.ratingRange.max)))
                                continue;

                            // Only target subsystems that are usable
                            if (dataSubsystem.tagsProcessed != null)
                            {
                                if (dataSubsystem.tagsProcessed.Contains("type_incompatible"))
                                    continue;
                            }

                            // Only blueprints with a processed hardpoint list can become
                            // candidates, and every listed hardpoint must be both exposed and
                            // editable.
                            if (dataSubsystem.hardpointsProcessed != null)
                            {
                                bool hardpointsUsable = true;
                                foreach (var keyHardpoint in dataSubsystem.hardpointsProcessed)
                                {
                                    var hardpointData = DataMultiLinkerSubsystemHardpoint.GetEntry(keyHardpoint);
                                    if (hardpointData == null || !hardpointData.exposed || !hardpointData.editable)
                                    {
                                        hardpointsUsable = false;
                                        break;
                                    }
                                }

                                if (!hardpointsUsable)
                                    continue;

                                // A subsystem reaches the candidate list only after all the
                                // filters above, so an empty list means none of the tagged
                                // subsystems is installable by the player.
                                subsystemsFiltered.Add(keySubsystem);
                            }
                        }

                        if (subsystemsFiltered.Count == 0)
                        {
                            Debug.LogWarning("Failed to resolve virtual subsystem group with tags " + subsystemBlock.tags.ToStringFormattedKeyValuePairs());
                            continue;
                        }
                        else
                        {
                            for (int i = 0; i < amountSubsystems; i++)
                            {
                                // Each created subsystem is drawn independently from the
                                // candidates and arrives pre-selected to be taken whole.
                                var eq = UnitUtilities.CreateSubsystemEntity(subsystemsFiltered.GetRandomEntry(), null);
                                if (eq != null)
                                {
                                    eq.ReplaceSalvageSelection(false);

                                    AttachSubsystemToInventory(eq, source);
                                }
                            }
                        }
                    }
                    else
                    {
                        // A direct blueprint key still goes through the incompatibility and
                        // hardpoint checks. Creation sits inside the hardpoint block, so a
                        // blueprint with no hardpoint list produces nothing.
                        var dataSubsystem = DataMultiLinkerSubsystem.GetEntry(subsystemBlock.blueprint);
                        if (dataSubsystem == null)
                            continue;

                        if (dataSubsystem.tagsProcessed != null)
                        {
                            if (dataSubsystem.tagsProcessed.Contains("type_incompatible"))
                                continue;
                        }

                        if (dataSubsystem.hardpointsProcessed != null)
                        {
                            bool hardpointsUsable = true;
                            foreach (var keyHardpoint in dataSubsystem.hardpointsProcessed)
                            {
                                var hardpointData = DataMultiLinkerSubsystemHardpoint.GetEntry(keyHardpoint);
                                if (hardpointData == null || !hardpointData.exposed || !hardpointData.editable)
                                {
                                    hardpointsUsable = false;
                                    break;
                                }
                            }

                            if (!hardpointsUsable)
                                continue;

                            for (int i = 0; i < amountSubsystems; i++)
                            {
                                var eq = UnitUtilities.CreateSubsystemEntity(subsystemBlock.blueprint, null);

                                if (eq != null)
                                {
                                    eq.ReplaceSalvageSelection(false);

                                    AttachSubsystemToInventory(eq, source);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the salvage price of one part or subsystem. Four sim settings per kind give the
        /// price for taken or dismantled and for intact or wrecked. A multiplier of 0 or less makes
        /// it free. A multiplier below 1 scales the price with rounding, and 1 or more leaves it
        /// unchanged. Example: a price of 10 at 0.3 costs 3.
        /// </summary>
        public static int GetSalvageCost(EquipmentEntity entity, bool dismantled, float costMultiplier)
        {
            if (entity == null)
                return 0;

            // Multiplier set to zero = free salvage as if the unit was abandoned instead of killed in combat
            if (costMultiplier <= 0f)
                return 0;

            int cost = 0;
            bool damaged = entity.isWrecked;
            // Entities that are neither parts nor subsystems keep a cost of 0.
            if (entity.isPart)
            {
                if (dismantled)
                    cost = damaged ? DataShortcuts.sim.costDismantlePartDamaged : DataShortcuts.sim.costDismantlePartIntact;
                else
                    cost = damaged ? DataShortcuts.sim.costTakePartDamaged : DataShortcuts.sim.costTakePartIntact;
            }
            else if (entity.isSubsystem)
            {
                if (dismantled)
                    cost = damaged ? DataShortcuts.sim.costDismantleSubsystemDamaged : DataShortcuts.sim.costDismantleSubsystemIntact;
                else
                    cost = damaged ? DataShortcuts.sim.costTakeSubsystemDamaged : DataShortcuts.sim.costTakeSubsystemIntact;
            }

            // Only reductions are applied, so a multiplier above 1 never raises the price.
            if (costMultiplier < 1f)
                cost = Mathf.RoundToInt(costMultiplier * cost);

            return cost;
        }

        /// <summary>
        /// Applies one entity's salvage choice. It always clears isSalvageable. If a choice exists,
        /// its cost is added and the choice removed. Taking repairs the entity and queues it for
        /// transfer when transfer is true; dismantling adds its resources to the dictionary and
        /// queues it for destruction. Without a choice, the entity is queued for destruction only
        /// when destroyWithoutSelection is set.
        /// </summary>
        static void ProcessSalvageOfEntity(EquipmentEntity entity, ref int costTotal, Dictionary<string, float> resourcesAdded, float costMultiplier, bool transfer, bool destroyWithoutSelection)
        {
            if (entity == null)
                return;

            // Full health was already factored in prior to combat through preview value checks during block setting / armory 
            if (entity.isSalvageable)
                entity.isSalvageable = false;

            // A salvage selection is the player's choice; its dismantle flag decides between
            // recovering the entity and breaking it down.
            if (entity.hasSalvageSelection)
            {
                bool dismantle = entity.salvageSelection.dismantle;
                // The cost is added even on paths that later skip the transfer, so the budget
                // check covers every processed choice.
                int costInstance = GetSalvageCost(entity, dismantle, costMultiplier);
                costTotal += costInstance;

                entity.RemoveSalvageSelection();

                // A taken item is fully restored: unwrecked, functional, destruction timers
                // cleared, and parts back to full integrity and barrier.
                if (!dismantle)
                {
                    OverworldUtility.IncrementWorldMemory("world_auto_salvage_recovered");
                    entity.isWrecked = false;
                    entity.isFunctional = true;
                    if (entity.hasDestructionProgress)
                        entity.RemoveDestructionProgress();
                    if (entity.hasDestructionTime)
                        entity.RemoveDestructionTime();
                    
                    if (entity.isPart)
                    {
                        entity.isWrecked = false;
                        entity.isFunctional = true;
                        // Only parts carry integrity and barrier here; subsystems are just marked
                        // unwrecked and functional.
                        entity.ReplaceIntegrityNormalized(1f);
                        entity.ReplaceBarrierNormalized(1f);
                        // With transfer false, the item is repaired in place but stays on its
                        // unit.
                        if (transfer)
                            partsToTransfer.Add(entity);
                    }
                    else if (entity.isSubsystem)
                    {
                        entity.isWrecked = false;
                        entity.isFunctional = true;
                        if (transfer)
                            subsystemsToTransfer.Add(entity);
                    }
                }
                else
                {
                    OverworldUtility.IncrementWorldMemory("world_auto_salvage_dismantled");
                    // Dismantled entities turn into resources in the shared dictionary, which are
                    // granted only if the whole operation passes its budget check.
                    ExtractResourcesToDictionary(entity, resourcesAdded);

                    if (entity.isPart)
                    {
                        partsToDestroy.Add(entity);
                    }
                    else if (entity.isSubsystem)
                    {
                        subsystemsToDestroy.Add(entity);
                    }
                }
            }
            else if (destroyWithoutSelection)
            {
                // This branch handles leftovers in a host inventory the player controls.
                // Unselected items there are removed, while equipment on units is left alone.
                if (entity.isPart)
                    partsToDestroy.Add(entity);
                else if (entity.isSubsystem)
                    subsystemsToDestroy.Add(entity);
            }
        }

        /// <summary>
        /// Settles post-battle salvage from a host inventory into a receiving inventory. Choices on
        /// the host's loose equipment and on participant units' equipment are collected, their
        /// costs summed and compared with the budget, and then transfers, destructions, resources
        /// and charges are applied. Captured unit frames are handed to the player base.
        /// </summary>
        public static void ProcessSalvageSelections(PersistentEntity host, PersistentEntity inventory, int budget, bool hostUnderControl)
        {
            if (host == null || !host.isEquipmentInventory || inventory == null || !inventory.isEquipmentInventory)
            {
                Debug.LogWarning("Failed to transfer salvage from source " + host.ToLog() + " to inventory " + inventory.ToLog());
                return;
            }

            // All six shared buffers are reset, because ProcessSalvageOfEntity appends to them
            // without clearing.
            partsToTransfer.Clear();
            subsystemsToTransfer.Clear();
            partsToDestroy.Clear();
            subsystemsToDestroy.Clear();
            resourcesAdded.Clear();
            chargesAdded.Clear();

            // A host still under the player's control passes its own resources and workshop
            // charges on.
            if (hostUnderControl)
            {
                if (host.hasInventoryResources)
                {
                    foreach (var resourceRef in host.inventoryResources.s)
                        resourcesAdded.Add(resourceRef.Key, resourceRef.Value);
                }

                if (host.hasInventoryWorkshopCharges)
                {
                    foreach (var resourceRef in host.inventoryWorkshopCharges.s)
                        chargesAdded.Add(resourceRef.Key, resourceRef.Value);
                }
            }

            // Go over the inventory of any source
            int costTotal = 0;
            // The host's loose parts come from its inventory index.
            var partsInInventory = GetPartsInInventory(host);
            if (partsInInventory != null && partsInInventory.Count > 0)
            {
                if (hostUnderControl)
                {
                    foreach (var equipmentEntity in partsInInventory)
                    {
                        // Loose host equipment uses a multiplier of 0, so it is free, and anything
                        // left unselected is destroyed.
                        ProcessSalvageOfEntity(equipmentEntity, ref costTotal, resourcesAdded, 0f, true, true);
                    }
                }
                else
                {
                    // When the host is not under control, all of its loose equipment is destroyed,
                    // with no salvage.
                    foreach (var part in partsInInventory)
                        partsToDestroy.Add(part);
                }
            }

            var subsInInventory = GetSubsystemsInInventory(host);
            if (subsInInventory != null && subsInInventory.Count > 0)
            {
                if (hostUnderControl)
                {
                    foreach (var equipmentEntity in subsInInventory)
                    {
                        ProcessSalvageOfEntity(equipmentEntity, ref costTotal, resourcesAdded, 0f, true, true);
                    }
                }
                else
                {
                    foreach (var subsystem in subsInInventory)
                        subsystemsToDestroy.Add(subsystem);
                }
            }

            // Go over units to see what outcomes are required for the units' equipment
            var unitPersistentsOfInterest = ScenarioUtility.GetCombatParticipantUnits();
            foreach (var unitPersistent in unitPersistentsOfInterest)
            {
                // Friendliness is checked per unit; enemies are handled only while the host is
                // under control.
                bool unitFriendly = CombatUIUtility.IsUnitFriendly(unitPersistent);
                bool unitPresent = !unitPersistent.isWrecked;

                // Units are processed if the host is under control or the unit is friendly; enemy
                // units with an uncontrolled host are skipped entirely.
                if (hostUnderControl || unitFriendly)
                {
                    bool unitTransfer = true;
                    if (unitFriendly)
                    {
                        if (hostUnderControl)
                        {
                            // If the entity whose inventory we're processing is still running the show, then presence or transfer is the only factor
                            unitTransfer = !unitPresent;
                        }
                        else
                        {
                            // Units that are controlled by the player are always to be transferred to base by default unless something goes wrong in their setup
                            var pilotPersistent = IDUtility.GetLinkedPilot(unitPersistent);
                            // Example: an intact friendly unit with a healthy pilot gives
                            // unitTransfer false, so its selected equipment is repaired in place.
                            // A wrecked unit, or one whose pilot is missing, dead, knocked out or
                            // ejected, has its selected equipment sent to the inventory.
                            unitTransfer = !unitPresent || (pilotPersistent == null || pilotPersistent.isDeceased || pilotPersistent.isKnockedOut || pilotPersistent.isEjected);
                        }
                    }

                    var blueprint = unitPersistent.hasDataLinkUnitBlueprint ? unitPersistent.dataLinkUnitBlueprint.data : null;
                    // Each enemy unit with a positive bonus raises this call's budget before the
                    // cost comparison below.
                    if (!unitFriendly && blueprint != null && blueprint.salvageBudgetBonus > 0)
                    {
                        budget += blueprint.salvageBudgetBonus;
                    }

                    // Whole salvageable parts are charged as a unit; otherwise individually
                    // salvageable subsystems are charged one by one.
                    var partsInUnit = GetPartsInUnit(unitPersistent);
                    foreach (var part in partsInUnit)
                    {
                        if (part.isSalvageable)
                        {
                            // Equipment on units is charged at the full multiplier. Transfer
                            // depends on unitTransfer, and unselected items are not destroyed.
                            ProcessSalvageOfEntity(part, ref costTotal, resourcesAdded, 1f, unitTransfer, false);
                        }
                        else
                        {
                            var subsInPart = GetSubsystemsInPart(part);
                            foreach (var subsystem in subsInPart)
                            {
                                // Subsystem choices are considered only on parts that are not
                                // salvageable whole, so nothing is charged twice.
                                if (subsystem.isSalvageable)
                                    ProcessSalvageOfEntity(subsystem, ref costTotal, resourcesAdded, 1f, unitTransfer, false);
                            }
                        }
                    }

                    // A captured frame becomes a player unit. Enemy frames get a new internal
                    // name, faction and identification. The frame is reparented to the entity
                    // named like the player base. All equipment on it is queued for destruction,
                    // its wreck and salvage flags are reset, and its pilot link is removed.
                    if (unitPersistent.isSalvageUnitFrame)
                    {
                        if (!unitFriendly)
                        {
                            // The new internal name is generated from the unit_new base, so it
                            // does not clash with the enemy name.
                            string nameNew = UnitUtilities.GetSafePersistentInternalName("unit_new");
                            unitPersistent.ReplaceNameInternal(nameNew);
                            unitPersistent.ReplaceFaction("Phantoms");
                            TextUtility.AssignRandomUnitIdentification(unitPersistent);
                        }

                        // The parent is looked up by the player base's internal name, and a
                        // missing match only logs a warning.
                        if (!string.IsNullOrEmpty(IDUtility.playerBasePersistent.nameInternal.s))
                        {
                            var basePersistent = ContextsExtensions.GetEntityWithNameInternal(Contexts.sharedInstance.persistent, IDUtility.playerBasePersistent.nameInternal.s);
                            if (basePersistent != null)
                            {
                                Debug.Log("Created unit " + unitPersistent.ToLog() + " is successfully linked to entity " + IDUtility.playerBasePersistent.nameInternal.s);
                                unitPersistent.ReplaceEntityLinkPersistentParent(basePersistent.id.id);
                            }
                            else
                                Debug.LogWarning("Created unit " + unitPersistent.ToLog() + " | Requested parent is named " + IDUtility.playerBasePersistent.nameInternal.s + ", but no such entity could be found");
                        }

                        // The frame arrives without its equipment. Every part and subsystem on it
                        // is queued for destruction here, after its salvageable items were
                        // processed above.
                        foreach (var part in partsInUnit)
                        {
                            var subsInPart = GetSubsystemsInPart(part);
                            foreach (var subsystem in subsInPart)
                            {
                                subsystemsToDestroy.Add(subsystem);
                            }

                            partsToDestroy.Add(part);
                        }

                        Contexts.sharedInstance.persistent.isPlayerCombatReadinessChecked = true;

                        // The frame is marked intact and functional, and is no longer disposable
                        // outside combat or salvageable.
                        unitPersistent.isWrecked = false;
                        unitPersistent.isFunctional = true;
                        unitPersistent.isDisposableOutsideCombat = false;
                        unitPersistent.isUnitSalvageable = false;

                        // Remove pilot link due to not being able to assign a pilot reliably right now
                        if (unitPersistent.hasEntityLinkPilot)
                            unitPersistent.RemoveEntityLinkPilot();

                        // Stats are rebuilt after the flag changes, so the roster sees the frame
                        // as a working unit.
                        DataHelperStats.RefreshStatCacheForUnit(unitPersistent, false, true, true);
                        Debug.Log("Received mech frame");
                        CIViewOverworldLog.AddMessage(Txt.Get("ui_overworld", "log_inventory_unit_received"));
                    }
                }
            }

            // Only the queued transfers, destructions, resources and charges below are held back
            // by this check. The per-entity changes made while collecting (selections removed,
            // repairs, unit-frame conversion) have already been applied.
            if (budget < costTotal)
            {
                Debug.LogWarning("Cancelling salvage operation, cost exceeds budget " + budget + " < " + costTotal);
                return;
            }

            // Apply removal of selected entries in a stable order to avoid issues with entities being potentially destroyed
            foreach (var eq in partsToTransfer)
                AttachPartToInventory(eq, inventory, true, true);

            foreach (var eq in subsystemsToTransfer)
                AttachSubsystemToInventory(eq, inventory, true, true);

            // Destruction comes after the transfers, so an entity that was both repaired and
            // queued for transfer has already moved.
            foreach (var eq in partsToDestroy)
                eq.isDestroyed = true;

            foreach (var eq in subsystemsToDestroy)
                eq.isDestroyed = true;

            // Resources go in with logging and are then clamped to the inventory's limits.
            if (resourcesAdded.Count > 0)
                ApplyResourceDictionaryToInventory(resourcesAdded, inventory);

            // Charges are added one key at a time, with logging.
            if (chargesAdded.Count > 0)
            {
                foreach (var kvp in chargesAdded)
                {
                    string key = kvp.Key;
                    int quantity = kvp.Value;
                    ModifyChargesInInventory(inventory, key, quantity, true);
                }
            }

            // The host's resources and charges were copied into the dictionaries above, so
            // removing them completes the move instead of duplicating them.
            if (hostUnderControl)
            {
                if (host.hasInventoryResources)
                    host.RemoveInventoryResources();
                if (host.hasInventoryWorkshopCharges)
                    host.RemoveInventoryWorkshopCharges();
            }
        }

        /// <summary>
        /// Moves every resource and workshop charge from source to target and removes both
        /// components from the source. Additions go through the target's limits, so an amount
        /// beyond a limit does not arrive. Example: a target holding 80 of a resource capped at 100
        /// that receives 50 ends at 100 while the source is emptied.
        /// </summary>
        public static void TransferResourcesToInventory(PersistentEntity source, PersistentEntity target, bool log = false)
        {
            if (source == null)
            {
                Debug.LogWarning("Failed to transfer resources due to null source");
                return;
            }

            // Handle resources
            if (source.hasInventoryResources)
            {
                // Each resource is added to the target with its own logging, following the log
                // flag.
                foreach (var kvp in source.inventoryResources.s)
                {
                    string key = kvp.Key;
                    float count = kvp.Value;
                    ModifyResourceInInventory(target, key, count, log);
                }
                
                // The source component is removed after the loop, not during it, so the
                // enumeration stays valid.
                source.RemoveInventoryResources();
            }

            // Handle workshop charges
            if (source.hasInventoryWorkshopCharges)
            {
                // Charges are added the same way and have no limit.
                foreach (var kvp in source.inventoryWorkshopCharges.s)
                {
                    string key = kvp.Key;
                    int count = kvp.Value;
                    ModifyChargesInInventory(target, key, count, log);
                }

                source.RemoveInventoryWorkshopCharges();
            }
        }

        /// <summary>
        /// Returns the stored amount, or 0 when the inventory has no resource component or no entry
        /// for the key.
        /// </summary>
        public static float GetResourceInInventory(PersistentEntity inventory, string key)
        {
            if (inventory == null)
            {
                Debug.LogWarning("Failed to get resource due to null inventory");
                return 0f;
            }

            var resources = inventory.hasInventoryResources ? inventory.inventoryResources.s : null;
            if (resources == null || !resources.ContainsKey(key))
                return 0f;

            return resources[key];
        }

        /// <summary>
        /// Rounds with Mathf.RoundToInt, which rounds halves to even. Example: 2.5 gives 2 and 3.5
        /// gives 4.
        /// </summary>
        public static int GetResourceInInventoryRounded(PersistentEntity inventory, string key)
        {
            if (inventory == null)
            {
                Debug.LogWarning("Failed to get resource due to null inventory");
                return 0;
            }

            var resources = inventory.hasInventoryResources ? inventory.inventoryResources.s : null;
            if (resources == null || !resources.ContainsKey(key))
                return 0;

            return Mathf.RoundToInt(resources[key]);
        }

        /// <summary>
        /// Clamps every known resource in an inventory into 0..limit. Keys with no resource data
        /// are left as they are.
        /// </summary>
        public static void ClampResourcesInInventory(PersistentEntity inventory)
        {
            if (inventory == null)
                return;

            var resources = inventory.hasInventoryResources ? inventory.inventoryResources.s : null;
            if (resources == null || resources.Count == 0)
                return;

            // The changes are staged first and written after enumeration, since the
            // SortedDictionary can not be modified while it is enumerated.
            resourcesModified.Clear();
            foreach (var kvp in resources)
            {
                string key = kvp.Key;
                float count = kvp.Value;
                var resourceData = DataMultiLinkerResource.GetEntry(key, false);
                if (resourceData != null)
                {
                    // The limit comes from GetResourceLimit, with a default of 100000 when the
                    // data defines none.
                    float limit = GetResourceLimit(resourceData);
                    float amountNew = Mathf.Clamp(count, 0f, limit);
                    // RoughlyEqual keeps tiny float differences from being treated as changes.
                    if (!amountNew.RoughlyEqual(count))
                    {
                        resourcesModified.Add(key, amountNew);
                    }
                }
            }

            // The stored amounts are overwritten with their clamped values; an amount clamped to 0
            // stays as a 0 entry rather than being removed.
            foreach (var kvp in resourcesModified)
            {
                string key = kvp.Key;
                float count = kvp.Value;
                resources[key] = count;
                Debug.LogWarning("Clamped resource " + key + " to limit: " + count.ToString("0.##"));
            }

            // The same dictionary instance is put back through Replace, so the component
            // replacement is signalled.
            inventory.ReplaceInventoryResources(resources);
        }

        /// <summary>
        /// Locks or unlocks a resource key. While locked, ModifyResourceInInventory ignores deltas
        /// of zero or below and SetResourceInInventory ignores any value not above the current one.
        /// </summary>
        public static void ToggleResourceLock(string key)
        {
            if (string.IsNullOrEmpty(key))
                return;

            if (resourcesLocked.Contains(key))
            {
                Debug.Log("Resource " + key + " is no longer locked");
                resourcesLocked.Remove(key);
            }
            else
            {
                Debug.Log("Resource " + key + " is now locked");
                resourcesLocked.Add(key);
            }
        }

        /// <summary>
        /// An empty or null key counts as unlocked.
        /// </summary>
        public static bool IsResourceLocked(string key)
        {
            if (string.IsNullOrEmpty(key))
                return false;

            return resourcesLocked.Contains(key);
        }
        
        /// <summary>
        /// Changes the amount of a resource in inventory entity, and optionally displays a message in the overworld log if the value has changed
        /// </summary>
        /// <param name="inventory">Target inventory entity</param>
        /// <param name="key">Resource ID</param>
        /// <param name="delta">Amount of the resource that is added (positive) or removed (negative)</param>
        public static void ModifyResourceInInventory(PersistentEntity inventory, string key, float delta, bool log = false)
        {
            // A zero delta returns before validation, so it neither warns nor touches the
            // component.
            if (delta == 0f)
                return; 

            if (inventory == null)
            {
                Debug.LogWarning("Failed to modify resource " + key + " due to null inventory");
                return;
            }

            // Unknown resource keys are rejected before anything is changed.
            var dataResource = DataMultiLinkerResource.GetEntry(key);
            if (dataResource == null)
            {
                Debug.LogWarning("Failed to modify resource " + key + " due to missing resource blueprint");
                return;
            }

            // For a locked key, spending returns here while gains still go through.
            bool locked = resourcesLocked.Contains(key);
            if (locked && delta <= 0f)
            {
                return;
            }

            // The per-resource limit is applied to every change.
            float limit = GetResourceLimit(dataResource);

            var resources = inventory.hasInventoryResources ? inventory.inventoryResources.s : null;
            float countBefore = resources != null && resources.ContainsKey(key) ? resources[key] : 0f;
            // Example: holding 40 with a delta of -60 gives max(0, -20) = 0, so the key is
            // removed. Holding 90 with +30 and a limit of 100 stores 100.
            var countAfter = Mathf.Max(0f, countBefore + delta);
            countAfter = Mathf.Clamp(countAfter, 0f, limit);
            // Only positive amounts are stored; a result of 0 deletes the key, so the dictionary
            // never keeps zero entries from this method.
            if (countAfter > 0f)
            {
                if (resources == null)
                    resources = new SortedDictionary<string, float>();

                if (resources.ContainsKey(key))
                    resources[key] = countAfter;
                else
                    resources.Add(key, countAfter);
            }
            else
            {
                // When the result is 0, the key is removed instead of being stored.
                if (resources != null)
                {
                    if (resources.ContainsKey(key))
                        resources.Remove(key);
                }
            }
            
            // An emptied dictionary removes the whole component instead of leaving an empty one
            // behind.
            if (resources != null && resources.Count > 0)
                inventory.ReplaceInventoryResources(resources);
            else if (inventory.hasInventoryResources)
                inventory.RemoveInventoryResources();

            // Display message about value change in the overworld log only if the value was actually changed
            if (log && !countAfter.RoughlyEqual(countBefore))
            {
                string resName = dataResource.textName;
                float deltaLog = Mathf.Abs(delta);
                bool isPositive = delta > 0f;

                string stringKey = isPositive ? "log_inventory_resource_received" : "log_inventory_resource_spent";
                string messageBase = Txt.Get("ui_overworld", stringKey);
                string message;
                // Messages about the player base carry no entity prefix, while other inventories
                // are prefixed with their log name.
                if (inventory == IDUtility.playerBasePersistent)
                    message = $"{messageBase}\n{resName}: {(isPositive?"+":"-")}{deltaLog}";
                else
                    message = $"{inventory.ToLog()} | {messageBase}\n{resName}: {(isPositive ? "+" : "-")}{deltaLog}";

                CIViewOverworldLog.AddMessage(message);
                Debug.Log(message);
            }
        }

        /// <summary>
        /// String overload: resolves the resource data without the logging flag and falls back to
        /// the default limit when the key is unknown.
        /// </summary>
        public static float GetResourceLimit(string key)
        {
            return GetResourceLimit(DataMultiLinkerResource.GetEntry(key, false));
        }

        /// <summary>
        /// The limit is chosen in order: a constant limit, else a named base stat, else 100000.
        /// Negative configured limits become 0, which makes every positive amount clamp to 0.
        /// </summary>
        public static float GetResourceLimit(DataContainerResource resourceData)
        {
            // 100000 applies when there is no resource data or the data defines neither limit.
            float limit = 100000f;
            if (resourceData != null)
            {
                if (resourceData.constantLimit != null)
                {
                    limit = Mathf.Max(0f, resourceData.constantLimit.f);
                }
                else if (!string.IsNullOrEmpty(resourceData.baseStatLimit))
                {
                    limit = Mathf.Max(0f, Overworld.BasePartUtility.GetBaseStat(resourceData.baseStatLimit));
                }
            }

            return limit;
        }

        /// <summary>
        /// Changes the amount of a resource in inventory entity, and optionally displays a message in the overworld log if the value has changed
        /// </summary>
        /// <param name="inventory">Target inventory entity</param>
        /// <param name="key">Resource ID</param>
        /// <param name="amountModified">Target amount of the resource after change is completed</param>
        public static void SetResourceInInventory(PersistentEntity inventory, string key, float amountModified, bool log = false)
        {
            // Assigns an absolute amount instead of a delta, clamped to 0..limit, and removes the
            // key when the result is 0.
            if (inventory == null)
            {
                Debug.LogWarning("Failed to modify resource " + key + " due to null inventory");
                return;
            }

            var dataResource = DataMultiLinkerResource.GetEntry(key);
            if (dataResource == null)
            {
                Debug.LogWarning("Failed to modify resource " + key + " due to missing resource blueprint");
                return;
            }

            float limit = GetResourceLimit(dataResource);

            var resources = inventory.hasInventoryResources ? inventory.inventoryResources.s : null;
            float countBefore = resources != null && resources.ContainsKey(key) ? resources[key] : 0f;
            // Example: asking for 150 with a limit of 100 stores 100, and asking for -5 removes
            // the key.
            var countAfter = Mathf.Clamp(amountModified, 0f, limit);

            // For a locked key, only an increase is allowed. Example: locked at 40, a request for
            // 60 applies, while 30 or 40 is ignored.
            bool locked = resourcesLocked.Contains(key);
            if (locked && countAfter <= countBefore)
            {
                return;
            }

            // A positive result is stored, creating the dictionary if the inventory had none.
            if (countAfter > 0f)
            {
                if (resources == null)
                    resources = new SortedDictionary<string, float>();

                if (resources.ContainsKey(key))
                    resources[key] = countAfter;
                else
                    resources.Add(key, countAfter);
            }
            else
            {
                if (resources != null)
                {
                    if (resources.ContainsKey(key))
                        resources.Remove(key);
                }
            }
            
            if (resources != null && resources.Count > 0)
                inventory.ReplaceInventoryResources(resources);
            else if (inventory.hasInventoryResources)
                inventory.RemoveInventoryResources();

            // Display message about value change in the overworld log only if the value was actually changed
            if (log && !countAfter.RoughlyEqual(countBefore))
            {
                string resName = dataResource.textName;
                string stringKey = "log_inventory_resource_changed";
                string messageBase = Txt.Get("ui_overworld", stringKey);
                string message;
                // The message shows the before and after values; inventories other than the player
                // base are prefixed with their log name.
                if (inventory != IDUtility.playerBasePersistent)
                    message = $"{inventory.ToLog()} | {messageBase}\n{resName}: {countBefore} → {countAfter}";
                else
                    message = $"{messageBase}\n{resName}: {countBefore} → {countAfter}";

                CIViewOverworldLog.AddMessage(message);
                Debug.Log(message);
            }
        }

        /// <summary>
        /// Dismantles an entity's value into an inventory: resources are extracted into the scratch
        /// dictionary and then applied with logging and clamping. The entity itself is left
        /// untouched.
        /// </summary>
        public static void ExtractResourcesToInventory(EquipmentEntity entity, PersistentEntity inventory)
        {
            if (inventory == null)
            {
                Debug.LogWarning("Failed to extract due to null inventory");
                return;
            }

            // Cleared first because extraction only adds to the dictionary.
            resourcesExtracted.Clear();
            ExtractResourcesToDictionary(entity, resourcesExtracted);
            ApplyResourceDictionaryToInventory(resourcesExtracted, inventory);
        }

        /// <summary>
        /// Integer overload; each entry is added with logging, and the inventory is clamped once at
        /// the end.
        /// </summary>
        public static void ApplyResourceDictionaryToInventory(Dictionary<string, int> resources, PersistentEntity inventory)
        {
            if (inventory == null || resources == null || resources.Count == 0)
                return;

            foreach (var kvp in resources)
                ModifyResourceInInventory(inventory, kvp.Key, kvp.Value, true);

            ClampResourcesInInventory(inventory);
        }

        /// <summary>
        /// Float overload, used by salvage and extraction.
        /// </summary>
        public static void ApplyResourceDictionaryToInventory(Dictionary<string, float> resources, PersistentEntity inventory)
        {
            if (inventory == null || resources == null || resources.Count == 0)
                return;

            foreach (var kvp in resources)
                ModifyResourceInInventory(inventory, kvp.Key, kvp.Value, true);

            ClampResourcesInInventory(inventory);
        }

        /// <summary>
        /// Adds the resources an entity is worth when dismantled into an existing dictionary
        /// without clearing it. There are two sources: the first tagged dismantling reward block
        /// whose tag rules the entity satisfies, if those blocks are enabled, and a conversion of
        /// each positive stat through the configured stat-to-resource paths.
        /// </summary>
        public static void ExtractResourcesToDictionary(this EquipmentEntity entity, Dictionary<string, float> resources)
        {
            if (entity == null || resources == null)
                return;

            if (entity.isPart)
            {
                // Parts and subsystems have separate reward block lists in the sim settings.
                var dismantlingRewards = DataShortcuts.sim.dismantlingRewardsParts;
                if (DataShortcuts.sim.dismantlingRewardsUsed && dismantlingRewards != null)
                {
                    foreach (var block in dismantlingRewards)
                    {
                        // Blocks with no tags are skipped, so an untagged catch-all block can
                        // never apply.
                        if (block.tags == null || block.tags.Count == 0)
                            continue;

                        // Each tag rule states whether the tag must be present (true) or absent
                        // (false). Example: {type_a: true, type_b: false} passes a part tagged
                        // type_a without type_b.
                        bool pass = true;
                        foreach (var kvp in block.tags)
                        {
                            bool wanted = kvp.Value;
                            bool found = IsPartTaggedAs(entity, kvp.Key);
                            if (wanted != found)
                            {
                                pass = false;
                                break;
                            }
                        }

                        if (!pass)
                            continue;

                        // Block resources add onto anything already in the dictionary, so totals
                        // from several entities accumulate.
                        foreach (var kvp in block.resources)
                        {
                            if (!resources.ContainsKey(kvp.Key))
                                resources.Add(kvp.Key, kvp.Value);
                            else
                                resources[kvp.Key] += kvp.Value;
                        }

                        // Only the first passing block counts, so block order in the settings acts
                        // as priority.
                        break;
                    }
                }

                // Stat conversion also runs when reward blocks are disabled.
                var statsToResource = DataMultiLinkerResource.statsToResources;
                foreach (var kvp in statsToResource)
                {
                    // Parts use cached stats. Example: a stat of 200 with a path multiplier of 0.1
                    // adds 20 of that path's resource; zero or negative stats and products add
                    // nothing.
                    float value = DataHelperStats.GetCachedStatForPart(kvp.Key, entity);
                    if (value <= 0f)
                        continue;

                    foreach (var path in kvp.Value)
                    {
                        string resourceKey = path.resourceKey;
                        float resourceMultiplier = path.multiplier;
                        float resourceAmount = value * resourceMultiplier;
                        if (resourceAmount <= 0f)
                            continue;

                        if (!resources.ContainsKey(resourceKey))
                            resources.Add(resourceKey, resourceAmount);
                        else
                            resources[resourceKey] += resourceAmount;
                    }
                }
            }
            else if (entity.isSubsystem)
            {
                // The subsystem branch mirrors the part branch but tests the subsystem's blueprint
                // tags.
                var dismantlingRewards = DataShortcuts.sim.dismantlingRewardsSubsystems;
                if (DataShortcuts.sim.dismantlingRewardsUsed && dismantlingRewards != null)
                {
                    foreach (var block in dismantlingRewards)
                    {
                        if (block.tags == null || block.tags.Count == 0)
                            continue;

                        bool pass = true;
                        foreach (var kvp in block.tags)
                        {
                            bool wanted = kvp.Value;
                            bool found = IsSubsystemTaggedAs(entity, kvp.Key);
                            if (wanted != found)
                            {
                                pass = false;
                                break;
                            }
                        }

                        if (!pass)
                            continue;
                        
                        foreach (var kvp in block.resources)
                        {
                            if (!resources.ContainsKey(kvp.Key))
                                resources.Add(kvp.Key, kvp.Value);
                            else
                                resources[kvp.Key] += kvp.Value;
                        }

                        break;
                    }
                }
                    
                var statsToResource = DataMultiLinkerResource.statsToResources;
                foreach (var kvp in statsToResource)
                {
                    // Subsystems use their final computed stat instead of a cached part stat; the
                    // negativity flag it returns is not used.
                    float value = DataHelperStats.GetFinalStatForSubsystem(kvp.Key, entity, out bool canBeNegative);
                    if (value <= 0f)
                        continue;

                    foreach (var path in kvp.Value)
                    {
                        string resourceKey = path.resourceKey;
                        float resourceMultiplier = path.multiplier;
                        float resourceAmount = value * resourceMultiplier;
                        if (resourceAmount <= 0f)
                            continue;

                        if (!resources.ContainsKey(resourceKey))
                            resources.Add(resourceKey, resourceAmount);
                        else
                            resources[resourceKey] += resourceAmount;
                    }
                }
            }
        }

        /// <summary>
        /// Compares a candidate part against every part the player base owns, loose or on a base
        /// unit. newPreset is true when no owned part has the same preset key (compared
        /// case-insensitively). levelUpgrade or ratingUpgrade is true when the candidate beats at
        /// least one same-preset part, and duplicateCount counts same-preset parts with equal level
        /// and rating. Example: owning that preset at level 2 rating 1 and level 3 rating 2, a
        /// candidate at level 3 rating 1 reports a level upgrade and one duplicate.
        /// </summary>
        public static void GetPartSalvageInfo(EquipmentEntity partChecked, out bool newPreset, out bool levelUpgrade, out bool ratingUpgrade, out int duplicateCount)
        {
            newPreset = false;
            levelUpgrade = false;
            ratingUpgrade = false;
            duplicateCount = 0;
            if (partChecked == null || !partChecked.isPart || !partChecked.hasDataKeyPartPreset)
                return;

            var contextPersistent = Contexts.sharedInstance.persistent;
            var basePersistent = IDUtility.playerBasePersistent;

            // The shared list is refilled on each call.
            partsFound.Clear();

            // Loose base parts are included even when wrecked, while unit parts skip wrecked and
            // destroyed ones below.
            var partsInInventory = GetPartsInInventory(basePersistent);
            if (partsInInventory != null && partsInInventory.Count > 0)
            {
                foreach (var part in partsInInventory)
                {
                    partsFound.Add(part);
                }
            }

            // Units count through their persistent parent link to the base.
            var entities = ContextsExtensions.GetEntitiesWithEntityLinkPersistentParent(contextPersistent, basePersistent.id.id);
            foreach (var unitPersistent in entities)
            {
                if (!unitPersistent.isUnitTag)
                    continue;

                var partsInUnit = GetPartsInUnit(unitPersistent);
                foreach (var part in partsInUnit)
                {
                    // Destroyed or wrecked mounted parts are ignored.
                    if (part.isDestroyed || part.isWrecked)
                        continue;

                    partsFound.Add(part);
                }
            }

            // newPreset starts true and is cleared by the first matching preset.
            newPreset = true;
            string key = partChecked.dataKeyPartPreset.s;
            int level = partChecked.hasLevel ? partChecked.level.i : 1;
            int rating = partChecked.hasRating ? partChecked.rating.i : 1;

            foreach (var partRegistered in partsFound)
            {
                if (partRegistered.isDestroyed || !partRegistered.hasDataKeyPartPreset)
                    continue;

                // Preset keys match case-insensitively under the invariant culture.
                if (!String.Equals(partRegistered.dataKeyPartPreset.s, key, StringComparison.InvariantCultureIgnoreCase))
                    continue;

                newPreset = false;

                int levelExisting = partRegistered.hasLevel ? partRegistered.level.i : 1;
                int ratingExisting = partRegistered.hasRating ? partRegistered.rating.i : 1;

                // A missing level or rating counts as 1 on both sides.
                if (level > levelExisting)
                    levelUpgrade = true;
                if (rating > ratingExisting)
                    ratingUpgrade = true;
                // Only exact level and rating matches count as duplicates.
                if (levelExisting == level && ratingExisting == rating)
                    duplicateCount++;
            }
        }

        /// <summary>
        /// Adds a delta to a workshop charge count, with the count floored at 0, and can log
        /// received or spent. The message names the project's text name when it is known, and the
        /// key otherwise.
        /// </summary>
        public static void ModifyChargesInInventory(PersistentEntity inventory, string key, int delta, bool log = false)
        {
            if (delta == 0)
                return;

            if (inventory == null)
            {
                Debug.LogWarning("Failed to modify supplies due to null inventory");
                return;
            }

            // An inventory without charges starts from 0.
            var charges = inventory.hasInventoryWorkshopCharges ? inventory.inventoryWorkshopCharges.s : null;
            int countBefore = charges != null && charges.ContainsKey(key) ? charges[key] : 0;
            // Mathf.Max keeps the count at 0 or above, so a key driven to 0 is stored as a 0 entry
            // rather than removed, unlike resources.
            var countAfter = Mathf.Max(0, countBefore + delta);
            
            if (countAfter >= 0)
            {
                if (charges == null)
                    charges = new SortedDictionary<string, int>();

                if (charges.ContainsKey(key))
                    charges[key] = countAfter;
                else
                    charges.Add(key, countAfter);
            }
            else
            {
                if (charges != null)
                {
                    if (charges.ContainsKey(key))
                        charges.Remove(key);
                }
            }
            
            // The component is replaced with the updated dictionary.
            if (charges != null && charges.Count > 0)
                inventory.ReplaceInventoryWorkshopCharges(charges);
            else if (inventory.hasInventoryWorkshopCharges)
                inventory.RemoveInventoryWorkshopCharges();

            // The log message states only which project was received or spent, not the amount.
            if (log)
            {
                var supply = DataMultiLinkerWorkshopProject.GetEntry(key);
                string supplyVal = supply != null ? supply.textName : key;
                bool isReceived = delta > 0;
                string stringKey = isReceived ? "log_inventory_workshop_received" : "log_inventory_workshop_spent";
                string messageBase = Txt.Get("ui_overworld", stringKey);
                string message = inventory != IDUtility.playerBasePersistent ? IDUtility.ToLog(inventory) + " | " + messageBase + ": " + supplyVal : messageBase + ": " + supplyVal;
                CIViewOverworldLog.AddMessage(message);
                Debug.Log(message);
            }
        }

        /// <summary>
        /// Marks a defeated or escaping unit's equipment for possible salvage. A unit that does not
        /// escape is reparented to the salvage inventory and flagged as a salvageable unit; every
        /// part is then evaluated by PreparePartForSalvage.
        /// </summary>
        public static void PrepareUnitForSalvage(PersistentEntity unit, PersistentEntity inventory, bool unitEscapes)
        {
            if (unit == null || !unit.isUnitTag || inventory == null || !inventory.isEquipmentInventory)
            {
                Debug.LogWarning("Unit " + unit.ToLog() + " is null (or not tagged) or inventory " + inventory.ToLog() + " is null (or not tagged), aborting salvage preparations");
                return;
            }

            // An escaping unit stays with its owner, and only its wrecked parts can become
            // salvageable below.
            if (!unitEscapes)
            {
                unit.ReplaceEntityLinkPersistentParent(inventory.id.id);
                unit.isUnitSalvageable = true;
            }

            // Each part is evaluated in turn.
            var partsInUnit = GetPartsInUnit(unit);
            foreach (var part in partsInUnit)
            {
                PreparePartForSalvage(unit, part, unitEscapes);
            }
        }

        /// <summary>
        /// Decides whether a part, or some of its subsystems, can be salvaged. It passes several
        /// gates in order: no subsystem flagged salvage_exempt, not from a hidden preset, unit not
        /// exempted, part wrecked or unit not escaping, and wrecked parts allowed. For enemy units
        /// there is also a drop roll. The part is then salvageable whole if tagged
        /// type_looted_whole and not incompatible; otherwise eligible subsystems are marked
        /// individually.
        /// </summary>
        static void PreparePartForSalvage(PersistentEntity unitPersistent, EquipmentEntity part, bool unitEscapes)
        {
            if (part == null || !part.isPart)
            {
                Debug.LogWarning("Part entity " + part.ToLog() + " is null (or not tagged) or inventory is null (or not tagged), skipping looting");
                return;
            }
            
            // By default parts can not be salvaged until the asset (as on the unit) is set up to be salvageable
            part.isSalvageable = false;

            // The part's subsystems are checked first, because a single exempt subsystem blocks
            // the whole part.
            var subsystems = GetSubsystemsInPart(part);
            foreach (var entity in subsystems)
            {
                if (entity.hasDataLinkSubsystem)
                {
                    var subsystemBlueprint = entity.dataLinkSubsystem.data;
                    if (subsystemBlueprint != null)
                    {
                        // The flag is read from the subsystem blueprint, so it applies to every
                        // instance of that blueprint.
                        if (subsystemBlueprint.IsFlagPresent("salvage_exempt"))
                        {
                            Debug.LogWarning("Part entity " + part.ToLog() + " contains subsystem blocking salvage: " + entity.ToLog());
                            return;
                        }
                    }
                }
            }
            
            if (part.hasDataLinkPartPreset)
            {
                var presetBlueprint = part.dataLinkPartPreset.data;
                // Parts from hidden presets are never made salvageable.
                if (presetBlueprint != null && presetBlueprint.hidden)
                {
                    Debug.LogWarning("Part entity " + part.ToLog() + " comes from a hidden preset, blocking salvage: " + presetBlueprint.key);
                    return;
                }
            }

            // A unit-level exemption blocks all of its parts after the reset above, so none stays
            // salvageable.
            if (unitPersistent.isUnitSalvageExempted)
            {
                return;
            }

            // Evaluation continues when the part is wrecked or the unit does not escape, so an
            // escaping unit can only give up wrecked parts.
            if (!(part.isWrecked | !unitEscapes))
            {
                return;
            }

            // When AreFeaturesChecked returns true, the drop roll is skipped and wrecked parts are
            // allowed.
            bool skillCheckDisabled = OverworldUtility.AreFeaturesChecked();
            bool includeDestroyed = skillCheckDisabled || DifficultyUtility.GetFlag("combat_salvage_allows_destroyed");

            // Otherwise, wrecked parts need the combat_salvage_allows_destroyed difficulty flag.
            if (part.isWrecked && !includeDestroyed)
            {
                return;
            }

            bool unitFriendly = CombatUIUtility.IsUnitFriendly(unitPersistent);
            // For enemy units the part drops when the roll exceeds 1 minus the multiplier.
            // Example: 0.7 gives a threshold of 0.3, so about 70% of rolls pass. A multiplier of 1
            // always passes, and 0 never does because the roll can not exceed 1.
            if (!skillCheckDisabled && !unitFriendly)
            {
                float chanceMultiplier = Mathf.Clamp01(DifficultyUtility.GetMultiplier("combat_salvage_drop_chance"));
                float chanceMin = 1f - chanceMultiplier;
                float chanceRoll = UnityEngine.Random.Range(0f, 1f);
                if (!(chanceMin <= 0f || chanceRoll > chanceMin))
                    return;
            }

            //~ Main part tag activation chain
            if (part.IsPartTaggedAs("type_looted_whole") && !part.IsPartTaggedAs("type_incompatible"))
            {
                // Whole-part salvage takes precedence; its subsystems ride along with it.
                part.isSalvageable = true;
            }

            //~ Loop for enabling individual subsystems that can be salvaged
            if (!part.isSalvageable)
            {
                // Without whole-part salvage, subsystems are made salvageable individually when
                // they are not fused, their blueprint has tags and is not incompatible, and their
                // hardpoint is editable.
                foreach (var entity in subsystems)
                {
                    // Fused subsystems can not be removed from their part, so they are never
                    // salvaged alone.
                    if (entity.isFused)
                        continue;

                    var blueprint = entity.dataLinkSubsystem.data;
                    if (blueprint == null || blueprint.tagsProcessed == null || blueprint.tagsProcessed.Contains("type_incompatible"))
                        continue;

                    // The subsystem's own hardpoint decides whether it can be unplugged.
                    var dataHardpoint = DataMultiLinkerSubsystemHardpoint.GetEntry(entity.subsystemParentPart.hardpoint);
                    bool hardpointPluggable = dataHardpoint.editable;
                    if (!hardpointPluggable)
                        continue;

                    entity.isSalvageable = true;
                }
            }
        }

        /// <summary>
        /// Returns hardpoint data for a subsystem entity, logging and returning null when the
        /// entity is null or not a subsystem.
        /// </summary>
        public static DataContainerSubsystemHardpoint GetHardpointInfoForSubsystem(EquipmentEntity subsystem)
        {
            if (subsystem == null)
            {
                Debug.LogWarning("Encountered a null subsystem entity in the inventory view");
                return null;
            }

            if (!subsystem.isSubsystem)
            {
                Debug.LogWarning("Trying to prepare UI dependencies for equipment entity " + subsystem.nameInternal.s + " that is not a subsystem");
                return null;
            }

            return GetHardpointInfoForSubsystem(subsystem.dataLinkSubsystem.data);
        }

        /// <summary>
        /// Uses only the first entry of the blueprint's processed hardpoint list; a null or empty
        /// list gives null.
        /// </summary>
        public static DataContainerSubsystemHardpoint GetHardpointInfoForSubsystem(DataContainerSubsystem subsystemBlueprint)
        {
            if (subsystemBlueprint == null)
                return null;

            if (subsystemBlueprint.hardpointsProcessed == null || subsystemBlueprint.hardpointsProcessed.Count <= 0)
                return null;

            // The data comes from the hardpoint data lookup.
            var dataHardpoint = DataMultiLinkerSubsystemHardpoint.GetEntry(subsystemBlueprint.hardpointsProcessed[0]);

            return dataHardpoint;
        }

        #endregion

        #region Upgrade functions

        /// <summary>
        /// Raises a part's level by one if IsLevelUpgradeAvailable allows it (this method's
        /// defaults enable every check). It then refreshes the part's and its unit's stats, redraws
        /// the open customization views, and, with checkResources, deducts the upgrade cost from
        /// the player base.
        /// </summary>
        public static bool TryLevelUpgradeForPart(EquipmentEntity part, bool checkContext = true, bool checkWorkshopLevel = true, bool checkPartLevel = true, bool checkResources = true)
        {
            if (!IsLevelUpgradeAvailable(part, checkContext, checkWorkshopLevel, checkPartLevel, checkResources))
                return false;

            // The new level is the current level plus one, and nothing else changes on the part.
            int levelNew = part.level.i + 1;
            part.ReplaceLevel(levelNew);
            // The part is refreshed first, so the unit refresh sees its new stats.
            DataHelperStats.RefreshStatCacheForPart(part, true);

            // Refresh unit loadout and customization if possible (and necessary)
            if (part.hasPartParentUnit)
            {
                // The unit is resolved from the part's link, and only a found unit is refreshed.
                var unitPersistent = IDUtility.GetPersistentEntity(part.partParentUnit.persistentID);
                if (unitPersistent != null)
                {
                    DataHelperStats.RefreshStatCacheForUnit(unitPersistent, false, true, true);
                    
                    if (CIViewBaseLoadout.ins.IsEntered())
                        CIViewBaseLoadout.ins.RedrawLastContext();
                }
            }
            
            // Forcibly redraw certain viewmodes to update the badges/tiles they contain
            bool viewCustomizationInfoEntered = CIViewBaseCustomizationInfo.ins.IsEntered();
            // The selector and info views are redrawn only when open; the info view re-pins the
            // part in either case.
            if (CIViewBaseCustomizationSelector.ins.IsEntered())
            {
                CIViewBaseCustomizationSelector.ins.RedrawAnyEquipmentList();
                if (viewCustomizationInfoEntered)
                    CIViewBaseCustomizationInfo.ins.OnPartPinned(part.id.id, false, true);
            }
            else
            {
                if (viewCustomizationInfoEntered)
                    CIViewBaseCustomizationInfo.ins.OnPartPinned(part.id.id, false, true);
            }

            // The resource check and the payment use the same formula, so an allowed upgrade is
            // always payable at check time.
            if (checkResources)
            {
                // Old level is based on backup created upon entering base customization context if the part is actually upgraded in base (instead of combat or overworld equipment management, etc.)
                int levelOriginal = part.hasLevelOriginal ? part.levelOriginal.i : levelNew - 1;

                // Pay resources equal to total amount of level difference relative to original base level of the part at game start or when newly created in base
                int levelDifference = levelNew - 1 - levelOriginal;

                // Resource costs are summed up between the quoted price and increase that is based on part level relative to total limit on unit basis
                float costIncrease = DataShortcuts.sim.partLevelCostIncrease * levelDifference;

                // Pay based on part rating; cap minimum to one because zero rated parts are unexpected, but don't interfere with paying for part upgrades
                int rating = part.hasRating ? Mathf.Max(part.rating.i, 1) : 1;

                // Send extra resources to the inventory based on node blueprint
                var costsByRating = DataShortcuts.sim.partLevelCostsByRating;
                SortedDictionary<string, int> costBlock;
                if (costsByRating != null && costsByRating.TryGetValue(rating, out costBlock))
                {
                    var basePersistent = IDUtility.playerBasePersistent;
                    foreach (var kvp in costBlock)
                    {
                        string key = kvp.Key;
                        int quantityBase = kvp.Value;
                        int quantity = quantityBase;
                        if (costIncrease > 0f)
                        {
                            // Example: original level 2 upgraded to 4 gives a difference of 1. An
                            // increase of 0.25 per level gives 0.25, so a base price of 40 costs
                            // 40 + ceil(10) = 50.
                            quantity += Mathf.CeilToInt(quantityBase * costIncrease);
                        }
                        // The cost is paid as a negative delta, so a locked resource is not
                        // deducted.
                        EquipmentUtility.ModifyResourceInInventory(basePersistent, key, -quantity, true);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the base cost block for a part's rating, without the per-level increase. It
        /// returns null for a non-part, a part without a level, a missing table or a rating with no
        /// entry.
        /// </summary>
        public static SortedDictionary<string, int> GetLevelUpgradeCosts(EquipmentEntity part)
        {
            if (part == null || !part.isPart || !part.hasLevel)
                return null;

            var costsByRating = DataShortcuts.sim.partLevelCostsByRating;
            if (costsByRating == null)
                return null;

            // Ratings below 1 are priced as rating 1.
            int rating = part.hasRating ? Mathf.Max(part.rating.i, 1) : 1;
            SortedDictionary<string, int> costBlock;
            if (costsByRating.TryGetValue(rating, out costBlock))
                return costBlock;

            return null;
        }

        /// <summary>
        /// Returns how many levels a part may gain over its original level. Parts without an
        /// original level, parts with a rating of 0 or less, and parts tagged type_level_locked get
        /// 0; all others get the sim-wide limit.
        /// </summary>
        public static int GetLevelUpgradeLimit(EquipmentEntity part)
        {
            if (part == null || !part.hasLevelOriginal)
                return 0;

            // A zero or negative rating disables upgrades.
            if (part.hasRating && part.rating.i <= 0)
                return 0;

            // Prevent assigning upgrades to parts that were explicitly marked as exempt
            if (part.IsPartTaggedAs("type_level_locked"))
                return 0;

            return DataShortcuts.sim.partLevelUpgradeLimit;
        }

        /// <summary>
        /// Checks whether a part can gain a level. It must pass the global switch, the absolute
        /// level cap and, each when requested, the game-state feature gate, the workshop level, the
        /// per-part upgrade limit and affordability of the next level's cost.
        /// </summary>
        public static bool IsLevelUpgradeAvailable(EquipmentEntity part, bool checkFeature = true, bool checkWorkshopLevel = false, bool checkPartLevel = false, bool checkResources = false)
        {
            if (!DataShortcuts.sim.partLevelUpgradeable)
                return false;

            if (part == null || !part.isPart || !part.hasLevel)
                return false;
            
            int levelNew = part.level.i;
            int levelOriginal = part.hasLevelOriginal ? part.levelOriginal.i : levelNew;

            // Check against part level limit first and fail if it can't be upgraded any further
            bool pass = true;
            // The absolute cap is checked regardless of the optional flags.
            if (levelNew >= DataShortcuts.sim.partLevelLimit)
                return false;
            
            if (checkFeature)
            {
                // The feature gate requires the basecrawler game state, the loadout view being
                // closed and the base workshop feature being unlocked.
                bool featureAvailable = IDUtility.IsGameState("basecrawler") && !CIViewBaseLoadout.ins.IsEntered();
                if (featureAvailable)
                {
                    if (!OverworldUtility.IsFeatureUnlocked("feature_base_workshop"))
                        featureAvailable = false;
                }
                pass = featureAvailable;
            }
            
            // Check against workshop level if the current customization target preserves it (base only)
            if (pass && checkWorkshopLevel)
            {
                if (DataShortcuts.sim.partLevelUpgradeLimitFromWorkshop)
                {
                    var contextPersistent = Contexts.sharedInstance.persistent;
                    int workshopLevel = contextPersistent.hasWorkshopLevel ? contextPersistent.workshopLevel.level : 1;
                    // Example: workshop level 3 allows a part at level 2 but not at 3. Without the
                    // workshop level component, the workshop counts as level 1, so a part at level
                    // 1 or above fails.
                    pass = levelNew < workshopLevel;
                }
            }
            
            // Finally check against part limit
            if (pass && checkPartLevel)
            {
                int levelLimit = GetLevelUpgradeLimit(part);
                // Example: original level 3 with a limit of 2 allows levels 3 and 4 to upgrade,
                // but level 5 fails since 2 < 2 is false.
                pass = levelNew - levelOriginal < levelLimit;
            }
            
            // Check against existing base resources if the current use case deducts resources for the upgrades
            if (pass && checkResources)
            {
                // Old level is based on backup created upon entering base customization context if the part is actually upgraded in base (instead of combat or overworld equipment management, etc.)
                int levelDifference = levelNew - levelOriginal;

                // Resource costs are summed up between the quoted price and increase that is based on part level relative to total limit on unit basis
                float costIncrease = DataShortcuts.sim.partLevelCostIncrease * levelDifference;

                // Pay based on part rating; cap minimum to one because zero rated parts are unexpected, but don't interfere with paying for part upgrades
                int rating = part.hasRating ? Mathf.Max(part.rating.i, 1) : 1;
                pass = true;

                // Send extra resources to the inventory based on node blueprint
                var costsByRating = DataShortcuts.sim.partLevelCostsByRating;
                SortedDictionary<string, int> costBlock = null;
                if (costsByRating != null && costsByRating.TryGetValue(rating, out costBlock))
                {
                    var basePersistent = IDUtility.playerBasePersistent;
                    var inventoryLinkedResources = basePersistent.hasInventoryResources ? basePersistent.inventoryResources.s : null;
                    foreach (var kvp in costBlock)
                    {
                        string key = kvp.Key;
                        int quantityBase = kvp.Value;
                        int quantity = quantityBase;
                        if (costIncrease > 0f)
                        {
                            quantity += Mathf.CeilToInt(quantityBase * costIncrease);
                        }
                        float amount;
                        // Resources missing from the base count as 0.
                        if (inventoryLinkedResources == null || !inventoryLinkedResources.TryGetValue(key, out amount))
                            amount = 0f;

                        // A single unaffordable resource fails the whole check; a rating with no
                        // cost block passes.
                        if (amount < quantity)
                        {
                            pass = false;
                            break;
                        }
                    }
                }
            }

            return pass;
        }
        #endregion

        #region Post-processing methods
        /// <summary>
        /// Empties both stat queues; each batching method calls this before queuing, so leftovers
        /// from an earlier operation are dropped.
        /// </summary>
        static void ClearQueuedStatUpdates()
        {
            if (unitsToUpdate.Count > 0)
                unitsToUpdate.Clear();
            if (partsToUpdate.Count > 0)
                partsToUpdate.Clear();
        }

        /// <summary>
        /// Queues a unit for a stat refresh. With updateParts, every part currently linked to it is
        /// queued as well, so a change in a unit also rebuilds its parts.
        /// </summary>
        static void QueueUnitStatUpdate(int persistentID, bool updateParts = true)
        {
            if (!unitsToUpdate.Contains(persistentID))
                unitsToUpdate.Add(persistentID);

            // Parts are collected at queue time, so a part linked to the unit afterwards is not
            // covered by this call.
            if (updateParts)
            {
                var unitPersistent = IDUtility.GetPersistentEntity(persistentID);
                if (unitPersistent != null)
                {
                    var partsInUnit = GetPartsInUnit(unitPersistent);
                    foreach (var part in partsInUnit)
                        QueuePartStatUpdate(part.id.id);
                }
            }
        }

        /// <summary>
        /// Duplicate IDs are ignored.
        /// </summary>
        static void QueuePartStatUpdate(int equipmentID)
        {
            if (!partsToUpdate.Contains(equipmentID))
                partsToUpdate.Add(equipmentID);
        }

        /// <summary>
        /// Rebuilds every queued unit's stats and then every queued part's. IDs that no longer
        /// resolve are logged and skipped. The queues are not cleared here; they stay filled until
        /// the next ClearQueuedStatUpdates.
        /// </summary>
        static void ApplyQueuedStatUpdates()
        {
            foreach (var persistentID in unitsToUpdate)
            {
                var unitPersistent = IDUtility.GetPersistentEntity(persistentID);
                if (unitPersistent != null)
                {
                    DataHelperStats.RefreshStatCacheForUnit(unitPersistent, false, true, true);
                }
                else
                {
                    Debug.LogWarning("Failed to refresh stats on unit due to invalid ID " + persistentID);
                }
            }

            // Part refreshes run after the unit refreshes.
            foreach (var equipmentID in partsToUpdate)
            {
                var part = IDUtility.GetEquipmentEntity(equipmentID);
                if (part != null)
                {
                    DataHelperStats.RefreshStatCacheForPart(part, true);
                }
                else
                {
                    Debug.LogWarning("Failed to refresh stats on part due to invalid ID " + equipmentID);
                }
            }
        }

        /// <summary>
        /// Boxed payload for the delayed destruction callback; only IDs are stored, so the entities
        /// are looked up again when the callback runs.
        /// </summary>
        public struct PartDestructionDelayedArgs
        {
            public int unitPersistentID;
            public int partID;
        }

        /// <summary>
        /// Delayed callback used for composite child parts. It unboxes the IDs, resolves the unit,
        /// its combat entity and the part, and runs OnPartDestruction with no damage event and no
        /// direction.
        /// </summary>
        public static void OnPartDestructionDelayed(object args)
        {
            // The argument is unboxed to the struct type that was passed in when the delay was
            // scheduled.
            var argsPart = (PartDestructionDelayedArgs)args;
            var unitPersistent = IDUtility.GetPersistentEntity(argsPart.unitPersistentID);
            var unitCombat = IDUtility.GetLinkedCombatEntity(unitPersistent);
            var equipmentEntity = IDUtility.GetEquipmentEntity(argsPart.partID);
            // Updating part composition context of unit based on specific on-disable conditions; also running OnDisable methods of selected subsystems in Subunit Properties if there are any
            OnPartDestruction(unitCombat, null, unitPersistent, equipmentEntity, null);
        }

        /// <summary>
        /// Handles a part reaching zero in combat. The part is wrecked and zeroed, and stabilizing
        /// sockets crash the unit. Dependent parts and a heavyweight right-side item lose their
        /// support. A destroyed composite root core tears down its child units. If other parts
        /// remain and the socket is not critical, only stats refresh; otherwise the unit is
        /// disabled by heat or destroyed, with pilot fate, kill credit and achievements handled.
        /// </summary>
        public static void OnPartDestruction(CombatEntity unitCombat, CombatEntity damageEvent, PersistentEntity unitPersistent, EquipmentEntity partHit, string directionKey)
        {
            if (!IDUtility.IsGameState("combat"))
            {
                Debug.LogWarning("Attempted combat specific part destruction from invalid game state");
                return;
            }

            // Parts that are already destroyed or wrecked return here, so repeated or delayed
            // calls for the same part do nothing.
            if (partHit.isDestroyed || partHit.isWrecked)
                return;

            // Part integrity of zero is expected to result in disabling the part which will in turn trigger all subsystems to be turned off
            float tSim = Contexts.sharedInstance.combat.simulationTime.f;
            // The current simulation time is stamped on the part and reused for every dependent
            // destruction and crash below.
            float destructionTime = tSim;
            partHit.isFunctional = false;
            partHit.isWrecked = true;

            // The destruction time component marks when the part went down.
            partHit.ReplaceDestructionTime(destructionTime);

            // Apparently this entry is suitable for clearing unit part effects without - if the entity is still valid
            CombatReplayHelper.OnUnitSocketDestruction(unitCombat, partHit);

            // Get parent unit
            var unitParent = GetPartParentUnit(partHit);

            // Running pre-logic for the nof being able to fly, aka crashing if the unit has nothing to stand on with a part damaged in combat
            var unitBlueprint = unitParent.dataLinkUnitBlueprint.data;
            string partHitSocket = partHit.partParentUnit.socket;
            // The socket's blueprint entry decides whether losing the part crashes the unit
            // (stabilizing) and whether it counts as critical.
            var unitSocketBlueprint = unitBlueprint.sockets[partHitSocket];

            // Zero out remaining integrity and barrier of the destroyed part
            if (partHit.integrityNormalized.f > 0f)
                partHit.ReplaceIntegrityNormalized(0f);

            if (partHit.barrierNormalized.f > 0f)
                partHit.ReplaceBarrierNormalized(0f);

            // The visual manager is told the socket's integrity is now 0.
            if (unitCombat.hasCombatView)
                unitCombat.combatView.view.visualManager.OnIntegrityChange(partHitSocket, 0f);

            // Crashing normally also cancels ongoing movement actions inside
            if (unitSocketBlueprint.stabilizing && unitCombat.isCrashable && !unitCombat.hasUnitCompositeLink)
            {
                // A unit that was moving spins while crashing only if its blueprint allows crash
                // spin.
                bool spin = unitCombat.hasCurrentMovementAction && unitBlueprint.crashSpin;
                // Without a direction key, the crash defaults to the front.
                string crashDirectionKey = !string.IsNullOrEmpty(directionKey) ? directionKey : "front";
                ActionUtility.CrashEntity(unitCombat, crashDirectionKey, destructionTime, spin, true, false, true, Vector3.zero);
            }

            // Go over other part dependencies if there're any in place; problematic in inventory but intentional in combat
            var unitPersistentBlueprint = unitPersistent.dataLinkUnitBlueprint.data;
            // The unit blueprint maps a socket to another socket that depends on it; losing the
            // first also wrecks the part in the second.
            if (unitPersistentBlueprint.dependencies != null)
            {
                if (unitPersistentBlueprint.dependencies.ContainsKey(partHit.partParentUnit.socket))
                {
                    // Dependent parts are wrecked with the same destruction time but skip the rest
                    // of this method, including their own dependencies and events.
                    string socketDependent = unitPersistentBlueprint.dependencies[partHit.partParentUnit.socket];
                    var partDependent = GetPartInUnit(unitPersistent, socketDependent);
                    if (partDependent != null && !partDependent.isWrecked)
                    {
                        // Manual code similar to IncapacitateUnitDelayed that goes over all parts assigned to a unit; we'd need to notify the combat unit too through reply method
                        partDependent.isFunctional = false;
                        partDependent.isWrecked = true;
                        partDependent.ReplaceDestructionTime(destructionTime);
                        CombatReplayHelper.OnUnitSocketDestruction(unitCombat, partHit);
                    }
                }
            }

            // Special dependency code
            if (partHitSocket == "optional_left")
            {
                // Destroying the optional_left part also wrecks a type_heavyweight part in
                // equipment_right.
                var partRight = GetPartInUnit(unitParent, "equipment_right");
                if (partRight != null && !partRight.isWrecked && partRight.IsPartTaggedAs("type_heavyweight"))
                {
                    partRight.isFunctional = false;
                    partRight.isWrecked = true;
                    partRight.ReplaceDestructionTime(destructionTime);
                    CombatReplayHelper.OnUnitSocketDestruction(unitCombat, partHit);
                }
            }

            // Diminish unit composite via running unit destruction a unit that's linked to other units and is in a state of being a primary/master/root unit of a composite
            bool triggerPartDestructionMethods = !unitSocketBlueprint.critical;
            // Losing the core of a composite root tears down every other unit in that composite
            // instance.
            if (unitCombat.hasUnitCompositeLink && unitCombat.hasUnitCompositeRoot && partHitSocket == "core")
            {
                // The composite map includes the root itself, which the loop skips.
                var compositeUnits = UnitUtilities.GetUnitsInComposite(unitCombat.unitCompositeLink.compositeInstanceKey, null);
                UnityEngine.Debug.Log("Triggering destruction of all composite root " + unitCombat.ToLog() + " child units: " + compositeUnits.Count);
                foreach (var kvp in compositeUnits)
                {
                    var unitCombatChild = kvp.Value;
                    if (unitCombatChild == unitCombat)
                        continue;

                    // Also cancel or terminate ongoing actions because they might interfere with running the shutdown; also helps with units that are blowing up in a non-tragic way
                    var actionsAll = Contexts.sharedInstance.action.GetEntitiesWithActionOwner(unitCombatChild.id.id);
                    // All non-destroyed actions owned by a child are marked disposed before its
                    // parts are taken down.
                    if (actionsAll != null)
                    {
                        foreach (var action in actionsAll)
                        {
                            if (action == null || action.isDestroyed || action.isDisposed)
                                continue;
                            action.isDisposed = true;
                        }
                    }
                    
                    var unitPersistentChild = IDUtility.GetLinkedPersistentEntity(unitCombatChild);
                    var partsInChild = EquipmentUtility.GetPartsInUnit(unitPersistentChild);
                    foreach (var partChild in partsInChild)
                    {
                        // Each child part is handed to Co.DelayScaled together with a random value
                        // between 0 and 1 and OnPartDestructionDelayed, with IDs boxed in
                        // PartDestructionDelayedArgs.
                        Co.DelayScaled(
                            UnityEngine.Random.Range(0f, 1f),
                            OnPartDestructionDelayed,
                            new PartDestructionDelayedArgs() { unitPersistentID = unitPersistentChild.id.id, partID = partChild.id.id }
                        );
                    }
                }
            }

            // Manage unit part states
            var partsInUnit = GetPartsInUnit(unitPersistent);

            // Even if core is gone all the other parts can still be used until unit is marked as destroyed (which happens when parts are checked twice in a row and are all marked as wrecked)
            if (unitCombat.hasMechAnimationView && unitCombat.mechAnimationView.view != null)
            {
                var unitCombatView = unitCombat.mechAnimationView.view;
                if (unitCombatView.visual != null && unitCombatView.visual.vfx != null)
                {
                    unitCombatView.visual.vfx.OnPartDestructionClearEffects(unitCombat, partHitSocket);
                }
            }

            // Even on a non-critical socket, a unit with no unwrecked part left is sent down the
            // unit-destruction path.
            if (triggerPartDestructionMethods)
            {
                // Omit refresh calls if the entire unit has been destroyed because the check is problematic when the unit composite link is in effect, aka unit made up of "join parts" vs "normal parts"
                bool otherPartsPresent = false;
                // The part just wrecked counts as wrecked here, so only the remaining parts
                // decide.
                foreach (var partInUnit in partsInUnit)
                {
                    if (partInUnit.isWrecked)
                        continue;

                    otherPartsPresent = true;
                    break;
                }

                if (!otherPartsPresent)
                {
                    triggerPartDestructionMethods = false;
                }
            }

            // The subsystem event runs for every part that reaches this point, before either the
            // stats-only return or the unit-destruction path.
            OnPartEventGeneral(partHit, "on_part_destruction");

            // Refresh presets and their stats on the unit at the end of the on state change streak
            if (triggerPartDestructionMethods)
            {
                // When other parts remain, only the stats are rebuilt and the method ends.
                DataHelperStats.RefreshStatCacheForUnit(unitPersistent, false, true, true);
                return;
            }

            // Stop here if there the unit was already notified of being destroyed
            if (unitPersistent.isWrecked)
                return;

            // The combat context holds the per-turn enemy destruction counter.
            var contextCombatHereTo = Contexts.sharedInstance.combat;

            PersistentEntity pilotResponsible = null;
            PersistentEntity unitResponsiblePersistent = null;
            // The responsible pilot is found through the damage event's source unit; without an
            // event, no one is credited.
            if (damageEvent != null && damageEvent.hasEventSourceEntity)
            {
                unitResponsiblePersistent = IDUtility.GetLinkedPersistentEntity(IDUtility.GetCombatEntity(damageEvent.eventSourceEntity.combatID));
                pilotResponsible = IDUtility.GetLinkedPilot(unitResponsiblePersistent);
            }

            // Killing a unit that is not friendly increments the enemies-destroyed counter for
            // this turn.
            bool killedUnitFriendly = CombatUIUtility.IsUnitFriendly(unitPersistent);
            bool killerFriendly = CombatUIUtility.IsUnitFriendly(pilotResponsible);
            if (!killedUnitFriendly)
            {
                int enemiesDestroyed = contextCombatHereTo.hasTotalEnemiesDestroyedThisTurn ? contextCombatHereTo.totalEnemiesDestroyedThisTurn.i : 0;
                contextCombatHereTo.ReplaceTotalEnemiesDestroyedThisTurn(enemiesDestroyed + 1);
            }

            var pilotPersistent = IDUtility.GetLinkedPilot(unitPersistent);
            // A pilot still aboard ejects on heat damage or when the unit carries the
            // auto_eject_on_destruction tag; ejection happens before the death check below, so an
            // ejected pilot survives.
            if (pilotPersistent != null && !pilotPersistent.isEjected)
            {
                bool ejectOnDestruction = (damageEvent != null && damageEvent.isDamageHeat) || ScenarioUtility.IsUnitTagged(unitCombat, "auto_eject_on_destruction");
                if (ejectOnDestruction)
                {
                    if (unitCombat.hasCombatView)
                        unitCombat.combatView.view.visualManager.OnPilotEscape();

                    // The unit and the pilot are unlinked in both directions, and the pilot loses
                    // its persistent parent.
                    if (unitPersistent.hasEntityLinkPilot)
                        unitPersistent.RemoveEntityLinkPilot();

                    pilotPersistent.isEjected = true;
                    pilotPersistent.RemoveEntityLinkPersistentParent();
                    Debug.Log("Unit " + unitCombat.ToLog() + " automatically ejected pilot " + pilotPersistent.ToLog());
                    CIViewCombatEventLog.AddMessageEventUnit(unitCombat, Txt.Get("ui_combat", "overlay_flag_ejected"));
                }
            }

            // Destroyed parts should do something different when dealing with heat damage (more of a deactivation rather than destruction)
            if (damageEvent != null && damageEvent.isDamageHeat)
            {
                // Heat only disables a unit: a unit already non-functional returns here, which
                // also skips the collision achievement check at the end.
                if (!unitPersistent.isFunctional)
                    return;

                unitPersistent.isFunctional = false;

                Debug.Log("Unit disabled due to heat damage: " + unitPersistent.ToLog() + " / " + unitCombat.ToLog());

                // Every part is made non-functional but not wrecked, and none gets a destruction
                // time.
                foreach (var partInUnit in partsInUnit)
                    partInUnit.isFunctional = false;

                CIHelperWorldMarkers.OnUnitVisibilityChanged(unitCombat.id.id, false);

                CIViewCombatMode.ins.RedrawUnitTabs();

                // Skip disabling actions if unit is already crashing or venting (not that it's very likely to happen but still)
                if (unitCombat.isCrashing || unitCombat.isEmergencyVenting)
                    return;

                // Venting blocks a second heat shutdown through the check above.
                unitCombat.isEmergencyVenting = true;

                // Crash (cancel movement) and freeze ongoing activations in place like they're interrupted
                ActionUtility.DestroyActionsFromTime(unitCombat, tSim, false, true);

                // The overheat animation starts, and the animation timer is set to the sim's heat
                // crash delay.
                if (unitCombat.hasMechAnimationView)
                {
                    unitCombat.mechAnimationView.view.StartOverheat();
                    unitCombat.ReplaceAnimationTimer(DataShortcuts.sim.crashingDelayOnHeatDeath);
                }

                if (pilotResponsible != null)
                {
                    Debug.LogWarning("Pilot " + pilotResponsible.ToLog() + " in unit " + unitResponsiblePersistent.ToLog() + " is responsible for heat takedown of unit " + unitPersistent.ToLog());

                    // A heat takedown counts as a takedown for the responsible pilot, never as a
                    // kill.
                    OverworldUtility.IncrementMemory(pilotResponsible, "pilot_auto_combat_takedowns");
                }
            }
            // Destroyed parts destroy the unit, also kick the unit either out of composite or move its other parts to the fake-destroyed state
            else
            {
                ActionUtility.CrashEntity(unitCombat, directionKey, destructionTime, false, true, false, false, Vector3.zero);

                unitPersistent.isFunctional = false;
                // Here the unit itself is wrecked, unlike the heat path where it is only disabled.
                unitPersistent.isWrecked = true;

                CIViewCombatPopups.AddPopup("hm_destruction", true, unitCombat, Vector3.zero, false);

                // Every remaining part is wrecked with the same destruction time.
                foreach (var partInUnit in partsInUnit)
                {
                    if (partInUnit.isWrecked)
                        continue; // Don't bother double checking on unit destruction when uncertain how composite links will affect this unit

                    partInUnit.isFunctional = false;
                    partInUnit.isWrecked = true;
                    partInUnit.ReplaceDestructionTime(destructionTime);
                    CombatReplayHelper.OnUnitSocketDestruction(unitCombat, partHit);
                }

                // A pilot still aboard at this point dies, and the responsible pilot is credited
                // with a kill.
                if (pilotPersistent != null && !pilotPersistent.isEjected)
                {
                    Debug.LogWarning("Pilot " + pilotPersistent.ToLog() + " has died");
                    pilotPersistent.isDeceased = true;
                    CIControllerCombat.OnPilotUpdate(unitPersistent, false);

                    if (pilotResponsible != null)
                    {
                        Debug.LogWarning("Pilot " + pilotResponsible.ToLog() + " in unit " + unitResponsiblePersistent.ToLog() + " is responsible for core detonation kill of pilot in unit " + unitPersistent.ToLog());
                        OverworldUtility.IncrementMemory(pilotResponsible, "pilot_auto_combat_kills");
                    }
                }

                if (pilotResponsible != null)
                {
                    Debug.LogWarning("Pilot " + pilotResponsible.ToLog() + " in unit " + unitResponsiblePersistent.ToLog() + " is responsible for core detonation takedown of unit " + unitPersistent.ToLog());
                    OverworldUtility.IncrementMemory(pilotResponsible, "pilot_auto_combat_takedowns");

                    // The achievement unlocks when both the destroyed unit and the responsible
                    // pilot are not friendly.
                    if (!killedUnitFriendly && !killerFriendly)
                    {
                        AchievementHelper.UnlockAchievement("hostile_friendlyfire");
                    }
                }

                CIViewCombatMode.ins.RedrawUnitTabs();
                // Stats are rebuilt after all part states have changed.
                DataHelperStats.RefreshStatCacheForUnit(unitPersistent, false, true, true);
            }

            // The environmental combo needs a contact-collision damage event against the
            // environment layer, on a unit that is not friendly and has taken crash damage.
            if (damageEvent != null && damageEvent.hasDamageGroup && damageEvent.hasTriggerOther && !killedUnitFriendly && damageEvent.triggerOther.c != null && damageEvent.damageGroup.e == DamageEventGroup.ContactCollision && damageEvent.triggerOther.c.gameObject.layer == LayerMasks.environmentLayerID && unitCombat.hasTakenUnitCrashDamage)
            {
                AchievementHelper.UnlockAchievementEntity(contextCombatHereTo, "combo_environmental");
            }
        }
        #endregion

        #region Weapon stats

        /// <summary>
        /// Gets the values that dictate how often a part can be used and how active it is
        /// </summary>
        /// <param name="part"></param>
        /// <param name="unit"></param>
        /// <param name="optimalInterval"></param>
        /// <param name="activationDuration"></param>
        /// <returns>True if activation data is valid and the "out" parameters are set</returns>
        public static bool TryGetActivationStats(EquipmentEntity part, PersistentEntity unit, out float optimalInterval, out float activationDuration)
        {
            // Estimates how often a weapon part can fire, based on heat. The interval equals heat
            // left over after one activation divided by the dissipation rate, and is never shorter
            // than the activation itself. On failure the outputs stay at 1.
            optimalInterval = 1f;
            activationDuration = 1f;

            if (part == null)
                return false;

            // Get the subsystem of the part that executes the main function, which should be a projectile launcher
            var subsystem = part.hasPrimaryActivationSubsystem ? IDUtility.GetEquipmentEntity(part.primaryActivationSubsystem.equipmentID) : null;
            var subsystemBlueprint = subsystem?.dataLinkSubsystem.data;
            if (subsystem == null || subsystemBlueprint == null)
                return false;

            //~ Calculate weapon optimal interval based on duration, heat and assumption of optimal heat dissipation at all times

            // Some heat may be generated and discharged over times so it should not impact the calculations that much
            // Formula "heat dissipated over duration - heat generated on activation" > heat dissipation after two activations

            activationDuration = DataHelperStats.GetEquipmentActionDuration(part);
            // Dissipation is floored at 1, so the division below can not blow up from tiny or zero
            // values.
            float heatDissipation = unit != null ? DataHelperStats.GetCachedStatForUnit("heat_dissipation", unit, false, false) : 35f; // Untargeted value as default when none is passed in
            if (heatDissipation <= 1f)
                heatDissipation = 1f;

            // Example: a duration of 2 s at 40 dissipation with 200 act_heat gives -80 + 200 = 120
            // and 120 / 40 = 3 s. With 50 act_heat the result is -30, giving -0.75 s, which is
            // raised to 2 s.
            float heatDissipated = -heatDissipation * activationDuration;

            float heatGenerated = DataHelperStats.GetCachedStatForPart("act_heat", part);
            heatDissipated += heatGenerated;

            // Negative or near-zero intervals are replaced with the activation duration below.
            optimalInterval = heatDissipated / heatDissipation;

            // Even if the optimal interval based on heat cost doesn't work out, it should be clamped to the activation duration
            if (optimalInterval.RoughlyEqual(0f) || optimalInterval < activationDuration)
                optimalInterval = activationDuration;

            return true;
        }

        /// <summary>
        /// Gets the values that dictate how much damage a part can cause with assumption of optimal distance, cycling rate and projectile count multipliers
        /// </summary>
        /// <param name="part"></param>
        /// <param name="unit"></param>
        /// <param name="optimalRange"></param>
        /// <param name="optimalInterval"></param>
        /// <param name="activationDuration"></param>
        /// <param name="actionsPerActivation"></param>
        /// <param name="submunitions"></param>
        /// <param name="peak"></param>
        /// <param name="cooldownDerivedMultiplier"></param>
        /// <param name="secondsOfDamageEstimate"></param>
        /// <returns>True if activation data is valid and the "out" parameters are set</returns>
        public static bool TryGetDerivedWeaponStats(EquipmentEntity part, PersistentEntity unit, out Vector2 optimalRange, out float optimalInterval, out float activationDuration, out int actionsPerActivation, out int submunitions, out float peak, out float cooldownDerivedMultiplier, out float secondsOfDamageEstimate, out bool isBeam)
        {
            // The defaults stay in place when the method returns false.
            optimalRange = new Vector2(0f, 100f);
            optimalInterval = 1f;
            activationDuration = 1f;
            actionsPerActivation = 0;
            submunitions = 0;
            peak = 0f;
            cooldownDerivedMultiplier = 0f;
            secondsOfDamageEstimate = 0f;
            isBeam = false;

            // Get the subsystem of the part that executes the main function, which should be a projectile launcher
            var subsystem = part.hasPrimaryActivationSubsystem ? IDUtility.GetEquipmentEntity(part.primaryActivationSubsystem.equipmentID) : null;
            var subsystemBlueprint = subsystem?.dataLinkSubsystem.data;
            if (subsystem == null || subsystemBlueprint == null)
                return false;

            // Top-level check for the existence of processed effectiveness data
            bool hasEffectivenessData = part.hasEffectivenessData;
            var projectileBlueprint = subsystemBlueprint.projectileProcessed;
            var beamBlueprint = subsystemBlueprint.beamProcessed;
            isBeam = beamBlueprint != null;
            // Without effectiveness data the method fails after isBeam has already been set, so
            // callers should rely on isBeam only when true is returned.
            if (!hasEffectivenessData)
                return false;

            //~ Calculate weapon optimal interval based on duration, heat and assumption of optimal heat dissipation at all times

            activationDuration = DataHelperStats.GetEquipmentActionDuration(part);
            float heatChange = ActionUtility.GetHeatChange("attack_primary", true, unit, part);
            float heatDissipation = ActionUtility.GetHeatDissipation(unit);
            if (heatDissipation <= 1f)
                heatDissipation = 1f;

            // Example: a heat change of 120 at 40 dissipation gives 3 s. Unlike the other
            // overloads, this interval is not raised to the activation duration;
            // cooldownDerivedMultiplier caps its effect at 1 instead.
            optimalInterval = heatChange / heatDissipation;

            //~ Min/max weapon range should be the optimal one but set to the overall effective range if the optimal range is not found (unknown at this point if that ever happens)
            var targetedBuffer = DataShortcuts.anim.targetedActionBuffer;

            // Projectile and beam weapons use the targeted path, and everything else takes the
            // melee or area branch.
            if (projectileBlueprint != null | isBeam)
            {
                //~ Handle projectile launchers (or beam emitters) but not melee weapons (or those things that create effects in the robot's immediate proximity, or orbitals etc.)

                // Get ranges that achieve a single separate ground mark, or projectile impact, or are roughly enough for a beam to reach their peak/full strength; while also including activation chains with sequential fire patterns
                optimalRange = ActionUtility.GetOptimalRange("attack_primary", unit, part);

                // Assume one submunition per projectile
                submunitions = 1;

                // Estimate submunitions from fragmentation data of the projectile
                if (!isBeam && projectileBlueprint != null)
                {
                    // Immediate fragmentation counts first, then delayed fragmentation; counts of
                    // 1 or less leave a single submunition.
                    if (projectileBlueprint.fragmentation != null && projectileBlueprint.fragmentation.count > 1)
                    {
                        submunitions = projectileBlueprint.fragmentation.count;
                    }
                    else if (projectileBlueprint.fragmentationDelayed != null && projectileBlueprint.fragmentationDelayed.count > 1)
                    {
                        submunitions = projectileBlueprint.fragmentationDelayed.count;
                    }
                }

                // The peak value comes from the part's effectiveness data.
                peak = part.effectivenessData.peakValue;
                // Assume one activation per volley
                actionsPerActivation = isBeam ? 1 : Mathf.RoundToInt(DataHelperStats.GetCachedStatForPart("act_count", part));
                // Example for a beam: a 3 s activation with a 0.25 s buffer leaves 2.5 s. A 1 s
                // buildup is fully covered (proportion 1), leaving 1.5 s at full strength, so the
                // estimate is 1 × 0.5 × 1 + 1.5 = 2 s. A 4 s buildup covers 2.5 s at proportion
                // 0.625, giving 0.78 s.
                if (isBeam)
                {
                    // Buffer is subtracted twice because it's the sum of windup and windown period (to a smaller extent due to buildup being multiplied by 0.5), and it has to be subtracted otherwise the buildup time gets cut into

                    // The overall value
                    float activationDurationBuildup = activationDuration - targetedBuffer * 2f;
                    // Buildup value itself
                    float durationBuildup = DataHelperStats.GetCachedStatForPart("wpn_damage_buildup", part);
                    // Buildup covered by the overall duration
                    float durationBuildupCovered = Mathf.Min(durationBuildup, activationDurationBuildup);
                    // Proportion of buildup covered by the overall duration
                    float durationBuildupProportion = Mathf.Min(1f, durationBuildupCovered / durationBuildup);
                    // Total portion of activation during which full beam damage output is reached
                    float durationBeamNoBuildup = Mathf.Max(0f, activationDurationBuildup - durationBuildupCovered);
                    // Calculate the total damage estimate using the above and filling in the buildup with linearized damage counts and time from 0 to maximum damage
                    secondsOfDamageEstimate = durationBuildupCovered * 0.5f * durationBuildupProportion + durationBeamNoBuildup;
                }
                else
                {
                    // Natural action duration with buffers included
                    secondsOfDamageEstimate = activationDuration - targetedBuffer * 2f;
                }
            }
            else
            {
                //~ Handle melee weapons and effects that are placed in the surrounding area etc.; not interested in DPS at present, so these get handled exclusively for now

                // Instead of max weapon  range, return the weapon range in the settings scenario, and do not set min range since it's assumed for it to be zero
                var rangeCurrentWeapon = part.effectivenessData.ranges;
                // The minimum and maximum come from the y and z components of the effectiveness
                // ranges.
                optimalRange = new Vector2(rangeCurrentWeapon.y, rangeCurrentWeapon.z);

                // Passed in values roughly assume that one activation is one damage event
                submunitions = 1;
                peak = 1f;
                actionsPerActivation = 1;
                secondsOfDamageEstimate = activationDuration - targetedBuffer * 2f;
            }

            // Example: an activation of 2 s with a 4 s interval gives 0.5. An interval of 1 s
            // gives 2, capped to 1, and a non-positive interval gives 0.
            cooldownDerivedMultiplier = optimalInterval > 0f ? Mathf.Min(1f, activationDuration / optimalInterval) : 0f;

            return true;
        }

        /// <summary>
        /// An integrated version of <see cref="TryGetDerivedWeaponStats(EquipmentEntity, PersistentEntity, out Vector2, out float, out float, out int, out int, out float, out float, out float, out bool)"/> that combines its values to give raw damage per second and volley values
        /// </summary>
        /// <param name="part">Tested part</param>
        /// <param name="unit">Unit whose heat is also assumed to be the same as in combat to more closely represent optimal loadouts</param>
        /// <param name="optimalRange">Optimal min/max range</param>
        /// <param name="optimalInterval">Time in seconds for part to cool down</param>
        /// <param name="damagePerVolley">Estimated projectile count x projectile multiplier x combat damage multiplier x targeting penalty + fracmentation</param>
        /// <param name="damagePerSecond">Estimated damage per second, total dps consolidated across all projectiles (scaled by cooldown minus activation duration), and affected by targeting penalty</param>
        /// <param name="isBeam">True if this is a beam-type weapon and the output values represent damage over full duration of the activation instead of a single hit which was the case for projectiles or instant hit effects</param>
        /// <returns>True if activation data is valid and the "out" parameters are set</returns>
        public static bool TryGetDerivedWeaponStats(EquipmentEntity part, PersistentEntity unit, out Vector2 optimalRange, out float optimalInterval, out float damagePerVolley, out float damagePerSecond, out bool isBeam)
        {
            // Returns damage per volley and per second for projectile or beam weapons. Parts
            // without an activation subsystem, without effectiveness data, or with neither a
            // projectile nor a beam return false with these defaults.
            optimalRange = new Vector2(0f, 100f);
            optimalInterval = 1f;
            damagePerVolley = 0f;
            damagePerSecond = 0f;
            isBeam = false;

            // Get the subsystem of the part that executes the main function, which should be a projectile launcher
            var subsystem = part.hasPrimaryActivationSubsystem ? IDUtility.GetEquipmentEntity(part.primaryActivationSubsystem.equipmentID) : null;
            var subsystemBlueprint = subsystem?.dataLinkSubsystem.data;
            if (subsystem == null || subsystemBlueprint == null)
                return false;

            // Top-level check for the existence of processed effectiveness data
            bool hasEffectivenessData = part.hasEffectivenessData;
            var projectileBlueprint = subsystemBlueprint.projectileProcessed;
            var beamBlueprint = subsystemBlueprint.beamProcessed;
            isBeam = beamBlueprint != null;
            // Melee and area parts fail here, unlike the longer overload, which has a branch for
            // them.
            if (!hasEffectivenessData || (projectileBlueprint == null && beamBlueprint == null))
            {
                return false;
            }

            //~ Calculate min/max range, and the base damage with all multipliers that are not handled by The Thing That Needs to be Recalculated Later On

            // Get the base damage for a single activation without projectile multipliers taken into consideration
            float damageInstance = DataHelperStats.GetCachedStatForPart("wpn_damage", part);
            // The optimal range comes from the primary attack action for this unit and part.
            optimalRange = ActionUtility.GetOptimalRange("attack_primary", unit, part);

            float durationAction = DataHelperStats.GetEquipmentActionDuration(part);
            float heatChange = ActionUtility.GetHeatChange("attack_primary", true, unit, part);
            float heatDissipation = unit != null ? DataHelperStats.GetCachedStatForUnit("heat_dissipation", unit, false, false) : 35f;
            if (heatDissipation <= 1f)
                heatDissipation = 1f;

            // Unlike the longer overload, the interval is raised to at least the action duration.
            optimalInterval = heatChange / heatDissipation;
            if (UtilityMath.RoughlyEqual(optimalInterval, 0f) || optimalInterval < durationAction)
            {
                optimalInterval = durationAction;
            }

            // Projectile count is the cached act_count stat, while a beam counts as one emitter.
            float projectileCount = isBeam ? 1 : DataHelperStats.GetCachedStatForPart("act_count", part);
            // Only immediate fragmentation raises the submunition count here; delayed
            // fragmentation is not considered, unlike the longer overload.
            int submunitions = isBeam ? 1 : (projectileBlueprint?.fragmentation != null && projectileBlueprint.fragmentation.count > 1 ? projectileBlueprint.fragmentation.count : 1);
            float peak = part.effectivenessData.peakValue;

            if (isBeam)
            {
                float targetedBuffer = DataShortcuts.anim.targetedActionBuffer;
                // Buffer is subtracted twice because it's the sum of windup and windown period (to a smaller extent due to buildup being multiplied by 0.5), and it has to be subtracted otherwise the buildup time gets cut into
                float durationMechanical = durationAction - targetedBuffer * 2f;
                // Buildup value itself
                float durationBuildup = DataHelperStats.GetCachedStatForPart("wpn_damage_buildup", part);
                // Buildup covered by the overall duration
                float durationBuildupCovered = Mathf.Min(durationBuildup, durationMechanical);
                // Proportion of buildup covered by the overall duration
                float durationBuildupProportion = Mathf.Min(1f, durationBuildupCovered / durationBuildup);
                // Total portion of activation during which full beam damage output is reached
                float durationRemainingBeamNoBuildup = Mathf.Max(0f, durationMechanical - durationBuildupCovered);
                // Calculate the total damage estimate using the above and filling in the buildup with linearized damage counts and time from 0 to maximum damage
                damagePerSecond = damageInstance * DataShortcuts.sim.beamTicksPerSecond;
                // Example: damage 10 at 5 ticks per second gives 50 DPS. With the 2 s estimate
                // from a 3 s activation, 0.25 s buffer and 1 s buildup, the volley is 100.
                damagePerVolley = (durationBuildupCovered * 0.5f * durationBuildupProportion + durationRemainingBeamNoBuildup) * damagePerSecond;
            }
            else
            {
                // Example: 3 projectiles × 40 damage × 1 submunition × peak 0.9 = 108 per volley.
                damagePerVolley = Mathf.RoundToInt(projectileCount * damageInstance * submunitions * peak);

                // Get the damage estimate for one second, adjusting for overheat duration in the end, if there is an overheat
                float damagePerSecondNoOverheatPenalty = damagePerVolley / durationAction;
                // Example: the 108 volley over a 2 s action is 54 per second; with a 4 s interval
                // the uptime is 0.5, giving 27 DPS.
                float damageOverheatUptimeRatio = Mathf.Min(1f, durationAction / optimalInterval);
                damagePerSecond = damagePerSecondNoOverheatPenalty * damageOverheatUptimeRatio;
            }

            return true;
        }

        /// <summary>
        /// Compact version of <see cref="TryGetDerivedWeaponStats(EquipmentEntity, PersistentEntity, out Vector2, out float, out float, out int, out int, out float, out float, out float, out bool)"/>, outputs string values ready to be used directly in weapon info screens
        /// </summary>
        public static bool TryGetDerivedWeaponStatStrings(EquipmentEntity part, PersistentEntity unit, out string optimalRangeText, out string optimalIntervalText, out string damagePerVolleyText, out string damagePerSecondText)
        {
            // These placeholders are what callers display when the calculation fails.
            optimalRangeText = "?";
            optimalIntervalText = "?";
            damagePerVolleyText = "?";
            damagePerSecondText = "?";

            Vector2 optimalRange;
            float optimalInterval;
            float damagePerVolley;
            float damagePerSecond;
            bool isBeam;

            //~ Fetch values from integrated calculation

            bool dataValid = TryGetDerivedWeaponStats(part, unit, out optimalRange, out optimalInterval, out damagePerVolley, out damagePerSecond, out isBeam);
            // The strings are built only from a successful calculation.
            if (!dataValid)
                return false;

            //~ Pass in strings
            optimalRangeText = $"{UnityEngine.Mathf.RoundToInt(optimalRange.x)}[88]—[ff]{UnityEngine.Mathf.RoundToInt(optimalRange.y)} [88]m";
            // Whole seconds use F0 and fractional ones use F1. Example: 3 gives "3" and 2.5 gives
            // "2.5", followed by a tagged unit suffix.
            optimalIntervalText = GetValueText(optimalInterval, false, false, "F0", "F1") + " [88]s";
            // Both damage values are rounded to whole numbers for display.
            damagePerVolleyText = UnityEngine.Mathf.RoundToInt(damagePerVolley).ToString();
            damagePerSecondText = UnityEngine.Mathf.RoundToInt(damagePerSecond).ToString();

            return true;
        }

        /// <summary>
        /// Formats the absolute value of a number, so the sign is dropped. formatEven is used when
        /// the fraction is roughly 0, or whenever rounded is set and targeted is not; otherwise
        /// formatUneven is used.
        /// </summary>
        public static string GetValueText(float value, bool rounded, bool targeted, string formatEven = "F0", string formatUneven = "F1")
        {
            float valueAbs = Mathf.Abs(value);
            // Example: 4.0 uses formatEven. -1.5 has a remainder of -0.5, so it uses formatUneven
            // and prints "1.5".
            bool even = UtilityMath.RoughlyEqual(value % 1f, 0f) || (rounded && !targeted);
            return valueAbs.ToString(even ? formatEven : formatUneven);
        }
        #endregion

        #region Entity debug methods
        /// <summary>
        /// Tag tests on parts read the part's tag cache component, which reflects the tags at the
        /// time that cache was built.
        /// </summary>
        public static bool IsPartTaggedAs(this EquipmentEntity part, string tag)
        {
            if (part == null || !part.isPart || string.IsNullOrEmpty(tag))
                return false;

            return part.tagCache.tags.Contains(tag);
        }

        /// <summary>
        /// Subsystem tags come from the blueprint's processed tags, so every instance of a
        /// blueprint shares them.
        /// </summary>
        public static bool IsSubsystemTaggedAs(this EquipmentEntity subsystem, string tag)
        {
            if (subsystem == null || !subsystem.isSubsystem || string.IsNullOrEmpty(tag))
                return false;

            return subsystem.dataLinkSubsystem.data.tagsProcessed.Contains(tag);
        }
        #endregion

        #region Callbacks for subsystem functions at various places
        // Returns a short string with all subsystem functions listed for debug purposes
        public static string ToLog(this Functions.ISubsystemFunctionGeneral function)
        {
            // A null function yields the text "null". A SubsystemFunctionModifyOwner yields its
            // type name followed by one line per non-null nested function's type name.
            if (function == null)
                return "null";
            // Only the modify-owner wrapper writes to the shared builder.
            var functionModifyOwner = function as Functions.SubsystemFunctionModifyOwner;
            if (functionModifyOwner != null)
            {
                sb.Clear();
                sb.Append(functionModifyOwner.GetType().Name);
                if (functionModifyOwner.functions != null)
                    foreach (var subfunction in functionModifyOwner.functions)
                    {
                        if (subfunction == null)
                            continue;
                        sb.Append("\n- ");
                        sb.Append(subfunction.GetType().Name);
                    }
            }

            return sb.ToString();
        }

        public static string ToLog(this Functions.ISubsystemFunctionTargeted function)
        {
            if (function == null)
                return "null";
            var functionModifyOwner = function as Functions.SubsystemFunctionModifyOwner;
            if (functionModifyOwner != null)
            {
                sb.Clear();
                sb.Append(functionModifyOwner.GetType().Name);
                if (functionModifyOwner.functions != null)
                    foreach (var subfunction in functionModifyOwner.functions)
                    {
                        if (subfunction == null)
                            continue;
                        sb.Append("\n- ");
                        sb.Append(subfunction.GetType().Name);
                    }
            }
            return sb.ToString();
        }

        public static string ToLog(this Functions.ISubsystemFunctionAction function)
        {
            if (function == null)
                return "null";
            var functionModifyOwner = function as Functions.SubsystemFunctionModifyOwner;
            if (functionModifyOwner != null)
            {
                sb.Clear();
                sb.Append(functionModifyOwner.GetType().Name);
                if (functionModifyOwner.functions != null)
                    foreach (var subfunction in functionModifyOwner.functions)
                    {
                        if (subfunction == null)
                            continue;
                        sb.Append("\n  - ");
                        sb.Append(subfunction.GetType().Name);
                    }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Sends a general event context to every part of a unit. Entities that are not units are
        /// ignored.
        /// </summary>
        public static void OnPartEventGeneral(PersistentEntity unitPersistent, string context)
        {
            if (unitPersistent == null || !unitPersistent.isUnitTag)
                return;

            var partsInUnit = EquipmentUtility.GetPartsInUnit(unitPersistent);
            foreach (var part in partsInUnit)
            {
                part.OnPartEventGeneral(context);
            }
        }

        /// <summary>
        /// Dispatches a general event to the functions defined on a part's subsystem blueprints.
        /// The part must have a built blueprint lookup and a living parent unit. For each general
        /// function group whose context matches ordinally and whose checks all pass for that unit,
        /// every non-null function is called with the part, the blueprint and the context.
        /// </summary>
        public static void OnPartEventGeneral(this EquipmentEntity part, string context)
        {
            if (part == null || string.IsNullOrEmpty(context))
                return;

            // Reads the cached blueprint list, so the dispatch sees the subsystems recorded at the
            // last RefreshPartSubsystemLookup.
            var subs = EquipmentUtility.GetSubsystemBlueprintsInPart(part);
            if (subs == null)
                return;

            // Loose parts and parts on destroyed units do not fire events.
            var unitPersistent = EquipmentUtility.GetPartParentUnit(part);
            if (unitPersistent == null || unitPersistent.isDestroyed)
                return;

            bool log = DataShortcuts.sim.partEventsLog;
            if (log)
                Debug.Log("General event: " + context + " | Part: " + part.ToLog() + " | Subsystems: " + subs.Count);

            foreach (var sub in subs)
            {
                // Blueprints without processed general functions are skipped.
                var subfunctions = sub.functionsProcessed?.general;
                if (subfunctions == null)
                    continue;

                foreach (var subfunction in subfunctions)
                {
                    var functions = subfunction?.functions;
                    // Context keys must match exactly, including case.
                    if (functions == null || !string.Equals(context, subfunction.context, StringComparison.Ordinal))
                        continue;

                    // Checks are validated against the parent unit; one failing check skips its
                    // whole group, while null checks are ignored.
                    var checks = subfunction.checks;
                    if (checks != null)
                    {
                        bool checkPassed = true;
                        foreach (var function in checks)
                        {
                            if (function == null)
                                continue;

                            if (!function.IsValid(unitPersistent))
                            {
                                checkPassed = false;
                                break;
                            }
                        }
                        if (!checkPassed)
                            continue;
                    }

                    // Each function receives the blueprint rather than the subsystem entity.
                    foreach (var function in functions)
                    {
                        if (function == null)
                            continue;

                        if (log)
                            Debug.Log("- Subsystem: " + sub + " | Gen. function: " + function.ToLog());
                        function.OnPartEventGeneral(part, sub, context);
                    }
                }
            }
        }

        /// <summary>
        /// Targeted counterpart of the general dispatch. It has the same lookup, unit, context and
        /// check rules, and it passes positions, direction, the target unit and an optional
        /// projectile to each function.
        /// </summary>
        public static void OnPartEventTargeted(this EquipmentEntity part, string context, Vector3 position, Vector3 direction, Vector3 targetPosition, CombatEntity targetUnitCombat, CombatEntity projectile = null)
        {
            if (part == null || string.IsNullOrEmpty(context))
                return;

            bool log = DataShortcuts.sim.partEventsLog;
            var subs = EquipmentUtility.GetSubsystemBlueprintsInPart(part);
            if (subs == null)
                return;

            var unitPersistent = EquipmentUtility.GetPartParentUnit(part);
            if (unitPersistent == null || unitPersistent.isDestroyed)
                return;

            if (log)
                Debug.Log("Targeted event: " + context.ToStringNullCheck() + " | Part: " + part.ToLog() + " | Subsystems: " + subs.Count + " | Position: " + position + " | Direction: " + direction + " | Target position: " + targetPosition + " | Target unit: " + targetUnitCombat.ToLog());

            foreach (var sub in subs)
            {
                var subfunctions = sub.functionsProcessed?.targeted;
                if (subfunctions == null)
                    continue;

                foreach (var subfunction in subfunctions)
                {
                    var functions = subfunction?.functions;
                    if (functions == null || !string.Equals(context, subfunction.context, StringComparison.Ordinal))
                        continue;

                    var checks = subfunction.checks;
                    if (checks != null)
                    {
                        bool checkPassed = true;
                        foreach (var function in checks)
                        {
                            if (function == null)
                                continue;

                            if (!function.IsValid(unitPersistent))
                            {
                                checkPassed = false;
                                break;
                            }
                        }
                        if (!checkPassed)
                            continue;
                    }

                    foreach (var function in functions)
                    {
                        if (function == null)
                            continue;

                        if (log)
                            Debug.Log("- Subsystem: " + sub + " | Tgt. function: " + function.ToLog());
                        // Every matching group is called for the same event, so several subsystems
                        // on a part can react to one targeted event.
                        function.OnPartEventTargeted(part, sub, context, position, direction, targetPosition, targetUnitCombat, projectile);
                    }
                }
            }
        }

        /// <summary>
        /// Action counterpart of the general dispatch. A group fires only if the action has a data
        /// key equal to one of the group's action keys, the context matches, and its checks pass
        /// for the parent unit.
        /// </summary>
        public static void OnPartEventAction(this EquipmentEntity part, string context, ActionEntity action)
        {
            if (part == null || string.IsNullOrEmpty(context) || action == null)
                return;

            bool log = DataShortcuts.sim.partEventsLog;
            var subs = EquipmentUtility.GetSubsystemBlueprintsInPart(part);
            if (subs == null)
                return;

            var unitPersistent = EquipmentUtility.GetPartParentUnit(part);
            if (unitPersistent == null || unitPersistent.isDestroyed)
                return;

            if (log)
                Debug.Log("Action event: " + context.ToStringNullCheck() + " | Part: " + part.ToLog() + " | Subsystems: " + subs.Count + " | Action: " + action.ToLog());

            foreach (var sub in subs)
            {
                var subfunctions = sub.functionsProcessed?.action;
                if (subfunctions == null)
                    continue;

                foreach (var subfunction in subfunctions)
                {
                    var functions = subfunction?.functions;
                    // Groups with no action keys never fire.
                    if (functions == null || subfunction.actionKeys == null || subfunction.actionKeys.Count == 0)
                        continue;

                    // Actions without a data key match no group.
                    if (!action.hasDataKeyAction)
                        continue;

                    // Any one listed key is enough; keys are compared ordinally.
                    bool actionMatchingKey = false;
                    string actionValue = action.dataKeyAction.s;
                    foreach (var listActionKeyString in subfunction.actionKeys)
                    {
                        actionMatchingKey = String.Equals(actionValue, listActionKeyString, StringComparison.Ordinal);
                        if (actionMatchingKey)
                            break;
                    }

                    // Both the action key and the context must match before any checks run.
                    if (!actionMatchingKey || !string.Equals(context, subfunction.context, StringComparison.Ordinal))
                        continue;

                    var checks = subfunction.checks;
                    if (checks != null)
                    {
                        bool checkPassed = true;
                        foreach (var function in checks)
                        {
                            if (function == null)
                                continue;

                            if (!function.IsValid(unitPersistent))
                            {
                                checkPassed = false;
                                break;
                            }
                        }
                        if (!checkPassed)
                            continue;
                    }

                    foreach (var function in functions)
                    {
                        if (function == null)
                            continue;

                        if (log)
                            Debug.Log("- Subsystem: " + sub + " | Act. function: " + function.ToLog());
                        function.OnPartEventAction(part, sub, context, action);
                    }
                }
            }
        }
        #endregion

        #region Preview handling
        /// <summary>
        /// Flags every cached preview part and subsystem as destroyed and empties both caches, so
        /// the next preview request creates fresh entities.
        /// </summary>
        public static void ClearPreviewEntities()
        {
            foreach (var kvp in previewEntitiesPart)
            {
                var entity = IDUtility.GetEquipmentEntity(kvp.Value);
                if (entity != null && !entity.isDestroyed)
                    entity.isDestroyed = true;
            }

            foreach (var kvp in previewEntitiesSubsystem)
            {
                var entity = IDUtility.GetEquipmentEntity(kvp.Value);
                if (entity != null && !entity.isDestroyed)
                    entity.isDestroyed = true;
            }

            // The caches are emptied even for IDs that no longer resolved to an entity.
            previewEntitiesPart.Clear();
            previewEntitiesSubsystem.Clear();
        }

        /// <summary>
        /// Returns a reusable preview part for a preset and rating. It creates one on the first
        /// request, and on later requests re-levels the same entity (setting its original level
        /// too) and refreshes its stats when the level differs.
        /// </summary>
        public static EquipmentEntity GetPreviewPart(DataContainerPartPreset preset, int rating, int level)
        {
            if (preset == null || string.IsNullOrEmpty(preset.key))
                return null;

            // Example: preset key k with rating 3 gives the cache key "k_rating_3"; the level is
            // not part of the key.
            string key = string.Format("{0}_rating_{1}", preset.key, rating);
            EquipmentEntity entity = null;
            // A cached ID whose entity no longer resolves yields null rather than a new entity.
            if (!previewEntitiesPart.ContainsKey(key))
            {
                entity = UnitUtilities.CreatePartEntityFromPreset(preset, 1f, 1f, level, rating);
                if (entity != null)
                {
                    previewEntitiesPart.Add(key, entity.id.id);
                }
            }
            else
                entity = IDUtility.GetEquipmentEntity(previewEntitiesPart[key]);

            if (entity != null)
            {
                // Both the level and the original level are set, so upgrade limits measured from
                // the original level start over at the new level.
                if (entity.hasLevel && entity.level.i != level)
                {
                    entity.ReplaceLevel(level);
                    entity.ReplaceLevelOriginal(level);
                    DataHelperStats.RefreshStatCacheForPart(entity, false);
                }
            }

            return entity;
        }
        
        /// <summary>
        /// Returns a reusable preview subsystem keyed only by blueprint key, creating it on the
        /// first request without attaching it anywhere.
        /// </summary>
        public static EquipmentEntity GetPreviewSubsystem(DataContainerSubsystem blueprint)
        {
            if (blueprint == null || string.IsNullOrEmpty(blueprint.key))
                return null;

            EquipmentEntity entity = null;
            // Entries are added only when creation succeeds, so a failed creation is tried again
            // on the next request.
            if (!previewEntitiesSubsystem.ContainsKey(blueprint.key))
            {
                entity = UnitUtilities.CreateSubsystemEntity(blueprint.key, null);
                if (entity != null)
                {
                    previewEntitiesSubsystem.Add(blueprint.key, entity.id.id);
                }
            }
            else
                entity = IDUtility.GetEquipmentEntity(previewEntitiesSubsystem[blueprint.key]);

            return entity;
        }
        #endregion

        #region Debug properties
        public static int debugGenerationLevel = 1;
        public static int debugGenerationRating = 1;
        public static int generationVersionExpected = 3;
        #endregion
    }
}
