/*
 * Drives combat simulation time toward its target each frame and mirrors the simulation time scale
 * into Unity's time scale. The per-frame Execute eases the current scale toward a target scale and
 * advances time by scale times the unscaled frame delta, clamped at the target. It then publishes
 * the new time to components, shaders, timeline UI and post processing. Once the target is
 * reached, it stops simulating and resets the scales. The reactive Execute runs on time scale
 * changes, clamping the scale at zero and applying it to Unity's clock.
 */
using System.Collections.Generic;
using System.Linq;

using Entitas;

using UnityEngine;

using PhantomBrigade.Combat.Systems;
using PhantomBrigade.Combat.Components;
using PhantomBrigade.Data;

namespace PhantomBrigade.Combat.Systems
{
	public class SimulationTimeSystem : ReactiveSystem<CombatEntity>, IExecuteSystem, IInitializeSystem, IEnableSystem, IDisableSystem
	{
		readonly GameContext game;
		readonly CombatContext combat;
		readonly PersistentContext persistent;

		int propertyID_GlobalSimulationTime = Shader.PropertyToID("_GlobalSimulationTime");
		int propertyID_TimeSimulation = Shader.PropertyToID("_TimeSimulation");

		/// <summary>
		/// Set on the first frame inside the ease-out window in prediction mode and cleared when
		/// simulation stops, so the slowdown sound and the minimum target are issued once per run.
		/// </summary>
		bool slowingDown;
		
		public SimulationTimeSystem (Contexts contexts) : base (contexts.combat)
		{
			game = contexts.game;
			combat = contexts.combat;
			persistent = contexts.persistent;
		}

		protected override ICollector<CombatEntity> GetTrigger (IContext<CombatEntity> context)
		{
			return context.CreateCollector (CombatMatcher.SimulationTimeScale);
		}

		protected override bool Filter (CombatEntity entity)
		{
			return entity.hasSimulationTimeScale;
		}

		protected override void Execute (List<CombatEntity> entities)
		{
			// Negative simulation time or an active cutscene or scenario intro leaves Unity's time
			// scale untouched.
			if (game.isCutsceneInProgress || combat.isScenarioIntroInProgress || combat.simulationTime.f < 0f)
			{
				return;
			}

			float timeScale = combat.simulationTimeScale.f;
			timeScale = timeScale < 0f ? 0f : timeScale;
			combat.ReplaceSimulationTimeScale(timeScale);

			if (ScenarioUtility.predictionEnabled)
			{
				// With prediction on, Unity time follows the simulation scale capped to 0..2.
				// Otherwise it uses the configured main scale capped to 0..1.
				Time.timeScale = Mathf.Clamp(timeScale, 0f, 2f);
			}
			else
			{
				Time.timeScale = Mathf.Clamp(DataShortcuts.sim.timeScaleMain, 0f, 1f);
			}
		}

		public void Execute ()
		{
			bool gameStarted = IDUtility.IsGameLoaded();

			if (!gameStarted)
			{
				return;
			}

			// Do not let time pass during cutscenes
			if (game.isCutsceneInProgress || combat.isScenarioIntroInProgress)
			{
				return;
			}

			// All four time components must exist, because each one is read unconditionally below.
			bool needComponents = combat.hasSimulationTime 
				&& combat.hasSimulationTimeScale 
				&& combat.hasSimulationTargetTime 
				&& combat.hasSimulationTargetTimeScale;

			if (!needComponents)
			{
				return;
			}

			bool predAsync = ScenarioUtility.predictionEnabled;
			float timeCur = combat.simulationTime.f;
			float timeTarget = combat.simulationTargetTime.f;
			float timeScaleCur = combat.simulationTimeScale.f;
			float timeScaleTarget = combat.simulationTargetTimeScale.f;
			float timeActualDelta = TimeCustom.unscaledDeltaTime;

			if (timeScaleCur < 0f)
			{
				timeScaleCur = 0f;
				combat.ReplaceSimulationTimeScale(timeScaleCur);
			}

			// Update Unity time scale separately, in the prediction the component update above may not go through until finished

			if (!predAsync)
			{
				float timeScaleBase = DataShortcuts.sim.timeScaleMain;

				// While the pause view is open the base scale is zero, which freezes Unity time
				// and also sets the target scale to zero.
				if (CIViewPauseRoot.ins.IsEntered())
				{
					timeScaleBase = 0f;
				}

				Time.timeScale = timeScaleBase;
				combat.ReplaceSimulationTargetTimeScale(timeScaleBase);
				AudioUtility.CreateAudioSyncUpdate("time_scale", Time.timeScale);
			}

			// Time only advances while it is below the target by more than float tolerance.
			// Reaching the target, or being past it, falls through to the stop branch.
			if (!Mathf.Approximately(timeCur, timeTarget) && timeCur <= timeTarget)
			{
				// Flag as simulating strictly in the positive direction

				if (!combat.Simulating)
				{
					combat.Simulating = true;
				}

				// Ease the time to target

				bool movingForward = timeCur < timeTarget;
				float timeScaleShiftSpeed = 1f;

				if (predAsync)
				{
					// Example: with an ease-out time of 1, a frame with 0.8 seconds left enters
					// the window.
					if (Mathf.Abs(timeTarget - timeCur) <= DataShortcuts.sim.timeScaleEaseOutTime)
					{
						// Only the first frame in the window sets the minimum ease-out target and
						// the ease-out speed. Later frames in the window move the scale at speed 1
						// toward that stored target.
						if (!slowingDown)
						{
							slowingDown = true;
							AudioUtility.CreateAudioEvent("ui_time_slowdown");
							timeScaleTarget = DataShortcuts.sim.timeScaleMinEaseOut;
							combat.ReplaceSimulationTargetTimeScale(timeScaleTarget);
							timeScaleShiftSpeed = DataShortcuts.sim.timeScaleEaseOutSpeed;
						}
					}
					else
					{
						timeScaleShiftSpeed = DataShortcuts.sim.timeScaleEaseInSpeed;
					}
				}

				if (!Mathf.Approximately(timeScaleCur, timeScaleTarget))
				{
					// MoveTowards changes the scale by at most the unscaled delta times the shift
					// speed without overshooting. For example, 0.016 * 5 gives 0.08 per frame.
					timeScaleCur = Mathf.MoveTowards(timeScaleCur, timeScaleTarget, timeActualDelta * timeScaleShiftSpeed);
					combat.ReplaceSimulationTimeScale(timeScaleCur);
				}
					
				// The unscaled delta is used, so pace is set only by the simulation scale. Scale
				// 0.5 over a 0.02 s frame adds 0.01 seconds, and the clamp keeps time from passing
				// the target.
				float timeCurDelta = timeScaleCur * timeActualDelta;
				timeCur += timeCurDelta;
				timeCur = movingForward ? Mathf.Min(timeCur, timeTarget) : Mathf.Max(timeCur, timeTarget);

				combat.ReplaceSimulationTime(timeCur);
				combat.ReplaceSimulationDeltaTime(timeCurDelta);

				// Prediction time and its target are both pinned to the current time while
				// simulating.
				combat.ReplacePredictionTime(timeCur);
				combat.ReplacePredictionTimeTarget(timeCur);

				// The vector carries the same time at four fixed multiples for shaders that read
				// the global property.
				Shader.SetGlobalVector(propertyID_GlobalSimulationTime, new Vector4(timeCur / 20.0f, timeCur, timeCur * 2.0f, timeCur * 3.0f));
				Shader.SetGlobalFloat(propertyID_TimeSimulation, timeCur);
				
				CIViewCombatExecution.ins.OnProjectionInterpolation(0f, false);
				CIViewCombatTimeline.ins.OnTimeChange(timeCur);
				PostprocessingHelper.OnTimeChange();

				if (combat.hasSimulationTimeScale)
				{
					if (predAsync)
					{
						Time.timeScale = Mathf.Clamp(combat.simulationTimeScale.f, 0f, 2f);
						AudioUtility.CreateAudioSyncUpdate("time_scale", Time.timeScale);
					}
				}
			}
			else
			{
				if (combat.Simulating)
				{
					combat.Simulating = false;
					combat.ReplaceSimulationDeltaTime(0f);
					slowingDown = false;

					// On stop, prediction mode sets every scale to zero so time holds until a new
					// target arrives. Otherwise the configured main scale is restored.
					float timeScaleStart = predAsync ? 0f : DataShortcuts.sim.timeScaleMain;

					Time.timeScale = timeScaleStart;
					AudioUtility.CreateAudioSyncUpdate("time_scale", timeScaleStart);
					combat.ReplaceSimulationTargetTimeScale(timeScaleStart);
					combat.ReplaceSimulationTimeScale(timeScaleStart);
					// Requests a path rescan once the simulated step ends.
					combat.isPathRescanRequest = true;
				}
			}
		}

		public void Initialize ()
		{

		}

		public void Enable ()
		{
			// Enable and Disable both reset the physics fixed step to 0.02 seconds.
			Time.fixedDeltaTime = 0.02f;
		}

		public void Disable ()
		{
			Time.fixedDeltaTime = 0.02f;
		}
	}
}
