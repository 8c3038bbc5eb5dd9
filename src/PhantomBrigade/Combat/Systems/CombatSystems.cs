/*
 * Builds the combat pipeline as one Entitas feature whose systems run in the order they are added,
 * so each system sees what earlier ones produced in the same pass. The order runs from input
 * through time and turn handling, damage and unit state, and action playback. It continues with
 * projectiles and beams, animation, transform and physics sync, scenario logic and AI. Sync,
 * recording and teardown systems come last.
 */
using Entitas;

namespace PhantomBrigade.Combat.Systems
{
	public sealed class CombatSystems : Feature
	{
		public CombatSystems(Contexts contexts)
		{
			// Added first, so input events are processed before any system that reads input state.
			Add(new InputEventSystems(contexts));
			Add(new CombatCameraBootstrap(contexts));
			// CombatBootstrap is built without contexts; its work is done in Enable and Disable.
			Add(new CombatBootstrap());
			Add(new PreviousPositionSystem(contexts));
			Add(new AreaManagerUpdateSystem(contexts));
			Add(new PhysicsLinkSystem(contexts));
			Add(new UnitStatusUpdateSystem(contexts));
			Add(new GenericTimeToLiveSystem(contexts));
			Add(new ProjectileTimeToLiveSystem(contexts));
			Add(new ProjectileFragmentationDelaySystem(contexts));
			Add(new CombatListenerSystem(contexts));
			// SimulationTimeSystem precedes DelaySystem and TurnSystem, so they run after it
			// within the same pass.
			Add(new SimulationTimeSystem(contexts));
			Add(new SimulationTimeScaleUISystem(contexts));
			Add(new DelaySystem(contexts));
			Add(new TurnSystem(contexts));
			Add(new CombatDamageSystem(contexts));
			Add(new UnitStatusBuildupSystem(contexts));
			Add(new CombatPilotConditionSystem(contexts));
			Add(new CombatStaggerDebuffDecaySystem(contexts));
			Add(new BarrierRegenerationSystem(contexts));
			Add(new CombatLandingSystem(contexts));
			Add(new ActionPlaybackSystem(contexts));
			Add(new ActionReactionSystem(contexts));
			Add(new CombatCrashingSystem(contexts));
			Add(new CombatConcussionSystem(contexts));
			Add(new EquipmentActionSystem(contexts));
			Add(new MovementOverrideRefreshSystem(contexts));
			Add(new CombatUnitWreckingSystem(contexts));
			Add(new CombatPartWreckingSystem(contexts));
			Add(new CombatUnitDestructionEffectSystem(contexts));
			Add(new ScheduledAttackSystem(contexts));
			Add(new CombatEquipmentActivationSystem(contexts));
			Add(new ProjectilePrimingLinkSystem(contexts));
			Add(new ActionHeatSystem(contexts));
			Add(new HeatDissipationSystem(contexts));
			Add(new OverheatingSystem(contexts));
			Add(new SimpleMotionSystem(contexts));
			Add(new ProjectileGuidanceProgramSystem(contexts));
			Add(new ProjectileGuidedControlSystem(contexts));
			Add(new ProjectileRigidbodyDriverSystem(contexts));
			Add(new AuthoritativeRigidbodySystem(contexts));
			Add(new ProjectileProximityFuseSystem(contexts));
			Add(new ProjectileFlightInfoTrackingSystem(contexts));
			Add(new ProjectileCollisionSystem(contexts));
			Add(new BeamDecayVulnerabilitySystem(contexts));
			Add(new BeamProjectionSystem(contexts));
			Add(new BeamCrossingSystem(contexts));
			Add(new BeamVizSystem(contexts));
			Add(new BeamDestroySystem(contexts));
			Add(new CombatImpactAnimationSystem(contexts));
			Add(new MechAnimationSystem(contexts));
			Add(new TankAnimationSystem(contexts));
			Add(new PilotAnimationSystem(contexts));
			// TransformLinkSystem is added twice. It runs once before CombatViewLinkSystems and
			// PhysicsSystem, and once after PhysicsSystem.
			Add(new TransformLinkSystem(contexts));
			Add(new CombatViewLinkSystems(contexts));
			Add(new PhysicsSystem(contexts));
			Add(new TransformLinkSystem(contexts));
			Add(new CombatCollisionSystem(contexts));
			Add(new TrackedTransformSystem(contexts));
			Add(new CombatDamageCooldownSystem(contexts));
			Add(new CombatTriggerEventSystem(contexts));
			Add(new CombatPathfindingSystem(contexts));
			Add(new PathLinker(contexts));
			Add(new CombatUISystems(contexts));
			// Placed after the path and UI systems and before ActionDisposalSystem, so start times
			// set earlier in the same pass are handled before disposal runs.
			Add(new ActionModificationSystem(contexts));
			Add(new ActionDisposalSystem(contexts));
			Add(new SpawnSystem(contexts));
			Add(new ProjectileSplashDamageSystem(contexts));
			Add(new ProjectileSplashImpactSystem(contexts));
			Add(new EquipmentDestructionAnimationSystem(contexts));
			Add(new CombatScenarioSetupSystem(contexts));
			Add(new CombatMusicStartupSystem(contexts));
			Add(new CombatIntroStartupSystem(contexts));
			Add(new CombatScenarioTransitionRealtimeSystem(contexts));
			Add(new CombatExecutionEndSystem(contexts));
			Add(new CombatScenarioStateSystem(contexts));
			Add(new CombatScenarioMemorySystem(contexts));
			Add(new CombatScenarioTransitionSystem(contexts));
			Add(new CombatScenarioStepActivationSystem(contexts));
			Add(new CombatTurretAutoSurrenderSystem(contexts));
			Add(new CombatScenarioPlaybackRealtimeSystem(contexts));
			Add(new CombatScenarioStateScopeUISystem(contexts));
			Add(new CombatScenarioStateValueUISystem(contexts));
			Add(new CombatExecutionEndLateSystem(contexts));
			Add(new CombatUnitDirectorConditionalLinkSystem(contexts));
			Add(new CombatUnitDirectorTurnSystem(contexts));
			Add(new AddCombatViewSystem(contexts));
			Add(new CombatScenarioConditionsSystem(contexts));
			// The AI systems form a nested feature added as one unit, so all of them run between
			// scenario conditions and action projection.
			Add(new PhantomBrigade.AI.Systems.CombatAISystems(contexts));
			Add(new ActionProjectionSystem(contexts));
			Add(new CombatMusicSystem(contexts));
			Add(new TimeSyncSystem(contexts));
			// ReflectionSyncSystem and AmbientSyncSystem react to the UpdateReflection and
			// UpdateAmbient flags. Because they sit this late, a flag set by an earlier system in
			// the same pass is handled before the pass ends.
			Add(new ReflectionSyncSystem(contexts));
			Add(new DestructionSyncSystem(contexts));
			Add(new AmbientSyncSystem(contexts));
			Add(new ActionRecordingSystem(contexts));
			Add(new CombatUILinkUnitControl(contexts));
			Add(new CombatUnitScenarioTagSystem(contexts));
			Add(new CombatUnitCrashSyncSystem(contexts));
			Add(new CombatUnitWreckingSyncSystem(contexts));
			Add(new TeardownCombatSystem());
			Add(new CombatLoadingSystem(contexts));
			Add(new MeleeComboSystem(contexts));
			Add(new RailgunComboSystem(contexts));
			Add(new UnlockAchievementCombatSystem(contexts));
		}
	}
}
