/*
 * Once per simulation tick, while a save is loaded and time is moving forward, each AI agent scans
 * the targetable entities and locks onto the highest-priority one inside its vision range. Vision
 * is scaled by that candidate's visibility multiplier. The agent then builds a detection meter
 * toward that target in timed pings. Each ping raises the meter by a random amount, scaled by the
 * player base's enemy scan time stat, when a target is in range, and lowers it by a fixed decay
 * when none is. A found target counts as Detected at a meter of 1 and only Hinted below that.
 * Detection writes the target's position and id into the agent's blackboards and sends intel, and
 * losing it removes the id and sends "player_lost".
 */
using System.Collections.Generic;
using Entitas;
using PhantomBrigade.Data;
using PhantomBrigade.Overworld.Components;
using PhantomBrigade.Overworld.View;
using UnityEngine;
namespace PhantomBrigade.Overworld.Systems
{
	public class OverworldAIAwarenessSystem : ReactiveSystem<OverworldEntity>
	{
		private PersistentContext persistent;

		private OverworldContext overworld;

		private IGroup<OverworldEntity> aiTargetableGroup;

		private IGroup<OverworldEntity> aiEntitiesGroup;

		/// <summary>
		/// Reused by GetEntities each tick, so the snapshot of targetable entities doesn't allocate
		/// a new list.
		/// </summary>
		private List<OverworldEntity> aiTargetableEntitiesBuffer = new List<OverworldEntity>();

		public OverworldAIAwarenessSystem(Contexts contexts) : base(contexts.overworld)
		{
			persistent = contexts.persistent;
			overworld = contexts.overworld;
			// This group doesn't exclude destroyed entities; the candidate loop below rejects them
			// instead.
			aiTargetableGroup = contexts.overworld.GetGroup(OverworldMatcher.AllOf(new IMatcher<OverworldEntity>[3] { OverworldMatcher.Position, OverworldMatcher.DataLinkOverworldEntityBlueprint, OverworldMatcher.AITargetable }));
			aiEntitiesGroup = contexts.overworld.GetGroup(OverworldMatcher.AllOf(new IMatcher<OverworldEntity>[4] { OverworldMatcher.AIAgent, OverworldMatcher.Position, OverworldMatcher.DataLinkOverworldEntityBlueprint, OverworldMatcher.AgentDataBlackboard }).NoneOf(new IMatcher<OverworldEntity>[1] { OverworldMatcher.Destroyed }));
		}

		/// <summary>
		/// Fires when SimulationTime is added or replaced; Filter then keeps only entities that
		/// still have it and are enabled.
		/// </summary>
		protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
		{
			return context.CreateCollector(OverworldMatcher.SimulationTime);
		}

		protected override bool Filter(OverworldEntity entity)
		{
			if (entity.hasSimulationTime)
			{
				return entity.isEnabled;
			}
			return false;
		}

		protected override void Execute(List<OverworldEntity> entities)
		{
			if (!persistent.hasDataKeySave)
			{
				return;
			}
			float deltaTime = overworld.simulationDeltaTime.f;
			// A zero or negative delta, such as a paused simulation, skips the whole update, so
			// every meter and tick timer stays frozen.
			if (!(deltaTime <= 0f))
			{
				OverworldEntity playerBaseOverworld = IDUtility.playerBaseOverworld;
				if (playerBaseOverworld == null)
				{
					return;
				}
				// The province is looked up first through the base's current-province component,
				// then from the province key at the base's position.
				PersistentEntity province = null;
				OverworldEntity playerBaseCurrent = IDUtility.playerBaseOverworld;
				if (playerBaseCurrent.hasProvinceCurrent)
				{
					province = IDUtility.GetPersistentEntity(playerBaseCurrent.provinceCurrent.persistentID);
				}
				if (province == null)
				{
					province = IDUtility.GetPersistentEntity(DataHelperProvince.GetProvinceKeyAtEntity(playerBaseOverworld));
				}
				// While the player base sits in a Phantoms province, it is not a valid candidate
				// for any agent.
				bool playerInFriendlyProvince = province != null && province.hasFaction && province.faction.s == "Phantoms";
				float scanTime = BasePartUtility.GetBaseStat("sensor_scan_time_enemy");
				// The scan time is floored at 0.1, so the speed multiplier is at most 10; for
				// example, a scan time of 2 halves every increment.
				float scanSpeedMultiplier = 1f / Mathf.Max(0.1f, scanTime);
				List<OverworldEntity> targetableEntities = aiTargetableGroup.GetEntities(aiTargetableEntitiesBuffer);
				foreach (OverworldEntity entity in aiEntitiesGroup)
				{
					DataContainerOverworldEntityBlueprint data = entity.dataLinkOverworldEntityBlueprint.data;
					// Agents whose blueprint lacks processed ranges or detection data are skipped,
					// and their meter and status are left untouched.
					if (data.rangesProcessed == null || data.detectionProcessed == null)
					{
						continue;
					}
					PersistentEntity linkedPersistentEntity = IDUtility.GetLinkedPersistentEntity(entity);
					// Unlinked or Phantoms agents never track anything and are forced back to
					// NotDetected.
					if (linkedPersistentEntity == null || (linkedPersistentEntity.hasFaction && linkedPersistentEntity.faction.s == "Phantoms"))
					{
						if (entity.hasPlayerDetectionStatus && entity.playerDetectionStatus.state != PlayerDetectionStatus.DetectionState.NotDetected)
						{
							entity.ReplacePlayerDetectionStatus(PlayerDetectionStatus.DetectionState.NotDetected);
						}
						continue;
					}
					float vision = data.rangesProcessed.vision;
					Vector3 agentPosition = UtilityVector3.Flatten(entity.position.v);
					bool targetFound = false;
					OverworldEntity target = null;
					int targetID = IDUtility.invalidID;
					Vector3 targetPosition = default(Vector3);
					int targetPriority = -1;
					float targetVisibilityMultiplier = 1f;
					float visibilityMultiplier = 1f;
					// A candidate must beat or equal the best priority found so far and lie within
					// vision times its own multiplier, so a later in-range candidate of equal
					// priority replaces an earlier one. For example, vision 100 with multiplier
					// 0.5 reaches only 50 units.
					foreach (OverworldEntity candidate in targetableEntities)
					{
						if (candidate.isRecognisable && candidate.isDetectable && candidate.isObservable && !candidate.isCloaked && !candidate.isDestroyed && (!playerInFriendlyProvince || candidate != playerBaseOverworld))
						{
							int priority = candidate.aITargetable.priority;
							if (priority >= targetPriority)
							{
								visibilityMultiplier = 1f;
								if (candidate.hasAITargetableVisibilityMultiplier)
								{
									visibilityMultiplier = candidate.aITargetableVisibilityMultiplier.current;
								}
								Vector3 candidatePosition = UtilityVector3.Flatten(candidate.position.v);
								float distance = Vector3.Distance(candidatePosition, agentPosition);
								float detectionRange = vision * visibilityMultiplier;
								if (!(distance > detectionRange))
								{
									targetFound = true;
									target = candidate;
									targetID = candidate.id.id;
									targetPosition = candidatePosition;
									targetPriority = priority;
									targetVisibilityMultiplier = visibilityMultiplier;
								}
							}
						}
					}
					// The view is given the player base's multiplier, whichever target was picked.
					float playerVisibilityMultiplier = (playerBaseOverworld.hasAITargetableVisibilityMultiplier ? playerBaseOverworld.aITargetableVisibilityMultiplier.current : 1f);
					OverworldView view = (entity.hasOverworldView ? entity.overworldView.view : null);
					bool hasView = view != null;
					if (hasView)
					{
						view.OnNearestVisibilityMultiplier(playerVisibilityMultiplier);
					}
					// Only finding a different target counts as a change and resets the meter.
					// Losing the target does not, so the meter decays instead.
					bool targetChanged = targetFound && (!entity.hasPlayerDetectionMeter || entity.playerDetectionMeter.idOverworld != targetID);
					float detectionAmount = (entity.hasPlayerDetectionMeter ? entity.playerDetectionMeter.detectionAmount : 0f);
					float tickTimer = (entity.hasPlayerDetectionMeter ? entity.playerDetectionMeter.tickTimer : 0f);
					if (targetChanged)
					{
						detectionAmount = 0f;
						tickTimer = 0f;
					}
					DataBlockOverworldEntityDetection detectionProcessed = data.detectionProcessed;
					// When the timer reaches zero, pingInterval is added rather than set, so any
					// overshoot carries over. For example, interval 0.5, timer 0.1 and delta 0.3
					// give -0.2, then a ping, then 0.3.
					tickTimer -= deltaTime;
					if (tickTimer <= 0f)
					{
						tickTimer += detectionProcessed.pingInterval;
						if (targetFound)
						{
							// For example, increments of 0.1 to 0.3 with a scan time of 2 become
							// 0.05 to 0.15 per ping, and the meter is clamped to the range 0 to 1.
							float increment = Random.Range(detectionProcessed.detectionIncrementMin, detectionProcessed.detectionIncrementMax);
							increment *= scanSpeedMultiplier;
							detectionAmount = Mathf.Clamp01(detectionAmount + increment);
							if (hasView)
							{
								view.OnAITargetChange(target.position.v, targetVisibilityMultiplier);
							}
						}
						else
						{
							// Each ping removes pingInterval divided by decayTime, so a full meter
							// empties in about decayTime seconds; the 0.01 floor prevents division
							// by zero.
							float decayTime = Mathf.Max(0.01f, detectionProcessed.detectionDecayTime);
							float decrement = detectionProcessed.pingInterval / decayTime;
							detectionAmount = Mathf.Clamp01(detectionAmount - decrement);
						}
					}
					// The meter is written every tick, holding the invalid id when no target was
					// found.
					entity.ReplacePlayerDetectionMeter(targetID, detectionAmount, tickTimer);
					PlayerDetectionStatus.DetectionState detectionState = PlayerDetectionStatus.DetectionState.NotDetected;
					if (targetFound)
					{
						detectionState = ((detectionAmount >= 1f) ? PlayerDetectionStatus.DetectionState.Detected : PlayerDetectionStatus.DetectionState.Hinted);
					}
					if (detectionState == PlayerDetectionStatus.DetectionState.Detected)
					{
						entity.agentDataBlackboard.vectorData["player_position"] = targetPosition;
						Dictionary<string, int> entityData = entity.agentEntityBlackboard.entityData;
						// Intel goes out only the first time "player" is set or when the target
						// changes. A target with ProvinceResidentStatic reports "undefended_site".
						if (!entityData.ContainsKey("player") || targetChanged)
						{
							entityData["player"] = targetID;
							string intelKey = ((!target.hasProvinceResidentStatic) ? "player_detected" : "undefended_site");
							CommanderUtil.SendIntel(intelKey, target.position.v, entity, target);
						}
					}
					else
					{
						Dictionary<string, int> entityData = entity.agentEntityBlackboard.entityData;
						// Dropping to Hinted or NotDetected clears "player" and reports the last
						// known location, falling back to the agent's own position; target may be
						// null here.
						if (entityData.ContainsKey("player"))
						{
							entityData.Remove("player");
							Vector3 lastKnownPosition = entity.position.v;
							if (overworld.hasLastKnownPlayerLocation)
							{
								lastKnownPosition = overworld.lastKnownPlayerLocation.v;
							}
							CommanderUtil.SendIntel("player_lost", lastKnownPosition, entity, target);
						}
					}
					// The status is replaced only when the state differs, not on every tick.
					if (!entity.hasPlayerDetectionStatus || entity.playerDetectionStatus.state != detectionState)
					{
						entity.ReplacePlayerDetectionStatus(detectionState);
					}
				}
			}
		}
	}
}
