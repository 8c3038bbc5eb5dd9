using System.Collections.Generic;
using System.Text;
using Entitas;
using PhantomBrigade.Combat.Components;
using PhantomBrigade.Overworld;
using UnityEngine;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// Creation, lookup and upkeep of units and pilots: the persistent, equipment and combat
    /// entities that make them up, their center points, composites and pilot condition.
    /// </summary>
    public static partial class UnitUtilities
    {
        #region Center point

        /// <summary>
        /// World space offset from the unit's position to its center: the local center point
        /// rotated by the unit's current rotation. Zero when the unit has no center point.
        /// </summary>
        public static Vector3 GetCenterOffset(this CombatEntity unitCombat)
        {
            if (unitCombat == null || !unitCombat.hasLocalCenterPoint)
                return Vector3.zero;

            Quaternion rotation = unitCombat.hasRotation ? unitCombat.rotation.q : Quaternion.identity;
            return rotation * unitCombat.localCenterPoint.v;
        }

        /// <summary>
        /// Same as GetCenterOffset, using the projected (planned) rotation when there is one.
        /// </summary>
        public static Vector3 GetCenterOffsetProjected(this CombatEntity unitCombat)
        {
            if (unitCombat == null || !unitCombat.hasLocalCenterPoint)
                return Vector3.zero;

            Quaternion rotation = unitCombat.hasProjectedRotation ? unitCombat.projectedRotation.q : unitCombat.hasRotation ? unitCombat.rotation.q : Quaternion.identity;
            return rotation * unitCombat.localCenterPoint.v;
        }

        public static Vector3 GetCenterPoint(this CombatEntity unitCombat)
        {
            if (unitCombat == null || !unitCombat.hasPosition)
                return Vector3.zero;

            return unitCombat.position.v + GetCenterOffset(unitCombat);
        }

        /// <summary>
        /// Center of the unit at its projected (planned) position, falling back to its current
        /// position before anything is projected.
        /// </summary>
        public static Vector3 GetCenterPointProjected(this CombatEntity unitCombat)
        {
            if (unitCombat == null)
                return Vector3.zero;

            if (!unitCombat.hasProjectedPosition)
                return GetCenterPoint(unitCombat);

            return unitCombat.projectedPosition.v + GetCenterOffsetProjected(unitCombat);
        }

        /// <summary>
        /// Lifts a ground position of the unit (e.g. a planned position) to its center.
        /// </summary>
        public static Vector3 OffsetUsingCenter(Vector3 position, CombatEntity unitCombat)
        {
            return position + GetCenterOffset(unitCombat);
        }

        #endregion

        #region Names

        /// <summary>
        /// An internal name for a new persistent entity: the base itself when no persistent entity
        /// uses it, otherwise the base with the first free numeric suffix (base_1, base_2...).
        /// </summary>
        public static string GetSafePersistentInternalName(string nameBase)
        {
            var context = Contexts.sharedInstance.persistent;
            return GetSafeName(nameBase, name => context.GetEntityWithNameInternal(name) != null);
        }

        /// <summary>
        /// Same as GetSafePersistentInternalName, checked against the overworld entities.
        /// </summary>
        public static string GetSafeOverworldInternalName(string nameBase)
        {
            var context = Contexts.sharedInstance.overworld;
            return GetSafeName(nameBase, name => context.GetEntityWithNameInternal(name) != null);
        }

        private static string GetSafeName(string nameBase, System.Func<string, bool> isTaken)
        {
            if (string.IsNullOrEmpty(nameBase))
                nameBase = "entity";

            if (!isTaken(nameBase))
                return nameBase;

            for (int i = 1; ; ++i)
            {
                string candidate = nameBase + "_" + i;
                if (!isTaken(candidate))
                    return candidate;
            }
        }

        #endregion

        #region Composites

        /// <summary>
        /// The combat units of a composite instance, keyed by their unit key in the composite
        /// blueprint. With a buffer, the buffer is cleared, filled and returned; without one a new
        /// dictionary is returned, so the result is never shared.
        /// </summary>
        public static SortedDictionary<string, CombatEntity> GetUnitsInComposite(string compositeInstanceKey, SortedDictionary<string, CombatEntity> buffer = null)
        {
            var result = buffer ?? new SortedDictionary<string, CombatEntity>();
            result.Clear();

            if (string.IsNullOrEmpty(compositeInstanceKey))
                return result;

            foreach (var unitCombat in GetCompositeMembers(compositeInstanceKey))
            {
                if (unitCombat.isDestroyed)
                    continue;

                string unitKey = unitCombat.unitCompositeLink.unitKey;
                if (string.IsNullOrEmpty(unitKey))
                    unitKey = unitCombat.id.id.ToString();
                result[unitKey] = unitCombat;
            }

            return result;
        }

        /// <summary>
        /// The unit of a composite instance that holds the composite root state, or null.
        /// </summary>
        public static CombatEntity GetUnitCompositeRoot(string compositeInstanceKey)
        {
            if (string.IsNullOrEmpty(compositeInstanceKey))
                return null;

            foreach (var unitCombat in GetCompositeMembers(compositeInstanceKey))
            {
                if (!unitCombat.isDestroyed && unitCombat.hasUnitCompositeRoot)
                    return unitCombat;
            }

            return null;
        }

        /// <summary>
        /// Every composite root unit in combat that is still active (not destroyed or wrecked).
        /// </summary>
        public static List<CombatEntity> GetActiveCompositeRoots()
        {
            var result = new List<CombatEntity>();
            foreach (var unitCombat in Contexts.sharedInstance.combat.GetGroup(CombatMatcher.UnitCompositeRoot).GetEntities())
            {
                if (unitCombat.isDestroyed)
                    continue;

                var unitPersistent = IDUtility.GetLinkedPersistentEntity(unitCombat);
                if (unitPersistent != null && (unitPersistent.isWrecked || unitPersistent.isDestroyed))
                    continue;

                result.Add(unitCombat);
            }

            return result;
        }

        private static HashSet<CombatEntity> GetCompositeMembers(string compositeInstanceKey)
        {
            var index = (EntityIndex<CombatEntity, string>)Contexts.sharedInstance.combat.GetEntityIndex(Contexts.UnitCompositeLink);
            return index.GetEntities(compositeInstanceKey);
        }

        #endregion

        #region Combat helpers

        /// <summary>
        /// Remaps a unit's mass to the small scale used by collision impulses and crash damage:
        /// one per weight class step, so the lightest class gives 1, the next 2 and so on.
        /// </summary>
        public static float RemapUnitPhysicsMass(float mass)
        {
            var weightClass = DataHelperStats.GetWeightClass(mass);
            if (weightClass == null)
                return 1f;

            return weightClass.index + 1;
        }

        /// <summary>
        /// A unit that stops acting (destroyed, crashed, concussed) no longer holds its planned
        /// course: it is taken out of path collision checks by dropping its projected transform,
        /// its pending path scan and the movement restriction that came from other units.
        /// </summary>
        public static void OnHandleInactiveUnitCollision(CombatEntity unitCombat)
        {
            if (unitCombat == null)
                return;

            if (unitCombat.hasPosition)
                unitCombat.ReplaceProjectedPosition(unitCombat.position.v);
            if (unitCombat.hasRotation)
                unitCombat.ReplaceProjectedRotation(unitCombat.rotation.q);

            unitCombat.isPathRescanRequest = false;
            unitCombat.isMovementRestricted = false;
        }

        /// <summary>
        /// Order used when cycling through units: composite roots and plain units by their
        /// persistent internal name, ties broken by persistent id so the order is stable.
        /// </summary>
        public static int CompareUnitForTabSorting(PersistentEntity a, PersistentEntity b)
        {
            if (ReferenceEquals(a, b))
                return 0;
            if (a == null)
                return 1;
            if (b == null)
                return -1;

            string na = a.hasNameInternal ? a.nameInternal.s : string.Empty;
            string nb = b.hasNameInternal ? b.nameInternal.s : string.Empty;

            int result = string.CompareOrdinal(na, nb);
            if (result != 0)
                return result;

            return a.id.id.CompareTo(b.id.id);
        }

        /// <summary>
        /// Removes a unit from combat and the world entirely: its combat entity, its persistent
        /// entity with its parts and subsystems, and its pilot when the pilot exists only for
        /// combat.
        /// </summary>
        public static void EraseUnit(CombatEntity unitCombat)
        {
            if (unitCombat == null || unitCombat.isDestroyed)
                return;

            var unitPersistent = IDUtility.GetLinkedPersistentEntity(unitCombat);

            if (Contexts.sharedInstance.combat.hasUnitSelected && Contexts.sharedInstance.combat.unitSelected.id == unitCombat.id.id)
                Contexts.sharedInstance.combat.RemoveUnitSelected();

            unitCombat.isDestroyed = true;

            if (unitPersistent == null)
                return;

            Debug.Log($"Erasing unit {unitPersistent.ToLog()}");

            var pilot = IDUtility.GetLinkedPilot(unitPersistent);
            if (pilot != null)
            {
                if (pilot.isDisposableOutsideCombat)
                    pilot.isDestroyed = true;
                else if (pilot.hasEntityLinkPersistentParent && pilot.entityLinkPersistentParent.persistentID == unitPersistent.id.id)
                    pilot.RemoveEntityLinkPersistentParent();
            }

            var subsystems = new List<EquipmentEntity>(EquipmentUtility.GetSubsystemsInUnit(unitPersistent));
            EquipmentUtility.DestroySubsystems(subsystems);
            var parts = new List<EquipmentEntity>(EquipmentUtility.GetPartsInUnit(unitPersistent));
            EquipmentUtility.DestroyParts(parts);

            if (unitPersistent.hasContextLinkCombat)
                unitPersistent.RemoveContextLinkCombat();
            unitPersistent.isCombatParticipant = false;
            unitPersistent.isDestroyed = true;
        }

        #endregion
            #region Pilots

        /// <summary>
        /// Creates a pilot with random identification, appearance and personality, default health
        /// and pronouns and an origin among the settlements. A pilot created for combat only is
        /// disposed of when combat ends. Given a unit, the pilot is seated in it. Returns null when
        /// the internal name is already used.
        /// </summary>
        public static PersistentEntity CreatePilotEntity(bool combatOnly, string faction, string nameInternal, PersistentEntity unit = null)
        {
            var context = Contexts.sharedInstance.persistent;
            if (string.IsNullOrEmpty(nameInternal))
                nameInternal = GetSafePersistentInternalName("pilot");
            else if (context.GetEntityWithNameInternal(nameInternal) != null)
            {
                Debug.LogWarning($"Can't create pilot {nameInternal}: an entity with that internal name already exists");
                return null;
            }

            var pilot = context.CreateEntity();
            pilot.AddNameInternal(nameInternal);
            pilot.isPilotTag = true;
            pilot.AddFaction(faction);
            pilot.isDisposableOutsideCombat = combatOnly;

            TextUtility.GetRandomPilotIdentificationIndexes(out int indexPrimary, out int indexSecondary, out int indexCallsign);
            pilot.ReplacePilotIdentification(indexCallsign, null, indexPrimary, indexSecondary, null);

            RandomizePilotAppearance(pilot);
            pilot.ReplacePilotPersonality(GetPilotPersonalityRandom(CombatUIUtility.IsFactionFriendly(faction)));
            ResetPilotStats(pilot);
            SetPilotPronounsDefault(pilot);
            ResetPilotOrigin(pilot);

            if (unit != null)
            {
                // A seated pilot's unit takes the pilot's faction.
                unit.ReplaceEntityLinkPilot(pilot.id.id);
                unit.ReplaceFaction(faction);
                pilot.ReplaceEntityLinkPersistentParent(unit.id.id);
            }

            PilotView.Get("combatSelection")?.AddPilotToRenderQueue(pilot);
            return pilot;
        }

        /// <summary>
        /// Gives the pilot a new random appearance, keeping its model when it has one.
        /// </summary>
        public static void RandomizePilotAppearance(PersistentEntity pilot)
        {
            if (pilot == null)
                return;

            var settings = DataShortcuts.pilots;
            var appearance = pilot.hasPilotAppearance && pilot.pilotAppearance.data != null
                ? new DataBlockPilotAppearance(pilot.pilotAppearance.data)
                : new DataBlockPilotAppearance();

            if (settings != null)
                settings.RandomizePilotAppearance(appearance, true, null);

            // Version 1 is the oldest appearance layout the loader accepts.
            appearance.version = Mathf.Max(1, appearance.version);
            pilot.ReplacePilotAppearance(appearance);
        }

        /// <summary>
        /// A random pilot personality key. Personalities whose key names them as enemy ones are
        /// kept for hostile pilots, the rest for friendly ones; with no match any personality is
        /// used.
        /// </summary>
        public static string GetPilotPersonalityRandom(bool friendly)
        {
            var data = DataMultiLinker<DataContainerPilotPersonality>.data;
            if (data == null || data.Count == 0)
                return null;

            var matching = new List<string>();
            var all = new List<string>();
            foreach (var kvp in data)
            {
                all.Add(kvp.Key);
                bool enemyKey = kvp.Key.Contains("enemy");
                if (enemyKey != friendly)
                    matching.Add(kvp.Key);
            }

            var pool = matching.Count > 0 ? matching : all;
            return pool[Random.Range(0, pool.Count)];
        }

        /// <summary>
        /// Restores full health at the default limit and concussion offset (those of a scenario
        /// pilot with no custom stats) and refreshes the concussion inputs.
        /// </summary>
        public static void ResetPilotStats(PersistentEntity pilot)
        {
            if (pilot == null)
                return;

            var defaults = new DataBlockScenarioPilotStats();
            pilot.ReplacePilotStats(defaults.healthLimit, defaults.concussionOffset);
            pilot.ReplacePilotHealth(defaults.healthLimit);
            UpdatePilotConcussionInputs(pilot);
        }

        /// <summary>
        /// Takes the pilot's current health as the origin of the concussion range; the pilot is
        /// concussed once health falls the concussion offset below it (never below zero).
        /// </summary>
        public static void UpdatePilotConcussionInputs(PersistentEntity pilot)
        {
            if (pilot == null || !pilot.hasPilotHealth || !pilot.hasPilotStats)
                return;

            float healthOrigin = pilot.pilotHealth.f;
            float threshold = Mathf.Max(0f, healthOrigin - pilot.pilotStats.concussionOffset);
            pilot.ReplacePilotConcussionInputs(healthOrigin, threshold);
        }

        /// <summary>
        /// Sets the pronoun memory from the pilot's model: a model named as female or male gets
        /// the matching pronoun, any other the neutral one.
        /// </summary>
        public static void SetPilotPronounsDefault(PersistentEntity pilot)
        {
            if (pilot == null)
                return;

            string model = pilot.hasPilotAppearance && pilot.pilotAppearance.data != null ? pilot.pilotAppearance.data.model : null;
            string pronoun = "they";
            if (!string.IsNullOrEmpty(model))
            {
                string modelLower = model.ToLowerInvariant();
                if (modelLower.Contains("female"))
                    pronoun = "she";
                else if (modelLower.Contains("male"))
                    pronoun = "he";
            }

            pilot.SetMemoryFloat("pronoun", TextVariantHelper.pronounsToMemoryValues[pronoun]);
        }

        /// <summary>
        /// Picks a new home settlement (and its province) among the given settlements, or among
        /// all settlement sites when none are given. Without any settlement the origin is cleared.
        /// </summary>
        public static void ResetPilotOrigin(PersistentEntity pilot, List<OverworldEntity> settlements = null)
        {
            if (pilot == null)
                return;

            if (settlements == null)
                settlements = OverworldUtility.GetSitesWithTag("settlement");

            if (settlements == null || settlements.Count == 0)
            {
                if (pilot.hasPilotOrigin)
                    pilot.RemovePilotOrigin();
                return;
            }

            var settlement = settlements[Random.Range(0, settlements.Count)];
            string province = settlement.hasProvinceResidentStatic ? settlement.provinceResidentStatic.provinceNameInternal : DataHelperProvince.GetProvinceKeyAtEntity(settlement);
            pilot.ReplacePilotOrigin(settlement.nameInternal.s, province);
        }

        /// <summary>
        /// Before a briefing: pilots of the player base that died or are not fit keep no seat, and
        /// their units lose the link to them, so every seated pilot can deploy.
        /// </summary>
        public static void ValidatePilotsBeforeBriefing()
        {
            var playerBase = IDUtility.playerBasePersistent;
            if (playerBase == null)
                return;

            foreach (var unit in Contexts.sharedInstance.persistent.GetGroup(PersistentMatcher.UnitTag).GetEntities())
            {
                if (!unit.hasEntityLinkPilot)
                    continue;

                var pilot = IDUtility.GetPersistentEntity(unit.entityLinkPilot.persistentID);
                bool valid = pilot != null && pilot.isPilotTag && !pilot.isDeceased && !pilot.isDestroyed;
                if (valid && pilot.hasEntityLinkPersistentParent && pilot.entityLinkPersistentParent.persistentID == unit.id.id)
                    continue;

                unit.RemoveEntityLinkPilot();
                if (pilot != null && !pilot.isDestroyed)
                {
                    Debug.LogWarning($"Pilot {pilot.ToLog()} can't stay in unit {unit.ToLog()} before the briefing, moving it to the base");
                    pilot.ReplaceEntityLinkPersistentParent(playerBase.id.id);
                }
            }
        }

        /// <summary>
        /// Health line for a pilot: current and maximum health, and the health the pilot is
        /// concussed at.
        /// </summary>
        public static string GetPilotHealthTooltip(PersistentEntity pilot)
        {
            if (pilot == null || !pilot.hasPilotHealth || !pilot.hasPilotStats)
                return string.Empty;

            var sb = new StringBuilder();
            sb.Append("Health: ");
            sb.Append(Mathf.RoundToInt(pilot.pilotHealth.f));
            sb.Append("/");
            sb.Append(Mathf.RoundToInt(pilot.pilotStats.healthLimit));

            if (pilot.hasPilotConcussionInputs)
            {
                sb.Append("\nConcussed at: ");
                sb.Append(Mathf.RoundToInt(pilot.pilotConcussionInputs.concussionThreshold));
            }

            if (pilot.isDeceased)
                sb.Append("\nDeceased");
            else if (pilot.isKnockedOut)
                sb.Append("\nKnocked out");

            return sb.ToString();
        }

        /// <summary>
        /// Every appearance key of a pilot, one per line (for developer tooltips).
        /// </summary>
        public static string GetPilotAppearanceTooltip(DataBlockPilotAppearance appearance)
        {
            if (appearance == null)
                return "No appearance";

            var sb = new StringBuilder();
            AppendLine(sb, "Version", appearance.version.ToString());
            AppendLine(sb, "Model", appearance.model);
            AppendLine(sb, "Skin", appearance.skinMain);
            AppendLine(sb, "Skin overlay", appearance.skinOverlay);
            AppendLine(sb, "Skin tint", appearance.skinTintPreset);
            AppendLine(sb, "Hair", appearance.hairMain);
            AppendLine(sb, "Hair tint", appearance.hairMainTintPreset);
            AppendLine(sb, "Facial hair", appearance.hairFacial);
            AppendLine(sb, "Facial hair tint", appearance.hairFacialTintPreset);
            AppendLine(sb, "Eyebrows", appearance.hairEyebrows);
            AppendLine(sb, "Eye tint", appearance.eyesTintPreset);
            AppendLine(sb, "Head top", appearance.accessoryHeadTop, appearance.accessoryHeadTopVariant);
            AppendLine(sb, "Head front", appearance.accessoryHeadFront, appearance.accessoryHeadFrontVariant);
            AppendLine(sb, "Archetype", appearance.blendPresetArchetype);
            AppendLine(sb, "Build", appearance.blendPresetBuild);
            AppendLine(sb, "Jaw", appearance.blendPresetFaceVariationJaw);
            AppendLine(sb, "Nose", appearance.blendPresetFaceVariationNose);
            AppendLine(sb, "Portrait", appearance.portrait, appearance.portraitVariant);
            if (appearance.blendShapes != null)
                AppendLine(sb, "Blend shapes", appearance.blendShapes.Count.ToString());
            return sb.ToString();
        }

        private static void AppendLine(StringBuilder sb, string label, string value, string variant = null)
        {
            if (sb.Length > 0)
                sb.Append("\n");
            sb.Append(label);
            sb.Append(": ");
            sb.Append(string.IsNullOrEmpty(value) ? "—" : value);
            if (!string.IsNullOrEmpty(variant))
            {
                sb.Append(" (");
                sb.Append(variant);
                sb.Append(")");
            }
        }

        #endregion
            #region Equipment

        /// <summary>
        /// Creates a subsystem from its blueprint, with the given serial (raising the serial
        /// counter past it) or the next free one. Returns null for an unknown blueprint.
        /// </summary>
        public static EquipmentEntity CreateSubsystemEntity(string blueprintKey, string livery = null, bool inventoryAdded = false, int serial = -1)
        {
            var blueprint = DataMultiLinker<DataContainerSubsystem>.GetEntry(blueprintKey, false);
            if (blueprint == null)
            {
                Debug.LogWarning($"Can't create subsystem: blueprint {blueprintKey} not found");
                return null;
            }

            var equipment = Contexts.sharedInstance.equipment;
            var subsystem = equipment.CreateEntity();
            subsystem.AddNameInternal(GetSafeName("subsystem_" + blueprint.key, name => equipment.GetEntityWithNameInternal(name) != null));
            subsystem.isSubsystem = true;
            subsystem.ReplaceDataKeySubsystem(blueprint.key);
            subsystem.ReplaceDataLinkSubsystem(blueprint);

            if (serial >= 0)
            {
                DataHelperStats.AdjustSubsystemSerial(serial);
                subsystem.ReplaceSerial(serial);
            }
            else
                subsystem.ReplaceSerial(DataHelperStats.GetNextSubsystemSerial());

            if (!string.IsNullOrEmpty(livery))
                subsystem.ReplaceDataKeyEquipmentLivery(livery);

            subsystem.isInventoryAddition = inventoryAdded;
            return subsystem;
        }

        /// <summary>
        /// Recreates the saved subsystems of a part in their hardpoints, with their saved state.
        /// </summary>
        public static void CreateSubsystemsFromSave(EquipmentEntity part, Dictionary<string, DataBlockSavedSubsystem> systems)
        {
            if (part == null || systems == null)
                return;

            foreach (var kvp in systems)
            {
                var saved = kvp.Value;
                if (saved == null)
                    continue;

                var subsystem = CreateSubsystemEntity(saved.blueprint, saved.livery, saved.inventoryAdded, saved.serial);
                if (subsystem == null)
                    continue;

                subsystem.isWrecked = saved.destroyed;
                subsystem.isSalvageable = saved.salvageable;
                subsystem.isFavorite = saved.favorite;
                EquipmentUtility.AttachSubsystemToPart(subsystem, part, kvp.Key, false, null, saved.fused, false);
            }
        }

        /// <summary>
        /// Creates a bare, functional part from a preset with the given sockets and hardpoints, condition,
        /// livery and flags, and the given serial or the next free one. No subsystems, level,
        /// rating or stats: the caller fills those in.
        /// </summary>
        public static EquipmentEntity CreatePartEntityBase(string presetKey, HashSet<string> sockets, HashSet<string> hardpoints, float integrity, float barrier,
            DataContainerPartPreset presetData, string livery, bool salvageable, bool inventoryAdded, int serial = -1)
        {
            if (presetData == null)
                presetData = DataMultiLinkerPartPreset.GetEntry(presetKey);
            if (presetData == null)
            {
                Debug.LogWarning($"Can't create part: preset {presetKey} not found");
                return null;
            }

            var equipment = Contexts.sharedInstance.equipment;
            var part = equipment.CreateEntity();
            part.AddNameInternal(GetSafeName("part_" + presetData.key, name => equipment.GetEntityWithNameInternal(name) != null));
            part.isPart = true;
            part.ReplaceDataKeyPartPreset(presetData.key);
            part.ReplaceDataLinkPartPreset(presetData);
            part.ReplacePartBlueprint(
                sockets != null ? new HashSet<string>(sockets) : new HashSet<string>(),
                hardpoints != null ? new HashSet<string>(hardpoints) : new HashSet<string>());
            part.ReplaceIntegrityNormalized(integrity);
            part.ReplaceBarrierNormalized(barrier);
            part.ReplaceTagCache(new HashSet<string>());

            if (serial >= 0)
            {
                DataHelperStats.AdjustPartSerial(serial);
                part.ReplaceSerial(serial);
            }
            else
                part.ReplaceSerial(DataHelperStats.GetNextPartSerial());

            if (!string.IsNullOrEmpty(livery))
                part.ReplaceDataKeyEquipmentLivery(livery);

            part.isFunctional = true;
            part.isSalvageable = salvageable;
            part.isInventoryAddition = inventoryAdded;
            return part;
        }

        public static EquipmentEntity CreatePartEntityFromPreset(string presetKey, float integrity, float barrier, int level, int rating)
        {
            var preset = DataMultiLinkerPartPreset.GetEntry(presetKey);
            if (preset == null)
            {
                Debug.LogWarning($"Can't create part: preset {presetKey} not found");
                return null;
            }

            return CreatePartEntityFromPreset(preset, integrity, barrier, level, rating);
        }

        /// <summary>
        /// Generates a part from a preset: runs the preset's generation steps whose checks pass for
        /// the rating, installs the subsystems of the resulting layout in their hardpoints, then
        /// sets level and rating, refreshes the stats and fills the charges.
        /// </summary>
        public static EquipmentEntity CreatePartEntityFromPreset(DataContainerPartPreset preset, float integrity, float barrier, int level, int rating)
        {
            if (preset == null)
                return null;

            var layout = GeneratePartLayout(preset, rating, false);

            var sockets = preset.socketsProcessed ?? preset.sockets;
            var part = CreatePartEntityBase(preset.key, sockets, new HashSet<string>(layout.Keys), integrity, barrier, preset, null, false, false);
            if (part == null)
                return null;

            part.ReplaceLevel(level);
            part.ReplaceLevelOriginal(level);
            part.ReplaceRating(rating);

            foreach (var kvp in layout)
            {
                var generated = kvp.Value;
                if (generated == null || string.IsNullOrEmpty(generated.subsystemKey))
                    continue;

                var subsystem = CreateSubsystemEntity(generated.subsystemKey);
                if (subsystem != null)
                    EquipmentUtility.AttachSubsystemToPart(subsystem, part, kvp.Key, false, null, generated.fused, false);
            }

            DataHelperStats.RefreshStatCacheForPart(part, true);

            int charges = Mathf.RoundToInt(DataHelperStats.GetCachedStatForPart("act_charges", part));
            if (charges > 0)
                part.ReplaceChargeCount(charges);

            return part;
        }

        #endregion
            #region Units

        /// <summary>
        /// Creates a unit of a blueprint: tag, blueprint and class, faction, random
        /// identification, parent (by internal name) and, when asked, the blueprint's default part
        /// in every socket at the given level. Returns null for an unknown blueprint or a taken
        /// internal name.
        /// </summary>
        public static PersistentEntity CreatePersistentUnit(string nameInternal, string blueprintKey, string parentNameInternal, string faction, bool equipDefaultParts = false, int level = 1)
        {
            var blueprint = DataMultiLinker<DataContainerUnitBlueprint>.GetEntry(blueprintKey, false);
            if (blueprint == null)
            {
                Debug.LogWarning($"Can't create unit {nameInternal}: blueprint {blueprintKey} not found");
                return null;
            }

            var unit = CreateUnitBase(nameInternal, blueprint, parentNameInternal, faction);
            if (unit == null)
                return null;

            if (equipDefaultParts && blueprint.sockets != null)
            {
                foreach (var kvp in blueprint.sockets)
                {
                    string presetKey = kvp.Value?.presetDefault;
                    var preset = string.IsNullOrEmpty(presetKey) ? null : DataMultiLinkerPartPreset.GetEntry(presetKey);
                    if (preset == null)
                        continue;

                    int rating = preset.ratingRange != null ? preset.ratingRange.min : 1;
                    var part = CreatePartEntityFromPreset(preset, 1f, 1f, level, rating);
                    if (part != null)
                        EquipmentUtility.AttachPartToUnit(part, unit, kvp.Key, false, null, false);
                }

                DataHelperStats.RefreshStatCacheForUnit(unit, false);
            }

            return unit;
        }

        /// <summary>
        /// Creates a unit from a unit preset, building its parts from a description (saved parts
        /// keyed by socket), generated from the preset when none is given. The unit takes the
        /// faction of its parent (by internal name), else the invader faction until a pilot joins.
        /// </summary>
        public static PersistentEntity CreatePersistentUnit(DataContainerUnitPreset preset, string nameInternal, int level, string parentNameInternal,
            DataContainerOverworldFactionBranch branch, string liveryOverride, int quality, bool log, Dictionary<string, DataBlockSavedPart> description)
        {
            if (preset == null)
                return null;

            var blueprint = DataMultiLinker<DataContainerUnitBlueprint>.GetEntry(preset.blueprintProcessed ?? preset.blueprint, false);
            if (blueprint == null)
            {
                Debug.LogWarning($"Can't create unit from preset {preset.key}: blueprint {preset.blueprintProcessed} not found");
                return null;
            }

            var parent = string.IsNullOrEmpty(parentNameInternal) ? null : IDUtility.GetPersistentEntity(parentNameInternal);
            string faction = parent != null && parent.hasFaction ? parent.faction.s : "Invaders";

            var unit = CreateUnitBase(nameInternal, blueprint, parentNameInternal, faction);
            if (unit == null)
                return null;

            unit.ReplaceDataKeyUnitPreset(preset.key);
            if (branch != null)
                unit.ReplaceFactionBranch(branch.key);

            if (description == null)
                description = CreatePersistentUnitDescription(preset, level, false, false, branch, null, liveryOverride, quality, log);

            foreach (var kvp in description)
            {
                var part = CreatePartEntityFromDescription(kvp.Value);
                if (part != null)
                    EquipmentUtility.AttachPartToUnit(part, unit, kvp.Key, false, null, false);
                else if (log)
                    Debug.LogWarning($"Unit {unit.ToLog()} from preset {preset.key}: failed to build part for socket {kvp.Key}");
            }

            DataHelperStats.RefreshStatCacheForUnit(unit, false);
            return unit;
        }

        /// <summary>
        /// Describes the parts a unit of the preset gets, as saved parts keyed by socket. Each
        /// blueprint socket takes (in order) its locked preset, the preset's override (cleared,
        /// picked among keys or among tag-filtered presets), a preset matching the preset's tag
        /// preferences, or the blueprint default. Ratings come from the override, else the quality,
        /// else the lowest rating of the part preset. Subsystems come from the part preset's
        /// generation, with the preset's subsystem overrides applied per hardpoint.
        /// </summary>
        public static Dictionary<string, DataBlockSavedPart> CreatePersistentUnitDescription(DataContainerUnitPreset preset, int level, bool salvageable = false, bool inventoryAdded = false,
            DataContainerOverworldFactionBranch branch = null, DataContainerUnitLiveryPreset liveryPreset = null, string liveryOverride = null, int quality = -1, bool log = false,
            Dictionary<string, string> partPresetLocks = null)
        {
            var result = new Dictionary<string, DataBlockSavedPart>();
            if (preset == null)
                return result;

            var blueprint = DataMultiLinker<DataContainerUnitBlueprint>.GetEntry(preset.blueprintProcessed ?? preset.blueprint, false);
            if (blueprint?.sockets == null)
                return result;

            string branchKey = branch?.key;
            string livery = !string.IsNullOrEmpty(liveryOverride) ? liveryOverride : liveryPreset?.nodeProcessed?.livery;

            foreach (var kvpSocket in blueprint.sockets)
            {
                string socket = kvpSocket.Key;
                DataBlockUnitPartOverride partOverride = null;
                preset.partsProcessed?.TryGetValue(socket, out partOverride);

                string presetKey = null;
                if (partPresetLocks != null && partPresetLocks.TryGetValue(socket, out var locked) && !string.IsNullOrEmpty(locked))
                    presetKey = locked;
                else if (partOverride?.preset is DataBlockPartSlotResolverClear)
                    continue;
                else if (partOverride?.preset is DataBlockPartSlotResolverKeys resolverKeys)
                    presetKey = GetRandom(resolverKeys.keys);
                else if (partOverride?.preset is DataBlockPartSlotResolverTags resolverTags)
                    presetKey = GetRandom(GetPresetsFromFilters(socket, resolverTags.filters, blueprint.key, branchKey));
                else if (preset.partTagPreferencesProcessed != null && preset.partTagPreferencesProcessed.TryGetValue(socket, out var preferences))
                    presetKey = GetRandom(GetPresetsFromFilters(socket, preferences, blueprint.key, branchKey));

                if (string.IsNullOrEmpty(presetKey))
                    presetKey = kvpSocket.Value?.presetDefault;

                var partPreset = string.IsNullOrEmpty(presetKey) ? null : DataMultiLinkerPartPreset.GetEntry(presetKey);
                if (partPreset == null)
                {
                    if (log && !string.IsNullOrEmpty(presetKey))
                        Debug.LogWarning($"Unit preset {preset.key}, socket {socket}: part preset {presetKey} not found");
                    continue;
                }

                int rating = partOverride?.rating != null ? partOverride.rating.i : quality >= 0 ? quality : partPreset.ratingRange != null ? partPreset.ratingRange.min : 1;
                if (partPreset.ratingRange != null && partPreset.ratingRange.max >= partPreset.ratingRange.min)
                    rating = Mathf.Clamp(rating, partPreset.ratingRange.min, partPreset.ratingRange.max);

                var layout = GeneratePartLayout(partPreset, rating, log);
                var saved = new DataBlockSavedPart
                {
                    version = EquipmentUtility.generationVersionExpected,
                    preset = partPreset.key,
                    rating = rating,
                    level = level,
                    levelOriginal = level,
                    livery = partOverride?.livery?.livery ?? livery,
                    salvageable = salvageable,
                    inventoryAdded = inventoryAdded,
                    sockets = new HashSet<string>(partPreset.socketsProcessed ?? partPreset.sockets ?? new HashSet<string>()),
                    hardpoints = new HashSet<string>(layout.Keys),
                    systems = new Dictionary<string, DataBlockSavedSubsystem>()
                };

                foreach (var kvpHardpoint in layout)
                {
                    string subsystemKey = kvpHardpoint.Value?.subsystemKey;
                    if (partOverride?.systems != null && partOverride.systems.TryGetValue(kvpHardpoint.Key, out var systemOverride))
                    {
                        string overrideKey = ResolveSubsystem(systemOverride?.resolver, kvpHardpoint.Key);
                        if (!string.IsNullOrEmpty(overrideKey))
                            subsystemKey = overrideKey;
                    }

                    if (string.IsNullOrEmpty(subsystemKey))
                        continue;

                    saved.systems[kvpHardpoint.Key] = new DataBlockSavedSubsystem
                    {
                        blueprint = subsystemKey,
                        fused = kvpHardpoint.Value != null && kvpHardpoint.Value.fused,
                        salvageable = salvageable,
                        inventoryAdded = inventoryAdded,
                        livery = null
                    };
                }

                result[socket] = saved;
            }

            return result;
        }

        /// <summary>
        /// Creates a unit from a unit setup block (library preset or embedded one) with a pilot
        /// seated in it, both of the setup's faction. Units made for combat only are disposed of
        /// after combat, with their pilots.
        /// </summary>
        public static PersistentEntity CreatePersistentUnitWithPilot(DataBlockUnitSetup unitBlock, bool combatOnly)
        {
            if (unitBlock == null)
                return null;

            var preset = unitBlock.unitFromLibrary ? DataMultiLinker<DataContainerUnitPreset>.GetEntry(unitBlock.unitPresetName, false) : unitBlock.unit;
            if (preset == null)
            {
                Debug.LogWarning($"Can't create unit with pilot: preset {unitBlock.unitPresetName} not found");
                return null;
            }

            string nameInternal = !string.IsNullOrEmpty(unitBlock.unitNameInternalCustom) ? unitBlock.unitNameInternalCustom : GetSafePersistentInternalName("unit_" + preset.key);
            var unit = CreatePersistentUnit(preset, nameInternal, unitBlock.level, null, null, null, -1, false, null);
            if (unit == null)
                return null;

            unit.ReplaceFaction(unitBlock.faction);
            unit.isDisposableOutsideCombat = combatOnly;
            if (!unitBlock.speedFromBlueprint && unitBlock.speedOverrideUsed)
                unit.ReplaceMovementSpeedOverride(unitBlock.speedOverride);

            CreatePilotEntity(combatOnly, unitBlock.faction, unitBlock.pilotNameInternalCustom, unit);
            return unit;
        }

        /// <summary>
        /// Copies a unit under a new internal name: same blueprint, preset, faction, parent and
        /// livery, and a copy of each part with its subsystems. The pilot is not copied.
        /// </summary>
        public static PersistentEntity ClonePersistentUnit(PersistentEntity unit, string nameInternal)
        {
            if (unit == null || !unit.isUnitTag || !unit.hasDataLinkUnitBlueprint)
                return null;

            var parent = unit.hasEntityLinkPersistentParent ? IDUtility.GetPersistentEntity(unit.entityLinkPersistentParent.persistentID) : null;
            var clone = CreateUnitBase(nameInternal, unit.dataLinkUnitBlueprint.data, parent != null && parent.hasNameInternal ? parent.nameInternal.s : null, unit.faction.s);
            if (clone == null)
                return null;

            if (unit.hasDataKeyUnitPreset)
                clone.ReplaceDataKeyUnitPreset(unit.dataKeyUnitPreset.s);
            if (unit.hasFactionBranch)
                clone.ReplaceFactionBranch(unit.factionBranch.s);
            if (unit.hasDataKeyEquipmentLivery)
                clone.ReplaceDataKeyEquipmentLivery(unit.dataKeyEquipmentLivery.s);

            foreach (var part in EquipmentUtility.GetPartsInUnit(unit))
            {
                if (part.isDestroyed || !part.hasPartParentUnit)
                    continue;

                var copy = CreatePartEntityBase(part.dataKeyPartPreset.s, part.partBlueprint.sockets, part.partBlueprint.hardpoints,
                    part.hasIntegrityNormalized ? part.integrityNormalized.f : 1f, part.hasBarrierNormalized ? part.barrierNormalized.f : 1f,
                    part.hasDataLinkPartPreset ? part.dataLinkPartPreset.data : null, part.hasDataKeyEquipmentLivery ? part.dataKeyEquipmentLivery.s : null, false, false);
                if (copy == null)
                    continue;

                copy.ReplaceLevel(part.hasLevel ? part.level.i : 1);
                copy.ReplaceLevelOriginal(part.hasLevelOriginal ? part.levelOriginal.i : copy.level.i);
                copy.ReplaceRating(part.hasRating ? part.rating.i : 1);
                if (part.hasChargeCount)
                    copy.ReplaceChargeCount(part.chargeCount.i);

                foreach (var subsystem in EquipmentUtility.GetSubsystemsInPart(part))
                {
                    if (subsystem.isDestroyed || !subsystem.hasSubsystemParentPart)
                        continue;

                    var subsystemCopy = CreateSubsystemEntity(subsystem.dataKeySubsystem.s, subsystem.hasDataKeyEquipmentLivery ? subsystem.dataKeyEquipmentLivery.s : null);
                    if (subsystemCopy != null)
                        EquipmentUtility.AttachSubsystemToPart(subsystemCopy, copy, subsystem.subsystemParentPart.hardpoint, false, null, subsystem.isFused, false);
                }

                DataHelperStats.RefreshStatCacheForPart(copy, true);
                EquipmentUtility.AttachPartToUnit(copy, clone, part.partParentUnit.socket, false, null, false);
            }

            DataHelperStats.RefreshStatCacheForUnit(clone, false);
            return clone;
        }

        private static PersistentEntity CreateUnitBase(string nameInternal, DataContainerUnitBlueprint blueprint, string parentNameInternal, string faction)
        {
            var context = Contexts.sharedInstance.persistent;
            if (string.IsNullOrEmpty(nameInternal))
                nameInternal = GetSafePersistentInternalName("unit_" + blueprint.key);
            else if (context.GetEntityWithNameInternal(nameInternal) != null)
            {
                Debug.LogWarning($"Can't create unit {nameInternal}: an entity with that internal name already exists");
                return null;
            }

            var unit = context.CreateEntity();
            unit.AddNameInternal(nameInternal);
            unit.isUnitTag = true;
            unit.isFunctional = true;
            unit.ReplaceDataKeyUnitBlueprint(blueprint.key);
            unit.ReplaceDataLinkUnitBlueprint(blueprint);
            if (!string.IsNullOrEmpty(blueprint.classTag))
                unit.ReplaceDataKeyUnitClass(blueprint.classTag);
            unit.ReplaceFaction(faction);
            unit.ReplaceStatCacheUnit(new Dictionary<string, float>(), new Dictionary<string, float>());

            TextUtility.GetRandomUnitIdentification(out int nameSerial, out int nameIndex);
            unit.ReplaceUnitIdentification(nameSerial, nameIndex, null, null);

            if (!string.IsNullOrEmpty(parentNameInternal))
            {
                var parent = IDUtility.GetPersistentEntity(parentNameInternal);
                if (parent != null)
                    unit.ReplaceEntityLinkPersistentParent(parent.id.id);
                else
                    Debug.LogWarning($"Unit {nameInternal}: parent {parentNameInternal} not found");
            }

            return unit;
        }

        /// <summary>
        /// Builds a part from a saved part description (the same way a saved part is loaded).
        /// </summary>
        private static EquipmentEntity CreatePartEntityFromDescription(DataBlockSavedPart saved)
        {
            if (saved == null || string.IsNullOrEmpty(saved.preset))
                return null;

            var part = CreatePartEntityBase(saved.preset, saved.sockets, saved.hardpoints, saved.integrity, saved.barrier, null, saved.livery, saved.salvageable, saved.inventoryAdded);
            if (part == null)
                return null;

            int level = Mathf.Max(1, saved.level);
            part.ReplaceLevel(level);
            part.ReplaceLevelOriginal(saved.levelOriginal > 0 ? saved.levelOriginal : level);
            part.ReplaceRating(Mathf.Max(0, saved.rating));
            CreateSubsystemsFromSave(part, saved.systems);
            DataHelperStats.RefreshStatCacheForPart(part, true);

            int charges = saved.charges > 0 ? saved.charges : Mathf.RoundToInt(DataHelperStats.GetCachedStatForPart("act_charges", part));
            if (charges > 0)
                part.ReplaceChargeCount(charges);

            return part;
        }

        private static List<string> GetPresetsFromFilters(string socket, List<DataBlockPartTagFilter> filters, string blueprintKey, string branchKey)
        {
            var result = new List<string>();
            if (filters == null)
                return result;

            foreach (var filter in filters)
            {
                if (filter == null)
                    continue;
                foreach (var key in DataHelperUnitEquipment.FilterPartPresetsForSocketGroup(socket, filter.tags, blueprintKey, branchKey))
                {
                    if (!result.Contains(key))
                        result.Add(key);
                }
            }
            return result;
        }

        /// <summary>
        /// A subsystem for a hardpoint from a preset override: one of the listed keys, or one of
        /// the subsystems fitting the hardpoint whose tags pass the filter.
        /// </summary>
        private static string ResolveSubsystem(DataBlockSubsystemSlotResolver resolver, string hardpoint)
        {
            if (resolver is DataBlockSubsystemSlotResolverKeys resolverKeys)
                return GetRandom(resolverKeys.keys);

            if (resolver is DataBlockSubsystemSlotResolverTags resolverTags)
            {
                var candidates = new List<string>();
                foreach (var kvp in DataMultiLinker<DataContainerSubsystem>.data)
                {
                    var subsystem = kvp.Value;
                    if (subsystem == null || subsystem.hardpointsProcessed == null || !subsystem.hardpointsProcessed.Contains(hardpoint))
                        continue;

                    bool passed = true;
                    if (resolverTags.filter != null)
                    {
                        foreach (var tag in resolverTags.filter)
                        {
                            bool present = subsystem.tagsProcessed != null && subsystem.tagsProcessed.Contains(tag.Key);
                            if (present != tag.Value)
                            {
                                passed = false;
                                break;
                            }
                        }
                    }

                    if (passed)
                        candidates.Add(kvp.Key);
                }
                return GetRandom(candidates);
            }

            return null;
        }

        private static string GetRandom(List<string> keys)
        {
            if (keys == null || keys.Count == 0)
                return null;
            return keys[Random.Range(0, keys.Count)];
        }

        /// <summary>
        /// Runs the generation steps of a part preset whose checks pass for the rating, in order of
        /// priority, and returns the resulting hardpoint layout.
        /// </summary>
        public static Dictionary<string, GeneratedHardpoint> GeneratePartLayout(DataContainerPartPreset preset, int rating, bool log)
        {
            var layout = new Dictionary<string, GeneratedHardpoint>();
            if (preset?.genStepsProcessed == null)
                return layout;

            var steps = new List<DataBlockPartGenerationStep>(preset.genStepsProcessed);
            steps.RemoveAll(x => x == null || x.step == null);
            steps.Sort((a, b) => a.step.GetPriority().CompareTo(b.step.GetPriority()));

            foreach (var genStep in steps)
            {
                bool passed = true;
                if (genStep.checks != null)
                {
                    foreach (var check in genStep.checks)
                    {
                        if (check != null && !check.IsPassed(preset, layout, rating))
                        {
                            passed = false;
                            break;
                        }
                    }
                }

                if (passed)
                    genStep.step.Run(preset, layout, rating, log);
            }

            return layout;
        }

        #endregion

        #region Combat units

        /// <summary>
        /// Creates the combat side of a persistent unit: a combat unit at rest at the pose with an empty execution history, linked both
        /// ways, controlled by the player and/or the AI (with the preset's AI keys), hidden when not
        /// visible, with its stat based components; the persistent unit takes the hit table of its class. With applyEffectTags the unit preset's
        /// functions are run on the unit. Returns null for a missing or already linked unit.
        /// </summary>
        public static CombatEntity CreateCombatUnit(PersistentEntity unitPersistent, Vector3 position, Quaternion rotation, bool isPlayerUnit,
            bool isAIControlled = false, bool isVisible = true, bool sendAnalytics = true, bool applyEffectTags = false)
        {
            if (unitPersistent == null || !unitPersistent.isUnitTag)
                return null;

            var existing = IDUtility.GetLinkedCombatEntity(unitPersistent);
            if (existing != null && !existing.isDestroyed)
            {
                Debug.LogWarning($"Unit {unitPersistent.ToLog()} already has a combat entity {existing.ToLog()}");
                return null;
            }

            var combat = Contexts.sharedInstance.combat;
            var unitCombat = combat.CreateEntity();
            unitCombat.isUnitTag = true;
            unitCombat.ReplaceContextLinkPersistent(unitPersistent.id.id);
            unitPersistent.ReplaceContextLinkCombat(unitCombat.id.id);

            unitCombat.ReplacePosition(position);
            unitCombat.ReplaceRotation(rotation);
            unitCombat.ReplaceSecondaryRotation(rotation);
            unitCombat.ReplaceFacing(rotation * Vector3.forward);
            unitCombat.ReplaceHeat(0f);
            unitCombat.ReplaceProjectedPosition(position);
            unitCombat.ReplaceProjectedRotation(rotation);
            unitCombat.ReplacePositionTarget(position);
            unitCombat.ReplaceTargetFacing(rotation * Vector3.forward);
            unitCombat.ReplaceVelocity(Vector3.zero);
            unitCombat.ReplaceVelocityDirection(rotation * Vector3.forward);
            unitCombat.ReplaceExecutionHistory(new ExecutionHistoryFlags(), new ExecutionHistoryValues());
            if (combat.hasSimulationTime)
                unitCombat.ReplaceCreationTime(combat.simulationTime.f);

            unitCombat.isPlayerControllable = isPlayerUnit;
            unitCombat.isAIControllable = isAIControlled;
            unitCombat.isHidden = !isVisible;

            var preset = unitPersistent.hasDataKeyUnitPreset ? DataMultiLinker<DataContainerUnitPreset>.GetEntry(unitPersistent.dataKeyUnitPreset.s, false) : null;
            string aiBehavior = preset?.aiBehaviorProcessed;
            if (string.IsNullOrEmpty(aiBehavior) && unitPersistent.hasDataLinkUnitBlueprint)
                aiBehavior = unitPersistent.dataLinkUnitBlueprint.data.aiBehavior;
            if (!string.IsNullOrEmpty(aiBehavior))
                unitCombat.ReplaceAIBehaviorKey(aiBehavior);
            if (!string.IsNullOrEmpty(preset?.aiTargetingProcessed))
                unitCombat.ReplaceAITargetingProfileKey(preset.aiTargetingProcessed);

            // Hits are spread over the unit's parts by the hit table of its class.
            var hitTable = unitPersistent.hasDataKeyUnitClass ? DataMultiLinker<DataContainerUnitHitTable>.GetEntry(unitPersistent.dataKeyUnitClass.s, false) : null;
            if (hitTable != null)
                unitPersistent.ReplaceDataLinkUnitHitTable(hitTable);

            // Walkers and tanks lose their footing from stagger (crash); turrets and systems stand fixed.
            string unitClass = unitPersistent.hasDataKeyUnitClass ? unitPersistent.dataKeyUnitClass.s : null;
            unitCombat.isCrashable = unitClass == UnitClassKeys.mech || unitClass == UnitClassKeys.tank;

            DataHelperStats.RefreshStatBasedCombatComponents(unitPersistent, unitCombat);
            if (unitPersistent.hasDataLinkUnitBlueprint && !string.IsNullOrEmpty(unitPersistent.dataLinkUnitBlueprint.data.assetPreview))
                unitCombat.ReplaceAsset(unitPersistent.dataLinkUnitBlueprint.data.assetPreview);

            if (applyEffectTags && preset?.functionsProcessed != null)
            {
                foreach (var function in preset.functionsProcessed)
                    function?.Run(unitPersistent);
            }

            if (sendAnalytics)
                Debug.Log($"Combat unit created: {unitCombat.ToLog()} for {unitPersistent.ToLog()} at {position}");

            return unitCombat;
        }

        /// <summary>
        /// Enters a unit (which has its combat entity) into the combat: it becomes a participant with
        /// fresh combat stats, its stats and stat based combat components are refreshed, and its
        /// pilot's current health becomes the origin of the pilot's concussion range.
        /// </summary>
        public static void RegisterUnitToCombat(PersistentEntity unitPersistent)
        {
            if (unitPersistent == null || !unitPersistent.isUnitTag)
                return;

            unitPersistent.isCombatParticipant = true;
            unitPersistent.ReplaceCombatStats(new Dictionary<string, float>());
            DataHelperStats.RefreshStatCacheForUnit(unitPersistent, false);
            DataHelperStats.RefreshStatBasedCombatComponents(unitPersistent);

            var pilot = IDUtility.GetLinkedPilot(unitPersistent);
            if (pilot != null)
                UpdatePilotConcussionInputs(pilot);
        }

        #endregion
            #region Composite units

        /// <summary>
        /// Spawns a composite instance of a composite blueprint at the pose: every unit of its
        /// layout is created from its preset (at the level plus its offset, invader faction, AI
        /// controlled, disposed of after combat), linked to the instance and registered to combat;
        /// units with a transform link become children of the linked unit at their local pose,
        /// the core unit becomes the composite root, and the spawn functions of each unit are run.
        /// Returns the root, or null when nothing could be spawned.
        /// </summary>
        public static CombatEntity CreateCompositeUnit(string blueprintKey, string instanceName, Vector3 position, Quaternion rotation, int level)
        {
            var blueprint = DataMultiLinker<DataContainerUnitComposite>.GetEntry(blueprintKey, false);
            var layout = blueprint?.layoutProcessed?.units;
            if (layout == null || layout.Count == 0)
            {
                Debug.LogWarning($"Can't spawn composite {blueprintKey}: no such blueprint or an empty layout");
                return null;
            }

            if (string.IsNullOrEmpty(instanceName))
                instanceName = blueprintKey;
            if (GetUnitsInComposite(instanceName).Count > 0)
            {
                Debug.LogWarning($"Can't spawn composite {blueprintKey}: instance {instanceName} already exists");
                return null;
            }

            var created = new Dictionary<string, CombatEntity>();
            foreach (var kvp in layout)
            {
                var unitData = kvp.Value;
                if (unitData == null || unitData.removedInProcessing)
                    continue;

                var preset = DataMultiLinker<DataContainerUnitPreset>.GetEntry(unitData.preset, false);
                if (preset == null)
                {
                    Debug.LogWarning($"Composite {blueprintKey}, unit {kvp.Key}: preset {unitData.preset} not found");
                    continue;
                }

                var spawn = unitData.spawnInfo;
                int unitLevel = Mathf.Max(1, level + (spawn?.levelOffset != null ? spawn.levelOffset.i : 0));
                var liveryPreset = string.IsNullOrEmpty(spawn?.liveryPreset) ? null : DataMultiLinker<DataContainerUnitLiveryPreset>.GetEntry(spawn.liveryPreset, false);
                var description = CreatePersistentUnitDescription(preset, unitLevel, false, false, null, liveryPreset);

                string nameInternal = GetSafePersistentInternalName(instanceName + "_" + kvp.Key);
                var unitPersistent = CreatePersistentUnit(preset, nameInternal, unitLevel, null, null, null, -1, false, description);
                if (unitPersistent == null)
                    continue;

                unitPersistent.ReplaceFaction("Invaders");
                unitPersistent.isDisposableOutsideCombat = true;
                unitPersistent.isCombatParticipant = true;

                var unitCombat = CreateCombatUnit(unitPersistent, position, rotation, false, true, true, false, false);
                if (unitCombat == null)
                    continue;

                unitCombat.ReplaceUnitCompositeLink(instanceName, blueprintKey, kvp.Key);
                if (!string.IsNullOrEmpty(spawn?.aiBehavior))
                    unitCombat.ReplaceAIBehaviorKey(spawn.aiBehavior);
                if (!string.IsNullOrEmpty(spawn?.aiTargeting))
                    unitCombat.ReplaceAITargetingProfileKey(spawn.aiTargeting);

                RegisterUnitToCombat(unitPersistent);
                created[kvp.Key] = unitCombat;
            }

            if (created.Count == 0)
                return null;

            foreach (var kvp in created)
            {
                var link = layout[kvp.Key].linkTransform;
                if (link == null || string.IsNullOrEmpty(link.unitKey) || !created.TryGetValue(link.unitKey, out var parent) || parent == kvp.Value)
                    continue;

                parent.isUnitCompositeParent = true;
                kvp.Value.ReplaceUnitCompositeChild(parent.id.id, link.position, Quaternion.Euler(link.rotation));
            }

            string rootKey = blueprint.coreProcessed?.unitRoot;
            if (string.IsNullOrEmpty(rootKey) || !created.TryGetValue(rootKey, out var root))
            {
                var keys = new List<string>(created.Keys);
                root = created[keys[0]];
            }

            // Instances of the same blueprint are numbered from 1 in spawn order.
            int identificationIndex = 1;
            foreach (var other in GetActiveCompositeRoots())
            {
                if (other.hasUnitCompositeLink && other.unitCompositeLink.blueprintKey == blueprintKey)
                    identificationIndex = Mathf.Max(identificationIndex, other.unitCompositeRoot.identificationIndex + 1);
            }

            root.ReplaceUnitCompositeRoot(identificationIndex, 0, 0, new List<UnitDirectorNodeState>(), new Dictionary<string, int[]>());
            FinalizeCompositeSetup(root, true);

            foreach (var kvp in created)
            {
                var functions = layout[kvp.Key].spawnFunctions;
                if (functions == null)
                    continue;

                var unitPersistent = IDUtility.GetLinkedPersistentEntity(kvp.Value);
                foreach (var function in functions)
                    function?.Run(unitPersistent);
            }

            return root;
        }

        /// <summary>
        /// Brings a composite root's state in line with its blueprint: one director node state per
        /// director node and one activation counter per conditional link of each unit (all reset
        /// when the composite is new, kept otherwise), then places every child unit from its parent.
        /// </summary>
        public static void FinalizeCompositeSetup(CombatEntity root, bool isNew)
        {
            if (root == null || !root.hasUnitCompositeRoot || !root.hasUnitCompositeLink)
                return;

            var blueprint = DataMultiLinker<DataContainerUnitComposite>.GetEntry(root.unitCompositeLink.blueprintKey, false);
            if (blueprint == null)
                return;

            var state = root.unitCompositeRoot;
            var nodeStates = !isNew && state.directorNodeStates != null ? state.directorNodeStates : new List<UnitDirectorNodeState>();
            var nodes = blueprint.directorProcessed?.nodes;
            int nodeCount = nodes != null ? nodes.Count : 0;
            while (nodeStates.Count < nodeCount)
                nodeStates.Add(new UnitDirectorNodeState());

            var activations = !isNew && state.conditionalLinkActivations != null ? state.conditionalLinkActivations : new Dictionary<string, int[]>();
            var layout = blueprint.layoutProcessed?.units;
            if (layout != null)
            {
                foreach (var kvp in layout)
                {
                    var links = kvp.Value?.linksConditional;
                    if (links == null || links.Count == 0)
                        continue;

                    if (!activations.TryGetValue(kvp.Key, out var counts) || counts == null || counts.Length != links.Count)
                    {
                        var countsNew = new int[links.Count];
                        if (counts != null)
                            System.Array.Copy(counts, countsNew, Mathf.Min(counts.Length, countsNew.Length));
                        activations[kvp.Key] = countsNew;
                    }
                }
            }

            root.ReplaceUnitCompositeRoot(state.identificationIndex, state.directorNavigationOptionIndex, state.directorNavigationPointIndex, nodeStates, activations);

            var combat = Contexts.sharedInstance.combat;
            float time = combat.hasSimulationTime ? combat.simulationTime.f : 0f;
            foreach (var kvp in GetUnitsInComposite(root.unitCompositeLink.compositeInstanceKey))
            {
                if (kvp.Value.isUnitCompositeParent)
                    PhantomBrigade.Combat.Systems.CompositeHelper.OnCompositeParentUpdate(kvp.Value, time);
            }
        }

        #endregion
    }
}
