/*
 * Fires scheduled weapon attacks once the combat simulation clock passes their start time. Execute
 * walks the scheduled-attack action entities and resolves each one's parent action, equipment
 * part, activation subsystem and owning unit. It hands a beam subsystem to ProcessBeam and a
 * projectile subsystem to ProcessProjectiles, then marks the scheduled action completed and
 * disposed unless it has to keep running. A beam is one combat entity: it is created on a start
 * flag, re-aimed every tick while persistent, and destroyed on an end flag. Projectiles are new
 * combat entities built by CreateProjectile and then given damage, penetration, body-asset and
 * guided or ballistic movement data.
 */
using System.Collections.Generic;
using Entitas;
using UnityEngine;
using PhantomBrigade;
using PhantomBrigade.Data;
using PhantomBrigade.Functions.Equipment;
using PhantomBrigade.Overworld.Systems;

namespace PhantomBrigade.Combat.Systems
{
    /// <summary>
    /// Reacts to the combat context's simulation time being set, so scheduled attacks are only
    /// checked on ticks where the clock changes. Iteration state lives in the reused buffer, while
    /// the damage-stat rounding flags are static and shared by every instance.
    /// </summary>
    public class ScheduledAttackSystem : ReactiveSystem<CombatEntity>
    {
        /// <summary>
        /// Scheduled attacks that have a start time and are neither disposed nor destroyed. Setting
        /// isDisposed in Execute takes an entity out of this group, so a handled attack is not seen
        /// again on later ticks.
        /// </summary>
        readonly IGroup<ActionEntity> attacksGroup;

        readonly CombatContext combat;

        /// <summary>
        /// Reused on every Execute to hold the group's entities, so a tick does not allocate a new
        /// list.
        /// </summary>
        List<ActionEntity> actionBuffer = new List<ActionEntity>();

        int savedOwnerID = IDUtility.invalidID;
        int savedPartID = IDUtility.invalidID;

        /// <summary>
        /// Result of ProcessBeam that Execute applies to its own dispose decision. NoChange keeps
        /// the default, which disposes only non-persistent attacks. ForceTrue disposes even a
        /// persistent beam, and ForceFalse keeps a just-started beam alive even though it was not
        /// yet persistent when Execute read its flag.
        /// </summary>
        enum DisposeRequest
        {
            NoChange,
            ForceTrue,
            ForceFalse
        }

        public ScheduledAttackSystem (Contexts contexts) : base(contexts.combat)
        {
            combat = contexts.combat;

            attacksGroup = contexts.action.GetGroup(ActionMatcher.AllOf(ActionMatcher.ScheduledAttack, ActionMatcher.StartTime).NoneOf(ActionMatcher.Disposed, ActionMatcher.Destroyed));
        }

        /// <summary>
        /// The collector fires on the SimulationTime component, which is how this system gets its
        /// per-tick cadence.
        /// </summary>
        protected override ICollector<CombatEntity> GetTrigger(IContext<CombatEntity> context)
        {
            return context.CreateCollector(CombatMatcher.SimulationTime);
        }

        /// <summary>
        /// Checks the context-level unique simulation time rather than the triggering entity, so a
        /// batch is kept only while the clock component still exists.
        /// </summary>
        protected override bool Filter(CombatEntity entity)
        {
            return combat.hasSimulationTime;
        }

        /// <summary>
        /// Iterates a snapshot of due attacks. Each one passes a chain of lookups (parent action,
        /// part, subsystem, blueprint blocks, validity, owner), and a failure at any link marks
        /// that attack for disposal without stopping the loop. A successful chain dispatches to the
        /// beam or projectile path. The final block turns the dispose decision into the completed
        /// and disposed flags.
        /// </summary>
        protected override void Execute(List<CombatEntity> entities)
        {
            // Nothing fires while the simulation is paused or no game is loaded. Due attacks stay
            // in the group and fire on the first tick after simulation resumes, with a larger
            // overshoot.
            if (!combat.Simulating || !IDUtility.IsGameLoaded())
                return;

            float currentTime = combat.simulationTime.f;

            // Iterating a filled copy matters because setting isDisposed later in the loop removes
            // entities from the live group.
            var attackList = attacksGroup.GetEntities(actionBuffer);

            for (int i = 0; i < attackList.Count; i++)
            {
                var subAction = attackList[i];
                // The comparison is strict. An attack scheduled at 2.0 is skipped on a tick where
                // the time is exactly 2.0 and fires on the next tick, so the overshoot used for
                // projectile placement is always positive.
                if (currentTime <= subAction.startTime.f || subAction.CompletedAction)
                    continue;

                // A one-shot attack is disposed after this tick by default. A persistent one, such
                // as an ongoing beam, survives unless a branch below forces disposal.
                bool disposeAction = !subAction.ScheduledAttackPersistent;

                // The scheduled attack only refers to its parent by ID. A parent that no longer
                // exists, or has no active equipment part, leaves nothing to fire with.
                var action = IDUtility.GetActionEntity(subAction.scheduledAttack.parentActionID);
                if (action == null || !action.hasActiveEquipmentPart)
                {
                    disposeAction = true;
                }
                else
                {
                    var part = IDUtility.GetEquipmentEntity(action.activeEquipmentPart.equipmentID);
                    if (part == null || !part.hasPartParentUnit || !part.hasPrimaryActivationSubsystem)
                    {
                        disposeAction = true;

                        Debug.LogWarning($"Skipping scheduled attack on action {IDUtility.ToLog(action)} as part E-ID {action.activeEquipmentPart.equipmentID} wasn't found, wasn't under a unit or has no primary activation subsystem");
                    }
                    else
                    {
                        // A part fires through its primary activation subsystem, and that
                        // subsystem's blueprint decides between beam and projectile handling.
                        var subsystem = IDUtility.GetEquipmentEntity(part.primaryActivationSubsystem.equipmentID);
                        if (subsystem == null || !subsystem.hasSubsystemParentPart)
                        {
                            disposeAction = true;

                            Debug.LogWarning($"Skipping scheduled attack on action {IDUtility.ToLog(action)} as subsystem E-ID {part.primaryActivationSubsystem.equipmentID} wasn't found or wasn't under a part");
                        }
                        else
                        {
                            // Pre-processed blueprint blocks. A subsystem has a beam block, a
                            // projectile block or neither, and beam is checked first below.
                            var subsystemBlueprint = subsystem.dataLinkSubsystem.data;

                            var activationData = subsystemBlueprint.activationProcessed;
                            var projectileData = subsystemBlueprint.projectileProcessed;
                            var beamData = subsystemBlueprint.beamProcessed;

                            if (activationData == null)
                            {
                                Debug.LogWarning("Skipping scheduled attack on action " + IDUtility.ToLog(action) + " | Couldn't find activation block on subsystem blueprint " + subsystemBlueprint.key);
                                // This attack is disposed without firing; later attacks in the
                                // list are still processed.
                                disposeAction = true;
                            }
                            else if (!DataHelperAction.IsValid(action, true))
                            {
                                // The parent action stopped being valid, so the part's active flag
                                // is cleared here because the end-of-attack step will never run.
                                disposeAction = true;

                                // Turn off parts that stopped having their action executed
                                part.isActive = false;
                            }
                            else
                            {
                                // The owner is resolved separately from the part's parent unit
                                // because both fire paths need the combat entity for its view,
                                // position and side.
                                var owner = IDUtility.GetCombatEntity(action.actionOwner.combatID);
                                if (owner == null)
                                {
                                    disposeAction = true;
                                }
                                else if (beamData != null)
                                {
                                    // ProcessBeam can both keep and end an attack, so its answer
                                    // overrides the default decision instead of being combined
                                    // with it.
                                    var disposeRequest = ProcessBeam(currentTime, owner, part, subAction, action);

                                    if (disposeRequest == DisposeRequest.ForceTrue)
                                    {
                                        disposeAction = true;
                                    }
                                    else if (disposeRequest == DisposeRequest.ForceFalse)
                                    {
                                        disposeAction = false;
                                    }
                                }
                                else if (projectileData != null)
                                {
                                    // The projectile path returns nothing, so disposal follows the
                                    // persistence flag read above. A one-shot volley is disposed
                                    // after this tick even if ProcessProjectiles returned early
                                    // without firing.
                                    ProcessProjectiles(currentTime, owner, part, subAction, action);
                                }
                                else
                                {
                                    Debug.LogWarning("Skipping scheduled attack on action " + IDUtility.ToLog(action) + ": part " + part.dataKeyPartPreset.s + " / subsystem " + subsystemBlueprint.key + " have no beam or projectile data blocks");
                                    disposeAction = true;
                                }
                            }
                        }
                    }
                }

                // Completed and disposed are set together. Disposed removes the entity from the
                // group, and Completed also stops it in the earlier check if it is still in the
                // snapshot.
                if (disposeAction)
                {
                    subAction.CompletedAction = true;
                    subAction.isDisposed = true;
                }
            }
        }

        /// <summary>
        /// Works out per-projectile damage from the part's cached weapon stats and applies the
        /// owning unit's wpn_damage_offset as a fraction. Only damage, impact and concussion are
        /// scaled; heat and stagger are not. With damage 100 and offset -0.25, damage becomes 75.
        /// With offset -1.5 it would be -50 and is clamped to 0. Status buildup comes from the
        /// projectile's own data link, or for beams from the parent subsystem's beam block. The
        /// other overload applies rounding and attaches the components.
        /// </summary>
        public static void AddInflictedDamageComponents(EquipmentEntity part, CombatEntity projectile, PersistentEntity unitPersistentSource)
        {
            if (projectile == null)
                return;

            float damage = DataHelperStats.GetCachedStatForPart("wpn_damage", part);
            float impact = DataHelperStats.GetCachedStatForPart("wpn_impact", part);
            float concussion = DataHelperStats.GetCachedStatForPart("wpn_concussion", part);
            float heat = DataHelperStats.GetCachedStatForPart("wpn_heat", part);
            float stagger = DataHelperStats.GetCachedStatForPart("wpn_stagger", part);

            if (unitPersistentSource != null)
            {
                var damageOffset = DataHelperStats.GetCachedStatForUnit("wpn_damage_offset", unitPersistentSource, false, false);
                // An offset that is roughly zero leaves the values untouched and skips three
                // multiplications that would not change them.
                if (!damageOffset.RoughlyEqual(0f))
                {
                    damage = Mathf.Max(0f, damage + damage * damageOffset);
                    impact = Mathf.Max(0f, impact + impact * damageOffset);
                    concussion = Mathf.Max(0f, concussion + concussion * damageOffset);
                }
            }

            string statusKey = null;
            float statusAmount = 0f;

            // Projectiles carry their projectile block directly. Beam entities only carry a parent
            // subsystem ID, so the branch below reads buildup from the subsystem's beam block.
            if (projectile.hasDataLinkSubsystemProjectile)
            {
                var projData = projectile.dataLinkSubsystemProjectile.data;
                if (projData.statusBuildup != null)
                {
                    var bk = projData.statusBuildup;
                    statusKey = bk.key;
                    statusAmount = bk.amount;

                    // An optional stat name scales the buildup. With amount 10 and a multiplier
                    // stat of 1.5, the projectile carries 15.
                    if (!string.IsNullOrEmpty(bk.statMultiplier))
                    {
                        float mult = DataHelperStats.GetCachedStatForPart(bk.statMultiplier, part);
                        statusAmount *= mult;
                    }
                }
            }
            else if (projectile.hasParentSubsystem)
            {
                var parentSub = IDUtility.GetEquipmentEntity(projectile.parentSubsystem.equipmentID);
                if (parentSub != null && parentSub.hasDataLinkSubsystem)
                {
                    var subData = parentSub.dataLinkSubsystem.data;
                    if (subData?.beamProcessed?.statusBuildup != null)
                    {
                        var bk = subData.beamProcessed.statusBuildup;
                        statusKey = bk.key;
                        statusAmount = bk.amount;

                        if (!string.IsNullOrEmpty(bk.statMultiplier))
                        {
                            float mult = DataHelperStats.GetCachedStatForPart(bk.statMultiplier, part);
                            statusAmount *= mult;
                        }
                    }
                }
            }

            AddInflictedDamageComponents(projectile, damage, impact, concussion, heat, stagger, statusKey, statusAmount);
        }

        /// <summary>
        /// Set on the first damage application so that stat rounding settings are read from data
        /// only once per run. Data reloaded later is not picked up.
        /// </summary>
        static bool statRoundingInitialized = false;

        /// <summary>
        /// The flag is raised before the lookups, so this runs at most once. A stat entry that is
        /// missing counts as not rounded.
        /// </summary>
        static void InitializeStatRounding()
        {
            statRoundingInitialized = true;

            var damageInfo = DataMultiLinker<DataContainerUnitStat>.GetEntry("wpn_damage", true);
            statRoundingDamage = damageInfo != null && damageInfo.rounded;

            var impactInfo = DataMultiLinker<DataContainerUnitStat>.GetEntry("wpn_impact", true);
            statRoundingImpact = impactInfo != null && impactInfo.rounded;

            var concussionInfo = DataMultiLinker<DataContainerUnitStat>.GetEntry("wpn_concussion", true);
            statRoundingConcussion = concussionInfo != null && concussionInfo.rounded;

            var heatInfo = DataMultiLinker<DataContainerUnitStat>.GetEntry("wpn_heat", true);
            statRoundingHeat = heatInfo != null && heatInfo.rounded;

            var staggerInfo = DataMultiLinker<DataContainerUnitStat>.GetEntry("wpn_stagger", true);
            statRoundingStagger = staggerInfo != null && staggerInfo.rounded;
        }

        static bool statRoundingDamage;
        static bool statRoundingImpact;
        static bool statRoundingConcussion;
        static bool statRoundingHeat;
        static bool statRoundingStagger;

        /// <summary>
        /// Rounds each stat whose definition says it is rounded, then attaches a component only for
        /// strictly positive values. A rounded damage of 0.4 becomes 0, so no damage component is
        /// added. A value of 12.6 becomes 13. Null projectiles, which CreateProjectile returns when
        /// data is missing, are ignored. Buildup needs both a positive amount and a non-empty key.
        /// </summary>
        public static void AddInflictedDamageComponents(CombatEntity projectile, float damage, float impact, float concussion, float heat, float stagger,
            string statusBuildupKey = null, float statusBuildupAmount = 0f)
        {
            if (projectile == null)
                return;

            if (!statRoundingInitialized)
                InitializeStatRounding();

            if (statRoundingDamage)
                damage = Mathf.RoundToInt(damage);
            if (damage > 0f)
                projectile.AddInflictedDamage(damage);

            if (statRoundingImpact)
                impact = Mathf.RoundToInt(impact);
            if (impact > 0f)
                projectile.AddInflictedImpact(impact);

            if (statRoundingConcussion)
                concussion = Mathf.RoundToInt(concussion);
            if (concussion > 0f)
                projectile.AddInflictedConcussion(concussion);

            if (statRoundingHeat)
                heat = Mathf.RoundToInt(heat);
            if (heat > 0f)
                projectile.AddInflictedHeat(heat);

            if (statRoundingStagger)
                stagger = Mathf.RoundToInt(stagger);
            if (stagger > 0f)
                projectile.AddInflictedStagger(stagger);

            if (statusBuildupAmount > 0f && !string.IsNullOrEmpty(statusBuildupKey))
                projectile.AddInflictedBuildup(statusBuildupKey, statusBuildupAmount);
        }

        (Vector3 position, Transform transform) GetFiringPoint(IUnitVisualManager visualManager, CombatEntity owner, EquipmentEntity part, EquipmentEntity subsystem)
        {
            // The unit's center point is the fallback when the subsystem has no activation visual
            // or no transform can be found.
            var firingPointPosition = owner.GetCenterPoint();
            var activationData = subsystem.dataLinkSubsystem.data.activationProcessed;
            var activationVisual = activationData?.visual;
            if (activationData == null || activationVisual == null)
                return (firingPointPosition, null);

            // The default socket comes from where the part is mounted on the unit, and the default
            // hardpoint from where the subsystem sits on the part. Non-empty visual overrides
            // replace either one.
            string socket = part.partParentUnit.socket;
            string hardpoint = subsystem.subsystemParentPart.hardpoint;

            if (!string.IsNullOrEmpty(activationVisual.localSocketOverride))
                socket = activationVisual.localSocketOverride;

            if (!string.IsNullOrEmpty(activationVisual.localHardpointOverride))
                hardpoint = activationVisual.localHardpointOverride;

            Transform transform = null;
            // A local transform override builds a custom transform on the socket from explicit
            // position, rotation and root. Otherwise the named hardpoint transform on the socket
            // is looked up.
            if (activationVisual.localTransformOverride != null)
            {
                var ltOverride = activationVisual.localTransformOverride;
                transform = visualManager.GetFXTransformCustom(socket, ltOverride.position, ltOverride.rotation, ltOverride.root);
            }
            else
            {
                transform = visualManager.GetFXTransform(socket, hardpoint);
            }

            // When no transform is found the warning is only logged. Callers get the center point
            // and a null transform, and fall back to a default forward direction.
            if (transform != null)
                firingPointPosition = transform.position;
            else
                Debug.LogWarning($"Failed to find firing transform for equipment {IDUtility.ToLog(part)} using socket/hardpoint {socket}/{hardpoint}");

            return (firingPointPosition, transform);
        }

        /// <summary>
        /// Spawns the activation visuals for a shot. The local effect needs a firing transform and
        /// follows its forward direction. The root effect is placed at the unit's view transform
        /// and faces the flattened target direction. For non-friendly units each effect uses its
        /// enemy key or hue when that is set, and the default otherwise. An empty key spawns
        /// nothing.
        /// </summary>
        void TriggerActivationEffects(DataBlockSubsystemActivation_V2 activationData, Transform combatViewTransform, Transform firingTransform, bool friendly, Vector3 targetDirection)
        {
            var activationVisual = activationData?.visual;
            if (activationVisual != null)
            {
                if (activationData.visual.local != null && firingTransform != null)
                {
                    var assetData = activationVisual.local;
                    var assetKey = friendly || string.IsNullOrEmpty(assetData.keyEnemy) ? assetData.key : assetData.keyEnemy;
                    var assetFXColorData = friendly || assetData.hueOffsetEnemy == null ? assetData.hueOffset : assetData.hueOffsetEnemy;
                    if (!string.IsNullOrEmpty(assetKey))
                        AssetPoolUtility.ActivateInstance(assetKey, firingTransform.position, firingTransform.forward, assetData.scale, null, true, false, false, false, assetFXColorData, null, -1f);
                }

                if (activationData.visual.root != null)
                {
                    var assetData = activationVisual.root;
                    var assetKey = friendly || string.IsNullOrEmpty(assetData.keyEnemy) ? assetData.key : assetData.keyEnemy;
                    var assetFXColorData = friendly || assetData.hueOffsetEnemy == null ? assetData.hueOffset : assetData.hueOffsetEnemy;
                    if (!string.IsNullOrEmpty(assetKey))
                        AssetPoolUtility.ActivateInstance(assetKey, combatViewTransform.position, targetDirection.FlattenAndNormalize(), assetData.scale, null, true, false, false, false, assetFXColorData, null, -1f);
                }
            }
        }

        /// <summary>
        /// Runs the beam state machine from the scheduled action's flags. A Start tick creates the
        /// beam entity and switches the action to persistent. Every persistent tick re-aims the
        /// beam toward the target. An End tick destroys the beam and asks for disposal. Start,
        /// persistent update and End can all run on the same call in that order. Every failed
        /// precondition returns ForceTrue so a broken beam cannot linger.
        /// </summary>
        DisposeRequest ProcessBeam(float currentTime, CombatEntity unitCombatParent, EquipmentEntity part, ActionEntity subAction, ActionEntity parentAction)
        {
            var disposeResponse = DisposeRequest.NoChange;

            var unitGameObject = unitCombatParent.combatView.view.gameObject;
            if (unitGameObject == null)
                return DisposeRequest.ForceTrue;

            var visualManager = unitGameObject.GetComponentInChildren<IUnitVisualManager>();
            if (visualManager == null)
                return DisposeRequest.ForceTrue;

            if (!parentAction.hasTargetedPointFinal)
            {
                Debug.LogWarning("Failed to fire action " + IDUtility.ToLog(parentAction) + ": Action has no final targeted point");
                return DisposeRequest.ForceTrue;
            }

            if (!parentAction.hasActiveEquipmentPart)
            {
                Debug.LogWarning("Failed to fire action " + IDUtility.ToLog(parentAction) + ": Action has no attached subsystem ID");
                return DisposeRequest.ForceTrue;
            }

            var subsystem = IDUtility.GetEquipmentEntity(part.primaryActivationSubsystem.equipmentID);
            if (subsystem == null || !subsystem.hasSubsystemParentPart)
            {
                Debug.LogWarning($"Skipping to fire action {IDUtility.ToLog(parentAction)} as subsystem E-ID {part.primaryActivationSubsystem.equipmentID} wasn't found or wasn't under a part {IDUtility.ToLog(part)}");
                return DisposeRequest.ForceTrue;
            }

            var subsystemBlueprint = subsystem.dataLinkSubsystem.data;

            var activationData = subsystemBlueprint.activationProcessed;
            var beamData = subsystemBlueprint.beamProcessed;

            if (activationData == null || beamData == null)
            {
                Debug.LogWarning("Failed to fire action " + IDUtility.ToLog(parentAction) + ": Couldn't find required data blocks on subsystem blueprint " + subsystemBlueprint.key + " | Activation: " + activationData.ToStringNullCheck() + " | Beam: " + beamData.ToStringNullCheck());
                return DisposeRequest.ForceTrue;
            }

            // End is checked after Start, so an attack with both flags ends with the part
            // inactive.
            if (subAction.ScheduledAttackStart)
            {
                part.isActive = true;
            }

            if (subAction.ScheduledAttackEnd)
            {
                part.isActive = false;
            }

            int level = part.level.i;

            // Beam setup only happens once. Clearing the start flag and setting persistent below
            // keeps later ticks from creating a second beam.
            if (subAction.ScheduledAttackStart)
            {
                var owner = IDUtility.GetLinkedPersistentEntity(unitCombatParent);
                CombatStatUtility.TryIncrementStat("projectiles_fired", owner, 1f);

                var beamEntity = combat.CreateEntity();
                beamEntity.ReplaceCreationTime(currentTime);
                beamEntity.ReplaceParentPart(part.id.id);
                beamEntity.ReplaceParentSubsystem(subsystem.id.id);
                beamEntity.ReplaceOwnerEntity(unitCombatParent.id.id);
                beamEntity.ReplaceBeamEmitter(unitCombatParent.id.id);
                // The damage tick accumulator starts at zero on the new beam entity.
                beamEntity.ReplaceBeamDamageTickAccumulator(0);
                beamEntity.ReplaceLevel(level);

                float beamRange = DataHelperStats.GetCachedStatForPart("wpn_range_max", part);
                float beamDamageCoverageRadius = DataHelperStats.GetCachedStatForPart("wpn_damage_radius", part);
                float beamBuildupFillRate = DataHelperStats.GetCachedStatForPart("wpn_damage_buildup", part);
                // Rotation speed comes from the weapon speed stat with a floor of 1, so a zero or
                // missing stat still turns the beam.
                float beamRotationSpeed = Mathf.Max(1f, DataHelperStats.GetCachedStatForPart("wpn_speed", part));

                beamEntity.ReplaceBeamStats(beamRange, beamDamageCoverageRadius, beamBuildupFillRate, beamRotationSpeed, beamData.reflectionAngleLimit);

                AddInflictedDamageComponents(part, beamEntity, owner);

                // The parent action records the beam entity's ID. The persistent and End blocks
                // find the beam only through this link.
                parentAction.ReplaceOwnedCombatEntity(beamEntity.id.id);

                subAction.ScheduledAttackStart = false;
                subAction.ScheduledAttackPersistent = true;
                // The attack was not persistent when Execute read it, so ForceFalse is needed to
                // stop it being disposed right after it starts.
                disposeResponse = DisposeRequest.ForceFalse;

                bool friendly = CombatUIUtility.IsUnitFriendly(unitCombatParent);
                Vector3 finalTargetPoint = parentAction.targetedPointFinal.VPlusOffset;
                var firingPoint = GetFiringPoint(visualManager, unitCombatParent, part, subsystem);
                Vector3 firingPointPosition = firingPoint.position;
                Transform firingTransform = firingPoint.transform;
                Vector3 beamFiringDirection = (finalTargetPoint - firingPointPosition).normalized;

                TriggerActivationEffects(activationData, unitGameObject.transform, firingTransform, friendly, beamFiringDirection);
            }

            if (subAction.ScheduledAttackPersistent && parentAction.hasTargetedPointFinal)
            {
                var firingPoint = GetFiringPoint(visualManager, unitCombatParent, part, subsystem);
                Vector3 firingPointPosition = firingPoint.position;
                Transform firingTransform = firingPoint.transform;

                Vector3 finalTargetPoint = parentAction.targetedPointFinal.VPlusOffset;
                // The beam's end point keeps the distance to the target but uses the rate-limited
                // direction. With the target 40 units away, the emission ends 40 units along the
                // turned direction, short of or beside the target until the sweep catches up.
                var estimatedTargetDistance = Vector3.Distance(finalTargetPoint, firingPointPosition);
                var finalDirection = Utilities.GetDirection(firingPointPosition, finalTargetPoint);
                // The beam turns at most 5 degrees per tick from the firing transform's forward
                // toward the target, so it sweeps rather than snapping. Without a firing transform
                // the direction to the target is used as the starting forward.
                var firingForward = firingTransform != null ? firingTransform.forward : finalDirection;
                var estimatedFinalDirection = Quaternion.RotateTowards(Quaternion.LookRotation(firingForward), Quaternion.LookRotation(finalDirection), 5f) * Vector3.forward;
                Vector3 estimatedEffectOrigin = firingPointPosition + estimatedFinalDirection * estimatedTargetDistance;

                // Update persistent beam position
                var beamEntity = parentAction.hasOwnedCombatEntity ? IDUtility.GetCombatEntity(parentAction.ownedCombatEntity.combatID) : null;
                // A beam entity destroyed elsewhere is treated as finished, so the scheduled
                // action is disposed instead of updating nothing.
                if (beamEntity != null)
                {
                    beamEntity.ReplaceEnergyBeamEmission(firingPointPosition, estimatedEffectOrigin);
                    // Records the unit position, the un-offset target point and the time of this
                    // beam update on the parent action.
                    parentAction.ReplacePreviousAttackPoint(unitCombatParent.position.v, parentAction.targetedPointFinal.v, currentTime);
                }
                else
                    disposeResponse = DisposeRequest.ForceTrue;
            }

            // The end tick destroys the beam entity through the parent action's link and always
            // asks for disposal, even when the beam was already gone.
            if (subAction.ScheduledAttackEnd)
            {
                if (parentAction.hasOwnedCombatEntity)
                {
                    var beamEntity = IDUtility.GetCombatEntity(parentAction.ownedCombatEntity.combatID);
                    if (beamEntity != null)
                    {
                        beamEntity.isDestroyed = true;
                    }
                }

                disposeResponse = DisposeRequest.ForceTrue;
            }

            return disposeResponse;
        }

        void SaveLastAction(CombatEntity owner, EquipmentEntity part, ActionEntity subAction, ActionEntity parentAction)
        {
        }

        /// <summary>
        /// Fires one volley for a projectile subsystem. It checks view, owner, subsystem and
        /// blueprint blocks, finds the firing point and target, and may cancel if the target is
        /// already down. It then leads a moving target, plays launch effects, light and sound, and
        /// creates one projectile per fragment, each with damage, penetration and body-asset data.
        /// Every early return leaves disposal to Execute, which still disposes a one-shot attack.
        /// </summary>
        void ProcessProjectiles(float currentTime, CombatEntity owner, EquipmentEntity part, ActionEntity subAction, ActionEntity parentAction)
        {
            var unitGameObject = owner.combatView.view.gameObject;
            if (unitGameObject == null)
                return;

            var visualManager = unitGameObject.GetComponentInChildren<IUnitVisualManager>();
            if (visualManager == null)
                return;

            // The parent action is checked here as well as by Execute because ProcessProjectiles
            // takes it as a parameter.
            if (parentAction == null)
                return;

            var mappedUnit = IDUtility.GetLinkedPersistentEntity(owner);
            if (mappedUnit == null)
            {
                Debug.LogWarning("Failed to fire action " + IDUtility.ToLog(parentAction) + ": No owner present");
                return;
            }

            if (!part.hasPrimaryActivationSubsystem)
            {
                Debug.LogWarning("Failed to fire action " + IDUtility.ToLog(parentAction) + ": Part has no attached activation subsystem");
                return;
            }

            int subsystemID = part.primaryActivationSubsystem.equipmentID;

            var subsystem = IDUtility.GetEquipmentEntity(subsystemID);
            if (subsystem == null)
            {
                Debug.LogWarning($"Failed to fire action {IDUtility.ToLog(parentAction)}: Couldn't find subsystem dependency with ID {subsystemID}");
                return;
            }

            var subsystemBlueprint = subsystem.dataLinkSubsystem.data;

            var activationData = subsystemBlueprint.activationProcessed;
            var projectileData = subsystemBlueprint.projectileProcessed;

            if (activationData == null || projectileData == null)
            {
                Debug.LogWarning("Failed to fire action " + IDUtility.ToLog(parentAction) + ": Couldn't find required data blocks on subsystem blueprint " + subsystemBlueprint.key + " | Activation: " + activationData.ToStringNullCheck() + " | Projectile: " + projectileData.ToStringNullCheck());
                return;
            }

            // Only the unit class matters here. Units that are not mechs get an extra tank-weapon
            // audio parameter when the activation sound plays.
            bool unitMech = string.Equals(UnitClassKeys.mech, mappedUnit.dataKeyUnitClass.s);

            int level = part.level.i;

            var firingPoint = GetFiringPoint(visualManager, owner, part, subsystem);
            var firingPointPosition = firingPoint.position;
            var firingTransform = firingPoint.transform;

            // Without a firing transform, world forward becomes the aim reference.
            // CreateProjectile limits unguided shots to a cone around this forward direction.
            Vector3 firingPointForward = firingTransform != null ? firingTransform.forward : Vector3.forward;

            // An action with no final target point yet gets one computed here from the firing
            // point. Firing is abandoned only if that also fails.
            if (!parentAction.hasTargetedPointFinal && !CombatUtilities.UpdateTargetPointFinal(currentTime, firingPointPosition, parentAction))
            {
                Debug.LogWarning("Failed to fire action " + IDUtility.ToLog(parentAction) + ": Failed to find final targeted point");
                return;
            }

            var targetPosition = parentAction.targetedPointFinal.VPlusOffset;

            if (subAction.ScheduledAttackStart)
            {
                part.isActive = true;
            }

            if (subAction.ScheduledAttackEnd)
            {
                part.isActive = false;
            }

            // Stop firing if the target is down
            bool cancelFiringOnDeath = DataShortcuts.sim.partFiringCancellable;
            var friendly = CombatUIUtility.IsUnitFriendly(owner);
            var targetEntity = parentAction.hasTargetedEntity ? IDUtility.GetCombatEntity(parentAction.targetedEntity.combatID) : null;

            // Cancellation is only considered when the simulation setting allows it and the action
            // targets an entity. A target that has retreated, is hidden or is wrecked aborts the
            // shot. So does a crewed target whose pilot is missing, deceased or knocked out.
            // Uncrewed units are only checked for wrecking.
            if (cancelFiringOnDeath && targetEntity != null)
            {
                bool abortFiring = false;
                if (targetEntity.isRetreated || targetEntity.isHidden)
                {
                    abortFiring = true;
                }
                else
                {
                    var targetPersistent = IDUtility.GetLinkedPersistentEntity(targetEntity);
                    if (targetPersistent.isWrecked)
                    {
                        abortFiring = true;
                    }
                    else if (!targetEntity.isUnitUncrewed)
                    {
                        var pilot = IDUtility.GetLinkedPilot(targetPersistent);
                        if (pilot == null || pilot.isDeceased || pilot.isKnockedOut)
                            abortFiring = true;
                    }
                }

                if (abortFiring)
                {
                    return;
                }
            }

            // Projectile speed has a floor of 1 so flight-time divisions below stay finite.
            float projSpeed = Mathf.Max(1f, DataHelperStats.GetCachedStatForPart("wpn_speed", part));

            if (targetEntity != null)
            {
                // A live target with a position is aimed at its center point instead of the stored
                // targeted point.
                if (targetEntity.hasPosition)
                {
                    targetPosition = targetEntity.GetCenterPoint();
                }

                // Leading only happens for a moving target and a speed above 50. Slow projectiles
                // aim at the current position.
                if (targetEntity.hasVelocity && targetEntity.velocity.v.sqrMagnitude > 0f && projSpeed > 50f)
                {
                    // Shots aimed at the registered target point miss a moving target, so aim at a future position:
                    // > t = target_dist / projectile_speed
                    // > projectile_offset = target_velocity * t
                    // > shift the targeted point by projectile_offset

                    var t = targetPosition;
                    var td = targetEntity.velocity.v;
                    var modifier = friendly ? DataLinker<DataContainerSettingsSimulation>.data.targetVelocityModifierPlayer : DataLinker<DataContainerSettingsSimulation>.data.targetVelocityModifier;
                    var iterations = DataLinker<DataContainerSettingsSimulation>.data.targetTrackingIterations;
                    // Each pass measures the distance to the latest predicted point but offsets
                    // from the original position t, so the prediction settles instead of drifting.
                    // Example: distance 100, speed 200, target velocity (10,0,0), modifier 1. The
                    // first pass gives 0.5 s and a 5-unit offset, and the second pass uses the
                    // slightly different distance to the shifted point. With zero iterations the
                    // target center is used.
                    for (int iteration = 0; iteration < iterations; iteration++)
                    {
                        float targetDistance = (targetPosition - firingPointPosition).magnitude;
                        var projectileFlightTime = targetDistance / projSpeed;
                        var scaledTargetVelocity = td * (projectileFlightTime * modifier);
                        targetPosition = scaledTargetVelocity + t;
                    }
                }
            }

            Vector3 targetDirection = Utilities.GetDirection(firingPointPosition, targetPosition);

            TriggerActivationEffects(activationData, unitGameObject.transform, firingTransform, friendly, targetDirection);

            if (activationData.hitReaction != null)
            {
                // The firing unit gets a hit reaction pointing opposite the flattened shot
                // direction, applied at the firing point.
                CombatDamageSystem.OnImpactAnimation(owner, -targetDirection.FlattenAndNormalize(), firingPointPosition, null, null);
            }

            if (activationData.light != null)
            {
                // Light settings come from a shared entry found by key or from the block's custom
                // data. Lights colored by faction use the enemy color for non-friendly units. The
                // replay helper gets the same parameters as the live light.
                var lightData = activationData.light.shared ? DataMultiLinker<DataContainerEquipmentLight>.GetEntry(activationData.light.key, true) : activationData.light.custom;
                if (lightData != null)
                {
                    var color = !lightData.colorByFaction || friendly ? lightData.color : lightData.colorEnemy;
                    visualManager.IgniteWeaponLight(firingTransform, part.partParentUnit.socket, 
                        color, 
                        lightData.intensity, lightData.durationBuildup, lightData.durationStable, lightData.durationFade,
                        lightData.offset);

                    CombatReplayHelper.OnUnitLightWeapon(owner, part.partParentUnit.socket, 
                        firingTransform, 
                        color, 
                        lightData.intensity, lightData.durationBuildup, lightData.durationStable, lightData.durationFade,
                        lightData.offset);
                }
            }

            if (subAction.hasActivationSound)
            {
                AudioUtility.CreateLinkedAudioEvent(subAction.activationSound.s, firingTransform);
                if (!unitMech)
                {
                    AudioUtility.CreateLinkedAudioSyncUpdate("tank_weapon", 1f, firingTransform);
                }
            }

            // Main and delayed projectile creation is here

            int projectiles = 1;
            float fragmentationDelay = 0f;

            // A fragmentation block with a count above 1 turns one shot into that many
            // projectiles, and all of them are counted in the fired stat below.
            if (projectileData.fragmentation != null && projectileData.fragmentation.count > 1)
            {
                projectiles = projectileData.fragmentation.count;
            }

            // Delayed fragmentation only needs the time here. Each projectile gets a fragmentation
            // time from it.
            if (projectileData.fragmentationDelayed != null && projectileData.fragmentationDelayed.time > 0f && projectileData.fragmentationDelayed.count >= 1)
            {
                fragmentationDelay = projectileData.fragmentationDelayed.time;
            }
            
            CombatStatUtility.TryIncrementStat("projectiles_fired", mappedUnit, projectiles);

            // Only the scatter angle is computed here. Minimum angle and uniformity are passed as
            // 0, so CreateProjectile applies only random scatter for this path.
            var attackScatterAngle = ActionUtility.GetScatterAngleAtTime(owner, part, currentTime);
            var attackScatterInputs = new Vector3(attackScatterAngle, 0f, 0f);

            // Ticks are discrete, so a shot usually fires slightly after its start time. Example:
            // start 2.00 s, current 2.03 s and speed 300 place an unguided projectile 9 units
            // ahead, where it would have been if fired on time.
            float overshootTime = subAction.hasStartTime ? currentTime - subAction.startTime.f : 0f;
        
            bool guidedProjectiles = projectileData.guidanceData != null;
            bool damageDispersed = subsystemBlueprint.IsFlagPresent("damage_dispersed");

            // Penetration stats are floored to whole numbers, and a charge count of 0 or below
            // means no penetration component is attached.
            int projectilePenetration = Mathf.FloorToInt(DataHelperStats.GetCachedStatForPart("wpn_penetration_charges", part));
            int projectilePenetrationUnitCost = Mathf.FloorToInt(DataHelperStats.GetCachedStatForPart("wpn_penetration_unitcost", part));
            int projectilePenetrationGeomCost = Mathf.FloorToInt(DataHelperStats.GetCachedStatForPart("wpn_penetration_geomcost", part));
            float projectileDamageScaling = DataHelperStats.GetCachedStatForPart("wpn_penetration_damagek", part);
            bool projectilePenetrationPresent = projectilePenetration > 0;

            var projectileRicochet = DataHelperStats.GetCachedStatForPart("wpn_proj_ricochet", part);
            var projectileLifetime = DataHelperStats.GetCachedStatForPart("wpn_proj_lifetime", part);

            // The distribution's sample count is passed on as the scatter distribution parameter
            // of the scatter utility.
            int projectileSamples = projectileData.distribution != null ? projectileData.distribution.samples : 1;

            string bodyAssetKey = null;
            Vector3 bodyAssetScale = Vector3.one;
            bool bodyAssetPresent = false;
            DataBlockColorInterpolated bodyAssetColorOverride = null;

            if (projectileData.visual != null && projectileData.visual.body != null)
            {
                var bodyAsset = projectileData.visual.body;

                bodyAssetScale = projectileData.visual.body.scale;
                // Body scale is clamped to 0.75–4 on x and y and 0.5–4 on z. A configured (0.2, 1,
                // 10) becomes (0.75, 1, 4).
                bodyAssetScale = new Vector3(Mathf.Clamp(bodyAssetScale.x, 0.75f, 4f), Mathf.Clamp(bodyAssetScale.y, 0.75f, 4f), Mathf.Clamp( bodyAssetScale.z, 0.5f, 4f));


                bodyAssetKey = friendly || string.IsNullOrEmpty(bodyAsset.keyEnemy) ? bodyAsset.key : bodyAsset.keyEnemy;
                bodyAssetPresent = !string.IsNullOrEmpty(bodyAssetKey);
                bodyAssetColorOverride = friendly || bodyAsset.colorOverrideEnemy == null ? bodyAsset.colorOverride : bodyAsset.colorOverrideEnemy;
            }

            int subactionIndex = subAction.hasSubActionIndex ? subAction.subActionIndex.i : 0;
            // Packs the subaction index in x, 0 in y and the fragment count in z. CreateProjectile
            // reads x as the local index and z as the group size for uniform scatter, and stores x
            // and y on the projectile.
            Vector3Int projectileIndexBase = new Vector3Int(subactionIndex, 0, projectiles);

            for (int i = 0; i < projectiles; i++)
            {
                var projectile = CreateProjectile(owner, part, subsystem, subsystemBlueprint, parentAction, targetEntity, targetPosition, firingPointPosition, firingPointForward, level, friendly, projectileIndexBase, guidedProjectiles, attackScatterInputs, projectileSamples, projSpeed, currentTime, overshootTime, projectileLifetime, fragmentationDelay, damageDispersed, projectileRicochet);

                // Damage is attached after creation because the buildup lookup reads the
                // projectile's data link. The body asset comes after CreateProjectile has set the
                // primed flag it checks.
                AddInflictedDamageComponents(part, projectile, mappedUnit);

                if (projectilePenetrationPresent)
                    AttachProjectilePenetrationData(projectile, projectilePenetration, projectilePenetrationGeomCost, projectilePenetrationUnitCost, projectileDamageScaling);

                if (bodyAssetPresent)
                    AttachProjectileBodyAsset(projectile, bodyAssetKey, bodyAssetScale, bodyAssetColorOverride);

                // Inform parts listening to projectiles being fired that this part fired a projectile
                if (part != null)
                {
                    // The event passes the projectile's target unit, or whatever the invalid ID
                    // resolves to when the projectile was aimed at a position.
                    var targetUnit = IDUtility.GetCombatEntity(projectile.hasProjectileTargetEntity ? projectile.projectileTargetEntity.combatID : IDUtility.invalidID);
                    EquipmentUtility.OnPartEventTargeted(part, "on_wpn_fired", firingPointPosition, firingPointForward, targetPosition, targetUnit, projectile);
                }
            }
        }

        /// <summary>
        /// Returns a random direction inside a cone of scatterAngle degrees around targetDirection.
        /// The cone shape comes from the simulation's X/Y scalars and the distribution setting. A
        /// non-positive angle returns the input unchanged. The owner's rotation is only used as the
        /// base frame when targetDirection is zero.
        /// </summary>
        public static Vector3 GetScatteredDirection(CombatEntity owner, Vector3 targetDirection, float scatterAngle, int scatterDistribution, float scatterAngleMin)
        {
            if (scatterAngle <= 0f)
                return targetDirection;

            Quaternion ownerRotation = Quaternion.identity;
            if (owner != null)
            {
                if (owner.hasRotation)
                    ownerRotation = owner.rotation.q;
                else if (owner.hasFacing)
                    ownerRotation = Quaternion.LookRotation(owner.facing.v);
            }

            var data = DataShortcuts.sim;

            float xScalar = data.shotScatterXScalar;
            float yScalar = data.shotScatterYScalar;

            Quaternion scatterRotation = CombatUtilities.ScatterAngleXY(scatterAngle, xScalar, yScalar, scatterDistribution, scatterAngleMin);
            Quaternion pitchRotation = ownerRotation;

            Vector3 destinationDir = (targetDirection.sqrMagnitude > 0f ? Quaternion.LookRotation(targetDirection) : pitchRotation) * scatterRotation * Vector3.forward;
            return destinationDir;
        }

        /// <summary>
        /// Places a direction on a ring scatterAngle degrees around targetDirection at a fraction
        /// around the ring. Progress is turned into degrees, and its sine and cosine set the x and
        /// y Euler rotations. Progress 0 gives sin 0 and cos 1, a rotation about y by the full
        /// angle. Progress 0.25 gives a rotation about x by the full angle. A non-positive angle
        /// returns the input unchanged.
        /// </summary>
        public static Vector3 GetUniformDirection(CombatEntity owner, Vector3 targetDirection, float scatterAngle, float progressNormalized)
        {
            if (scatterAngle <= 0f)
                return targetDirection;

            Quaternion ownerRotation = Quaternion.identity;
            if (owner != null)
            {
                if (owner.hasRotation)
                    ownerRotation = owner.rotation.q;
                else if (owner.hasFacing)
                    ownerRotation = Quaternion.LookRotation(owner.facing.v);
            }

            float radians = 360f * progressNormalized;
            Vector2 scatterPoint = new Vector2(Mathf.Sin(radians * Mathf.Deg2Rad), Mathf.Cos(radians * Mathf.Deg2Rad));
            Quaternion scatterRotation = Quaternion.Euler(scatterPoint.x * scatterAngle, scatterPoint.y * scatterAngle, 0f);
            Quaternion pitchRotation = ownerRotation;

            Vector3 destinationDir = (targetDirection.sqrMagnitude > 0f ? Quaternion.LookRotation(targetDirection) : pitchRotation) * scatterRotation * Vector3.forward;
            return destinationDir;
        }

        /// <summary>
        /// Builds one projectile combat entity and returns it, or null when the blueprint has no
        /// projectile block. It chooses the launch direction (firing forward for guided shots; for
        /// others the aim limited toward the target and then scattered), sets transform, lifetime,
        /// collision, target and behavior flags from the projectile block, and finishes with guided
        /// or ballistic movement data. Velocity starts at zero and is set in the type-specific
        /// step.
        /// </summary>
        public static CombatEntity CreateProjectile(CombatEntity owner, EquipmentEntity partSource, EquipmentEntity subsystemSource, DataContainerSubsystem subsystemBlueprint, ActionEntity parentAction, CombatEntity targetEntity, Vector3 targetPoint, Vector3 firingPoint, Vector3 firingTransformForward,
            int level, bool friendly, Vector3Int projectileIndexes, bool guided, Vector3 scatterInputs, int scatterDistribution,
            float projSpeed, float currentTime, float overshootTime, float lifetime, float fragmentationDelay, bool damageDispersed, float ricochetChance)
        {
            if (subsystemBlueprint == null || subsystemBlueprint.projectileProcessed == null)
                return null;

            Vector3 finalDirection;

            if (guided)
            {
                finalDirection = firingTransformForward;
            }
            else
            {
                var lineToTargetRaw = targetPoint - firingPoint;
                var lineToTarget = lineToTargetRaw.normalized;

                // Unguided shots can turn from the firing transform's forward toward the target by
                // at most shotAimDeviationLimit degrees. With a limit of 30 and a target 50
                // degrees off, the shot leaves 30 degrees off forward, 20 degrees short of the
                // target.
                finalDirection = Quaternion.RotateTowards(Quaternion.LookRotation(firingTransformForward), Quaternion.LookRotation(lineToTarget), DataShortcuts.sim.shotAimDeviationLimit) * Vector3.forward;

                // When targeting scatter debugging is on, draws the line to the target, the actual
                // launch line scaled to the same length, and a three-axis cross at the target
                // point.
                if (DataShortcuts.uiDebug.showTargetingScatter)
                {
                    var uiDebug = DataShortcuts.uiDebug;
                    var asLength = uiDebug.lineLengthTargetPoint;
                    ShapesDrawer.DrawLine(firingPoint, targetPoint, uiDebug.colorDefaultBackground, -1f, uiDebug.timePersistent, null);
                    ShapesDrawer.DrawLine(firingPoint, firingPoint + (finalDirection * Vector3.Distance(firingPoint, targetPoint)), uiDebug.colorDefaultBlue, -1f, uiDebug.timePersistent, null);
                    ShapesDrawer.DrawLine(targetPoint + Vector3.down * asLength, targetPoint + Vector3.up * asLength, uiDebug.colorDefaultRed, -1f, uiDebug.timePersistent, null);
                    ShapesDrawer.DrawLine(targetPoint + Vector3.left * asLength, targetPoint + Vector3.right * asLength, uiDebug.colorDefaultRed, -1f, uiDebug.timePersistent, null);
                    ShapesDrawer.DrawLine(targetPoint + Vector3.back * asLength, targetPoint + Vector3.forward * asLength, uiDebug.colorDefaultRed, -1f, uiDebug.timePersistent, null);
                }
            }

            float scatterAngle = Mathf.Max(0f, scatterInputs.x);
            // The minimum angle is clamped to the range 0 to scatterAngle, and uniformity to 0–1.
            float scatterAngleMin = Mathf.Clamp(scatterInputs.y, 0f, scatterAngle);
            float scatterUniformity = Mathf.Clamp01(scatterInputs.z);

            if (scatterAngle > 0f)
            {
                finalDirection = GetScatteredDirection(owner, finalDirection, scatterAngle, scatterDistribution, scatterAngleMin);
            }

            if (scatterUniformity > 0f)
            {
                int projectileIndexLocal = projectileIndexes.x; // E.g. X out of Max
                int projectileIndexGroupSize = Mathf.Max(1, projectileIndexes.z);

                // Fully uniform scatter with a fixed ring and more than 3 projectiles keeps index
                // 0 on the aim line and spreads the rest around the ring. With a group of 5,
                // indices 1–4 get progress 0, 0.25, 0.5 and 0.75.
                if (scatterAngleMin >= scatterAngle && scatterUniformity >= 1f && projectileIndexGroupSize > 3)
                {
                    if (projectileIndexLocal > 0)
                    {
                        float progress = Mathf.Clamp01((projectileIndexLocal - 1) / ((float)projectileIndexGroupSize - 1));
                        finalDirection = GetUniformDirection(owner, finalDirection, scatterAngleMin, progress);
                    }
                }
                else
                {
                    // In the mixed case, progress is index over group size, the ring radius is
                    // random between the minimum and the full angle, and uniformity blends from
                    // the scattered direction toward the ring direction.
                    float progress = Mathf.Clamp01((float)projectileIndexLocal / (float)projectileIndexGroupSize);
                    float scatterCurrentMax = scatterAngleMin >= scatterAngle ? scatterAngleMin : Random.Range(scatterAngleMin, scatterAngle);
                    var uniformDirection = GetUniformDirection(owner, finalDirection, scatterCurrentMax, progress);

                    finalDirection = scatterUniformity >= 1f ? uniformDirection : Vector3.Lerp(finalDirection, uniformDirection, scatterUniformity);
                }
            }

            var newProjectile = Contexts.sharedInstance.combat.CreateEntity();

            var projData = subsystemBlueprint.projectileProcessed;
            newProjectile.AddDataLinkSubsystemProjectile(projData);

            if (partSource != null)
                newProjectile.AddParentPart(partSource.id.id);
            if (subsystemSource != null)
                newProjectile.AddParentSubsystem(subsystemSource.id.id);

            newProjectile.ReplaceScale(Vector3.one);

            newProjectile.ReplaceLevel(level);
            newProjectile.isOwnerAllied = friendly;

            var customFiringPoint = firingPoint;
            // Guided projectiles always start at the firing point. Unguided ones are pushed
            // forward by speed times overshoot so late ticks don't delay their arrival.
            if (!guided && overshootTime > 0f)
            {
                customFiringPoint = customFiringPoint + finalDirection * projSpeed * overshootTime;
            }

            var customFiringRotation = Quaternion.LookRotation(finalDirection);

            // Previous and current position and rotation are set to the same values so the first
            // movement step starts from the spawn point.
            newProjectile.ReplacePreviousPosition(customFiringPoint);
            newProjectile.ReplacePosition(customFiringPoint);
            newProjectile.ReplacePreviousRotation(customFiringRotation);
            newProjectile.ReplaceRotation(customFiringRotation);
            newProjectile.ReplaceFacing(finalDirection);
            newProjectile.ReplaceVelocity(Vector3.zero);

            newProjectile.ReplaceTimeToLive(lifetime);
            newProjectile.AddProjectileCollision(LayerMasks.projectileMask, 0f);

            if (fragmentationDelay > 0f)
            {
                // The fragmentation time is jittered by a factor of 0.85–1.10. A 2 s delay
                // fragments between 1.7 s and 2.2 s after currentTime.
                newProjectile.ReplaceFragmentationTime(currentTime + fragmentationDelay * Random.Range(0.85f, 1.10f));
            }

            if (owner != null)
            {
                newProjectile.ReplaceSourceEntity(owner.id.id);
            }

            if (parentAction != null)
                newProjectile.ReplaceParentAction(parentAction.id.id);

            // A projectile gets either a target entity or a fixed target position, never both.
            if (targetEntity != null)
                newProjectile.ReplaceProjectileTargetEntity(targetEntity.id.id);
            else
                newProjectile.ReplaceProjectileTargetPosition(targetPoint);

            newProjectile.ReplaceProjectileIndex(projectileIndexes.x, projectileIndexes.y);

            if (projData.falloff != null && projData.falloff.animated)
            {
                newProjectile.isProjectileFalloffAnimated = true;
            }

            if (projData.fuseProximity != null)
            {
                newProjectile.isProjectileProximityFuse = true;
            }

            if (projData.splashDamage != null)
            {
                newProjectile.isDamageSplash = true;
            }

            if (projData.splashImpact != null)
            {
                newProjectile.isImpactSplash = true;
                newProjectile.ImpactSplashOnDamage = projData.splashImpact.triggerOnDamage;
            }

            if (damageDispersed)
            {
                newProjectile.isDamageDispersed = true;
            }

            // Projectiles are primed from launch unless the range block deactivates them before
            // range or the proximity fuse keeps them inert until a hit.
            bool activeFromStart = true;
            if (projData.range != null && projData.range.deactivateBeforeRange)
            {
                activeFromStart = false;
            }
            else if (projData.fuseProximity != null && projData.fuseProximity.inertBeforeHit)
            {
                activeFromStart = false;
            }

            if (activeFromStart)
            {
                newProjectile.isProjectilePrimed = true;
            }

            AttachTypeSpecificProjectileData(newProjectile, owner, partSource, projData, firingPoint, finalDirection, projSpeed, targetPoint, ricochetChance);

            return newProjectile;
        }

        /// <summary>
        /// Shared static pool that supplies the rigidbodies for guided projectiles.
        /// </summary>
        public static ObjectPoolProvider<RigidbodyObjectPooled> rigidbodyPool = new ObjectPoolProvider<RigidbodyObjectPooled> {limit = -1};

        /// <summary>
        /// The method takes geometry cost before unit cost, while the component takes unit cost
        /// first, so the call reorders them. The remaining component fields start at 0, 0, 0 and
        /// the invalid ID.
        /// </summary>
        public static void AttachProjectilePenetrationData(CombatEntity projectile, int penetrationCharges, int penetrationGeomCost, int penetrationUnitCost, float penetrationDamageScaling)
        {
            projectile.AddProjectilePenetrationInfo(
                penetrationCharges, 
                penetrationUnitCost, penetrationGeomCost, penetrationDamageScaling,
                0, 0f, 0f, IDUtility.invalidID);
        }

        public static void AttachProjectileBodyAsset(CombatEntity projectile, 
            string bodyAssetKey,
            Vector3 bodyAssetScale,
            DataBlockColorInterpolated bodyAssetColorOverride)
        {
            // Scale is set before the asset instance is attached to the projectile.
            projectile.ReplaceScale(bodyAssetScale);
            AssetPoolUtility.AttachInstance(bodyAssetKey, projectile, true);

            var assetRoot = projectile.hasAssetLink ? projectile.assetLink.instance : null;
            bool instanceExists = assetRoot != null;
            if (instanceExists)
            {
                assetRoot.UpdateColors(null, bodyAssetColorOverride);
            }

            // Only primed projectiles set the effect helper's range to 1. A projectile that starts
            // inactive keeps the helper's default.
            if (projectile.isProjectilePrimed && instanceExists && assetRoot.fxHelperProjectile != null)
            {
                assetRoot.fxHelperProjectile.SetRange(1f);
            }

            CombatReplayHelper.OnProjectileTransform(projectile, true);
        }

        /// <summary>
        /// Sends guided projectiles to rigidbody setup and all others to ballistic setup. Guided
        /// projectiles get a target offset radius of 15, or the part's scatter radius stat when the
        /// simulation setting says to read it. They also inherit the firing unit's velocity, or its
        /// composite root's velocity for a non-root composite member.
        /// </summary>
        public static void AttachTypeSpecificProjectileData(CombatEntity projectile, CombatEntity owner, EquipmentEntity part, DataBlockSubsystemProjectile_V2 projectileData, Vector3 firingPoint, Vector3 finalDirection, float projSpeed, Vector3 targetPoint, float ricochetChance, Vector3 addedVelocity = default)
        {
            if (projectileData.guidanceData != null)
            {
                float projTargetOffsetRadius = 15f;
                if (part != null && DataShortcuts.sim.readGuidedScatterStat)
                {
                    projTargetOffsetRadius = DataHelperStats.GetCachedStatForPart("wpn_scatter_radius", part);
                }
                
                // Add the velocity of the firing unit (or of its composite root) to the projectile
                if (owner != null && (!owner.hasUnitCompositeLink || owner.hasUnitCompositeRoot) && owner.hasVelocity)
                {
                    var v = owner.velocity.v;
                    if (v != Vector3.zero)
                    {
                        var mss = owner.hasMovementSpeedCurrent ? owner.movementSpeedCurrent.f : 20f;
                        var vDir = v.normalized;
                        // Inherited velocity is capped at the unit's current movement speed, or 20
                        // when it has none. A unit moving at 30 with a current speed of 12 adds 12
                        // along its direction of travel.
                        var vMag = Mathf.Min(v.magnitude, mss);
                        var vFinal = vDir * vMag;
                        addedVelocity += vFinal;
                    }
                }
                else if (owner != null && owner.hasUnitCompositeLink)
                {
                    var composite = UnitUtilities.GetUnitCompositeRoot(owner.unitCompositeLink.compositeInstanceKey);
                    if (composite != null && composite.hasVelocity)
                    {
                        var v = composite.velocity.v;
                        if (v != Vector3.zero)
                        {
                            var mss = composite.hasMovementSpeedCurrent? composite.movementSpeedCurrent.f : 20f;
                            var vDir = v.normalized;
                            var vMag = Mathf.Min(v.magnitude, mss);
                            var vFinal = vDir * vMag;
                            addedVelocity += vFinal;
                        }
                    }
                }

                AttachGuidedProjectileData(projectile, projectileData, firingPoint, finalDirection, projSpeed, projTargetOffsetRadius, targetPoint, addedVelocity);
                return;
            }

            AttachBallisticProjectileData(projectile, projectileData, firingPoint, finalDirection, projSpeed, targetPoint, ricochetChance, addedVelocity);
        }

        /// <summary>
        /// Takes a rigidbody from the pool, launches it along finalDirection at a randomized speed
        /// plus inherited velocity, and stores it on the projectile as the authoritative body. It
        /// also sets up steering and pitch PID controllers, a random first target offset and
        /// starting values for the guidance components. It does nothing if the data has no guidance
        /// block or the pool returns nothing.
        /// </summary>
        public static void AttachGuidedProjectileData(CombatEntity projectile, DataBlockSubsystemProjectile_V2 projectileData, Vector3 firingPoint, Vector3 finalDirection, float projSpeed, float targetOffsetRadius, Vector3 targetPoint, Vector3 addedVelocity = default)
        {
            if (projectileData == null)
                return;

            var guidanceData = projectileData.guidanceData;
            if (guidanceData == null)
                return;

            var rigidbodyObject = rigidbodyPool.Get();
            if (rigidbodyObject == null)
            {
                Debug.LogWarning("Failed to get rigidbody for guided projectile from the pool");
                return;
            }
            
            // Velocity randomizer so that homing projectiles don't hit their target every time
            float projectileVelocityFactor = Random.Range(0.9f, 1.1f);
            // With speed 100 the launch speed falls between 90 and 110 before inherited velocity
            // is added.
            var finalVelocity = finalDirection * (projSpeed * projectileVelocityFactor);
            if (addedVelocity.sqrMagnitude > 0f)
            {
                finalVelocity += addedVelocity;
            }

            // Rigidbody - init options and transform
            var rb = rigidbodyObject.rb;
            rb.name = $"rb_({projectileData.parentSubsystem?.key ?? "unknown"}) ({IDUtility.ToLog(projectile)})";
            // Physics and collisions are off while the pooled body is moved to the firing point
            // and configured. Both are switched back on only after every value is set.
            rb.isKinematic = true;
            rb.detectCollisions = false;
            rb.position = firingPoint;

            var rbTransform = rigidbodyObject.rb.transform;
            rbTransform.position = firingPoint;
            rbTransform.forward = finalDirection;

            // Rigidbody - values
            rb.interpolation = RigidbodyInterpolation.Interpolate;
            rb.mass = guidanceData.rigidbodyMass;
            rb.drag = 0;
            rb.angularDrag = guidanceData.rigidbodyAngularDrag;
            rb.velocity = finalVelocity;
            rb.useGravity = false;
            // Rotation is frozen so the physics engine never turns the body; steering is handled
            // by the PID controllers.
            rb.constraints = RigidbodyConstraints.FreezeRotation;

            // Rigidbody - enable processing
            rb.isKinematic = false;
            rb.detectCollisions = true;

            // Entity - rigidbody and projectile properties
            projectile.AddAuthoritativeRigidbody(rigidbodyObject);
            projectile.ReplaceVelocity(finalVelocity);

            // Entity - initialize PID settings used for steering
            var dpSteering = new SimplePID();
            dpSteering.settings = guidanceData.steeringPID;

            var dpPitch = new SimplePID();
            // Without pitch PID settings, pitch uses the steering settings.
            dpPitch.settings = guidanceData.pitchPID != null ? guidanceData.pitchPID : guidanceData.steeringPID;

            // Make the first target point a random offset within a circle
            float targetOffsetAngle = Random.value * 2f * Mathf.PI;
            // The square root of a uniform value spreads offsets evenly over the circle's area. A
            // power other than 1, clamped to 0.1–16, reshapes that spread. A value of 0.25 gives
            // 0.5; with power 2 that becomes 0.25, so a radius of 15 yields an offset of 3.75.
            float targetOffsetFactor = Mathf.Sqrt(Random.value);
            var pr = guidanceData.inputTargetOffsetPower;
            if (!pr.RoughlyEqual(1f))
            {
                pr = Mathf.Clamp(pr, 0.1f, 16f);
                targetOffsetFactor = Mathf.Pow(targetOffsetFactor, pr);
            }
                
            targetOffsetFactor *= targetOffsetRadius;
            Vector2 targetOffsetSigns = new Vector2(targetOffsetFactor * Mathf.Cos(targetOffsetAngle), targetOffsetFactor * Mathf.Sin(targetOffsetAngle));

            // Entity - starting values for components that progress during flight
            projectile.ReplaceProjectileRigidbodyDriverInput(0, 0f, 1f);
            // Follow factors start from the firing height.
            projectile.ReplaceProjectileTargetFollowFactors(firingPoint.y, 0f);
            projectile.ReplaceProjectileStartPosition(firingPoint);
            projectile.ReplaceFlightInfo(0, 0f, firingPoint, firingPoint);
            projectile.ReplaceProjectileGuidancePID(dpSteering, dpPitch);
            projectile.ReplaceProjectileGuidanceProgress(0f);
            projectile.ReplaceProjectileGuidanceTargetBlend(0f);
            projectile.ReplaceProjectileGuidanceTargetOffset(targetOffsetSigns);
            projectile.ReplaceProjectileGuidanceTargetPosition(targetPoint);

            if (projectileData.guidanceAudio != null && !string.IsNullOrEmpty(projectileData.guidanceAudio.soundOnLaunch))
            {
                var guidanceAudioData = projectileData.guidanceAudio;
                AudioUtility.CreateLinkedAudioEvent(guidanceAudioData.soundOnLaunch, rbTransform);
                AudioUtility.CreateLinkedAudioSyncUpdate("missile_size", guidanceAudioData.syncSize, rbTransform);
                // The priming sound only plays at launch when the projectile is already primed and
                // a launch sound is configured.
                if (projectile.isProjectilePrimed && !string.IsNullOrEmpty(guidanceAudioData.soundOnPriming))
                {
                    AudioUtility.CreateLinkedAudioEvent(guidanceAudioData.soundOnPriming, rbTransform);
                }
            }
        }

        /// <summary>
        /// Sets up simple straight-line motion. When a ballistics block solves an arc for its
        /// lateral speed and peak height, the solved launch vector replaces both direction and
        /// speed. If no solution is found, the original direction and speed are kept. Inherited
        /// velocity then adds only its forward component.
        /// </summary>
        public static void AttachBallisticProjectileData(CombatEntity projectile, DataBlockSubsystemProjectile_V2 projectileData, Vector3 firingPoint, Vector3 finalDirection, float projSpeed, Vector3 targetPoint, float ricochetChance, Vector3 addedVelocity = default)
        {
            if (projectileData.ballistics != null)
            {
                var ballistics = projectileData.ballistics;
                bool gotBallisticArc = BallisticsUtility.SolveBallisticArcLateral(firingPoint, ballistics.lateralSpeed, targetPoint, ballistics.arcPeak, out var ballisticsDelta, out var gravity);

                if (gotBallisticArc)
                {
                    Debug.LogWarning($"Found a firing solution for {firingPoint}-{targetPoint} attack with max height of 30f and lat. speed of {projSpeed} | Angle: {Quaternion.LookRotation(ballisticsDelta.normalized).eulerAngles} | Gravity: {gravity}");
                    Debug.DrawLine(firingPoint, firingPoint + ballisticsDelta, Color.cyan, 10f);

                    // Ballistics solution replaces all velocity
                    finalDirection = ballisticsDelta.normalized;
                    projSpeed = ballisticsDelta.magnitude;
                }
                else
                {
                    Debug.LogWarning($"Failed to find a firing solution for {firingPoint}-{targetPoint} attack with max height of 30f and lat. speed of {projSpeed}");
                    Debug.DrawLine(firingPoint, targetPoint, Color.red, 10f);
                }
            }

            if (addedVelocity.sqrMagnitude > 0f)
            {
                // Only the part of the inherited velocity along the shot counts, and it is never
                // negative. Added velocity 10 at 60 degrees to the shot adds 5 to speed, and
                // moving away from the shot adds nothing.
                float factor = Vector3.Dot(addedVelocity.normalized, finalDirection);
                factor = Mathf.Clamp01(factor);
                projSpeed = projSpeed + factor * addedVelocity.magnitude;
            }

            projectile.ReplaceMovementSpeedCurrent(projSpeed);
            projectile.ReplaceRicochetChance(ricochetChance);
            projectile.ReplaceFlightInfo(0, 0f, firingPoint, firingPoint);
            projectile.ReplaceVelocity(finalDirection * projSpeed);
            // The simple movement and face-motion flags are set on the projectile.
            projectile.SimpleMovement = true;
            projectile.SimpleFaceMotion = true;
        }
    }
}
