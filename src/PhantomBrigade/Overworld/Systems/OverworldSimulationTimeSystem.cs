using System.Collections.Generic;
using Entitas;
using PhantomBrigade.Data;
using UnityEngine;

namespace PhantomBrigade.Overworld.Systems
{
	/// <summary>
	/// Advances overworld time every frame and, as a reactive system, clamps the time scale
	/// whenever it is replaced. Simulation time is counted in hours: a minute is 1/60 and a day is
	/// 24.
	/// </summary>
	public class OverworldSimulationTimeSystem : ReactiveSystem<OverworldEntity>, IExecuteSystem, ISystem, IInitializeSystem
	{
		private readonly GameContext game;
		private readonly OverworldContext overworld;
		private readonly PersistentContext persistent;

		/// <summary>
		/// Static, so these markers are shared by all instances and outlive any one system. Each
		/// holds the simulation time at which its event last fired.
		/// </summary>
		private static float timeUpdateLastMinute = 0f;
		private static float timeUpdateLastHour = 0f;
		private static float timeUpdateLastDay = 0f;

		private const float timeIntervalMinute = 1f / 60f;
		private const float timeIntervalHour = 1f;
		private const float timeIntervalDay = 24f;

		private readonly int propertyID_GlobalSimulationTime = Shader.PropertyToID("_GlobalSimulationTime");
		private readonly int propertyID_TimeSimulation = Shader.PropertyToID("_TimeSimulation");

		/// <summary>
		/// Carries frame time that fell below the protection minimum over into later frames.
		/// </summary>
		static float deltaTimeAccumulated = 0f;

		public static bool deltaTimeRecordLog = false;
		public static float deltaTimeRecordLow = 1000000f;
		public static float deltaTimeRecordHigh = 0f;

		public OverworldSimulationTimeSystem (Contexts context) : base (context.overworld)
		{
			this.overworld = context.overworld;
			this.persistent = context.persistent;
			this.game = context.game;
		}

		/// <summary>
		/// Initializes the overworld's simulation timer at the start of the game. Reads from and updates only on overworld entity.
		/// </summary>
		public void Initialize ()
		{
			// 0.02 s gives 50 fixed updates per real second.
			Time.fixedDeltaTime = 0.02f;

			// Each component is created only when absent, so values already on the context are
			// kept.
			if (!overworld.hasSimulationTime)
			{
				overworld.ReplaceSimulationTime (DataLinker<DataContainerSettingsOverworld>.data.simulationStartTime);
			}

			if (!overworld.hasSimulationDeltaTime)
			{
				overworld.ReplaceSimulationDeltaTime (0f);
			}

			if (!overworld.hasSimulationTimeScale)
			{
				overworld.ReplaceSimulationTimeScale (1f);
			}
		}

		/// <summary>
		/// Updates the progression of overworld time using values from context that may have been changed by other system updates. Reads from and updates only on overworld entity.
		/// </summary>
		public void Execute ()
		{
			if (game.isCutsceneInProgress)
				return;
			
			// Time stands still while combat is requested or incoming. The delta is not reset
			// here, so it keeps its last value.
			if (persistent.hasCombatRequest || persistent.isCombatIncoming)
				return;

			float timeScale = overworld.simulationTimeScale.f;

			// Manually request a time update if paused to update shadows every tick
			if (overworld.isSimulateOneFrame)
			{
				// Replacing with the same value still fires every SimulationTime collector, so
				// time-driven views refresh while paused.
				overworld.ReplaceSimulationTime (overworld.simulationTime.f);
				overworld.isSimulateOneFrame = false;
			}

			if (timeScale <= 0f)
			{
				timeScale = 0f;
				Time.timeScale = timeScale;

				// The delta is reported as zero while paused, and the method returns before time,
				// shaders and events are touched.
				if (overworld.simulationTimeScale.f <= 0f)
				{
					overworld.ReplaceSimulationDeltaTime (0f);
					return;
				}

				// Pause the simulation
				overworld.ReplaceSimulationTimeScale (timeScale);
			}

			if (timeScale > 0f)
			{
				// Only positive scales are stored in the backup, so it never holds a paused value.
				overworld.ReplaceSimulationTimeScaleBackUp (timeScale);
			}

			// Time.timeScale MAY affect delta time; overworld.simulationTimeScale DOESN'T affect it
			Time.timeScale = Mathf.Clamp (overworld.simulationTimeScale.f, 0f, 2f);

			float simulationTime = overworld.simulationTime.f;

			// Unscaled, so Time.timeScale does not distort it. The simulation scale is applied
			// further down.
			float deltaTime = TimeCustom.unscaledDeltaTime;

			// If enabled in settings, throttle time updates if deltaTime goes above boundaries (boundaries are also used to clamp delta time)
			bool timeProtection = DataShortcuts.overworld.deltaTimeProtection;

			if (timeProtection)
			{
				float deltaTimeMinimum = DataShortcuts.overworld.deltaTimeMin;
				float deltaTimeMaximum = DataShortcuts.overworld.deltaTimeMax;

				// Frames shorter than the minimum add up, and no time advances until the sum
				// exceeds the minimum.
				if (deltaTime < deltaTimeMinimum)
				{
					deltaTimeAccumulated += deltaTime;

					// Returning here also skips the shader update and the minute, hour and day
					// events for this frame.
					if (deltaTimeAccumulated <= deltaTimeMinimum)
						return;
					else
					{
						deltaTime = deltaTimeAccumulated;
						deltaTimeAccumulated = 0f;
					}
				}
				else if (deltaTime > deltaTimeMaximum)
				{
					// A long frame first absorbs any pending short-frame time and is then capped.
					// For example, with a max of 0.1 a 0.25 s frame becomes 0.1.
					if (deltaTimeAccumulated > 0f)
					{
						deltaTime = deltaTime + deltaTimeAccumulated;
						deltaTimeAccumulated = 0f;
					}

					deltaTime = Mathf.Min (deltaTimeMaximum, deltaTime);
				}
			}

			// Tracks the extremes seen so far. Because of the else-if, one frame updates at most
			// one record, and the very first frame always sets the low.
			if (deltaTime < deltaTimeRecordLow)
			{
				deltaTimeRecordLow = deltaTime;
				if (deltaTimeRecordLog)
				{
					string protectionStatus = timeProtection ? $"On (min: {DataShortcuts.overworld.deltaTimeMin})" : "Off";
					Debug.LogWarning ($"▼ New lowest system delta time on record: {deltaTime} | Protection: {protectionStatus}");
				}
			}
			else if (deltaTime > deltaTimeRecordHigh)
			{
				deltaTimeRecordHigh = deltaTime;
				if (deltaTimeRecordLog)
				{
					string protectionStatus = timeProtection ? $"On (max: {DataShortcuts.overworld.deltaTimeMax})" : "Off";
					Debug.LogWarning ($"▲ New highest system delta time on record: {deltaTime} | Protection: {protectionStatus}");
				}
			}

			// Real seconds to simulated hours. For example, scale 2 × 0.02 s × progression 0.5 =
			// 0.02 hours.
			float deltaTimeOverworld = timeScale * deltaTime * DataShortcuts.overworld.overworldTimeProgression;
			simulationTime += deltaTimeOverworld;

			overworld.ReplaceSimulationDeltaTime (deltaTimeOverworld);
			overworld.ReplaceSimulationTime (simulationTime);

			Vector4 shadersSimulationData = new Vector4 (simulationTime / 20f, simulationTime, simulationTime * 2f, simulationTime * 3f);
			Shader.SetGlobalVector (propertyID_GlobalSimulationTime, shadersSimulationData);
			Shader.SetGlobalFloat (propertyID_TimeSimulation, simulationTime);

			// Events fire only when time actually moved forward.
			if (deltaTimeOverworld > 0)
			{
				// Technically doesn't guarantee at least one per minute but that should be true if protection is on
				if (simulationTime - timeUpdateLastMinute > timeIntervalMinute)
				{
					// The marker is set to the current time, not to last + interval. A 3-hour jump
					// in one frame therefore fires a single hour event.
					timeUpdateLastMinute = simulationTime;
					GameEventUtility.OnEventGeneral (GameEventGeneral.OverworldTimeMinute);
				}

				// Technically doesn't guarantee at least one per hour but that should be true if protection is on
				if (simulationTime - timeUpdateLastHour > timeIntervalHour)
				{
					timeUpdateLastHour = simulationTime;
					GameEventUtility.OnEventGeneral (GameEventGeneral.OverworldTimeHour);
				}

				// Technically doesn't guarantee at least one per day but that should be true if protection is on

				if (simulationTime - timeUpdateLastDay > timeIntervalDay)
				{
					timeUpdateLastDay = simulationTime;
					GameEventUtility.OnEventGeneral (GameEventGeneral.OverworldTimeDay);
				}
			}
		}

		protected override ICollector<OverworldEntity> GetTrigger (IContext<OverworldEntity> context)
		{
			return context.CreateCollector (OverworldMatcher.SimulationTimeScale);
		}

		protected override bool Filter (OverworldEntity entity)
		{
			return entity.hasSimulationTimeScale;
		}

		protected override void Execute (List<OverworldEntity> entities)
		{
			// Negative simulation time leaves the scale untouched.
			if (overworld.simulationTime.f < 0f)
				return;

			float timeScale = overworld.simulationTimeScale.f;
			timeScale = timeScale < 0f ? 0f : timeScale;

			// Assigned to the field directly rather than replaced, so this does not re-trigger the
			// scale collectors.
			overworld.simulationTimeScale.f = timeScale;
			Time.timeScale = Mathf.Clamp (overworld.simulationTimeScale.f, 0f, 2f);
		}
	}
}
