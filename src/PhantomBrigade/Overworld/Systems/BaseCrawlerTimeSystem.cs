/*
 * Eases Unity's global time scale toward a UI-set target and publishes the elapsed game time to
 * shaders, but only while the game controller state is "basecrawler". The target lives in the game
 * context's UITimeScaleTarget component and defaults to 1. The reactive collector on that
 * component does no work, and the per-frame Execute does everything.
 */
using System.Collections.Generic;
using Entitas;
using UnityEngine;

namespace PhantomBrigade.Overworld.Systems
{
	public class BaseCrawlerTimeSystem : ReactiveSystem<GameEntity>, IExecuteSystem, IInitializeSystem
	{
		int propertyID_GlobalSimulationTime = Shader.PropertyToID( "_GlobalSimulationTime" );
		int propertyID_TimeSimulation = Shader.PropertyToID( "_TimeSimulation" );

		public BaseCrawlerTimeSystem( Contexts context ) : base( context.game ) { }

		public void Initialize()
		{
			// Seeds a default of 1 (normal speed) so Execute can read the target on its first
			// frame.
			if( !Contexts.sharedInstance.game.hasUITimeScaleTarget )
			{
				Contexts.sharedInstance.game.ReplaceUITimeScaleTarget( 1f );
			}
		}

		public void Execute()
		{
			if( !Contexts.sharedInstance.game.hasGameControllerStateCurrent || Contexts.sharedInstance.game.gameControllerStateCurrent.s != "basecrawler" ) return;
			// The same default is restored here in case the component is gone when the state is
			// entered.
			if( !Contexts.sharedInstance.game.hasUITimeScaleTarget )
			{
				Contexts.sharedInstance.game.ReplaceUITimeScaleTarget( 1f );
			}

			float targetTimeScale = Contexts.sharedInstance.game.uITimeScaleTarget.f;

			// Time.timeScale is smoothed each frame rather than set directly, so speed changes
			// ramp in over several frames.
			Time.timeScale = UtilityEasing.SmoothOverTime( Time.timeScale, targetTimeScale, 0.1f, 1f );
			// Scaling the fixed step keeps physics at 50 steps per real second; at timeScale 0.5
			// the step is 0.01, and 0.5 / 0.01 = 50.
			Time.fixedDeltaTime = 0.02f * Time.timeScale;

			float time = Time.time;
			// Packs several rates of the same clock; at time 40 the vector is (2, 40, 80, 120).
			var simulationTime = new Vector4( time / 20f, time, time * 2f, time * 3f );
			Shader.SetGlobalVector( propertyID_GlobalSimulationTime, simulationTime );
			Shader.SetGlobalFloat( propertyID_TimeSimulation, time );
		}

        protected override ICollector<GameEntity> GetTrigger(IContext<GameEntity> context)
        {
            return context.CreateCollector(GameMatcher.UITimeScaleTarget);
        }

        protected override bool Filter(GameEntity entity)
        {
            return true;
        }

        protected override void Execute(List<GameEntity> entities)
        {
        }
    }
}
