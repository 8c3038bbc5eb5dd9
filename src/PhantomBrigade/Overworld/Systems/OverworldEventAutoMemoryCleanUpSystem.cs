/*
 * Reacts to overworld events starting and ending, and to requests for event evaluation. When an
 * event starts, every pilot whose home settlement name matches the event's target entity gets a
 * memory flag. When the event ends, that flag is removed from all pilots. Two systems evaluate
 * candidate events and may start one: one when an entity is flagged for an availability refresh,
 * the other when a province liberation refresh is flagged. Both consume their trigger flag first
 * and then stop if no game is loaded, an event is already running, a simulation lock countdown or
 * combat is pending, or the player base is in no valid province. Each then passes candidates
 * through OverworldEventUtility.FilterEvents using scratch collections that are cleared before
 * every call.
 */
using System.Collections.Generic;
using Entitas;
using UnityEngine;
using PhantomBrigade.Data;

namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldEventAutoMemoryCleanUpSystem : ReactiveSystem<OverworldEntity>
    {
        public OverworldContext overworld;

        public OverworldEventAutoMemoryCleanUpSystem( Contexts contexts ) : base( contexts.overworld )
        {
            overworld = contexts.overworld;
        }

        protected override ICollector<OverworldEntity> GetTrigger( IContext<OverworldEntity> context )
        {
            return context.CreateCollector( OverworldMatcher.EventInProgress.Removed() );
        }

        protected override bool Filter( OverworldEntity entity )
        {
            return true;
        }

        /// <summary>
        /// Runs once per batch of ended events and clears the memory key from every pilot, matching
        /// or not.
        /// </summary>
        protected override void Execute( List<OverworldEntity> entities )
        {
            if ( !IDUtility.IsGameLoaded() ) return;

            foreach ( var pilot in Contexts.sharedInstance.persistent.GetGroup( PersistentMatcher.PilotTag ) )
            {
                OverworldUtility.RemoveMemoryFloat( pilot, "pilot_auto_originating_entity" );
            }
        }
    }

    public class OverworldEventAutoMemorySystem : ReactiveSystem<OverworldEntity>
    {
        public OverworldContext overworld;

        public OverworldEventAutoMemorySystem(Contexts contexts) : base(contexts.overworld)
        {
            overworld = contexts.overworld;
        }

        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            return context.CreateCollector(OverworldMatcher.EventInProgress.Added());
        }

        protected override bool Filter(OverworldEntity entity)
        {
            return entity.hasEventInProgress;
        }

        /// <summary>
        /// Reads the single context-wide event in progress, not each collected entity, so one batch
        /// sets the flag once per matching pilot.
        /// </summary>
        protected override void Execute(List<OverworldEntity> entities)
        {
            if ( !IDUtility.IsGameLoaded() ) return;

            foreach ( var pilot in Contexts.sharedInstance.persistent.GetGroup( PersistentMatcher.PilotTag ) )
            {
                // The target lookup does not depend on the pilot. A missing target skips every
                // pilot, leaving no flags set.
                var originatingEntity = IDUtility.GetOverworldEntity( overworld.eventInProgress.targetOverworldID );
                if ( originatingEntity == null ) continue;
                var homeSettlement = pilot.pilotOrigin.homeSettlement;
                // The match compares the pilot's home settlement string with the target's internal
                // name exactly.
                if ( homeSettlement != originatingEntity.nameInternal.s ) continue;
                OverworldUtility.SetMemoryFloat( pilot, "pilot_auto_originating_entity", 1f );
            }
        }
    }

    public class OverworldEventAvailabilityRefreshSystem : ReactiveSystem<OverworldEntity>
    {
        private readonly OverworldContext overworld;
        private readonly PersistentContext persistent;

        /// <summary>
        /// Scratch buffers reused across calls and filled by FilterEvents. They are per instance,
        /// unlike the static ones in the liberation system.
        /// </summary>
        private readonly List<DataContainerOverworldEvent> eventsAvailable = new List<DataContainerOverworldEvent>();
        private readonly HashSet<int> eventGroupsQualified = new HashSet<int>();
        private readonly Dictionary<int, DataContainerOverworldEvent> eventsAvailablePerGroup = new Dictionary<int, DataContainerOverworldEvent>();
        private readonly HashSet<int> eventGroupsRemoved = new HashSet<int>();
        /// <summary>
        /// Makes sure the demo restriction message is logged at most once for the life of this
        /// system instance.
        /// </summary>
        private bool demoMessagePosted = false;

        public OverworldEventAvailabilityRefreshSystem( Contexts context ) :  base( context.overworld )
        {
            overworld = context.overworld;
            persistent = context.persistent;
        }

        protected override ICollector<OverworldEntity> GetTrigger( IContext<OverworldEntity> context )
        {
            return context.CreateCollector( OverworldMatcher.EventAvailabilityRefresh.Added() );
        }

        protected override bool Filter( OverworldEntity entity )
        {
            return entity.isEventAvailabilityRefresh && !entity.isDestroyed;
        }

        protected override void Execute( List<OverworldEntity> entities )
        {
            foreach( var e in entities )
            {
                // Flags are cleared before any early return, so a refresh request is consumed even
                // when evaluation is skipped.
                e.isEventAvailabilityRefresh = false;
            }

            if( !IDUtility.IsGameLoaded() ) return;

            if ( overworld.hasSimulationLockCountdown ) return;
            if ( persistent.hasCombatRequest || persistent.isCombatIncoming ) return;

            OverworldEntity playerOverworld = IDUtility.playerBaseOverworld;
            // A cloaked player base gets no contact events.
            if ( playerOverworld == null || playerOverworld.isCloaked ) return;

            string provincePlayer = playerOverworld.GetProvinceKeyAtEntity();
            if( string.IsNullOrEmpty( provincePlayer ) || provincePlayer == DataShortcuts.overworld.emptyProvinceName ) return;

            if ( overworld.hasEventInProgress ) return;

            // In demo mode, every province other than "province_00" stops evaluation after the
            // one-time message.
            if( SettingUtility.demoMode && provincePlayer != "province_00" )
            {
                if( !demoMessagePosted )
                {
                    CIViewOverworldLog.AddMessage( "The demo is restricted to the first province. Please look forward to the full game!", true );
                    demoMessagePosted = true;
                }
                return;
            }

            var events = DataMultiLinker<DataContainerOverworldEvent>.data;
            var eventsOnContact = DataMultiLinkerOverworldEvent.eventsEvaluatedAtContact;

            foreach ( var overworldEntity in entities )
            {
                // Guards each collected entity on its own; one bad entry logs a warning and does
                // not stop the rest.
                if( overworldEntity == null || overworldEntity.isDestroyed || !overworldEntity.hasEventsAvailable )
                {
                    Debug.LogWarning( "Skipping event refresh on entity " + overworldEntity.ToLog() + " as it is null, destroyed or lacks events available component" );
                    continue;
                }
                var keysAvailable = overworldEntity.eventsAvailable.keys;
                // The entity's existing key list is cleared in place and refilled. An entity
                // outside player interaction range ends up with an empty list.
                keysAvailable.Clear();

                eventsAvailable.Clear();
                eventsAvailablePerGroup.Clear();
                eventGroupsQualified.Clear();
                eventGroupsRemoved.Clear();

                // Only entities within the player's interaction range are filtered against the
                // contact events.
                if ( overworldEntity.isInPlayerInteractionRange )
                {
                    OverworldEventUtility.FilterEvents
                    (
                        eventsOnContact,
                        overworldEntity,
                        eventsAvailable,
                        eventsAvailablePerGroup,
                        eventGroupsQualified,
                        eventGroupsRemoved
                    );
                }

                foreach ( var eventAvailable in eventsAvailable )
                    keysAvailable.Add( eventAvailable.key );
                
                // Enters at most one event per entity: the first filtered event whose key is not
                // yet in the entity's entry history. For example, with filtered keys A, B, C and A
                // already entered, only B is tried.
                foreach ( var e in eventsAvailable )
                {
                    string key = e.key;
                    if ( !overworldEntity.IsInEventEntryHistory( key ) )
                    {
                        OverworldEventUtility.TryEnterEvent( e.key, overworldEntity, true, true );
                        break;
                    }
                }
                if ( DataShortcuts.overworld.logEventEvaluationOnContact )
                {
                    Debug.Log( "Refreshed events on entity " + overworldEntity.ToLog() + " | List: " + keysAvailable.ToStringFormatted() );
                }

                // Replacing the component with the refilled list notifies reactive listeners of
                // the new availability, even though it is the same list instance.
                overworldEntity.ReplaceEventsAvailable( keysAvailable );
            }
        }
    }

    public class OverworldEventEvaluationOnProvinceLiberationSystem : ReactiveSystem<OverworldEntity>
    {
        private readonly OverworldContext overworld;
        private readonly PersistentContext persistent;

        /// <summary>
        /// Static scratch buffers, shared by every instance of this system and cleared before each
        /// use.
        /// </summary>
        private static readonly List<DataContainerOverworldEvent> eventsAvailable = new List<DataContainerOverworldEvent>();
        private static readonly HashSet<int> eventGroupsQualified = new HashSet<int>();
        private static readonly Dictionary<int, DataContainerOverworldEvent> eventsAvailablePerGroup = new Dictionary<int, DataContainerOverworldEvent>();
        private static readonly HashSet<int> eventGroupsRemoved = new HashSet<int>();

        public OverworldEventEvaluationOnProvinceLiberationSystem( Contexts context ) :  base( context.overworld )
        {
            overworld = context.overworld;
            persistent = context.persistent;
        }

        protected override ICollector<OverworldEntity> GetTrigger( IContext<OverworldEntity> context )
        {
            return context.CreateCollector( OverworldMatcher.ProvinceLiberatedEventRefresh );
        }

        protected override bool Filter( OverworldEntity entity )
        {
            return entity.isProvinceLiberatedEventRefresh;
        }

        protected override void Execute( List<OverworldEntity> entities )
        {
            bool logCulling = DataShortcuts.overworld.logEventCulling;

            foreach( var e in entities )
            {
                // The flag is consumed on every collected entity before any gate can return.
                e.isProvinceLiberatedEventRefresh = false;
            }

            if( !IDUtility.IsGameLoaded() ) return;

            if ( overworld.hasEventInProgress ) return;
            if ( overworld.hasSimulationLockCountdown ) return;
            if ( persistent.hasCombatRequest || persistent.isCombatIncoming ) return;

            var provinceOriginEntity = IDUtility.playerBaseOverworld;
            // Liberation events are evaluated against the player base's current province, not
            // against the entities that raised the flag.
            if ( provinceOriginEntity == null ) return;

            string provinceOriginKey = provinceOriginEntity.GetProvinceKeyAtEntity();
            if( string.IsNullOrEmpty( provinceOriginKey ) || provinceOriginKey == DataShortcuts.overworld.emptyProvinceName ) return;

            var events = DataMultiLinker<DataContainerOverworldEvent>.data;
            var eventsEvaluatedOnLiberation = DataMultiLinkerOverworldEvent.eventsEvaluatedOnLiberation;

            eventGroupsQualified.Clear();
            eventsAvailable.Clear();
            eventsAvailablePerGroup.Clear();
            eventGroupsRemoved.Clear();
            OverworldEventUtility.FilterEvents
            (
                eventsEvaluatedOnLiberation,
                provinceOriginEntity,
                eventsAvailable,
                eventsAvailablePerGroup,
                eventGroupsQualified,
                eventGroupsRemoved,
                false
            );

            // Only the top filtered event is tried, and with a null target entity, so at most one
            // liberation event starts per batch.
            if( eventsAvailable.Count > 0 )
            {
                var eventEntry = eventsAvailable[0];
                if( logCulling )
                {
                    Debug.LogWarning( "Picked a liberation event " + eventEntry.key + " from the top of the filtered set of " + eventsAvailable.Count + ":\n" + eventsAvailable.ToStringFormatted( true ) );
                }

                OverworldEventUtility.TryEnterEvent( eventEntry.key, null, true, true );
            }
        }
    }
}
