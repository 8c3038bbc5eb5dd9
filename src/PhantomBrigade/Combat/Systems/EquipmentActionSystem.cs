/*
 * Expands each equipment activation into a series of timed sub-actions once the simulation clock
 * enters its interval. An eligible action is marked completed at once, and its part and primary
 * activation subsystem are resolved. The shot count comes from the part's act_count stat, and
 * per-turn and per-activation usage is tracked for Phantoms units. New action entities are spread
 * across the action's window minus an animation buffer at each end, optionally curved by an
 * exponent. Each links back to the parent action and carries a share of heat and an activation
 * sound, and the part event fires once per expanded action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;
using Entitas;
using Entitas.CodeGeneration.Attributes;
using PhantomBrigade;
using PhantomBrigade.Combat;
using PhantomBrigade.Combat.Components;
using PhantomBrigade.Data;
using PhantomBrigade.Functions;
using Pathfinding;
using QFSW.QC;

namespace PhantomBrigade.Combat.Systems
{
    public class EquipmentActionSystem : ReactiveSystem<CombatEntity>
    {
        readonly ActionContext actionContext;
        readonly CombatContext combat;

        readonly IGroup<ActionEntity> equipmentActions;

        public EquipmentActionSystem(Contexts context) : base(context.combat)
        {
            actionContext = context.action;
            combat = context.combat;

            // Melee attacker and dash actions are left out, and completed ones drop out, so an
            // activation is expanded only once.
            equipmentActions = context.action.GetGroup(ActionMatcher.AllOf(ActionMatcher.ActionOwner, ActionMatcher.Duration, ActionMatcher.StartTime,
                ActionMatcher.DataLinkActionEquipment, ActionMatcher.ActiveEquipmentPart)
                .NoneOf(ActionMatcher.CompletedAction, ActionMatcher.MovementMeleeAttacker, ActionMatcher.MovementDash));
        }

        /// <summary>
        /// Holds the part IDs already counted toward the turn counter; the set is static and shared
        /// across instances, and only ResetActivationHistory empties it.
        /// </summary>
        static HashSet<int> partIDsActivatedThisTurn = new HashSet<int>();

        public static void ResetActivationHistory()
        {
            partIDsActivatedThisTurn.Clear();
        }

        protected override bool Filter(CombatEntity entity)
        {
            return entity.hasSimulationTime;
        }

        protected override ICollector<CombatEntity> GetTrigger(IContext<CombatEntity> context)
        {
            return context.CreateCollector(CombatMatcher.SimulationTime);
        }

        static List<ActionEntity> actionBuffer = new List<ActionEntity>();

        protected override void Execute(List<CombatEntity> entities)
        {
            float simulationTime = combat.simulationTime.f;

            float activationSoundDelay = DataShortcuts.anim.targetedActionBuffer;

            var actionEntities = equipmentActions.GetEntities(actionBuffer);
            for (int i = 0; i < actionEntities.Count; i++)
            {
                var a = actionEntities[i];
                // ContainsTime tests the current time against the interval from the start time
                // over the duration; actions outside it wait for a later tick.
                if (a == null || a.CompletedAction || !TimeUtility.ContainsTime(simulationTime, a.startTime.f, a.duration.f))
                    continue;

                // The action is marked completed before any validation, so one that fails the
                // checks below is dropped rather than retried.
                a.CompletedAction = true;

                EquipmentEntity e = IDUtility.GetEquipmentEntity(a.activeEquipmentPart.equipmentID);
                if (e == null || !DataHelperAction.IsValid(a, true) || !e.hasPrimaryActivationSubsystem)
                    continue;

                EquipmentEntity es = IDUtility.GetEquipmentEntity(e.primaryActivationSubsystem.equipmentID);
                DataContainerSubsystem ds = es?.dataLinkSubsystem.data;

                DataBlockSubsystemActivation_V2 ab = ds?.activationProcessed;
                // ab is null when the subsystem entity is missing or has no processed activation
                // block; past this check ds is non-null.
                if (ab == null)
                    continue;

                // act_count is rounded to whole shots; zero or negative means the activation
                // produces nothing.
                int repeatCount = Mathf.RoundToInt(DataHelperStats.GetCachedStatForPart("act_count", e));
                if (repeatCount <= 0)
                    continue;
                
                PersistentEntity pe = IDUtility.GetLinkedPersistentEntity(a.hasActionOwner ? IDUtility.GetCombatEntity(a.actionOwner.combatID) : null);
                // Usage is tracked only for parts whose owner belongs to the Phantoms faction.
                if (pe != null && pe.hasFaction && pe.faction.s == "Phantoms")
                {
                    // The activations counter rises on every activation, while the turn counter
                    // rises only the first time a part activates before the history is reset. For
                    // example, two activations of one part add 2 to activations and 1 to turns.
                    int partActivatedThisActivation = e.hasPartUsage ? e.partUsage.activations + 1 : 1;
                    int partActivatedThisTurn = e.hasPartUsage ? e.partUsage.turns : 0;

                    if (!partIDsActivatedThisTurn.Contains(e.id.id))
                    {
                        partActivatedThisTurn += 1;
                        partIDsActivatedThisTurn.Add(e.id.id);
                    }

                    e.ReplacePartUsage(partActivatedThisTurn, partActivatedThisActivation);
                }

                float heatOnEach = DataHelperStats.GetCachedStatForPart("act_heat", e);

                bool audioEnabled = ab.audio != null;
                float audioTimeStart = a.startTime.f + activationSoundDelay;
                float actionDuration = a.duration.f;
                float timeActionStart = a.startTime.f;
                // Example with start 2, duration 1.5 and buffer 0.25: audio starts at 2.25, the
                // bufferless length is 1, and the last entry lands at 3.25, which is the action
                // end minus one buffer.
                float actionDurationBufferless = actionDuration - activationSoundDelay * 2f;
                float timeActionStartBuffered = audioTimeStart + actionDurationBufferless;
                // Heat per entry uses the stat count before any constant-rate adjustment below, so
                // per-entry heat does not change when the count is recalculated.
                float heatCost = heatOnEach / repeatCount;

                bool hasTimingData = ab.timing != null;
                bool timingCurved = hasTimingData && !UtilityMath.RoughlyEqual(ab.timing.exponent, 1f);

                float timingStart = audioTimeStart;
                float timingEnd = timeActionStartBuffered;

                if (hasTimingData)
                {
                    // The timing fractions narrow the window: with timeFrom 0.2 and timeTo 0.8,
                    // the window from 2.25 to 3.25 becomes 2.45 to 3.05.
                    timingStart = Mathf.Lerp(audioTimeStart, timeActionStartBuffered, ab.timing.timeFrom);
                    timingEnd = Mathf.Lerp(audioTimeStart, timeActionStartBuffered, ab.timing.timeTo);
                }

                float defaultActionDurationForWeapon = DataHelperStats.GetEquipmentActionDuration(e);

                // Constant-rate weapons keep their default firing rate when the action length
                // differs. A count of 6 over a default duration of 2 with buffer 0.25 gives a rate
                // of 6/1.5 = 4, so an action of length 3 (2.5 bufferless) gets ceil(10) = 10
                // entries.
                if (ds.projectileProcessed != null && !UtilityMath.RoughlyEqual(defaultActionDurationForWeapon, actionDuration) && 
                    EquipmentUtility.IsPartTaggedAs(e, "type_constant_rate_firing"))
                {
                    float defaultActionDurationForWeaponBufferless = defaultActionDurationForWeapon - activationSoundDelay * 2f;
                    float rate = Mathf.Max(1f, repeatCount) / Mathf.Max(0.1f, defaultActionDurationForWeaponBufferless);
                    repeatCount = Mathf.CeilToInt(actionDurationBufferless * rate);
                }

                for (int j = 0; j < repeatCount; j++)
                {
                    var entity = actionContext.CreateEntity();

                    // Entries are evenly spaced from 0 to 1, and a single entry sits at 1, which
                    // is timingEnd. An exponent above 1 pulls entries toward the start: three
                    // entries at 0, 0.5 and 1 become 0, 0.25 and 1 with exponent 2.
                    float normalizedTime = repeatCount > 1 ? (float)j / (float)(repeatCount - 1) : 1f;
                    if (timingCurved)
                    {
                        normalizedTime = Mathf.Pow(normalizedTime, ab.timing.exponent);
                    }

                    float entryTime = Mathf.Lerp(timingStart, timingEnd, normalizedTime);

                    entity.ReplaceStartTime(entryTime);

                    // Each entry points back to the parent action by ID and stores its index in
                    // the series.
                    entity.ReplaceScheduledAttack(a.id.id);

                    entity.ReplaceSubActionIndex(j);
                    // Because of the else-if chain, a single entry gets only the start flag and
                    // the first sound, never the end flag.
                    if (j == 0)
                    {
                        entity.ScheduledAttackStart = true;
                        if (audioEnabled && !string.IsNullOrEmpty(ab.audio.onActivationFirst))
                            entity.ReplaceActivationSound(ab.audio.onActivationFirst);
                    }
                    else if (j == repeatCount - 1)
                    {
                        entity.ScheduledAttackEnd = true;
                        if (audioEnabled && !string.IsNullOrEmpty(ab.audio.onActivationLast))
                            entity.ReplaceActivationSound(ab.audio.onActivationLast);
                    }
                    else if (audioEnabled && !string.IsNullOrEmpty(ab.audio.onActivationMid))
                    {
                        entity.ReplaceActivationSound(ab.audio.onActivationMid);
                    }

                    entity.ReplaceChangeHeat(heatCost);
                }

                // Fires once per expanded action, after all entries are created.
                EquipmentUtility.OnPartEventGeneral(e, "on_part_activation");
            }
        }
    }
}
