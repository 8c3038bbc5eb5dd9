/*
 * Sends physics trigger events from combat to handler methods picked by string key. The collector
 * gathers entities that carry a trigger source, a trigger target, an event source ID, an event key
 * and any of enter, stay or exit. Execute resolves the source entity by combat ID and passes both
 * entities to the delegate registered under the event's key. The key table is static and is
 * rebuilt by Initialize, which must run before any event is processed.
 */
using System.Collections.Generic;

using Entitas;
using PhantomBrigade.Data;
using UnityEngine;

namespace PhantomBrigade.Combat.Systems
{
    public class CombatTriggerEventSystem : ReactiveSystem<CombatEntity>, IInitializeSystem
    {
        private static Dictionary<string, TriggerEventDelegate> _eventDelegates;

        public CombatTriggerEventSystem(Contexts contexts) : base(contexts.combat) { }

        protected override ICollector<CombatEntity> GetTrigger(IContext<CombatEntity> context)
        {
            return context.CreateCollector(CombatMatcher.AllOf(CombatMatcher.TriggerOther, CombatMatcher.TriggerSource, CombatMatcher.EventSourceEntity, CombatMatcher.TriggerEventKey)
                .AnyOf(CombatMatcher.TriggerEnter, CombatMatcher.TriggerStay, CombatMatcher.TriggerExit).NoneOf(CombatMatcher.Destroyed));
        }

        protected override bool Filter(CombatEntity entity)
        {
            // The checks are repeated at execution time because components can change between
            // collection and Execute.
            return entity.hasTriggerOther && entity.hasTriggerSource && entity.hasEventSourceEntity && entity.hasTriggerEventKey &&  //All expected tags are present
            (entity.TriggerEnter || entity.TriggerStay || entity.TriggerExit);
        }

        protected override void Execute(List<CombatEntity> entities)
        {
            for (int i = 0; i < entities.Count; i++)
            {
                CombatEntity eventEntity = entities[i];

                if (eventEntity != null)
                {
                    // The event entity carries only the source's combat ID; if that entity is
                    // gone, the event is dropped.
                    CombatEntity linkedDataEntity = IDUtility.GetCombatEntity(eventEntity.eventSourceEntity.combatID);
                    if (linkedDataEntity != null)
                    {
                        InvokeEvent(eventEntity, linkedDataEntity);
                    }
                }
            }
        }

        private void InvokeEvent(CombatEntity eventEntity, CombatEntity linkedDataEntity)
        {
            string keyString = eventEntity.triggerEventKey.s;
            // An unknown key is only logged, so a missing registration shows up in the log rather
            // than as an exception.
            if (_eventDelegates.ContainsKey(keyString))
            {
                _eventDelegates[keyString].Invoke(eventEntity, linkedDataEntity);
            }
            else
            {
                Debug.Log("Trigger event not found with key " + keyString + " ");
            }
        }

        private void BuildEventLookup()
        {
            // Dictionary.Add throws on a duplicate key, so each key must be registered only once
            // per build.
            _eventDelegates.Add("mech_left_foot_exit", TriggerEventDelegates.RightFootUp);
            _eventDelegates.Add("mech_right_foot_exit", TriggerEventDelegates.LeftFootUp);

            _eventDelegates.Add("unit_impact_enter", TriggerEventDelegates.UnitImpactEnter);
            _eventDelegates.Add("pod_impact_enter", TriggerEventDelegates.PodImpactEnter);

            _eventDelegates.Add("unit_impact_stay", TriggerEventDelegates.UnitImpactStay);
        }

        public void Initialize()
        {
            // A fresh dictionary is created on each Initialize, so rebuilding the table never hits
            // the duplicate-key exception from Add.
            _eventDelegates = new Dictionary<string, TriggerEventDelegate>();
            BuildEventLookup();
        }
    }
}
