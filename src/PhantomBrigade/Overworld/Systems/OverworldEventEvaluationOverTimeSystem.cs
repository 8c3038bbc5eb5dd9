/*
 * Starts overworld events over simulation time using three cooldown tiers (long, medium and short)
 * stored on the overworld context. Each simulation time change with a non-zero delta calls
 * ForceExecute. ForceExecute subtracts the delta from all three cooldowns, writes back any that
 * have not expired, and rerolls each expired one before evaluating that tier's event list. A tier
 * that starts an event stops the later tiers for that tick, so their cooldowns keep their earlier
 * stored values. EvaluatePotentialEvents does a chance roll, builds chance and priority tables
 * adjusted by the player base's event history, filters the candidates, and tries to enter the top
 * remaining event.
 */
using System.Collections.Generic;
using Entitas;
using UnityEngine;
using PhantomBrigade.Data;
using PhantomBrigade.Overworld.Systems.EventPacingRules;

namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldEventEvaluationOverTimeSystem : ReactiveSystem<OverworldEntity>
    {
        private readonly OverworldContext overworld;
        private readonly PersistentContext persistent;

        public OverworldEventEvaluationOverTimeSystem( Contexts context ) : base( context.overworld )
        {
            overworld = context.overworld;
            persistent = context.persistent;
        }

        protected override ICollector<OverworldEntity> GetTrigger( IContext<OverworldEntity> context )
        {
            return context.CreateCollector( OverworldMatcher.SimulationTime );
        }

        protected override bool Filter( OverworldEntity entity )
        {
            return entity.hasSimulationTime;
        }

        protected override void Execute( List<OverworldEntity> entities )
        {
            if ( !IDUtility.IsGameLoaded() ) return;

            float deltaTime = overworld.simulationDeltaTime.f;
            // A paused simulation (delta near zero) does no evaluation at all.
            if ( Mathf.Approximately( 0f, deltaTime ) ) return;

            ForceExecute();
        }

        private static readonly List<DataContainerOverworldEvent> eventsAvailable = new List<DataContainerOverworldEvent>();
        private static readonly HashSet<int> eventGroupsQualified = new HashSet<int>();
        private static readonly Dictionary<int, DataContainerOverworldEvent> eventsAvailablePerGroup = new Dictionary<int, DataContainerOverworldEvent>();
        private static readonly HashSet<int> eventGroupsRemoved = new HashSet<int>();
        /// <summary>
        /// Public static tables keyed by event key. They hold the values from the latest evaluation
        /// until the next one clears them.
        /// </summary>
        public static Dictionary<string, float> chances = new Dictionary<string, float>();
        public static Dictionary<string, int> priorities = new Dictionary<string, int>();


        /// <summary>
        /// Public and static, so it can run outside the reactive trigger. If the delta is not
        /// positive, no cooldown is reduced, but one that is already at or below zero still fires.
        /// </summary>
        public static void ForceExecute()
        {
            var overworld = Contexts.sharedInstance.overworld;
            var persistent = Contexts.sharedInstance.persistent;

            if ( overworld.hasEventInProgress ) return;
            if ( overworld.hasSimulationLockCountdown ) return;
            if ( persistent.hasCombatRequest || persistent.isCombatIncoming ) return;
            // A global data switch turns off all timed evaluation.
            if ( !DataShortcuts.overworld.evaluateEventsOverTime )
            {
                return;
            }

            var overworldEntity = IDUtility.playerBaseOverworld;
            if( overworldEntity == null || overworldEntity.isCloaked ) return;

            string provinceKey = overworldEntity.GetProvinceKeyAtEntity();
            if( string.IsNullOrEmpty( provinceKey ) || provinceKey == DataShortcuts.overworld.emptyProvinceName ) return;
            if( SettingUtility.demoMode && provinceKey != "province_00" ) return;

            float cooldownLong = overworld.eventEvaluationCooldownLong.f;
            float cooldownMedium = overworld.eventEvaluationCooldownMedium.f;
            float cooldownShort = overworld.eventEvaluationCooldownShort.f;

            var events = DataMultiLinker<DataContainerOverworldEvent>.data;
            float deltaTime = overworld.simulationDeltaTime.f;

            // The cooldowns are copied to locals first and only stored back per tier, so an early
            // return leaves the later tiers unsaved.
            if ( deltaTime > 0 )
            {
                cooldownLong -= deltaTime;
                cooldownMedium -= deltaTime;
                cooldownShort -= deltaTime;
            }

            if ( cooldownLong <= 0 )
            {
                float cooldownLongBase = DataShortcuts.overworld.eventEvaluationCooldownLongBase;
                float cooldownLongDelta = DataShortcuts.overworld.eventEvaluationCooldownLongDelta;
                // The next long cooldown is the base plus an offset uniformly within plus or minus
                // delta. With base 100, delta 20 and a roll of 0.25, Lerp(-20, 20, 0.25) = -10,
                // giving 90.
                float cooldownLongNext = cooldownLongBase + Mathf.Lerp( -cooldownLongDelta, cooldownLongDelta, Random.Range( 0f, 1f ) );

                overworld.ReplaceEventEvaluationCooldownLong( cooldownLongNext );

                var optionsLong = DataMultiLinkerOverworldEvent.eventsEvaluatedAtIntervalLong;
                float chanceLong = DataShortcuts.overworld.eventChanceLong;
                if ( DataShortcuts.overworld.logEventEvaluationOverTimeLong )
                    Debug.Log( $"Evaluating long interval overworld events ({optionsLong.Count}) | Next evaluation in: {OverworldTimeUtility.GetReadableTime( cooldownLongNext )}" );
                EvaluatePotentialEvents( optionsLong, chanceLong );
            }
            else
            {
                overworld.ReplaceEventEvaluationCooldownLong( cooldownLong );
            }

            // A long-tier event that has just started stops the medium and short tiers for this
            // tick.
            if ( overworld.hasEventInProgress ) return;

            if ( cooldownMedium <= 0 )
            {
                float baseMedium = DataShortcuts.overworld.eventEvaluationCooldownMediumBase;
                // The medium spread is shaped by a curve: it is evaluated at a random value and
                // scaled by the medium delta. If the curve gives 0.5 and the delta is 40, the next
                // cooldown falls within base plus or minus 20.
                float deltaMedium = DataShortcuts.overworld.eventEvaluationCooldownDelta.Evaluate( Random.value ) * DataShortcuts.overworld.eventEvaluationCooldownMediumDelta;
                float runtimeDeltaMedium = Random.Range( -1.0f * deltaMedium, deltaMedium );
                float cooldownMediumNext = baseMedium + runtimeDeltaMedium;

                overworld.ReplaceEventEvaluationCooldownMedium( cooldownMediumNext );

                var optionsMedium = DataMultiLinkerOverworldEvent.eventsEvaluatedAtIntervalMedium;
                float chanceMedium = DataShortcuts.overworld.eventChanceMedium;
                if ( DataShortcuts.overworld.logEventEvaluationOverTimeMedium )
                    Debug.Log( $"Evaluating medium interval overworld events ({optionsMedium.Count}) | Next evaluation in: {OverworldTimeUtility.GetReadableTime( cooldownMediumNext )}" );
                EvaluatePotentialEvents( optionsMedium, chanceMedium );
            }
            else
            {
                overworld.ReplaceEventEvaluationCooldownMedium( cooldownMedium );
            }

            if ( overworld.hasEventInProgress ) return;

            if ( cooldownShort <= 0 )
            {
                float cooldownShortBase = DataShortcuts.overworld.eventEvaluationCooldownShortBase;
                float cooldownShortDelta = DataShortcuts.overworld.eventEvaluationCooldownShortDelta;
                float cooldownShortNext = cooldownShortBase + Mathf.Lerp( -cooldownShortDelta, cooldownShortDelta, Random.Range( 0f, 1f ) );

                overworld.ReplaceEventEvaluationCooldownShort( cooldownShortNext );

                var optionsShort = DataMultiLinkerOverworldEvent.eventsEvaluatedAtIntervalShort;
                float chanceShort = DataShortcuts.overworld.eventChanceShort;
                if ( DataShortcuts.overworld.logEventEvaluationOverTimeShort )
                    Debug.Log( $"Evaluating short interval overworld events ({optionsShort.Count}) | Next evaluation in: {OverworldTimeUtility.GetReadableTime( cooldownShortNext )}" );
                EvaluatePotentialEvents( optionsShort, chanceShort );
            }
            else
            {
                overworld.ReplaceEventEvaluationCooldownShort( cooldownShort );
            }
        }

        /// <summary>
        /// Tries to start at most one event from the given candidates. The chance roll comes before
        /// any filtering, so a skipped slot costs no filter work.
        /// </summary>
        private static void EvaluatePotentialEvents( List<DataContainerOverworldEvent> eventCandidates, float slotUsageChance )
        {
            bool logCulling = DataShortcuts.overworld.logEventCulling;
            var overworld = Contexts.sharedInstance.overworld;

            if( eventCandidates == null || eventCandidates.Count == 0 || overworld.hasEventInProgress ) return;
            if( IDUtility.playerBaseOverworld == null ) return;

            float randomValue = Random.Range( 0f, 1f );
            // A roll below slotUsageChance skips the slot. With chance 0.25, a roll of 0.1 skips
            // and a roll of 0.6 goes on.
            if( randomValue < slotUsageChance )
            {
                if( logCulling )
                {
                    Debug.Log( "Skipping event over time slot due to random value " + randomValue + " being lower than slot usage chance " + slotUsageChance );
                }

                return;
            }

            chances.Clear();
            priorities.Clear();
            foreach ( var eventContainer in eventCandidates )
            {
                // Seeds each candidate's base chance and priority; if keys repeat, the later entry
                // overwrites the earlier one.
                chances[eventContainer.key] = eventContainer.chance;
                priorities[eventContainer.key] = eventContainer.priority;
            }
                
            if ( IDUtility.playerBaseOverworld.hasEventHistory && IDUtility.playerBaseOverworld.eventHistory.records != null )
            {
                // Pacing rules adjust the tables from the player base's event history records, and
                // run only when those records exist.
                AllEventPacingRules.Apply( IDUtility.playerBaseOverworld.eventHistory.records, chances, priorities );
            }

            eventGroupsQualified.Clear();
            eventsAvailable.Clear();
            eventsAvailablePerGroup.Clear();
            eventGroupsRemoved.Clear();
            OverworldEventUtility.FilterEvents
            (
                eventCandidates,
                null,
                eventsAvailable,
                eventsAvailablePerGroup,
                eventGroupsQualified,
                eventGroupsRemoved,
                false
            );

            // FilterEvents leaves the chosen event at index 0; it is entered with no target
            // entity.
            if( eventsAvailable.Count > 0 )
            {
                var eventEntry = eventsAvailable[0];
                if( logCulling )
                {
                    Debug.LogWarning( "Picked an event " + eventEntry.key + " from the top of the filtered set of " + eventsAvailable.Count + ":\n" + eventsAvailable.ToStringFormatted( true ) );
                }

                OverworldEventUtility.TryEnterEvent( eventEntry.key, null, true, true );
            }
        }
    }
}
