/*
 * Console commands for developers that inspect and change a running combat: scenario outcome,
 * friendly cheats, unit stats and health, spawning, camera and environment. Most commands first
 * pass CombatStateCheck and then act on the unit selected in combat. They resolve that unit's
 * linked persistent entity, and its pilot or parts, through IDUtility, then replace Entitas
 * components on it. Results go back to the player through the console log. The spawn-menu part
 * overrides live in a shared dictionary on CIViewInternalCombatSpawn, which the set, clear and
 * print helpers edit together. Two static fields carry state between calls: a reusable spawn-group
 * candidate list and the instance key of the last composite spawned.
 */
using Entitas;
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using PhantomBrigade.Combat;
using PhantomBrigade.Combat.Components;
using PhantomBrigade.Combat.Systems;
using PhantomBrigade.Data;
using PhantomBrigade.Game;
using PhantomBrigade.Game.Systems;
using QFSW.QC;
using QFSW.QC.Suggestors.Tags;

namespace PhantomBrigade.DebugConsole
{
    /// <summary>
    /// Quantum Console adds this prefix to every command name in the class, so the command
    /// "teleport" is typed as "cm.teleport".
    /// </summary>
    [CommandPrefix("cm.")]
    public static class ConsoleCommandsCombat
    {
        /// <summary>
        /// Shared guard for the combat-only commands. Outside the "combat" game state it logs a
        /// message and returns false, and each caller then returns before touching any entity or
        /// setting.
        /// </summary>
        private static bool CombatStateCheck()
        {
            if (!IDUtility.IsGameState("combat"))
            {
                QuantumConsole.Instance.LogToConsole($"Command only available from combat", true);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Restores level geometry damaged during the fight and asks for pathfinding to be redone
        /// over the restored volumes.
        /// </summary>
        [Command("scenario.destruction_fix")]
        public static void LevelDamageReset()
        {
            if (!CombatStateCheck()) { return; }

            var combat = CombatSceneHelper.ins;
            // Nothing happens when the scene helper or its area manager is absent, so the command
            // can quietly do nothing, for example while the combat scene is still loading.
            if (combat != null && combat.areaManager != null)
            {
                // The rebuild and the shader pass come after the damage reset, so they work on
                // undamaged volumes. Doing them in another order would rebuild or shade the old
                // damage state.
                combat.areaManager.ResetVolumeDamage();
                combat.areaManager.RebuildEverything();
                combat.areaManager.ApplyShaderPropertiesEverywhere();
                // The flag is raised only after the geometry changes, so the rescan it requests
                // sees the repaired level.
                Contexts.sharedInstance.combat.isPathRescanRequest = true;
            }
        }

        [Command("scenario.regenerate")]
        public static void ScenarioRegenerate()
        {
            if (!CombatStateCheck()) { return; }
            ScenarioUtility.RegenerateCurrentScenario();
        }

        /// <summary>
        /// Ends the fight at once with a win. The defeat command below does the same with the
        /// opposite outcome.
        /// </summary>
        [Command("scenario.victory")]
        public static void ForceVictory()
        {
            if (!CombatStateCheck()) { return; }
            ScenarioUtility.EndCombatWithOutcome(CombatOutcome.Victory, true, false);
        }

        [Command("scenario.defeat")]
        public static void ForceDefeat()
        {
            if (!CombatStateCheck()) { return; }
            ScenarioUtility.EndCombatWithOutcome(CombatOutcome.Defeat, true, false);
        }

        /// <summary>
        /// The parameterless overload flips the current flag by passing its negation to the bool
        /// overload. That overload holds the combat check, so outside combat the flag is left as it
        /// is.
        /// </summary>
        [Command("player.godmode")]
        public static void ToggleGodmode()
        {
            ToggleGodmode(!DataShortcuts.sim.noDamageFriendly);
        }

        /// <summary>
        /// Sets friendly invulnerability explicitly and echoes the new value, so the player can see
        /// the state after a toggle.
        /// </summary>
        [Command("player.godmode")]
        public static void ToggleGodmode(bool setting)
        {
            if (!CombatStateCheck()) { return; }
            DataShortcuts.sim.noDamageFriendly = setting;
            QuantumConsole.Instance.LogToConsole($"No damage on friendlies: {setting}", true);
        }

        /// <summary>
        /// Same toggle pattern as godmode, applied to the no-heat flag for friendly units.
        /// </summary>
        [Command("player.noheat")]
        public static void ToggleNoheat()
        {
            ToggleNoheat(!DataShortcuts.sim.noHeatModeFriendly);
        }

        [Command("player.noheat")]
        public static void ToggleNoheat(bool setting)
        {
            if (!CombatStateCheck()) { return; }
            DataShortcuts.sim.noHeatModeFriendly = setting;
            QuantumConsole.Instance.LogToConsole($"No heat on friendlies: {setting}", true);
        }
        
        /// <summary>
        /// Same toggle pattern, applied to the AI setting that lets the player take control of AI
        /// units.
        /// </summary>
        [Command("player.control_ai")]
        public static void ToggleControlAI()
        {
            ToggleControlAI(!DataShortcuts.ai.allowAIControlByPlayer);
        }

        [Command("player.control_ai")]
        public static void ToggleControlAI(bool setting)
        {
            if (!CombatStateCheck()) { return; }
            DataShortcuts.ai.allowAIControlByPlayer = setting;
            QuantumConsole.Instance.LogToConsole($"AI control: {setting}", true);
        }

        /// <summary>
        /// Only an explicit bool form exists here. The selected unit's action list is refreshed
        /// after the change, so the action UI shows or hides restricted actions at once.
        /// </summary>
        [Command("player.action_restrictions")]
        public static void ToggleActionRestrictions(bool setting)
        {
            if (!CombatStateCheck()) { return; }

            ScenarioUtility.actionRestrictionsUsed = setting;
            QuantumConsole.Instance.LogToConsole($"Action restrictions: {setting}", true);
            CIViewCombatAction.ins.RefreshSelectedUnitActions();
        }

        /// <summary>
        /// Destroys every combat unit whose linked persistent entity has the given faction string.
        /// The comparison is an exact, case-sensitive string match, so "invaders" matches nothing
        /// when the data uses "Invaders".
        /// </summary>
        private static void DestroyAllUnits(string faction)
        {
            var contextCombat = Contexts.sharedInstance.combat;
            // GetEntities() returns an array from the group, so destroying units inside the loop
            // does not change the collection being walked.
            foreach (var unit in contextCombat.GetGroup(CombatMatcher.AllOf(CombatMatcher.UnitTag)).GetEntities())
            {
                var unitPersistent = IDUtility.GetLinkedPersistentEntity(unit);
                if (unitPersistent.faction.s != faction) { continue; }
                // The destruction event receives no source entity, so no attacker is credited for
                // these kills.
                CombatActionEvent.OnDestruction(unit, null, true);
            }
        }

        /// <summary>
        /// Destroys units of the "Invaders" faction. The player command below uses "Phantoms".
        /// </summary>
        [Command("enemy.kill")]
        public static void KillEnemy()
        {
            if (!CombatStateCheck()) { return; }
            DestroyAllUnits("Invaders");
        }

        [Command("player.kill")]
        public static void KillPlayer()
        {
            if (!CombatStateCheck()) { return; }
            DestroyAllUnits("Phantoms");
        }

        /// <summary>
        /// Sets the simulation's slow time scale. The accepted range is greater than 0 and at most
        /// 1: 0 and 1.5 are rejected, 0.25 and 1 are accepted.
        /// </summary>
        [Command("timescale.override.slow")]
        public static void SetOverworldTimeScale(float timeScale)
        {
            if (!CombatStateCheck()) { return; }
            // Rejected values leave the previous time scale untouched.
            if (timeScale <= 0f || timeScale > 1f)
            {
                QuantumConsole.Instance.LogToConsole($"timeScale must be > 0 and <= 1", true);
                return;
            }
            DataShortcuts.sim.timeScaleSlow = timeScale;
        }

        /// <summary>
        /// Starts execution for several turns at once through the combat execution view.
        /// </summary>
        [Command("execute_by_turns")]
        public static void ExecuteByTurns(int turnsAdvanced)
        {
            if (!CombatStateCheck()) { return; }

            // The turn count is forced into 1 to 50: 0 becomes 1 and 80 becomes 50. The log that
            // follows reports the clamped count.
            turnsAdvanced = Mathf.Clamp(turnsAdvanced, 1, 50);
            int turnStart = Contexts.sharedInstance.combat.currentTurn.i;

            QuantumConsole.Instance.LogToConsole($"Current turn: {turnStart} | Turns advanced: {turnsAdvanced}", true);

            CIViewCombatExecution.ins.ConfirmExecution(turnsAdvanced);
        }

        [Command("ui.toggle_dev")]
        public static void ToggleDevUI(bool displayDevUI)
        {
            if (!CombatStateCheck()) { return; }
            DataShortcuts.debug.combatScenarioInfo = !DataShortcuts.debug.combatScenarioInfo;
            // The developer-info flag is flipped first, and then the scenario status view
            // reapplies its developer mode so the new flag value takes effect.
            CIViewCombatScenarioStatus.ins.ApplyDeveloperMode();
            QuantumConsole.Instance.LogToConsole($"Set to {displayDevUI}", true);
        }

        /// <summary>
        /// Assigns an AI targeting profile to the selected combat entity after checking that the
        /// profile exists.
        /// </summary>
        [Command("ai_targeting.set")]
        public static void SetAITargetingProfile([DataLinkerAutocomplete(typeof(DataContainerAITargetingProfile))] string profileName)
        {
            if (!CombatStateCheck()) { return; }

            // The existence check uses the lowercased key, so the profile can be typed with any
            // casing and still be found.
            string key = profileName.ToLower();
            if (!DataMultiLinker<DataContainerAITargetingProfile>.data.ContainsKey(key))
            {
                QuantumConsole.Instance.LogToConsole($"Cannot find targeting profile '{key}'", true);
                return;
            }

            // The selected ID is kept so that it can be reported in the success message.
            int entId = IDUtility.GetSelectedCombatEntityID();
            var entity = IDUtility.GetCombatEntity(entId);
            if (entity == null)
            {
                QuantumConsole.Instance.LogToConsole($"No selected entity", true);
                return;
            }

            entity.ReplaceAITargetingProfileKey(profileName);
            QuantumConsole.Instance.LogToConsole($"Done. Changed targeting profile of entId={entId} to '{profileName}'", true);
        }

        /// <summary>
        /// Adds stagger to the selected unit and crashes it when its stability drops below zero.
        /// </summary>
        [Command("stagger.apply")]
        public static void ApplyStagger(float amount)
        {
            if (!CombatStateCheck()) { return; }

            var entity = IDUtility.GetSelectedCombatEntity();
            if (entity == null)
            {
                QuantumConsole.Instance.LogToConsole($"No entity selected.", true);
                return;
            }

            // The amount is added to any stagger already present, or to 0 when there is none: an
            // existing 2 plus 3 stores 5. A negative amount lowers the stored stagger.
            float stagger = (entity.hasStaggerDebuff ? entity.staggerDebuff.amount : 0f) + amount;
            entity.ReplaceStaggerDebuff(stagger);

            // Stability is read after the new stagger is stored, so the crash check reflects the
            // added amount.
            int stability = CombatUtilities.GetUnitStability(entity, null);
            if (stability < 0)
            {
                // The crash is dealt from the front at the current simulation time.
                ActionUtility.CrashEntity(entity, "front", Contexts.sharedInstance.combat.simulationTime.f, true, true, false);
            }

            QuantumConsole.Instance.LogToConsole($"Done. Stagger set to {stagger}", true);
        }

        /// <summary>
        /// Adds heat to the selected unit in the same way that stagger is added above.
        /// </summary>
        [Command("heat.apply")]
        public static void ApplyHeat(float amount)
        {
            if (!CombatStateCheck()) { return; }

            var entity = IDUtility.GetSelectedCombatEntity();
            if (entity == null)
            {
                QuantumConsole.Instance.LogToConsole($"No entity selected.", true);
                return;
            }

            // The sum is not clamped: existing heat 10 with an amount of -15 stores -5.
            float heat = (entity.hasHeat ? entity.heat.f : 0f) + amount;
            entity.ReplaceHeat(heat);

            QuantumConsole.Instance.LogToConsole($"Done. Heat set to {heat}", true);
        }

        /// <summary>
        /// Sets pilot health as a raw amount above the concussion threshold. The normalized command
        /// below gives a fraction of the in-combat range instead.
        /// </summary>
        [Command("pilot.health.set.raw")]
        public static void PilotHealthSetRaw(float health)
        {
            PilotHealthSet(health, false);
        }

        [Command("pilot.health.set.normalized")]
        public static void PilotHealthSetNormalized(float health)
        {
            PilotHealthSet(health, true);
        }

        /// <summary>
        /// Sets the selected unit's pilot health within the span from the concussion threshold up
        /// to the health the pilot entered combat with. The pilot must have both concussion inputs
        /// and stats, because their values define that span and the health limit.
        /// </summary>
        public static void PilotHealthSet(float value, bool normalized)
        {
            if (!CombatStateCheck()) { return; }

            var entity = IDUtility.GetSelectedCombatEntity();
            if (entity == null)
            {
                QuantumConsole.Instance.LogToConsole($"No unit selected.", true);
                return;
            }

            var pilot = IDUtility.GetLinkedPilot(IDUtility.GetLinkedPersistentEntity(entity));
            if (pilot == null)
            {
                QuantumConsole.Instance.LogToConsole($"Unit {IDUtility.ToLog(entity)} doesn't have a pilot", true);
                return;
            }

            // Both components are required, because the threshold, origin and limit used below
            // come from them.
            if (!pilot.hasPilotConcussionInputs || !pilot.hasPilotStats)
            {
                QuantumConsole.Instance.LogToConsole($"Pilot {IDUtility.ToLog(pilot)} doesn't have HP components", true);
                return;
            }

            float healthMax = pilot.pilotStats.healthLimit;
            float health = pilot.pilotHealth.f;
            float healthNew = health;

            float healthOrigin = pilot.pilotConcussionInputs.healthOrigin;
            float healthThreshold = pilot.pilotConcussionInputs.concussionThreshold;
            // Example: an origin of 80 and a threshold of 50 give a range of 30.
            float healthRange = healthOrigin - healthThreshold;

            if (normalized)
            {
                // Normalized input is scaled by the range and rounded to a whole number before the
                // threshold is added. With a range of 30, a value of 0.5 gives 50 + 15 = 65, and
                // 0.33 gives 9.9, which rounds to 10 and gives 60.
                healthNew = healthThreshold + Mathf.RoundToInt(healthRange * value);
            }
            else
            {
                // Raw input is clamped to 0..range and then added to the threshold. With the
                // example range of 30, a value of 40 becomes 30 and gives 80, and -5 becomes 0 and
                // gives 50.
                healthNew = healthThreshold + Mathf.Clamp(value, 0f, healthRange);
            }
            pilot.ReplacePilotHealth(healthNew);

            QuantumConsole.Instance.LogToConsole($"Pilot {IDUtility.ToLog(pilot)} HP changed from {health}/{healthMax} to {healthNew}/{healthMax} " + 
                $"(the range available in combat is {healthThreshold}-{healthOrigin}", true);
        }

        /// <summary>
        /// Rewrites all four pilot health values at once: limit, origin, threshold and current
        /// health.
        /// </summary>
        [Command("pilot.health.configure")]
        public static void PilotHealthConfigure
        (
            [CommandParameterDescription("Maximum HP for this pilot (e.g. 100)")] float limit,
            [CommandParameterDescription("HP this pilot had when entering combat (e.g. 80)")] float origin,
            [CommandParameterDescription("HP at which pilot will be concussed (e.g. 50) or dead (if set to 0)")] float threshold,
            [CommandParameterDescription("Current HP of the pilot")] float current
        )
        {
            if (!CombatStateCheck()) { return; }

            var entity = IDUtility.GetSelectedCombatEntity();
            if (entity == null)
            {
                QuantumConsole.Instance.LogToConsole($"No unit selected.", true);
                return;
            }

            var pilot = IDUtility.GetLinkedPilot(IDUtility.GetLinkedPersistentEntity(entity));
            if (pilot == null)
            {
                QuantumConsole.Instance.LogToConsole($"Unit {IDUtility.ToLog(entity)} doesn't have a pilot", true);
                return;
            }

            if (!pilot.hasPilotConcussionInputs || !pilot.hasPilotStats)
            {
                QuantumConsole.Instance.LogToConsole($"Pilot {IDUtility.ToLog(pilot)} doesn't have HP components", true);
                return;
            }

            // This check uses the values as typed, before any clamping. Input with a limit of 40
            // and an origin of 30 passes, and the limit is later raised to 50.
            if (limit < origin)
            {
                QuantumConsole.Instance.LogToConsole("Max pilot health can't be smaller than health it entered combat with", true);
                return;
            }

            // The clamps run in a chain, each bounded by the one before: the limit to 50..150, the
            // origin to 10..limit, the threshold to 0..origin and the current health to
            // threshold..origin. Example: 200, 80, 90, 20 becomes 150, 80, 80, 80.
            limit = Mathf.Clamp(limit, 50f, 150f);
            origin = Mathf.Clamp(origin, 10f, limit);
            threshold = Mathf.Clamp(threshold, 0f, origin);
            current = Mathf.Clamp(current, threshold, origin);

            // The existing concussion offset is carried over, and only the limit in the stats
            // component changes.
            pilot.ReplacePilotStats(limit, pilot.pilotStats.concussionOffset);
            pilot.ReplacePilotConcussionInputs(origin, threshold);
            pilot.ReplacePilotHealth(current);

            QuantumConsole.Instance.LogToConsole($"Pilot {IDUtility.ToLog(pilot)} HP changed to {current}/{limit}, health at start of combat now {origin}, concussion threshold now {threshold}", true);
        }

        /// <summary>
        /// Gives the selected unit's persistent entity a fixed movement speed, clamped to its
        /// blueprint's minimum and maximum speed.
        /// </summary>
        [Command("unit.movement_speed_override.set")]
        public static void UnitSpeedOverride(float value)
        {
            if (!CombatStateCheck()) { return; }

            var entity = IDUtility.GetSelectedCombatEntity();
            var entityPersistent = IDUtility.GetLinkedPersistentEntity(entity);
            // A blueprint is required because it supplies the speed bounds used for the clamp.
            if (entity == null || entityPersistent == null || !entityPersistent.hasDataLinkUnitBlueprint)
            {
                QuantumConsole.Instance.LogToConsole($"No unit selected or unit entity has no blueprint", true);
                return;
            }

            var blueprint = entityPersistent.dataLinkUnitBlueprint.data;
            // Example: with bounds of 4 to 12, an input of 20 stores 12.
            value = Mathf.Clamp(value, blueprint.movementSpeedMin, blueprint.movementSpeedMax);
            entityPersistent.ReplaceMovementSpeedOverride(value);
            QuantumConsole.Instance.LogToConsole($"Unit {IDUtility.ToLog(entityPersistent)} gets override speed of {value:0.##} | Min/max speed for this unit type: {blueprint.movementSpeedMin:0.##}/{blueprint.movementSpeedMax:0.##}", true);

            // Stat-derived combat components are rebuilt so that the override reaches the combat
            // entity.
            DataHelperStats.RefreshStatBasedCombatComponents(entityPersistent, entity);
        }

        /// <summary>
        /// Removes the speed override and rebuilds the stat-based combat components, so the unit
        /// returns to its normal speed.
        /// </summary>
        [Command("unit.movement_speed_override.clear")]
        public static void UnitSpeedOverrideClear(float value)
        {
            if (!CombatStateCheck()) { return; }

            var entity = IDUtility.GetSelectedCombatEntity();
            var entityPersistent = IDUtility.GetLinkedPersistentEntity(entity);
            if (entity == null || entityPersistent == null || !entityPersistent.hasMovementSpeedOverride)
            {
                QuantumConsole.Instance.LogToConsole($"No unit selected or selected entity has no speed override!", true);
                return;
            }

            // The guard above ensures that the override component exists before it is removed.
            entityPersistent.RemoveMovementSpeedOverride();
            QuantumConsole.Instance.LogToConsole($"Unit {IDUtility.ToLog(entityPersistent)} loses speed override", true);

            DataHelperStats.RefreshStatBasedCombatComponents(entityPersistent, entity);
        }
        #region Spawning

        /// <summary>
        /// Pairs a spawn group with its squared distance to a point, so that candidates can be
        /// sorted by distance.
        /// </summary>
        private struct SpawnGroupDistanceSortable
        {
            public DataBlockAreaSpawnGroup spawnGroup;
            public float distanceSqr;
        }

        /// <summary>
        /// Reused by each nearest-group search. It is cleared at the start of each search instead
        /// of being allocated again.
        /// </summary>
        private static List<SpawnGroupDistanceSortable> spawnGroupCandidates = new List<SpawnGroupDistanceSortable>();

        /// <summary>
        /// Instance key of the last composite spawned through the console. The remove_last command
        /// reads it.
        /// </summary>
        public static string unitCompositeInstanceKeyLast = null;

        /// <summary>
        /// Builds a library-preset unit setup for the faction, then creates the persistent unit
        /// with its pilot, the combat unit at the position, and finally registers it with combat.
        /// Each step takes the persistent entity made by the first.
        /// </summary>
        private static void DoSpawn(string faction, string preset, int level, Vector3 pos)
        {
            // Friendly factions get player-controlled units and all others get AI-controlled ones.
            // Both kinds are visible.
            bool factionFriendly = CombatUIUtility.IsFactionFriendly(faction);

            var unitBlock = new DataBlockUnitSetup();
            unitBlock.faction = faction;
            unitBlock.unitFromLibrary = true;
            unitBlock.unitPresetName = preset;
            unitBlock.combatInfo = new DataBlockUnitSetupCombat();
            unitBlock.combatInfo.isAIControlled = !factionFriendly;
            unitBlock.combatInfo.isPlayerControlled = factionFriendly;
            unitBlock.combatInfo.isVisible = true;
            unitBlock.level = level;

            // The AI-controlled flag is passed on to pilot creation as well.
            var unitPersistent = UnitUtilities.CreatePersistentUnitWithPilot(unitBlock, (unitBlock.combatInfo.isAIControlled));
            UnitUtilities.CreateCombatUnit(unitPersistent, pos, Quaternion.identity, unitBlock.combatInfo.isPlayerControlled, 
                unitBlock.combatInfo.isAIControlled, unitBlock.combatInfo.isVisible);
            // Registration comes last, after the combat unit exists at its position.
            UnitUtilities.RegisterUnitToCombat(unitPersistent);
        }

        /// <summary>
        /// Spawns a configured unit group at the cursor-selected location, using the group's
        /// default faction branches.
        /// </summary>
        [Command("spawn.unit_group")]
        public static void SpawnUnitGroup([DataLinkerAutocomplete(typeof(DataContainerCombatUnitGroup))] string unitGroupKey, int grade, int level = -1)
        {
            if (!CombatStateCheck()) { return; }

            var groupData = DataMultiLinkerCombatUnitGroup.GetEntry(unitGroupKey);
            if (groupData == null) { return; }
            // Without a selector location the command does nothing and logs nothing. An unknown
            // group key is handled the same way.
            if (!Contexts.sharedInstance.input.hasSelectorLocation) { return; }
            var factionBranches = groupData.factionBranchDefault;

            // A temporary spawn group is built around the selected point, so the unit group can be
            // placed without a predefined spawn group in the area.
            DataBlockAreaSpawnGroup spawnGroup = ScenarioUtility.GetVirtualSpawnGroupAt(Contexts.sharedInstance.input.selectorLocation.v, Vector3.zero, 5, 1f);
            ScenarioUtility.ActivateNewExternalUnitGroup(unitGroupKey, null, grade, level, spawnGroup, factionBranches);
        }

        /// <summary>
        /// Returns the processed spawn group in the area whose average position is nearest to the
        /// given point, or null with a warning when the area has none.
        /// </summary>
        private static DataBlockAreaSpawnGroup GetNearestSpawnGroup(DataContainerCombatArea area, Vector3 posCurrent)
        {
            if (area == null || area.spawnGroupsProc == null || area.spawnGroupsProc.Count == 0)
            {
                Debug.LogWarning($"Failed to select closest spawn group: no current area, or area lacks spawn groups");
                return null;
            }

            // The shared list is cleared so that candidates from an earlier call do not carry
            // over.
            spawnGroupCandidates.Clear();
            foreach (var kvp in area.spawnGroupsProc)
            {
                var spawnGroup = kvp.Value;
                // Squared distances keep the order of true distances without a square root per
                // group. The one square root is taken only for the log.
                float distanceSqr = Vector3.SqrMagnitude(spawnGroup.averagePosition - posCurrent);
                spawnGroupCandidates.Add(new SpawnGroupDistanceSortable() { spawnGroup = spawnGroup, distanceSqr = distanceSqr });
            }

            // Sorts in ascending order, so index 0 is the nearest. Example: squared distances of
            // 16 and 9 sort to 9 first, and that group is logged at 3m.
            spawnGroupCandidates.Sort((x, y) => x.distanceSqr.CompareTo(y.distanceSqr));

            var closestInfo = spawnGroupCandidates[0];
            var spawnGroupClosest = closestInfo.spawnGroup;
            float distance = Mathf.Sqrt(closestInfo.distanceSqr);

            Debug.Log($"Retrieved closest spawn group to {posCurrent}: {spawnGroupClosest.key} at distance {distance:0.##}m | Candidates: {spawnGroupCandidates.Count}");

            return spawnGroupClosest;
        }

        /// <summary>
        /// Spawns a library unit preset at the selected location, always for the "Invaders"
        /// faction. That means it is AI-controlled under DoSpawn's rules.
        /// </summary>
        [Command("spawn.unit")]
        public static void SpawnUnit([DataLinkerAutocomplete(typeof(DataContainerUnitPreset))] string presetName, int level = 1)
        {
            if (!CombatStateCheck()) { return; }
            if (!Contexts.sharedInstance.input.hasSelectorLocation) { return; }

            DoSpawn("Invaders", presetName, level, Contexts.sharedInstance.input.selectorLocation.v);
        }

        /// <summary>
        /// Spawns a composite unit at the selected location. The instance name falls back to the
        /// blueprint key when it is omitted.
        /// </summary>
        [Command("spawn.unit.composite")]
        public static void SpawnUnitComposite([DataLinkerAutocomplete(typeof(DataContainerUnitComposite))] string blueprintKey, int level = 1, string instanceName = null, bool controllable = true)
        {
            if (!CombatStateCheck()) { return; }
            if (!Contexts.sharedInstance.input.hasSelectorLocation) { return; }

            if (instanceName == null) { instanceName = blueprintKey; }
            var pos = Contexts.sharedInstance.input.selectorLocation.v;
            // The key is recorded before creation, so remove_last targets this instance.
            unitCompositeInstanceKeyLast = instanceName;
            UnitUtilities.CreateCompositeUnit(blueprintKey, instanceName, pos, Quaternion.identity, level);
        }

        /// <summary>
        /// Erases every unit that belongs to the named composite instance and then notifies the
        /// composite status view.
        /// </summary>
        [Command("spawn.unit.composite.remove")]
        public static void RemoveUnitComposite([DataLinkerAutocomplete(typeof(DataContainerUnitComposite))] string instanceName)
        {
            if (!CombatStateCheck()) { return; }

            var ents = UnitUtilities.GetUnitsInComposite(instanceName);
            // An unknown instance or one without units returns quietly, and the status view is not
            // notified.
            if (ents == null || ents.Count == 0) { return; }

            // Units are erased from a copy, so any change EraseUnit makes to the composite's own
            // collection cannot disturb the loop. The copy is keyed and sorted, so units are
            // erased in key order.
            var entsCopy = new SortedDictionary<string, CombatEntity>();
            foreach (var kvp in ents) { entsCopy[kvp.Key] = kvp.Value; }

            foreach (var kvp in entsCopy) { UnitUtilities.EraseUnit(kvp.Value); }

            CIViewCombatCompositeStatus.ins.OnCompositeRemoved();
        }

        /// <summary> Unit ID is unknown and hard to quickly find if this unit composite type is supposed to spawn a lot. This function is a shortcut to removing most recently spawned instance. </summary>
        [Command("spawn.unit.composite.remove_last")]
        public static void RemoveUnitCompositeLast()
        {
            RemoveUnitComposite(unitCompositeInstanceKeyLast);
        }

        /// <summary>
        /// Restores the part charges on the selected unit's persistent entity.
        /// </summary>
        [Command("spawn.replenish_equipment")]
        public static void ResetPartCharges()
        {
            if (!CombatStateCheck()) { return; }

            var entity = IDUtility.GetSelectedCombatEntity();
            if (entity == null) { return; }
            ScenarioUtility.ResetUnitPartCharges(IDUtility.GetLinkedPersistentEntity(entity));
        }

        #endregion
        #region HP

        /// <summary>
        /// Without arguments the barrier is set to 0, which clears the barrier on every part that
        /// has one.
        /// </summary>
        [Command("unit.barrier.set")]
        public static void SetUnitBarrier()
        {
            SetUnitHP(0f, null, true);
        }

        [Command("unit.barrier.set")]
        public static void SetUnitBarrier(float barrierNormalized)
        {
            SetUnitHP(barrierNormalized, null, true);
        }

        [Command("unit.barrier.set")]
        public static void SetUnitBarrier(float barrierNormalized, string socketFilter)
        {
            SetUnitHP(barrierNormalized, socketFilter, true);
        }

        /// <summary>
        /// Without arguments integrity is requested at 0. The clamp in SetUnitHP raises this to
        /// 0.01.
        /// </summary>
        [Command("unit.integrity.set")]
        public static void SetUnitIntegrity()
        {
            SetUnitHP(0f, null, false);
        }

        [Command("unit.integrity.set")]
        public static void SetUnitIntegrity(float integrityNormalized)
        {
            SetUnitHP(integrityNormalized, null, false);
        }

        [Command("unit.integrity.set")]
        public static void SetUnitIntegrity(float integrityNormalized, string socketFilter)
        {
            SetUnitHP(integrityNormalized, socketFilter, false);
        }

        /// <summary>
        /// Sets the normalized barrier or integrity of the unit's parts. It works on the selected
        /// unit in combat or on the unit open in the base loadout view. In the base there is no
        /// combat entity, so visual updates, damage time and whole-unit destruction are skipped.
        /// </summary>
        public static void SetUnitHP(float valueNormalized, string socketFilter = null, bool barrier = false)
        {
            CombatEntity entityCombat = null;
            PersistentEntity entity = null;
            // The game state decides where the unit comes from: the combat selection or the base
            // loadout's selected unit name.
            if (IDUtility.IsGameState("combat"))
            {
                entityCombat = IDUtility.GetSelectedCombatEntity();
                if (entityCombat == null) { return; }
                entity = IDUtility.GetLinkedPersistentEntity(entityCombat);
            }
            else if (IDUtility.IsGameState("basecrawler") && CIViewBaseLoadout.ins.IsEntered())
            {
                entity = IDUtility.GetPersistentEntity(CIViewBaseLoadout.selectedUnitName);
            }
            if (entity == null)
            {
                QuantumConsole.Instance.LogToConsole($"Failed to find a selected unit. This command works on selected units in combat or on customized units in the base.", true);
                return;
            }

            // An empty filter counts as no filter, the same as null.
            bool hasSocketFilter = !string.IsNullOrEmpty(socketFilter);

            // Barrier may be set to 0, but integrity is kept at 0.01 or above. For example, -1
            // becomes 0 for barrier and 0.01 for integrity.
            valueNormalized = Mathf.Clamp(valueNormalized, (barrier ? 0f : 0.01f), 1f);
            Debug.Log($"Setting unit {IDUtility.ToLog(entityCombat)} integrity to {valueNormalized:0.##} | Socket filter: {socketFilter}");

            var parts = EquipmentUtility.GetPartsInUnit(entity);
            bool partDamaged = false;
            int partsAffected = 0;
            foreach (var part in parts)
            {
                // Parts that are not functional, or that are destroyed or wrecked, are left
                // untouched.
                if (!part.isFunctional || part.isDestroyed || part.isWrecked) { continue; }
                // The filter is a substring match on the part's socket name. Parts without a
                // parent-unit component are not filtered out.
                if (hasSocketFilter && part.hasPartParentUnit && !part.partParentUnit.socket.Contains(socketFilter)) { continue; }

                // A part is counted here, before the barrier branch can skip it for lacking a
                // barrier.
                partsAffected += 1;

                if (barrier)
                {
                    // Parts with no barrier component, or with an unscaled barrier limit of about
                    // zero, get no barrier value.
                    if (!part.hasBarrierNormalized || UtilityMath.RoughlyEqual(part.barrierLimitUnscaled.f, 0f)) { continue; }
                    part.ReplaceBarrierNormalized(valueNormalized);
                    if (valueNormalized < 1f)
                    {
                        partDamaged = true;
                    }
                }
                else
                {
                    part.ReplaceIntegrityNormalized(valueNormalized);
                    if (valueNormalized < 1f)
                    {
                        partDamaged = true;
                    }
                }

                // Only integrity changes are passed on to the unit's visual damage state, per
                // socket.
                if (entityCombat != null && !barrier)
                {
                    entityCombat.combatView.view.visualManager.OnIntegrityChange(part.partParentUnit.socket, valueNormalized);
                }

                // This reads the part's current integrity. In the barrier path that is the value
                // left unchanged by this call.
                if (part.integrityNormalized.f <= 0f)
                {
                    EquipmentUtility.OnPartDestruction(entityCombat, null, entity, part, "front");
                }
            }

            QuantumConsole.Instance.LogToConsole($"Unit {IDUtility.ToLog(entity)} | Setting {(barrier ? "barrier" : "integrity")} to {valueNormalized:0.##} | Socket filter: {socketFilter} | Parts affected: {partsAffected}", true);

            // Any value below 1 counts as damage. In combat it stamps the last-damaged time, using
            // 0 when there is no simulation time, and for barriers it also marks the barrier as
            // damaged.
            if (partDamaged && entityCombat != null)
            {
                var contextCombat = Contexts.sharedInstance.combat;
                float timeCurrent = (contextCombat.hasSimulationTime) ? contextCombat.simulationTime.f : 0f;
                entityCombat.ReplaceLastDamagedTime(timeCurrent);

                if (barrier)
                {
                    entityCombat.isBarrierDamaged = true;
                }
            }

            // Whole-unit destruction needs an integrity value of zero, no socket filter and a
            // combat unit. Given the clamp above, only the barrier path can reach zero.
            if (valueNormalized <= 0f && !hasSocketFilter && !barrier && entityCombat != null)
            {
                CombatActionEvent.OnDestruction(entityCombat, null, true);
            }
        }

        /// <summary>
        /// The parameterless form crashes the unit from straight ahead with no added impulse.
        /// </summary>
        [Command("unit.crash")]
        public static void CrashUnit()
        {
            CrashUnitInDirection(0f, 0f);
        }

        /// <summary>
        /// Crashes the selected unit as if it were hit from the given yaw angle, and optionally
        /// adds a push.
        /// </summary>
        [Command("unit.crash")]
        public static void CrashUnitInDirection(float angle, float impulse)
        {
            if (!CombatStateCheck()) { return; }

            var entity = IDUtility.GetSelectedCombatEntity();
            if (entity == null) { return; }

            float time = Contexts.sharedInstance.combat.simulationTime.f;
            // The yaw angle in degrees turns the forward axis: 0 gives (0,0,1) and 90 gives
            // (1,0,0).
            Vector3 dirVector = Quaternion.Euler(0f, angle, 0f) * Vector3.forward;
            // The world direction is converted into a hit-direction label relative to the unit's
            // current rotation.
            string dir = CombatUtilities.GetHitDirection(entity.rotation.q, dirVector);

            // Pushing a unit
            ActionUtility.CrashEntity(entity, dir, time, true, true, false, true, dirVector);

            // Extra impulse if a unit was pushed and has mass
            if (entity.isCrashing && entity.hasMass && impulse > 0f)
            {
                // The impulse is subtracted along the direction vector from the flattened
                // velocity. At angle 0 with an impulse of 5, a unit at rest gets a velocity of
                // (0,0,-5).
                var velocity = UtilityVector3.Flatten(entity.velocity.v) - dirVector * impulse;
                entity.ReplaceVelocity(velocity);
                Debug.Log($"Crashing unit: {IDUtility.ToLog(entity)} | Added velocity: {impulse} | Hit direction: {dirVector} | Modified velocity: {velocity}");
            }
            else
            {
                Debug.Log($"Crashing unit: {IDUtility.ToLog(entity)} | No added velocity");
            }
        }

        #endregion
        #region Status effects

        /// <summary>
        /// Adds a status effect by key to the selected unit, after checking that the key exists in
        /// the status data.
        /// </summary>
        [Command("unit.status.add")]
        public static void UnitStatusAdd([DataLinkerAutocomplete(typeof(DataContainerUnitStatus))] string key, float durationOverride = -1f)
        {
            if (!CombatStateCheck()) { return; }

            var entity = IDUtility.GetSelectedCombatEntity();
            if (entity == null) { return; }

            // Unknown keys are reported and the unit is left unchanged.
            var data = DataMultiLinkerUnitStatus.GetEntry(key);
            if (data == null)
            {
                QuantumConsole.Instance.LogToConsole($"Failed to find status effect named {key}", true);
                return;
            }

            UnitStatusUtility.AddStatus(entity, key, UnitStatusSource.Function, -1f, -1f);
        }

        /// <summary>
        /// Removes a status effect by key from the selected unit, with the same check on the key.
        /// </summary>
        [Command("unit.status.remove")]
        public static void UnitStatusRemove([DataLinkerAutocomplete(typeof(DataContainerUnitStatus))] string key)
        {
            if (!CombatStateCheck()) { return; }

            var entity = IDUtility.GetSelectedCombatEntity();
            if (entity == null) { return; }

            var data = DataMultiLinkerUnitStatus.GetEntry(key);
            if (data == null)
            {
                QuantumConsole.Instance.LogToConsole($"Failed to find status effect named {key}", true);
                return;
            }

            UnitStatusUtility.RemoveStatus(entity, key, 1);
        }

        #endregion
        #region Stats

        /// <summary>
        /// Stores a per-stat multiplier on the selected unit's persistent entity and rebuilds its
        /// stat cache.
        /// </summary>
        [Command("unit.stat.multiplier.set")]
        public static void SetUnitStatMultiplier([DataLinkerAutocomplete(typeof(DataContainerUnitStat))] string statKey, float multiplier)
        {
            if (!CombatStateCheck()) { return; }

            var entityCombat = IDUtility.GetSelectedCombatEntity();
            if (entityCombat == null) { return; }

            var entity = IDUtility.GetLinkedPersistentEntity(entityCombat);
            if (entity == null)
            {
                QuantumConsole.Instance.LogToConsole($"Failed to find a selected unit. This command works on selected units in combat or on customized units in the base.", true);
                return;
            }

            var data = DataMultiLinkerUnitStat.GetEntry(statKey);
            if (data == null)
            {
                QuantumConsole.Instance.LogToConsole($"Failed to find stat named {statKey}", true);
                return;
            }

            // Zero is accepted, while any negative multiplier is rejected.
            if (multiplier < 0f)
            {
                QuantumConsole.Instance.LogToConsole($"Invalid multiplier value {multiplier}", true);
                return;
            }

            // The existing dictionary is edited in place when there is one, and Replace still runs
            // so the component change is raised. Setting the same stat again overwrites its
            // earlier multiplier.
            var multipliersDictionary = entity.hasStatMultipliers ? entity.statMultipliers.multipliers : new Dictionary<string, float>();
            multipliersDictionary[statKey] = multiplier;
            entity.ReplaceStatMultipliers(multipliersDictionary);

            // The cache is rebuilt after the replacement, so the new multiplier takes effect.
            DataHelperStats.RefreshStatCacheForUnit(entity, false, true, true);
        }

        #endregion
        #region Prediction

        /// <summary>
        /// Sets or clears the selected unit's prediction time horizon.
        /// </summary>
        [Command("unit.prediction_time_limit.set")]
        public static void SetUnitPredictionLimit(float time)
        {
            if (!CombatStateCheck()) { return; }

            var entity = IDUtility.GetSelectedCombatEntity();
            if (entity == null) { return; }

            // Values below 5 set the horizon, including 0 and negative values: 3 sets 3. Values of
            // 5 or more remove any existing horizon instead: 10 clears it.
            if (time < 5f)
            {
                entity.ReplacePredictionTimeHorizon(time);
            }
            else if (entity.hasPredictionTimeHorizon)
            {
                entity.RemovePredictionTimeHorizon();
            }
        }

        #endregion
        #region Misc

        /// <summary>
        /// Sets every part in the unit to one level, in combat or in the base loadout view.
        /// </summary>
        [Command("unit.level")]
        public static void SetUnitLevel(int level)
        {
            CombatEntity entityCombat = null;
            PersistentEntity entity = null;
            if (IDUtility.IsGameState("combat"))
            {
                entityCombat = IDUtility.GetSelectedCombatEntity();
                if (entityCombat == null) { return; }
                entity = IDUtility.GetLinkedPersistentEntity(entityCombat);
            }
            else if (IDUtility.IsGameState("basecrawler") && CIViewBaseLoadout.ins.IsEntered())
            {
                entity = IDUtility.GetPersistentEntity(CIViewBaseLoadout.selectedUnitName);
            }
            if (entity == null)
            {
                QuantumConsole.Instance.LogToConsole($"Failed to find a selected unit. This command works on selected units in combat or on customized units in the base.", true);
                return;
            }

            var parts = EquipmentUtility.GetPartsInUnit(entity);
            // The level is clamped to 1..partLevelLimit. With a limit of 10, 0 becomes 1 and 15
            // becomes 10.
            level = Mathf.Clamp(level, 1, DataShortcuts.sim.partLevelLimit);

            foreach (var part in parts)
            {
                // The original level is overwritten as well, so the new level becomes the part's
                // baseline.
                part.ReplaceLevel(level);
                part.ReplaceLevelOriginal(level);
            }

            QuantumConsole.Instance.LogToConsole($"Unit {IDUtility.ToLog(entity)} | Setting level to {level}", true);

            // The stat cache is rebuilt before the views are refreshed, so they show stats at the
            // new level.
            DataHelperStats.RefreshStatCacheForUnit(entity, false, true, true);
            if (IDUtility.IsGameState("combat"))
            {
                if (entityCombat != null)
                {
                    var contextCombat = Contexts.sharedInstance.combat;
                    // Replacing the selection with the same ID raises Entitas' replacement event,
                    // so whatever reacts to the selection refreshes for this unit.
                    contextCombat.ReplaceUnitSelected(entityCombat.id.id);
                }
            }
            else if (IDUtility.IsGameState("basecrawler") && CIViewBaseLoadout.ins.IsEntered())
            {
                // To re-enter base view with proper level
                CIViewBaseLoadout.ins.EnterWithUnit(entity);
            }
        }

        /// <summary>
        /// Moves the selected unit to the cursor marker and keeps the direction it currently faces.
        /// </summary>
        [Command("teleport")]
        public static void Teleport()
        {
            if (!CombatStateCheck()) { return; }

            var entity = IDUtility.GetSelectedCombatEntity();
            if (entity == null) { return; }

            Vector3 pos = GameCursorSystem.GetCursorVisibilityHolder().transform.position;
            // The facing is taken from the unit's own rotation, not from the cursor.
            Vector3 dir = entity.rotation.q * Vector3.forward;

            TriggerEventDelegates.ForceUnitTransform(entity, pos, dir, false);
        }

        /// <summary>
        /// Drops a combat strike by blueprint at the cursor.
        /// </summary>
        [Command("strike.drop")]
        public static void StrikeSpawn([DataLinkerAutocomplete(typeof(DataContainerCombatStrike))] string blueprintKey)
        {
            if (!CombatStateCheck()) { return; }

            var blueprint = DataMultiLinkerCombatStrike.GetEntry(blueprintKey);
            if (blueprint == null) { return; }

            Vector3 pos, normal;
            // Without a cursor hit there is no position or normal, so nothing is dropped.
            if (!GameCursorSystem.TryGetCursorPositionAndNormal(out pos, out normal)) { return; }

            // The origin is raised 3 units along the surface normal, and it is set before the
            // strike is added.
            CombatStrikeHelper.UpdateStrikeOrigin(pos + normal * 3f);
            CombatStrikeHelper.AddStrike(blueprint);
        }

        #endregion
        #region Graphics

        [Command("camera.fov.set")]
        public static void SetCameraFov(float value)
        {
            if (!CombatStateCheck()) { return; }

            GameCameraSystem.SetCameraFieldOfView(value);
        }

        [Command("camera.fov.reset")]
        public static void ResetCameraFov()
        {
            if (!CombatStateCheck()) { return; }

            GameCameraSystem.ResetCameraFieldOfView();
        }

        [Command("camera.zoomlimit.set")]
        public static void SetCameraZoomLimit(float value)
        {
            if (!CombatStateCheck()) { return; }

            GameCameraSystem.SetZoomLimitCombat(value);
        }

        [Command("camera.zoomlimit.reset")]
        public static void ResetCameraZoomLimit()
        {
            if (!CombatStateCheck()) { return; }

            GameCameraSystem.ResetZoomLimitCombat();
        }

        [Command("camera.preset.default")]
        public static void CameraPresetDefault()
        {
            if (!CombatStateCheck()) { return; }

            GameCameraSystem.ResetCameraFieldOfView();
            GameCameraSystem.ResetZoomLimitCombat();
        }

        /// <summary>
        /// Narrow field of view with a far zoom limit: a field of view of 15 and a zoom limit of
        /// 300.
        /// </summary>
        [Command("camera.preset.telephoto")]
        public static void CameraPresetTelephoto()
        {
            if (!CombatStateCheck()) { return; }

            GameCameraSystem.SetCameraFieldOfView(15f);
            GameCameraSystem.SetZoomLimitCombat(300f);
        }

        /// <summary>
        /// Wide field of view with a nearer zoom limit: a field of view of 70 and a zoom limit of
        /// 150.
        /// </summary>
        [Command("camera.preset.fisheye")]
        public static void CameraPresetFisheye()
        {
            if (!CombatStateCheck()) { return; }

            GameCameraSystem.SetCameraFieldOfView(70f);
            GameCameraSystem.SetZoomLimitCombat(150f);
        }

        /// <summary>
        /// Flips stable camera mode by passing the negation of its current state to the bool
        /// overload, which holds the combat check.
        /// </summary>
        [Command("camera.stable.set")]
        public static void CameraStableToggle()
        {
            CameraStableSet(!GameCameraSystem.GetStableMode());
        }

        [Command("camera.stable.set")]
        public static void CameraStableSet(bool setting)
        {
            if (!CombatStateCheck()) { return; }

            GameCameraSystem.SetStableMode(setting);
            QuantumConsole.Instance.LogToConsole($"Set to {setting}", true);
        }

        [Command("camera.dof.override")]
        public static void SetCameraOffset(float offset)
        {
            if (!CombatStateCheck()) { return; }
            GameCameraSystem.SetOffsetOverride(offset);
        }

        #endregion
        #region Snow

        /// <summary>
        /// Sets how strongly snow shows on surfaces. This command has its own combat-state check
        /// instead of the shared one.
        /// </summary>
        [Command("snow.set")]
        public static void SetSnowIntensity(float intensity)
        {
            if (!IDUtility.IsGameState("combat"))
            {
                QuantumConsole.Instance.LogToConsole($"Command only available from the combat", true);
                return;
            }

            var materialHelper = CombatSceneHelper.ins.materialHelper;
            if (materialHelper == null)
            {
                QuantumConsole.Instance.LogToConsole($"Can't find combat material scene helper", true);
                return;
            }

            // The intensity is stored first and then pushed out through ApplyGlobals, so surfaces
            // render with it.
            materialHelper.snowSurfaceIntensity = intensity;
            materialHelper.ApplyGlobals();
        }

        /// <summary>
        /// Applies a biome to the combat scene's materials. This command has no game-state check.
        /// </summary>
        [Command("biome.set")]
        public static void SetBiome([DataLinkerAutocomplete(typeof(DataContainerCombatBiome))] string biomeKey)
        {
            var materialHelper = CombatSceneHelper.ins.materialHelper;
            if (materialHelper == null)
            {
                QuantumConsole.Instance.LogToConsole($"Can't find combat material scene helper", true);
                return;
            }

            var biome = DataMultiLinkerCombatBiome.GetEntry(biomeKey);
            if (biome == null)
            {
                // On a bad key the log lists the valid biome keys, when the biome data is loaded.
                QuantumConsole.Instance.LogToConsole($"Can't find biome data using key {biomeKey} | Valid keys: {DataMultiLinkerCombatBiome.data?.ToStringFormattedKeys()}", true);
                return;
            }

            materialHelper.ApplyBiome(biome, false);
            QuantumConsole.Instance.LogToConsole($"Applied biome {biomeKey}", true);
        }

        #endregion
        #region Unit spawn overrides

        /// <summary>
        /// The two-argument form applies the override to the mech unit blueprint.
        /// </summary>
        [Command("spawn.unit.override.set")]
        public static void SpawnPartOverrideSet([DataLinkerAutocomplete(typeof(DataContainerPartSocket))] string socket, [DataLinkerAutocomplete(typeof(DataContainerPartPreset))] string partPreset)
        {
            SpawnPartOverrideSet(UnitBlueprintKeys.mech, socket, partPreset);
        }

        /// <summary>
        /// Locks a socket to a part preset for units of one blueprint in the internal spawn menu.
        /// The blueprint, the socket and the preset are checked in that order, then the preset's
        /// compatibility with the socket.
        /// </summary>
        [Command("spawn.unit.override.set")]
        public static void SpawnPartOverrideSet([DataLinkerAutocomplete(typeof(DataContainerUnitBlueprint))] string unitBlueprint, [DataLinkerAutocomplete(typeof(DataContainerPartSocket))] string socket, [DataLinkerAutocomplete(typeof(DataContainerPartPreset))] string partPreset)
        {
            if (DataMultiLinkerUnitBlueprint.GetEntry(unitBlueprint) == null)
            {
                QuantumConsole.Instance.LogToConsole($"Unit blueprint {unitBlueprint} doesn't exist", true);
                return;
            }

            if (DataMultiLinkerPartSocket.GetEntry(socket) == null)
            {
                QuantumConsole.Instance.LogToConsole($"Socket {socket} doesn't exist", true);
                return;
            }

            var preset = DataMultiLinkerPartPreset.GetEntry(partPreset);
            if (preset == null)
            {
                QuantumConsole.Instance.LogToConsole($"Part preset {partPreset} doesn't exist", true);
                return;
            }

            // A preset with no processed socket list counts as incompatible.
            if (preset.socketsProcessed == null || !preset.socketsProcessed.Contains(socket))
            {
                QuantumConsole.Instance.LogToConsole($"Part preset {partPreset} is not compatible with socket {socket}", true);
                return;
            }

            QuantumConsole.Instance.LogToConsole($"Spawn menu override enabled: units of type {unitBlueprint} will have socket {socket} equipped with part {partPreset}", true);

            // The outer dictionary and the per-blueprint dictionaries are created the first time
            // they are needed.
            var lockedPartPresetsByBlueprint = CIViewInternalCombatSpawn.lockedPartPresetsByBlueprint;
            if (lockedPartPresetsByBlueprint == null)
            {
                lockedPartPresetsByBlueprint = new Dictionary<string, Dictionary<string, string>>();
                CIViewInternalCombatSpawn.lockedPartPresetsByBlueprint = lockedPartPresetsByBlueprint;
            }
            if (!lockedPartPresetsByBlueprint.ContainsKey(unitBlueprint))
            {
                lockedPartPresetsByBlueprint.Add(unitBlueprint, new Dictionary<string, string>());
            }

            // A later override for the same blueprint and socket replaces the earlier one.
            lockedPartPresetsByBlueprint[unitBlueprint][socket] = partPreset;

            SpawnOverridesPrint();

            // An open spawn menu is regenerated so that it shows the override at once.
            if (CIViewInternalCombatSpawn.ins.IsEntered())
            {
                CIViewInternalCombatSpawn.ForceRegenerate();
            }
        }

        /// <summary>
        /// Writes every spawn-menu override to the console as a blueprint header followed by one
        /// line per socket, such as "- socket - preset".
        /// </summary>
        private static void SpawnOverridesPrint()
        {
            var builder = new System.Text.StringBuilder();
            var overridesAll = CIViewInternalCombatSpawn.lockedPartPresetsByBlueprint;

            builder.Append("Current spawn menu overrides: ");
            // The "nothing defined" text appears only when the outer dictionary is missing or
            // empty.
            if (overridesAll == null || overridesAll.Count == 0)
            {
                builder.Append(" nothing defined for any unit blueprint");
            }
            else
            {
                foreach (var kvp in overridesAll)
                {
                    var overridesByBlueprint = kvp.Value;
                    // Blueprints whose socket dictionary is empty, for example after a clear, are
                    // left out of the listing.
                    if (overridesByBlueprint == null || overridesByBlueprint.Count == 0) { continue; }

                    string blueprintKey = kvp.Key;

                    builder.Append("\n\n");
                    builder.Append(blueprintKey);
                    builder.Append(": ");

                    foreach (var kvpSocket in overridesByBlueprint)
                    {
                        builder.Append("\n- ");
                        builder.Append(kvpSocket.Key);
                        builder.Append(" - ");
                        builder.Append(kvpSocket.Value);
                    }
                }
            }

            builder.Append("\n");

            QuantumConsole.Instance.LogToConsole(builder.ToString(), true);
        }

        /// <summary>
        /// Without arguments every spawn-menu override is cleared.
        /// </summary>
        [Command("spawn.unit.override.clear")]
        public static void SpawnPartOverrideClear()
        {
            SpawnPartOverrideClear(null, null);
        }

        [Command("spawn.unit.override.clear")]
        public static void SpawnPartOverrideClear([DataLinkerAutocomplete(typeof(DataContainerUnitBlueprint))] string unitBlueprint)
        {
            SpawnPartOverrideClear(unitBlueprint, null);
        }

        /// <summary>
        /// A null or empty blueprint clears everything. A blueprint alone clears its sockets but
        /// keeps its now-empty entry. A blueprint with a socket removes just that one entry.
        /// </summary>
        [Command("spawn.unit.override.clear")]
        public static void SpawnPartOverrideClear([DataLinkerAutocomplete(typeof(DataContainerUnitBlueprint))] string unitBlueprint, [DataLinkerAutocomplete(typeof(DataContainerPartSocket))] string socket)
        {
            var lockedPartPresetsByBlueprint = CIViewInternalCombatSpawn.lockedPartPresetsByBlueprint;
            if (lockedPartPresetsByBlueprint != null)
            {
                if (string.IsNullOrEmpty(unitBlueprint))
                {
                    // Nothing is logged when there is nothing to clear.
                    if (lockedPartPresetsByBlueprint.Count > 0)
                    {
                        QuantumConsole.Instance.LogToConsole($"Cleared all spawn menu part overrides", true);
                        lockedPartPresetsByBlueprint.Clear();
                    }
                }
                else
                {
                    // A blueprint that is missing, or has no socket overrides, is reported as
                    // having nothing to clear.
                    if (lockedPartPresetsByBlueprint.TryGetValue(unitBlueprint, out var socketOverrides) && socketOverrides.Count > 0)
                    {
                        if (string.IsNullOrEmpty(socket))
                        {
                            QuantumConsole.Instance.LogToConsole($"Cleared all spawn menu part overrides for unit blueprint {unitBlueprint}", true);
                            socketOverrides.Clear();
                        }
                        else
                        {
                            if (socketOverrides.TryGetValue(socket, out var partPreset))
                            {
                                QuantumConsole.Instance.LogToConsole($"Cleared spawn menu part override for unit blueprint {unitBlueprint} socket {socket}", true);
                                socketOverrides.Remove(socket);
                            }
                            else
                            {
                                QuantumConsole.Instance.LogToConsole($"No override for blueprint {unitBlueprint} socket {socket} registered, nothing to clear", true);
                            }
                        }
                    }
                    else
                    {
                        QuantumConsole.Instance.LogToConsole($"No override for blueprint {unitBlueprint} registered, nothing to clear", true);
                    }
                }
            }

            // The remaining overrides are printed and an open spawn menu is regenerated, even when
            // nothing was cleared.
            SpawnOverridesPrint();

            if (CIViewInternalCombatSpawn.ins.IsEntered())
            {
                CIViewInternalCombatSpawn.ForceRegenerate();
            }
        }

        #endregion
    }
}
