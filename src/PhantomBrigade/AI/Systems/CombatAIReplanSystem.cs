/*
 * Turns a full replanning request into a planning start. The request flag is cleared first. The
 * request is then dropped if the AI settings disable replanning or enable player AI control.
 * Otherwise AIPlanningRequest is set to the Start phase through a callback passed to Co.Delay.
 */
using UnityEngine;
using Entitas;
using PhantomBrigade.Data;
using PhantomBrigade.AI.Components;
using System.Collections.Generic;

namespace PhantomBrigade.AI.Systems
{
    public class CombatAIReplanSystem : ReactiveSystem<AIEntity>
    {
        readonly AIContext aiContext;

        public CombatAIReplanSystem( Contexts contexts ) : base( contexts.aI )
        {
            aiContext = contexts.aI;
        }

        protected override ICollector<AIEntity> GetTrigger( IContext<AIEntity> context )
        {
            return context.CreateCollector( AIMatcher.FullReplanningRequest.Added() );
        }

        protected override bool Filter( AIEntity entity )
        {
            return true;
        }

        protected override void Execute( List<AIEntity> entities )
        {
            // Cleared before the checks so a denied request is consumed too; adding the flag again
            // later retriggers this system.
            aiContext.isFullReplanningRequest = false;
            if( !DataLinker<DataContainerSettingsAI>.data.aiReplan )
            {
                Debug.LogWarning( "AI replanning request denied: Planning disabled in global AI config" );
                return;
            }
            if( DataLinker<DataContainerSettingsAI>.data.allowAIControlByPlayer )
            {
                Debug.LogWarning( "AI replanning request denied: Player AI control enabled" );
                return;
            }

            // StartPlanning is deferred via Co.Delay with 0.2 rather than called now.
            Co.Delay( 0.2f, StartPlanning );
        }

        private void StartPlanning()
        {
            // Replace adds the unique component if it is missing, or overwrites its phase if
            // present.
            aiContext.ReplaceAIPlanningRequest( AIPhase.Start );
        }
    }
}
