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
        /// persistent internal name, ties broken by combat id so the order is stable.
        /// </summary>
        public static int CompareUnitForTabSorting(CombatEntity a, CombatEntity b)
        {
            if (ReferenceEquals(a, b))
                return 0;
            if (a == null)
                return 1;
            if (b == null)
                return -1;

            var pa = IDUtility.GetLinkedPersistentEntity(a);
            var pb = IDUtility.GetLinkedPersistentEntity(b);
            string na = pa != null && pa.hasNameInternal ? pa.nameInternal.s : string.Empty;
            string nb = pb != null && pb.hasNameInternal ? pb.nameInternal.s : string.Empty;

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
                unit.ReplaceEntityLinkPilot(pilot.id.id);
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

            var subsystem = Contexts.sharedInstance.equipment.CreateEntity();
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
        /// Creates a bare part from a preset with the given sockets and hardpoints, condition,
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

            var part = Contexts.sharedInstance.equipment.CreateEntity();
            part.isPart = true;
            part.ReplaceDataKeyPartPreset(presetData.key);
            part.ReplaceDataLinkPartPreset(presetData);
            part.ReplacePartBlueprint(
                sockets != null ? new HashSet<string>(sockets) : new HashSet<string>(),
                hardpoints != null ? new HashSet<string>(hardpoints) : new HashSet<string>());
            part.ReplaceIntegrityNormalized(integrity);
            part.ReplaceBarrierNormalized(barrier);

            if (serial >= 0)
            {
                DataHelperStats.AdjustPartSerial(serial);
                part.ReplaceSerial(serial);
            }
            else
                part.ReplaceSerial(DataHelperStats.GetNextPartSerial());

            if (!string.IsNullOrEmpty(livery))
                part.ReplaceDataKeyEquipmentLivery(livery);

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

            var layout = new Dictionary<string, GeneratedHardpoint>();
            if (preset.genStepsProcessed != null)
            {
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
                        genStep.step.Run(preset, layout, rating, false);
                }
            }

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
    }
}
