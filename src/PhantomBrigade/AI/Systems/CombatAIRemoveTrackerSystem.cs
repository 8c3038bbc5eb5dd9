/*
 * Runs whenever any combat unit loses AIControllable. It sweeps every AI entity that has a
 * behaviour tree and flags destroyed those whose combat link no longer resolves to a combat
 * entity. The triggering units are not examined; they only prompt the full sweep.
 */
using UnityEngine;
using Entitas;
using System.Collections.Generic;

namespace PhantomBrigade.AI.Systems
{
    public class CombatAIRemoveTrackerSystem : ReactiveSystem<CombatEntity>
    {
        private readonly AIContext m_aiContext;
        private IGroup<AIEntity> m_behaviorOwners;

        private List<AIEntity> m_entityList = new List<AIEntity>();

        public CombatAIRemoveTrackerSystem( Contexts contexts ) : base( contexts.combat )
        {
            m_aiContext = contexts.aI;
            m_behaviorOwners = m_aiContext.GetGroup( AIMatcher.AgentBehaviorTree );
        }

        protected override ICollector<CombatEntity> GetTrigger( IContext<CombatEntity> context )
        {
            return context.CreateCollector( CombatMatcher.AIControllable.Removed() );
        }

        protected override bool Filter( CombatEntity entity )
        {
            return true;
        }

        protected override void Execute( List<CombatEntity> entities )
        {
            // Refills the reused member list with the group's current entities instead of
            // allocating a new array.
            m_behaviorOwners.GetEntities( m_entityList );

            foreach( AIEntity aiEntity in m_entityList )
            {
                if( aiEntity.hasContextLinkCombat )
                {
                    // Only a combat entity that no longer resolves counts. A unit that merely lost
                    // AIControllable but still exists keeps its agent here.
                    if( IDUtility.GetCombatEntity( aiEntity.contextLinkCombat.id ) == null )
                    {
                        aiEntity.isDestroyed = true;
                    }
                }
            }
        }
    }
}
