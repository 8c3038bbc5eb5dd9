/*
 * Keeps AI agents in step with combat units that gain or lose the AIControllable flag. When a unit
 * loses the flag, each AI entity linked to it and flagged Agent is marked destroyed. When a unit
 * gains it and has no linked agent, a new agent entity is created, linked to the unit's combat and
 * persistent entities, and given a behaviour tree loaded by key. The key comes from the unit's own
 * behaviour key component when present, otherwise from its unit blueprint data.
 */
using System.Collections.Generic;
using Entitas;
using UnityEngine;
using PhantomBrigade.Data;
using PhantomBrigade.AI.BT;

namespace PhantomBrigade.AI.Systems
{
    public class CombatAIBindingSystem : ReactiveSystem<CombatEntity>
    {
        private readonly AIContext _aiContext;

        public CombatAIBindingSystem( Contexts contexts ) : base( contexts.combat )
        {
            _aiContext = contexts.aI;
        }

        /// <summary>
        /// Collects on both adding and removing AIControllable, so Execute reads the current flag
        /// to tell the two cases apart.
        /// </summary>
        protected override ICollector<CombatEntity> GetTrigger( IContext<CombatEntity> context )
        {
            return context.CreateCollector( CombatMatcher.AIControllable.AddedOrRemoved() );
        }

        /// <summary>
        /// Units already flagged destroyed are skipped, so neither binding nor unbinding runs for
        /// them.
        /// </summary>
        protected override bool Filter( CombatEntity entity )
        {
            return entity.isDestroyed == false;
        }

        protected override void Execute( List<CombatEntity> entities )
        {
            bool debug = DataShortcuts.ai.debugAIBinding;

            for( int i = 0; i < entities.Count; i++ )
            {
                CombatEntity combatEntity = entities[i];
                // Units without an id cannot be looked up in the combat link index and are
                // ignored.
                if( combatEntity != null && combatEntity.hasId )
                {
                    // Index lookup of every AI entity whose combat link equals this unit's id.
                    HashSet<AIEntity> linkedAgents = _aiContext.GetEntitiesWithContextLinkCombat( combatEntity.id.id );

                    if( combatEntity.isAIControllable == false ) // remove all linked agents, if present
                    {
                        if( linkedAgents != null )
                        {
                            foreach( AIEntity linkedAgent in linkedAgents )
                            {
                                // Only entities flagged Agent are destroyed. Other AI entities
                                // linked to the same unit are left as they are.
                                if( linkedAgent.Agent )
                                {
                                    linkedAgent.isDestroyed = true;
                                    if( debug ) Debug.LogWarning( "AI agent removed from combat entity: " + combatEntity.ToLog() );
                                }
                            }
                        }

                        continue;
                    }
                    else // bind agent if no agents are linked
                    {
                        // One existing agent link is enough to skip creation, so the unit does not
                        // receive a second agent.
                        bool agentBindingMissing = true;
                        foreach( AIEntity linkedAgent in linkedAgents )
                        {
                            if( linkedAgent.Agent )
                            {
                                agentBindingMissing = false;
                                break;
                            }
                        }

                        if( agentBindingMissing )
                        {
                            AIEntity newAgent = _aiContext.CreateEntity();
                            newAgent.Agent = true;
                            // The combat link is set first. If the persistent lookup below fails,
                            // the agent is flagged destroyed but still carries this link.
                            newAgent.ReplaceContextLinkCombat( combatEntity.id.id );

                            PersistentEntity persistentEntity = combatEntity.GetLinkedPersistentEntity();
                            if( persistentEntity == null )
                            {
                                Debug.LogWarning(
                                    $"AI agent failed to bind due to missing persistent entity | AI ID: {newAgent.id.id} | Combat: {combatEntity.ToLog()}" );
                                // The half-built agent is flagged destroyed and the unit is
                                // skipped, so no behaviour tree is loaded for it.
                                newAgent.isDestroyed = true;
                                continue;
                            }
                            else
                            {
                                newAgent.ReplaceContextLinkPersistent( persistentEntity.id.id );
                                if( debug ) Debug.LogWarning( $"AI agent bound | AI ID: {newAgent.id.id} | Combat: {combatEntity.ToLog()} | Persistent: {persistentEntity.ToLog()}" );
                            }

                            // A per-unit behaviour key overrides the blueprint's aiBehavior.
                            string behaviorKey = "";
                            if( combatEntity.hasAIBehaviorKey )
                                behaviorKey = combatEntity.aIBehaviorKey.key;
                            else
                                behaviorKey = persistentEntity.dataLinkUnitBlueprint.data.aiBehavior;

                            BehaviorTree bt = BTDataUtility.LoadBehavior( behaviorKey );
                            // On a failed load the agent stays alive without an AgentBehaviorTree
                            // component, so CombatAIRemoveTrackerSystem's group never includes it.
                            if( bt != null )
                            {
                                newAgent.ReplaceAgentBehaviorTree( bt );
                            }
                            else
                            {
                                Debug.LogError( $"Failed to load BehaviorTree <color=yellow>'{behaviorKey}'</color>" +
                                    $" for unit type <color=yellow>'{persistentEntity.dataLinkUnitBlueprint.data.textName}'</color>" +
                                    $" | Combat: {combatEntity.ToLog()} | Persistent: {persistentEntity.ToLog()}" );
                            }
                        }
                    }
                }
            }
        }
    }
}
