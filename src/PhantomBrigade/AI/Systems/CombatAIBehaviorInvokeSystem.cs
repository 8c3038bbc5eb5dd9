/*
 * Plans one turn of behaviour for AI units and turns that plan into timeline actions, moving a
 * planning request through its phases over successive Execute calls. Setup marks which agents can
 * act and disposes of their replaceable actions. It then builds each agent's action table and
 * estimates, rebuilds planned steps from the actions that remain, and assigns targets. Step
 * creation runs each agent's behavior tree in time order through a priority queue, turning its
 * suggestions into planned moves, dashes and equipment uses that are checked for collisions
 * against other agents and player units. Action creation then converts the planned steps into
 * move, wait, dash and equipment actions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Area;
using Entitas;
using PhantomBrigade.AI.BT;
using PhantomBrigade.AI.Components;
using PhantomBrigade.Combat.Systems;
using PhantomBrigade.Data;
using Priority_Queue;
using UnityEngine;
using Random = UnityEngine.Random;

namespace PhantomBrigade.AI.Systems
{
    /// <summary>
    /// Keeps the cached groups, targeting profiles and scratch lists used by every planning phase.
    /// The instance lists are cleared and refilled on each call instead of being reallocated, so no
    /// phase may rely on their contents left over from an earlier call.
    /// </summary>
    public class CombatAIBehaviorInvokeSystem : IExecuteSystem
    {
        private readonly CombatContext combatContext;
        private readonly AIContext aiContext;
        private readonly PersistentContext persistentContext;
        private readonly ActionContext actionContext;

        /// <summary>
        /// These Entitas groups stay live as components change. activeAgents and pilotedAgents
        /// follow the flags that MarkActiveAgents sets, so they only reflect the current turn after
        /// that method has run in setup.
        /// </summary>
        private IGroup<AIEntity> combatLinkedEntities;
        private IGroup<AIEntity> activeAgents;
        private IGroup<AIEntity> pilotedAgents;
        private IGroup<AIEntity> behaviorOwners;
        private IGroup<AIEntity> plannedMovementEnts;
        private IGroup<AIEntity> plannedPositionEnts;
        
        /// <summary>
        /// Reassigned on every GetDoesMoveCollidePlayer call to units that carry UnitTag but lack
        /// AIControllable.
        /// </summary>
        private IGroup<CombatEntity> playerEntity;
        
        /// <summary>
        /// Fallback profile for PickTargets, used when a unit has no profile key or its lowercased
        /// key matches no loaded profile.
        /// </summary>
        private CombatAITargetingUtils.TargetingProfile defaultProfile;
        /// <summary>
        /// Scratch list filled by group GetEntities calls. Each user clears it afterwards so that
        /// the next user starts from an empty list.
        /// </summary>
        private readonly List<AIEntity> tmpBuffer = new List<AIEntity>();
        private readonly List<ActionEntity> actionBuffer = new List<ActionEntity>();
        private readonly Dictionary<string, CombatAITargetingUtils.TargetingProfile> targetingProfiles = new Dictionary<string, CombatAITargetingUtils.TargetingProfile>();
        
        /// <summary>
        /// One shared horizontal link instance is added for every point of a generated dash path.
        /// Because the field is static, every instance of this system shares it.
        /// </summary>
        private static AreaNavLink reusedNavLink = new AreaNavLink { type = AreaNavLinkType.Horizontal, destinationIndex = 0 };
        /// <summary>
        /// Static scratch list of (action key, AI purpose, weight) entries. CreateActionTables
        /// rebuilds and sorts it for each agent in turn.
        /// </summary>
        private static List<(string key, AIActionType type, float weight)> actionPurposeListReused = new List<(string key, AIActionType type, float weight)>();
        /// <summary>
        /// Maps an action key back to the AI purpose it fills for the agent currently handled in
        /// CreateStartingPlannedSteps. The method clears it when it finishes.
        /// </summary>
        private Dictionary<string, AIActionType> m_tmpReverseActonTable = new Dictionary<string, AIActionType>();

        /// <summary>
        /// Queue entry for one agent during step creation. Its queue priority is the simulation
        /// time of the agent's next behavior tree run, and its cached end times tell whether a move
        /// or an equipment use is still running at that time. The cache goes stale once planning
        /// adds steps, so UpdateTimes must run before the node is re-queued.
        /// </summary>
        public class PlanningNode : FastPriorityQueueNode
        {
            public AIEntity m_entity;
            public float m_moveEndTime;
            public float m_useEndTime;
            public float m_lastBehaviourRunTime;

            const float c_planningTimeIncrement = 0.1f;

            public float CalculateNextBehaviourRunTime()
            {
                // The next run is the later of 0.1 s after the last run and the end of the latest
                // equipment use, capped at the end of the latest move. With move end 5, use end 3
                // and last run 2, this gives min(5, max(2.1, 3)) = 3. With move end 1 it drops to
                // 1, so an agent is woken as soon as it stops moving.
                return Mathf.Min(m_moveEndTime, Mathf.Max(m_lastBehaviourRunTime + c_planningTimeIncrement, m_useEndTime));
            }

            public PlanningNode(AIEntity p_entity)
            {
                m_entity = p_entity;
                UpdateTimes();
            }

            public void UpdateTimes()
            {
                m_moveEndTime = AIUtility.GetLastPlannedMovementTime(m_entity);
                m_useEndTime = AIUtility.GetLastPlannedEquipmentTime(m_entity);
                // float.MinValue makes the 0.1 s increment irrelevant for an agent that has never
                // run, so its next run time comes from the equipment and movement end times alone.
                m_lastBehaviourRunTime = m_entity.hasLastBehaviourRunTime ? m_entity.lastBehaviourRunTime.f : float.MinValue;
            }

            public bool GetIsMoveInProgress(float p_time)
            {
                return p_time < m_moveEndTime;
            }

            public bool GetIsUseInProgress(float p_time)
            {
                return p_time < m_useEndTime;
            }
        }
        
        /// <summary>
        /// Failed means the agent has no tree. Blocked means the tick must be retried later and
        /// suspends step creation until the next Execute. Any other tree result counts as Success.
        /// </summary>
        public enum BehaviourOutcome
        {
            Failed = 0,
            Success = 1,
            Blocked = 2
        }

        /// <summary>
        /// Candidate targets for each side, refilled on every PickTargets call. Units of the
        /// Phantoms faction choose from the Invaders list, and every other unit chooses from the
        /// Phantoms list.
        /// </summary>
        List<CombatAITargetingUtils.TargetInfo> targetListEnemy = new List<CombatAITargetingUtils.TargetInfo>();
        List<CombatAITargetingUtils.TargetInfo> targetListPlayer = new List<CombatAITargetingUtils.TargetInfo>();
        /// <summary> First is entity, second is profile </summary>
        List<(AIEntity, CombatAITargetingUtils.TargetingProfile)> shuffledAgents =
            new List<(AIEntity, CombatAITargetingUtils.TargetingProfile)>();

        /// <summary>
        /// Profiles are loaded only here, so the lookup table stays fixed for the lifetime of the
        /// system.
        /// </summary>
        public CombatAIBehaviorInvokeSystem(Contexts contexts)
        {
            combatContext = contexts.combat;
            aiContext = contexts.aI;
            persistentContext = contexts.persistent;
            actionContext = contexts.action;

            combatLinkedEntities = aiContext.GetGroup(AIMatcher.ContextLinkCombat);
            activeAgents = aiContext.GetGroup(AIMatcher.ActiveAgent);
            pilotedAgents = aiContext.GetGroup(AIMatcher.AllOf(AIMatcher.ActiveAgent, AIMatcher.PilotActive));
            behaviorOwners = aiContext.GetGroup(AIMatcher.AgentBehaviorTree);
            plannedMovementEnts = aiContext.GetGroup(AIMatcher.PlannedMovementSteps);
            plannedPositionEnts = aiContext.GetGroup(AIMatcher.PlannedPosition);

            LoadTargetingProfiles();
        }

        /// <summary>
        /// Builds one coefficient array per profile, indexed by StatType. Stats a profile does not
        /// list keep a weight of 0. Keys are lowercased so that lookups in PickTargets ignore case.
        /// Two entries whose keys differ only in case would make Dictionary.Add throw.
        /// </summary>
        void LoadTargetingProfiles()
        {
            foreach (var kvp in DataMultiLinker<DataContainerAITargetingProfile>.data)
            {
                var key = kvp.Key.ToLower();
                DataContainerAITargetingProfile profileData = kvp.Value;
                CombatAITargetingUtils.TargetingProfile profile = new CombatAITargetingUtils.TargetingProfile
                {
                    priority = profileData.priority,
                    coefficients = new float[(int)CombatAITargetingUtils.StatType.Count],
                };
                foreach (var valueKvp in profileData.values)
                {
                    profile.coefficients[(int)valueKvp.Key] = valueKvp.Value;
                }
                targetingProfiles.Add(key, profile);
            }

            // Just in case there is no entry
            if (!targetingProfiles.TryGetValue("default", out defaultProfile))
            {
                // The fallback has priority -1, so agents using it pick targets after agents with
                // higher-priority profiles. Its only non-zero weight is AnyAttackFalloff.
                defaultProfile = new CombatAITargetingUtils.TargetingProfile
                {
                    priority = -1,
                    coefficients = new float[(int)CombatAITargetingUtils.StatType.Count],
                };
                defaultProfile.coefficients[(int)CombatAITargetingUtils.StatType.AnyAttackFalloff] = 1f;
            }
        }
        
        /// <summary>
        /// Returns the position the agent is expected to stand at after its planned steps. It
        /// prefers the planned position component, then the landing destination for units with
        /// landing data, then the current combat position. It returns Vector3.zero when no linked
        /// combat position exists.
        /// </summary>
        public Vector3 GetLatestPlannedPosition(AIEntity p_aiEntity)
        {
            if (p_aiEntity.hasPlannedPosition)
                return p_aiEntity.plannedPosition.v;

            var combatEntity = IDUtility.GetCombatEntity(p_aiEntity.contextLinkCombat.id);
            if (combatEntity == null || !combatEntity.hasPosition)
                return Vector3.zero;
            
            var pos = combatEntity.position.v;
            if (combatEntity.hasLandingData)
                pos = combatEntity.landingData.positionFinal;
            
            return pos;
        }

        /// <summary>
        /// Expects at least one planned step. CreateStartingPlannedSteps adds a zero-length Wait
        /// for any agent it handles that would otherwise have none.
        /// </summary>
        public Vector3 GetPlannedPositionAtTime(AIEntity p_aiEntity, float p_time)
        {
            var steps = p_aiEntity.plannedMovementSteps.steps;
            // Any time past the end of the last step clamps to that step's destination.
            if (p_time > steps[steps.Count - 1].m_toTime)
                return steps[steps.Count - 1].m_to;

            // Reverse loop, most likely position is near the tail of the list
            for (int i = 0; i < steps.Count; ++i)
            {
                var step = steps[steps.Count - 1 - i];
                if (step.IsHappeningAtTime(p_time))
                    return step.GetPosAtTime(p_time);
            }

            // This path is reached when the time falls before the first step or in a gap between
            // steps. The unit's current or landing position stands in for the plan.
            var combatEntity = IDUtility.GetCombatEntity(p_aiEntity.contextLinkCombat.id);
            if (combatEntity == null || !combatEntity.hasPosition)
                return Vector3.zero;

            var pos = combatEntity.position.v;
            if (combatEntity.hasLandingData)
                pos = combatEntity.landingData.positionFinal;

            return pos;
        }

        /// <summary>
        /// Clears the lists but keeps their components, so CreateStartingPlannedSteps finds a count
        /// of 0 and rebuilds steps for every behavior owner. Removing the planned position makes
        /// GetLatestPlannedPosition fall back to the unit's real position.
        /// </summary>
        private void ClearPlannedSteps()
        {
            foreach (var aiEntity in behaviorOwners)
            {
                if (aiEntity.hasPlannedMovementSteps)
                    aiEntity.plannedMovementSteps.steps.Clear();
                if (aiEntity.hasPlannedEquipmentUse)
                    aiEntity.plannedEquipmentUse.steps.Clear();
                if (aiEntity.hasPlannedPosition)
                    aiEntity.RemovePlannedPosition();
            }
        }

        /// <summary>
        /// Inverts the agent's purpose-to-action table so that an action key found on the timeline
        /// can be labelled with its AI purpose. Empty keys are skipped. When one key serves several
        /// purposes, the first one met while enumerating the table wins.
        /// </summary>
        void FillReverseActionTable(AIEntity p_entity, Dictionary<string, AIActionType> p_table)
        {
            p_table.Clear();
            
            if (!p_entity.hasActionTable)
                return;

            foreach (var kvp in p_entity.actionTable.table)
            {
                if (kvp.Value == "")
                    continue;

                if (!p_table.ContainsKey(kvp.Value))
                    p_table.Add(kvp.Value, kvp.Key);
            }
        }

        /// <summary>
        /// Rebuilds each agent's plan from the actions still on its timeline after
        /// DeleteCurrentActions. This lets step creation continue from where the unit will really
        /// be. Every reconstructed step and use is flagged so the action creation phase does not
        /// create it a second time.
        /// </summary>
        private void CreateStartingPlannedSteps()
        {
            foreach (var aiEntity in behaviorOwners)
            {
                // Agents that still hold steps are left as they are. Because ClearPlannedSteps
                // empties every list first, in setup this only skips entities that have no steps
                // list at all.
                if (aiEntity.hasPlannedMovementSteps && aiEntity.plannedMovementSteps.steps.Count > 0)
                    continue;

                var combatEntity = IDUtility.GetCombatEntity(aiEntity.contextLinkCombat.id);
                var persistEntity = IDUtility.GetPersistentEntity(aiEntity.contextLinkPersistent.id);

                if (persistEntity == null || combatEntity == null)
                    continue;
                
                // Units that are landing are planned even when they are not functional yet.
                if (!combatEntity.hasLandingData && !persistEntity.isFunctional)
                    continue;

                if (!aiEntity.hasPlannedMovementSteps)
                    aiEntity.AddPlannedMovementSteps(new List<PlannedMoveRecord>());
                
                Vector3 unitPos = Vector3.zero;
                if (combatEntity.hasPosition)
                    unitPos = combatEntity.position.v;
                if (combatEntity.hasLandingData)
                    unitPos = combatEntity.landingData.positionFinal;
                // The reverse table must be filled before the equipment pass below, which uses it
                // to label each kept action with its AI purpose.
                FillReverseActionTable(aiEntity, m_tmpReverseActonTable);

                var steps = aiEntity.plannedMovementSteps.steps;
                var actionsEnumerate = actionContext.GetEntitiesWithActionOwner(combatEntity.id.id);
                foreach (var actionEntity in actionsEnumerate)
                {
                    if (actionEntity.isDisposed || actionEntity.isDestroyed)
                        continue;

                    if (!actionEntity.hasStartTime || !actionEntity.hasDuration)
                        continue;
                    
                    // Turns movement and dash actions into movement steps.
                    if (actionEntity.hasDataLinkActionMovement || actionEntity.hasMovementDash)
                    {
                        // A movement action without a path still takes time, so it becomes a Wait
                        // at the unit's position for the length of the action.
                        if (!actionEntity.hasMovementPath)
                        {
                            steps.Add(new PlannedMoveRecord
                            {
                                m_doNotMakeActions = true,
                                m_type = PlannedMoveRecord.MovementType.Wait,
                                m_from = unitPos,
                                m_to = unitPos,
                                m_fromTime = actionEntity.startTime.f,
                                m_toTime = actionEntity.startTime.f + actionEntity.duration.f,
                                m_toNode = null,
                            });
                            continue;
                        }

                        // A dash keeps only its first and last path points as one Dash step. A
                        // path with fewer than two points adds nothing.
                        if (actionEntity.hasMovementDash)
                        {
                            var startTime = actionEntity.startTime.f;
                            var duration = actionEntity.duration.f;
                            var path = actionEntity.movementPath.points;
                            if (path.Count >= 2)
                            {
                                steps.Add(new PlannedMoveRecord
                                {
                                    m_doNotMakeActions = true,
                                    m_type = PlannedMoveRecord.MovementType.Dash,
                                    m_from = path[0],
                                    m_to = path[path.Count - 1],
                                    m_fromTime = startTime,
                                    m_toTime = startTime + duration,
                                });
                            }
                            continue;
                        }
                        // Each path segment gets a time share proportional to its length. With
                        // segments of 3 and 1 units, a start of 10 and a duration of 2, the steps
                        // run from 10 to 11.5 and from 11.5 to 12.
                        var path2 = actionEntity.movementPath.points;
                        var length = PathUtility.GetPathLength(path2);
                        var time1 = actionEntity.startTime.f;
                        var duration2 = actionEntity.duration.f;
                        for (int i = 1; i < path2.Count; ++i)
                        {
                            // Time is interpolated between the start and end of movement depending on the distance covered
                            var dist = Vector3.Distance(path2[i], path2[i - 1]);
                            var progress = dist / length;
                            var time2 = time1 + duration2 * progress;
                            steps.Add(new PlannedMoveRecord
                            {
                                m_doNotMakeActions = true,
                                m_type = PlannedMoveRecord.MovementType.Move,
                                m_from = path2[i - 1],
                                m_to = path2[i],
                                m_fromTime = time1,
                                m_toTime = time2,
                            });
                            time1 = time2;
                        }
                    }
                }

                // An agent with no kept movement still gets a zero-length Wait at the current
                // simulation time. This gives position lookups and blockers a starting point.
                if (steps.Count <= 0)
                {
                    var currentTime = aiContext.simulationTime.f;
                    steps.Add(new PlannedMoveRecord
                    {
                        m_doNotMakeActions = true,
                        m_type = PlannedMoveRecord.MovementType.Wait,
                        m_from = unitPos,
                        m_to = unitPos,
                        m_fromTime = currentTime,
                        m_toTime = currentTime,
                        m_toNode = null,
                    });
                }
                
                if (!aiEntity.hasPlannedEquipmentUse)
                    aiEntity.AddPlannedEquipmentUse(new List<PlannedEquipmentUseRecord>());
                
                var servos = aiEntity.plannedEquipmentUse.steps;
                foreach (var actionEntity in actionsEnumerate)
                {
                    if (actionEntity.isDisposed || actionEntity.isDestroyed)
                        continue;

                    // Only actions on the Secondary or Double track, or actions without core data,
                    // count as equipment use here. Other linked actions are skipped.
                    if (actionEntity.hasDataLinkAction && actionEntity.dataLinkAction.data.dataCore != null &&
                        actionEntity.dataLinkAction.data.dataCore.trackType != TrackType.Secondary &&
                        actionEntity.dataLinkAction.data.dataCore.trackType != TrackType.Double)
                        continue;

                    if (!actionEntity.hasStartTime || !actionEntity.hasDuration)
                        continue;
                    
                    uint uid = 0;
                    if (actionEntity.hasAIActionRefID)
                        uid = actionEntity.aIActionRefID.id;
                
                    // A key missing from the reverse table leaves the purpose at the enum's
                    // default value.
                    m_tmpReverseActonTable.TryGetValue(actionEntity.dataKeyAction.s, out var actionPurpose);
                    servos.Add(new PlannedEquipmentUseRecord
                    {
                        m_actionType = actionPurpose,
                        m_useRefUID = uid,
                        m_startTime = actionEntity.startTime.f,
                        m_duration = actionEntity.duration.f,
                        m_heatDelta = ActionUtility.GetHeatChange(actionEntity.dataKeyAction.s, false, persistEntity),
                        m_endsPlanning = actionEntity.hasDataLinkAction && actionEntity.dataLinkAction.data.dataAI != null && actionEntity.dataLinkAction.data.dataAI.actionEndsPlanning,
                        m_ignoreActionCreation = true,
                    });
                }
            }

            // Cleared so that no agent's keys are left in the shared table after this method.
            m_tmpReverseActonTable.Clear();
        }

        /// <summary>
        /// Disposes of every unlocked action that starts at or after the given time. Movement
        /// actions are disposed of regardless of start time. At time 10, an unlocked attack
        /// starting at 8 is kept, while a move starting at 8 and an attack starting at 12 are
        /// disposed of. Locked actions always survive.
        /// </summary>
        private void DeleteCurrentActions(float p_afterTime)
        {
            foreach (var aiEntity in combatLinkedEntities)
            {
                var actionsEnumerate = Contexts.sharedInstance.action.GetEntitiesWithActionOwner(aiEntity.contextLinkCombat.id);
                foreach (var actionEntity in actionsEnumerate)
                {
                    if (actionEntity.isLocked)
                        continue;
                    
                    if (actionEntity.startTime.f < p_afterTime && !actionEntity.hasDataLinkActionMovement)
                        continue;
                    
                    actionEntity.isDisposed = true;
                }
            }
        }

        /// <summary>
        /// Stores the time of each unit's last secondary-track action. CreateUseActions uses it as
        /// the earliest start for new equipment actions, so that they do not overlap actions
        /// already on the timeline.
        /// </summary>
        private void RecordActionStartingTimes()
        {
            foreach (var aiEntity in combatLinkedEntities)
            {
                var combatEntity = IDUtility.GetCombatEntity(aiEntity.contextLinkCombat.id);
                if (combatEntity == null)
                    continue;
                
                var lastAction = ActionUtility.GetLastSecondaryTrackAction(combatEntity);
                aiEntity.ReplaceLastSecondaryTrackActionTime(lastAction);
            }
        }

        /// <summary>
        /// Refreshes each agent's speed, dash range, collision volume and weapon ranges from its
        /// action table and blueprint. It must run after CreateActionTables, because every lookup
        /// here goes through that table.
        /// </summary>
        private void UpdateEstimatedProperties()
        {
            foreach (var aiEntity in combatLinkedEntities)
            {
                var combatEntity = IDUtility.GetCombatEntity(aiEntity.contextLinkCombat.id);
                if (combatEntity == null)
                    continue;
                var persistEntity = IDUtility.GetPersistentEntity(combatEntity.contextLinkPersistent.id);
                if (persistEntity == null)
                    continue;

                var moveAction = DataMultiLinker<DataContainerAction>.GetEntry(AIUtility.GetActionFromTable(aiEntity, AIActionType.Move), false);
                if (moveAction != null)
                {
                    // Speed is the unit's current speed scaled by the move action, for example 10
                    // × 0.8 = 8. Without a move action the speed is set to 0, and
                    // CollapseEarliestMove then plans only waits.
                    float movementSpeed = combatEntity.movementSpeedCurrent.f * moveAction.dataMovement.movementSpeedScalar;
                    aiEntity.ReplaceEstimatedMovementSpeed(movementSpeed);
                }
                else
                {
                    aiEntity.ReplaceEstimatedMovementSpeed(0f);
                }

                var dashAction = DataMultiLinker<DataContainerAction>.GetEntry(AIUtility.GetActionFromTable(aiEntity, AIActionType.Dash), false);
                if (dashAction != null)
                {
                    // The minimum dash distance comes from the blueprint and the maximum from the
                    // cached unit stat, the same sources CollapseDash checks against.
                    float distanceMin = persistEntity.dataLinkUnitBlueprint.data.dashDistanceMin;
                    float distanceMax = DataHelperStats.GetCachedStatForUnit("drv_dash_distance", persistEntity, false, false);
                    aiEntity.ReplaceEstimatedDashRange(distanceMin, distanceMax);
                }
                else
                {
                    if (aiEntity.hasEstimatedDashRange)
                        aiEntity.RemoveEstimatedDashRange();
                }

                // The collision volume feeds blocker radii and every collision test during step
                // creation.
                var data = persistEntity.dataLinkUnitBlueprint.data;
                aiEntity.ReplaceEstimatedCollisionVolume(data.aiCollisionRadius, data.aiCollisionHeight);
                
                // A range component is removed when the action is not available, so behavior trees
                // can tell the weapon apart from one with a zero range.
                if (AIUtility.CheckActionAvailable(aiEntity, AIActionType.AttackMain))
                {
                    Vector2 optimalRange = AIUtility.GetOptimalRangeForAction(aiEntity, AIActionType.AttackMain);
                    aiEntity.ReplaceEstimatedPrimaryRange(optimalRange.x, optimalRange.y);
                }
                else if (aiEntity.hasEstimatedPrimaryRange)
                    aiEntity.RemoveEstimatedPrimaryRange();

                if (AIUtility.CheckActionAvailable(aiEntity, AIActionType.AttackSecondary))
                {
                    Vector2 optimalRange = AIUtility.GetOptimalRangeForAction(aiEntity, AIActionType.AttackSecondary);
                    aiEntity.ReplaceEstimatedSecondaryRange(optimalRange.x, optimalRange.y);
                }
                else if (aiEntity.hasEstimatedSecondaryRange)
                    aiEntity.RemoveEstimatedSecondaryRange();
            }
        }
        
        /// <summary>
        /// Assigns each piloted agent a target by scoring the opposing side's units with the
        /// agent's targeting profile. The chosen target's combat ID is written into the agent's
        /// blackboard.
        /// </summary>
        private void PickTargets()
        {
            targetListPlayer.Clear();
            targetListEnemy.Clear();
            shuffledAgents.Clear();
            
            CombatAITargetingUtils.GatherTargets("Phantoms", targetListPlayer);
            CombatAITargetingUtils.GatherTargets("Invaders", targetListEnemy);
            
            foreach (var aiEntity in pilotedAgents)
            {
                var combatEntity = IDUtility.GetCombatEntity(aiEntity.contextLinkCombat.id);
                if (combatEntity is null)
                    continue;

                CombatAITargetingUtils.TargetingProfile profile = null;
                if (combatEntity.hasAITargetingProfileKey)
                    targetingProfiles.TryGetValue(combatEntity.aITargetingProfileKey.key.ToLower(), out profile);
                
                profile ??= defaultProfile;

                shuffledAgents.Add((aiEntity, profile));
            }
            // Shuffling before the priority sort randomizes the order among agents with equal
            // priority. The sort then puts higher priorities first, for example 5, then 2, then
            // -1.
            UtilityCollections.Shuffle(shuffledAgents);
            // Order of targeting is shuffled preferring units with stricter targeting profiles
            shuffledAgents.Sort((a, b) => -a.Item2.priority.CompareTo(b.Item2.priority));

            int targetingNum = 0;
            // Agents pick one after another, and each pick raises the chosen target's
            // TargetedCount. An agent evaluated later sees how many agents have already picked
            // each target, which its profile can weigh.
            foreach (var (aiEntity, targetingProfile) in shuffledAgents)
            {
                var combatEntity = IDUtility.GetCombatEntity(aiEntity.contextLinkCombat.id);
                var persistEntity = IDUtility.GetLinkedPersistentEntity(combatEntity);
                if (combatEntity == null || persistEntity == null)
                    continue;

                var targetList = persistEntity.hasFaction && persistEntity.faction.s == "Phantoms" ? targetListEnemy : targetListPlayer;
                foreach (var target in targetList)
                {
                    // Relationship stats depend on the agent, so they are recomputed for every
                    // target before each agent scores the list.
                    CombatAITargetingUtils.FillRelationshipStats(aiEntity, target);
                }

                var bestTarget = CombatAITargetingUtils.GetBestTarget(targetList, targetingProfile);
                if (bestTarget != null)
                {
                    var targetCombatEntity = IDUtility.GetCombatEntity(bestTarget.combatId);
                    if (targetCombatEntity != null)
                    {
                        // Unit should face the target if it's close enough
                        var distSq = (combatEntity.position.v - targetCombatEntity.position.v).sqrMagnitude;
                        var limitDist = DataShortcuts.ai.adjacentDistance;
                        // With an adjacent distance of 5, a target within 5 units (squared
                        // distance up to 25) clears the strafe target.
                        if (distSq <= limitDist * limitDist && aiEntity.hasStrafeTarget)
                            aiEntity.RemoveStrafeTarget();

                        aiEntity.ReplaceAgentBehaviorBlackboard(targetCombatEntity.id.id);
                        
                        CombatAITargetingDebug.ins.Record(targetingNum, combatEntity.id.id, targetCombatEntity.id.id, targetList, targetingProfile);

                        ++targetingNum;
                        ++bestTarget.stats[(int)CombatAITargetingUtils.StatType.TargetedCount];
                    }
                }
            }
        }

        /// <summary>
        /// Resets each behavior owner's utility counter every setup.
        /// </summary>
        private void SetBlackboard()
        {
            foreach (var aiEntity in behaviorOwners)
            {
                aiEntity.ReplaceAgentBlackboardUtilityCounter(0);
                // The time offset is set only once per entity and kept across turns. It is drawn
                // from 0 up to the turn length minus 0.1, for example up to 4.9 for a 5-second
                // turn.
                if (!aiEntity.hasAgentBlackboardIndividualTimeOffset)
                    aiEntity.ReplaceAgentBlackboardIndividualTimeOffset(
                        Random.Range(0f, combatContext.turnLength.i - 0.1f));
            }
        }

        /// <summary>
        /// Ticks the agent's tree once. The time parameter is not read here, because trees read the
        /// planning time that CreateStepsUntil writes into the AI context.
        /// </summary>
        private BehaviourOutcome CallBehavior(AIEntity p_aiEntity, float p_planningTime)
        {
            if (!p_aiEntity.hasAgentBehaviorTree)
                return BehaviourOutcome.Failed;

            BehaviorTree behaviorTree = p_aiEntity.agentBehaviorTree.t;
            if (behaviorTree != null)
            {
                // The state is saved before the tick so that a Blocked or Error result can roll
                // the tree back and retry from the same point. An Error is still reported to the
                // caller as Success.
                behaviorTree.StoreState();
                BTStatus eResult = behaviorTree.Tick(p_aiEntity);
                if (eResult == BTStatus.Blocked || eResult == BTStatus.Error)
                    behaviorTree.RestoreState();
                
                if (eResult != BTStatus.Blocked)
                    return BehaviourOutcome.Success;
                return BehaviourOutcome.Blocked;
            }

            return BehaviourOutcome.Failed;
        }

        /// <summary>
        /// Finds the closest approach to the origin along the straight segment from one relative
        /// offset to another. For example, from (-2,0,0) to (2,0,0) the coefficient is 0.5 and the
        /// distance is 0. From (1,0,0) to (3,0,0) the coefficient is -0.5, so the start is closest,
        /// with a squared distance of 1.
        /// </summary>
        public static (float distSq, bool isStart) GetDistSqr(Vector3 p_fromDelta, Vector3 p_toDelta)
        {
            var dt = p_toDelta - p_fromDelta;
            var coeff = -Vector3.Dot(dt, p_fromDelta) / dt.sqrMagnitude;
            // When both offsets are equal the coefficient is 0/0. The resulting NaN is treated
            // like a closest point at the start.
            if (float.IsNaN(coeff) || coeff <= 0f)
                return (p_fromDelta.sqrMagnitude, true);
            if (coeff >= 1f)
                return (p_toDelta.sqrMagnitude, false);
            
            var pos = p_fromDelta + coeff * dt;
            return (pos.sqrMagnitude, false);
        }

        /// <summary>
        /// When past collisions are allowed, a closest point at the start means the units are
        /// already apart or separating. That does not count as a collision, even if they start
        /// overlapping.
        /// </summary>
        public static bool TestDeltasCollide(Vector3 p_fromDelta, Vector3 p_toDelta, float p_threshold, bool p_allowPastCollisions)
        {
            var res = GetDistSqr(p_fromDelta, p_toDelta);
            if (p_allowPastCollisions && res.isStart)
                return false;
            
            if (res.distSq <= p_threshold * p_threshold)
                return true;
            
            return false;
        }
        
        /// <summary> Can return false positive if allowPastCollisions is true and both moves start colliding </summary>
        public static bool GetDoesMoveCollide(PlannedMoveRecord p_plannedMove,
            PlannedMoveRecord p_optionMove,
            float p_minDist,
            bool p_checkTails,
            bool p_allowPastCollisions)
        {
            // Both moves are compared only over the window where their times overlap. Positions
            // are taken as one unit relative to the other, so a single segment test covers both
            // motions.
            var fromTime = Mathf.Max(p_plannedMove.m_fromTime, p_optionMove.m_fromTime);
            var toTime = Mathf.Min(p_plannedMove.m_toTime, p_optionMove.m_toTime);
            var deltaFrom = p_optionMove.GetPosAtTime(fromTime) - p_plannedMove.GetPosAtTime(fromTime);
            var deltaTo = p_optionMove.GetPosAtTime(toTime) - p_plannedMove.GetPosAtTime(toTime);
            
            // Checks the period after the planned move has stopped but the option move is still
            // travelling toward its end.
            if (p_checkTails && p_optionMove.m_toTime > p_plannedMove.m_toTime)
            {
                // Collision while p_plannedMove is in motion and p_optionMove is not
                var missingDelta2 = p_optionMove.GetPosAtTime(p_plannedMove.m_toTime) - p_plannedMove.m_to;
                var newDelta = p_optionMove.m_to - p_plannedMove.m_to;
                if (TestDeltasCollide(missingDelta2, newDelta, p_minDist, p_allowPastCollisions))
                    return true;
            }

            // Checks the mirror case: the option move has stopped while the planned move is still
            // travelling.
            if (p_checkTails && p_plannedMove.m_toTime > p_optionMove.m_toTime)
            {
                // Collision while p_optionMove is in motion and p_plannedMove is not
                var missingDelta = p_optionMove.m_to - p_plannedMove.GetPosAtTime(p_optionMove.m_toTime);
                var newDelta = p_optionMove.m_to - p_plannedMove.m_to;
                if (TestDeltasCollide(missingDelta, newDelta, p_minDist, p_allowPastCollisions))
                    return true;
            }

            return TestDeltasCollide(deltaFrom, deltaTo, p_minDist, p_allowPastCollisions);
        }

        /// <summary>
        /// Player units are treated as standing still at their current positions. Only the move's
        /// start and end offsets from each player unit are tested.
        /// </summary>
        public bool GetDoesMoveCollidePlayer(AIEntity p_AIEntity, PlannedMoveRecord p_plannedMove,
            float p_minDist, bool p_allowPastCollisions)
        {
            playerEntity = combatContext.GetGroup(CombatMatcher.AllOf(CombatMatcher.UnitTag)
                .NoneOf(CombatMatcher.AIControllable));
            var selfCombatEntity = IDUtility.GetLinkedCombatEntity(p_AIEntity);
            if (selfCombatEntity == null)
                return false;
            var selfStabilize = CombatUtilities.GetUnitStability(selfCombatEntity);
            foreach (var otherAiEntity in playerEntity)
            {
                var combatEntity = IDUtility.GetCombatEntity(otherAiEntity.id.id);
                var persistEntity = IDUtility.GetLinkedPersistentEntity(combatEntity);
                var otherStabilize = CombatUtilities.GetUnitStability(combatEntity, persistEntity);
                // A player unit whose stability does not exceed this unit's is skipped and never
                // blocks its move.
                if (selfStabilize >= otherStabilize)
                {
                    continue;
                }
                var dataBlueprint = persistEntity.dataLinkUnitBlueprint.data;
                
                if (combatEntity == null || persistEntity == null)
                    continue;

                // The minimum distance grows by the player unit's radius. For example, a 1.5
                // radius for this unit and a 2 radius for the player unit give 3.5.
                var radius = dataBlueprint.aiCollisionRadius;
                // The player radius is added to the minimum distance for this unit only.
                var minDist = p_minDist + radius;

                // Cheap AABB check before doing more calcs
                var bounds = new Bounds(combatEntity.position.v, Vector3.zero);
                bounds.Expand(radius * 2f);
                if (p_plannedMove.GetBounds().Intersects(bounds))
                {
                    // Delta is all that matters since everything is relative to the unit's start position
                    var deltaFrom = p_plannedMove.m_from - combatEntity.position.v;
                    var deltaTo = p_plannedMove.m_to - combatEntity.position.v;
                    // Any colliding player unit ends the search; otherwise the rest are checked.
                    if (TestDeltasCollide(deltaFrom, deltaTo, minDist, p_allowPastCollisions))
                        return true;
                }
            }

            return false;
        }
        
        /// <summary>
        /// Tests a candidate move against every other planned agent's steps and then against player
        /// units. It returns true at the first collision found.
        /// </summary>
        private bool GetDoesMoveCollideAgainstList(PlannedMoveRecord p_checkMove, AIEntity[] p_entitiesToCheckAgainst, AIEntity p_checkingEntity)
        {
            var checkingBounds = p_checkMove.GetBounds();
            var checkingRadius = p_checkingEntity.estimatedCollisionVolume.radius;
            // Expanding by twice the radius keeps the coarse box test from rejecting moves that
            // pass within collision range.
            checkingBounds.Expand(checkingRadius * 2f);

            foreach (var otherAiEntity in p_entitiesToCheckAgainst)
            {
                // Skip checking against self
                if (otherAiEntity == p_checkingEntity)
                    continue;
                
                var combatEntity = IDUtility.GetCombatEntity(otherAiEntity.contextLinkCombat.id);
                var persistEntity = IDUtility.GetPersistentEntity(combatEntity.contextLinkPersistent.id);

                // Inactive and immobilized units are skipped, so they never block a candidate
                // move.
                if (!ScenarioUtility.IsUnitActive(persistEntity, combatEntity, true, true, true) || CombatUtilities.IsUnitImmobilized(persistEntity))
                    continue;
                
                var plannedMoveSteps = otherAiEntity.plannedMovementSteps.steps;
                // Steps are scanned newest first, which relies on each list being in time order.
                for (var idx = 0; idx < plannedMoveSteps.Count; ++idx)
                {
                    var oldIdx = plannedMoveSteps.Count - 1 - idx;
                    var step = plannedMoveSteps[oldIdx];

                    // Skip check if too far away in time
                    if (step.m_toTime < p_checkMove.m_fromTime)
                        break;
                    if (step.m_fromTime > p_checkMove.m_toTime)
                        continue;
                    
                    // Fast AABB check before moving onto slower sphere check
                    var ourLatestBounds = step.GetBounds();
                    var otherRadius = otherAiEntity.estimatedCollisionVolume.radius;
                    ourLatestBounds.Expand(otherRadius * 2f);
                    if (!checkingBounds.Intersects(ourLatestBounds))
                        continue;
                    
                    // The required clearance is the sum of both units' collision radii.
                    var radius = checkingRadius + otherRadius;
                    if (GetDoesMoveCollide(
                        step, 
                        p_checkMove, 
                        radius,
                        idx <= 0, // check tails only for the last move - it's the only one that could still be happening
                        true))
                    {
                        return true;
                    }
                }
            }

            // Check against existing player's moveset - more expensive but will shortcut out sooner if there's a collision
            if (GetDoesMoveCollidePlayer(p_checkingEntity, p_checkMove, checkingRadius, true))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Turns a suggested dash into a planned Dash step plus a matching equipment record. It
        /// returns false, adding nothing, when the dash has no action or data, fails the distance
        /// and collider check, or would collide.
        /// </summary>
        private bool CollapseDash(AIEntity p_entityToAdvance, float p_startTime)
        {
            if (!p_entityToAdvance.hasSuggestedDash)
                return false;
            
            var dash = p_entityToAdvance.suggestedDash;
            string keyAction = AIUtility.GetActionFromTable(p_entityToAdvance, AIActionType.Dash);
            if (keyAction.Length <= 0)
            {
                return false;
            }

            DataContainerAction actionData = DataMultiLinker<DataContainerAction>.GetEntry(keyAction, false);
            if (actionData == null)
            {
                return false;
            }

            PersistentEntity persistEntity = IDUtility.GetPersistentEntity(p_entityToAdvance.contextLinkPersistent.id);
            if (persistEntity == null)
            {
                return false;
            }

            var dataBlueprint = persistEntity.dataLinkUnitBlueprint.data;
            float dashDistanceMin = dataBlueprint.dashDistanceMin;
            float dashDistanceMax = DataHelperStats.GetCachedStatForUnit("drv_dash_distance", persistEntity, false, false);
            // Abort dash if we're outside distance limits or hitting a collider
            bool dashTargetInvalid;
            float distDash;
            Vector3 collisionPoint;
            Vector3 collisionNormal;
            // CheckDashData reports whether the dash is invalid, covering the distance limits and
            // collider hits.
            MeleeUtility.CheckDashData(actionData, dash.from, dash.to, out dashTargetInvalid, out distDash, out collisionPoint, out collisionNormal);
            if (dashTargetInvalid)
            {
                return false;
            }

            if (!p_entityToAdvance.hasPlannedEquipmentUse)
                p_entityToAdvance.AddPlannedEquipmentUse(new List<PlannedEquipmentUseRecord>());

            actionData.TryGetFloat("melee_duration_dash_out", out float durationDashOut, 0.26666f);
            actionData.TryGetFloat("melee_duration_dash_align", out float durationDashAlign, 0.10000f);
            // The planned dash lasts for the action's core duration from the given start.
            float durationTotal = actionData.dataCore.duration;
            
            var plannedMove = new PlannedMoveRecord
            {
                m_doNotMakeActions = false,
                m_type = PlannedMoveRecord.MovementType.Dash,
                m_from = dash.from,
                m_to = dash.to,
                m_fromTime = p_startTime,
                m_toTime = p_startTime + durationTotal,
                m_toNode = null,
                m_fromNode = null,
            };
            
            // A dash is not replanned around other units. Any collision rejects it outright.
            var entities = plannedMovementEnts.GetEntities();
            if (GetDoesMoveCollideAgainstList(plannedMove, entities, p_entityToAdvance))
                return false;

            p_entityToAdvance.plannedMovementSteps.steps.Add(plannedMove);

            // The record is marked to skip CreateUseActions, because the dash action itself is
            // built from the movement step by CreateMoveActionsFromPlans.
            var equipmentUse = new PlannedEquipmentUseRecord
            {
                m_useRefUID = 0,
                m_actionType = AIActionType.Dash,
                m_targetID = IDUtility.invalidID,
                m_startTime = p_startTime,
                m_duration = durationTotal,
                m_heatDelta = ActionUtility.GetHeatChange(keyAction, false, persistEntity),
                m_endsPlanning = false,
                m_ignoreActionCreation = true,
            };
            p_entityToAdvance.plannedEquipmentUse.steps.Add(equipmentUse);
            p_entityToAdvance.ReplaceLastPlannedActionType(equipmentUse.m_actionType);

            return true;
        }
        
        /// <param name="p_entityToAdvance">From which to remove the action and put it into planned equipment use list</param>
        /// <param name="p_startTime">The new starting time to give to the action</param>
        /// <returns>The end time of the use, and whether it canceled the movement</returns>
        private (float endTime, bool cancel) CollapseEarliestMove(AIEntity p_entityToAdvance, float p_startTime)
        {
            var newMove = new PlannedMoveRecord();
            if (!p_entityToAdvance.hasPlannedMovementSteps)
                p_entityToAdvance.AddPlannedMovementSteps(new List<PlannedMoveRecord>());

            // Units tagged uncollideable take the first suggested option without any collision
            // test.
            bool checkCollide = true;
            var combatEntity = IDUtility.GetLinkedCombatEntity(p_entityToAdvance);
            // Skip collision check for moves without collision
            if (combatEntity != null && ScenarioUtility.IsUnitTagged(combatEntity, "flag_uncollideable"))
                checkCollide = false;

            // Options are only tried when the agent can move at a positive speed, since the step
            // end time is derived from that speed.
            if (p_entityToAdvance.hasSuggestedMoveOptions && p_entityToAdvance.hasEstimatedMovementSpeed && p_entityToAdvance.estimatedMovementSpeed.speed > 0f)
            {
                var options = p_entityToAdvance.suggestedMoveOptions.options;
                var entities = plannedMovementEnts.GetEntities();
                // Options are tried in their given order, and the first one that does not collide
                // is taken. The same record object is refilled for each option, which is safe
                // because it is stored only once, just before returning.
                foreach (var option in options)
                {
                    newMove.m_doNotMakeActions = false;
                    newMove.m_type = PlannedMoveRecord.MovementType.Move;
                    newMove.m_from = option.m_from;
                    newMove.m_to = option.m_toNode.GetPosition();
                    newMove.m_fromTime = p_startTime;
                    newMove.RecalcToTime(p_entityToAdvance.estimatedMovementSpeed.speed);
                    newMove.m_toNode = option.m_toNode;
                    newMove.m_fromNode = option.m_fromNode;

                    if (checkCollide)
                    {
                        if (GetDoesMoveCollideAgainstList(newMove, entities, p_entityToAdvance))
                            continue;
                    }
                    
                    // Consuming the suggestions stops them from being reused on the agent's next
                    // run.
                    p_entityToAdvance.plannedMovementSteps.steps.Add(newMove);
                    p_entityToAdvance.RemoveSuggestedMoveOptions();

                    return (newMove.m_toTime, newMove.m_type == PlannedMoveRecord.MovementType.Wait);
                }
            }

            // When no option fits, the agent waits for one second where its plan leaves it. For
            // example, a start at 12 gives a wait from 12 to 13. The returned cancel flag is true
            // exactly when this fallback Wait is used.
            newMove.m_doNotMakeActions = false;
            newMove.m_type = PlannedMoveRecord.MovementType.Wait;
            newMove.m_from = GetLatestPlannedPosition(p_entityToAdvance);
            newMove.m_to = newMove.m_from;
            newMove.m_fromTime = p_startTime;
            newMove.m_toTime = p_startTime + 1f;
            newMove.m_toNode = null;
            newMove.m_fromNode = null;
            p_entityToAdvance.plannedMovementSteps.steps.Add(newMove);
            
            if (p_entityToAdvance.hasSuggestedMoveOptions)
                p_entityToAdvance.RemoveSuggestedMoveOptions();
            
            return (newMove.m_toTime, newMove.m_type == PlannedMoveRecord.MovementType.Wait);
        }

        /// <param name="p_entityToAdvance">From which to remove the action and put it into planned equipment use list</param>
        /// <param name="p_startTime">The new starting time to give to the action</param>
        /// <returns>Whether there is any suggested active use</returns>
        private bool CollapseEquipmentUse(AIEntity p_entityToAdvance, float p_startTime)
        {
            // Adds the behavior tree's suggested equipment use as a planned use starting at the
            // given time. It returns true only when a record was added.
            if (!p_entityToAdvance.hasSuggestedEquipmentUse)
                return false;

            // A use cannot start while the latest planned use is still happening at this time.
            var lastUsePlanned = AIUtility.GetLastPlannedEquipmentAction(p_entityToAdvance);
            if (lastUsePlanned != null && lastUsePlanned.IsHappeningAtTime(p_startTime))
                return false;
            
            if (!p_entityToAdvance.hasPlannedEquipmentUse)
                p_entityToAdvance.AddPlannedEquipmentUse(new List<PlannedEquipmentUseRecord>());

            PersistentEntity persistEntity = IDUtility.GetPersistentEntity(p_entityToAdvance.contextLinkPersistent.id);
            if (persistEntity == null)
                return false;

            var suggestion = p_entityToAdvance.suggestedEquipmentUse.suggestion;

            string keyAction = AIUtility.GetActionFromTable(p_entityToAdvance, suggestion.m_actionType);
            if (keyAction.Length <= 0)
                return false;
            DataContainerAction actionData = DataMultiLinker<DataContainerAction>.GetEntry(keyAction, false);
            if (actionData == null || actionData.dataEquipment == null)
                return false;
            // An invalid reference ID is logged, but the use is still planned.
            if (!AIUtility.IsPlannedActionUIDValid(suggestion.m_useRefUID))
                Debug.LogError($"Planned action {keyAction} has invalid UID");
            
            var equipmentEntity = EquipmentUtility.GetPartInUnit(persistEntity, actionData.dataEquipment.partSocket, false);
            // The duration comes from the painted action for the unit's part in the action's
            // socket, not from the action's core duration.
            var duration = DataHelperAction.GetPaintedActionDuration(actionData, persistEntity, equipmentEntity);
            var equipmentUse = new PlannedEquipmentUseRecord
            {
                m_useRefUID = suggestion.m_useRefUID,
                m_actionType = suggestion.m_actionType,
                m_targetID = suggestion.m_targetID,
                m_startTime = p_startTime,
                m_duration = duration,
                m_heatDelta = ActionUtility.GetHeatChange(keyAction, false, persistEntity),
                m_endsPlanning = actionData.dataAI != null && actionData.dataAI.actionEndsPlanning,
            };
            
            p_entityToAdvance.plannedEquipmentUse.steps.Add(equipmentUse);
            p_entityToAdvance.ReplaceLastPlannedActionType(equipmentUse.m_actionType);

            return true;
        }

        /// <summary>
        /// Prepares the shared queue for a new step creation pass and drops any in-progress node
        /// left from earlier planning.
        /// </summary>
        private void ClearProcessingQueue()
        {
            if (!aiContext.hasAIProcessingQueue)
                aiContext.ReplaceAIProcessingQueue(null, null);
            var aiProcessingQueue = aiContext.aIProcessingQueue;
            aiProcessingQueue.inProgressNode = null;
            
            activeAgents.GetEntities(tmpBuffer);
            if (tmpBuffer.Count <= 0)
            {
                return;
            }

            // A FastPriorityQueue has a fixed capacity, so it is reallocated when there are more
            // active agents than it can hold. Only piloted agents, a subset of the active ones,
            // are enqueued later, so this capacity is enough.
            if (aiProcessingQueue.processingQueue == null || aiProcessingQueue.processingQueue.MaxSize < tmpBuffer.Count)
            {
                aiProcessingQueue.processingQueue = new FastPriorityQueue<PlanningNode>(tmpBuffer.Count);
            }
            else
            {
                aiProcessingQueue.processingQueue.Clear();
            }
            tmpBuffer.Clear();
        }
        
        /// <summary>
        /// Removes the first blocker linked to the entity by moving the last blocker into its slot.
        /// This keeps removal constant-time but does not preserve blocker order.
        /// </summary>
        private void RemoveFromBlockers(AIEntity p_entity)
        {
            int id = p_entity.id.id;
            var blockers = aiContext.movementBlockers.blockers;
            for (var i = 0; i < blockers.Count; i++)
            {
                var blocker = blockers[i];
                if (blocker.m_linkedAIEntityID == id)
                {
                    blockers[i] = blockers[blockers.Count - 1];
                    blockers.RemoveAt(blockers.Count - 1);
                    return;
                }
            }
        }

        /// <summary>
        /// Registers the end of the entity's last step as a blocker. Unlike the rebuild, it does
        /// not check whether that step is a blocking wait, so callers decide that first.
        /// </summary>
        private void AddToBlockers(AIEntity p_entity)
        {
            if (!p_entity.hasPlannedMovementSteps)
                return;
            
            if (!aiContext.hasMovementBlockers || aiContext.movementBlockers.blockers == null)
                aiContext.ReplaceMovementBlockers(new List<MovementBlocker>());

            var lastMove = p_entity.plannedMovementSteps.steps.LastOrDefault();
            if (lastMove == null)
                return;

            aiContext.movementBlockers.blockers.Add(new MovementBlocker
            {
                m_linkedAIEntityID = p_entity.id.id,
                m_pos = lastMove.m_to,
                m_radius = p_entity.estimatedCollisionVolume.radius
            });
        }

        /// <summary>
        /// Recreates the blocker list from scratch. A unit is added when its last planned step is a
        /// wait with positive duration, and immobilized or uncollideable units are left out.
        /// </summary>
        private void RebuildMovementBlockers()
        {
            if (!aiContext.hasMovementBlockers || aiContext.movementBlockers.blockers == null)
                aiContext.ReplaceMovementBlockers(new List<MovementBlocker>());

            aiContext.movementBlockers.blockers.Clear();
            
            behaviorOwners.GetEntities(tmpBuffer);
            foreach (var aiEntity in tmpBuffer)
            {
                if (!aiEntity.hasPlannedMovementSteps)
                    continue;
                
                // Move doesn't collide
                if (CombatUtilities.IsUnitImmobilized(IDUtility.GetLinkedPersistentEntity(aiEntity)) || 
                    ScenarioUtility.IsUnitTagged(IDUtility.GetLinkedCombatEntity(aiEntity), "flag_uncollideable"))
                    continue;

                var lastMove = aiEntity.plannedMovementSteps.steps.LastOrDefault();
                if (lastMove == null)
                    continue;
                
                // Only block movement if the unit is waiting
                if (!CheckIsStepBlocking(lastMove))
                    continue;

                aiContext.movementBlockers.blockers.Add(new MovementBlocker
                {
                    m_linkedAIEntityID = aiEntity.id.id,
                    m_pos = lastMove.m_to,
                    m_radius = aiEntity.estimatedCollisionVolume.radius
                });
            }
            tmpBuffer.Clear();
        }

        private void DebugAssertBlockers()
        {
        }

        /// <summary>
        /// Moves every active agent's planned position to where its plan puts it at the given time,
        /// so behavior trees see the other units at the moment being planned. Entities without
        /// movement steps lose their planned position.
        /// </summary>
        private void UpdateAllPlannedPositionsToTime(float p_time)
        {
            plannedPositionEnts.GetEntities(tmpBuffer);
            foreach (var aiEntity in tmpBuffer)
            {
                aiEntity.RemovePlannedPosition();
            }
            foreach (var aiEntity in plannedMovementEnts)
            {
                if (!aiEntity.isActiveAgent)
                    continue;
                aiEntity.ReplacePlannedPosition(GetPlannedPositionAtTime(aiEntity, p_time));
            }
            tmpBuffer.Clear();
        }
        
        /// <summary>
        /// A Wait counts as blocking only when it lasts some time. The zero-length starting Wait at
        /// the current time does not.
        /// </summary>
        private bool CheckIsStepBlocking(PlannedMoveRecord p_step)
        {
            return p_step.m_type == PlannedMoveRecord.MovementType.Wait && p_step.m_toTime > p_step.m_fromTime;
        }
        
        /// <summary>
        /// Runs agents' behavior trees in order of their next run time until every agent's next run
        /// reaches the threshold. It returns false when a tree blocks. In that case the blocked
        /// node is stored and the next call resumes with that same node before dequeuing anything
        /// else.
        /// </summary>
        private bool CreateStepsUntil(float p_timeThreshold)
        {
            if (activeAgents.count <= 0)
                return true;

            var aiProcessingQueue = aiContext.aIProcessingQueue;
            if (aiProcessingQueue.processingQueue == null)
                return true;
            
            float oldTime = aiContext.simulationTime.f;

            // The queue is seeded only on a fresh pass, and a resumed pass keeps the queue as it
            // was left.
            if (aiProcessingQueue.inProgressNode == null && aiProcessingQueue.processingQueue.Count <= 0)
            {
                // Planning phase is ignored for agents that generated a remote use, further planning would be moot,
                // but simulation has to take place for all agents 
                foreach (var agentEntity in pilotedAgents)
                {
                    if (agentEntity.hasPlannedEquipmentUse)
                    {
                        if (agentEntity.plannedEquipmentUse.steps.Any(plannedUse => plannedUse.m_endsPlanning))
                            continue;
                    }
                    
                    var inQueueNode = new PlanningNode(agentEntity);
                    // Agents that already hold a use that ends planning are never enqueued, so
                    // their trees do not run this turn.
                    aiProcessingQueue.processingQueue.Enqueue(inQueueNode, inQueueNode.CalculateNextBehaviourRunTime());
                }
            }
            
            while (aiProcessingQueue.processingQueue.Count > 0 || aiProcessingQueue.inProgressNode != null)
            {
                var aiEntityNode = aiProcessingQueue.inProgressNode != null ? aiProcessingQueue.inProgressNode : aiProcessingQueue.processingQueue.Dequeue();
                var aiEntity = aiEntityNode.m_entity;
                float time = aiEntityNode.Priority;
                
                aiProcessingQueue.inProgressNode = null;
                // The dequeued node is dropped once its time reaches the threshold, for example 10
                // + 5 = 15. Nodes still queued are discarded by the next setup.
                if (time >= p_timeThreshold)
                    break;

                // Clear suggestions as they are per time step and no longer valid
                // The suggestions are created whenever there's a BT Wait() call, which only happens at specific time steps
                if (aiEntity.hasSuggestedMoveOptions)
                    aiEntity.suggestedMoveOptions.options.Clear();
                if (aiEntity.hasSuggestedEquipmentUse)
                    aiEntity.RemoveSuggestedEquipmentUse();
                if (aiEntity.hasSuggestedDash)
                    aiEntity.RemoveSuggestedDash();
                
                // Planned delta heat is relevant only before time reaches 0, and by then the last plan should cover everything
                var planningTime = time - oldTime;
                aiContext.ReplacePlanningTime(time, planningTime);
                // The estimated heat covers the period from the turn start up to this run.
                aiEntity.ReplacePlannedHeat(AIUtility.CalculateEstimatedHeat(aiEntity, oldTime, time));
                
                // Every agent's planned position is set to this moment first, and then this
                // agent's own position is moved to the end of its plan, because it plans its next
                // step from there.
                UpdateAllPlannedPositionsToTime(time);
                var expectWaiting = false;
                if (aiEntity.hasPlannedMovementSteps)
                {
                    var lastMove = aiEntity.plannedMovementSteps.steps.LastOrDefault();
                    if (lastMove != null)
                    {
                        aiEntity.ReplacePlannedPosition(lastMove.m_to);
                        expectWaiting = CheckIsStepBlocking(lastMove);
                    }
                }
                aiEntity.WaitedLastTime = expectWaiting;
                DebugAssertBlockers();
                
                var outcome = CallBehavior(aiEntity, time);
                if (outcome == BehaviourOutcome.Blocked)
                {
                    // The blocked node is kept rather than re-queued, so the same agent is retried
                    // first at the same time.
                    aiProcessingQueue.inProgressNode = aiEntityNode;
                    return false;
                }

                if (outcome == BehaviourOutcome.Success)
                {
                    // In-progress checks use the times cached when the node was last updated, from
                    // before this tick.
                    var inProgressMove = aiEntityNode.GetIsMoveInProgress(time);
                    var inProgressUse = aiEntityNode.GetIsUseInProgress(time);
                    bool gotDash = false;
                    // A dash is only considered when nothing is running. A successful dash
                    // replaces both the use and the move for this run.
                    if (!inProgressUse && !inProgressMove)
                    {
                        // We should only ever get a dash by chance if we're checking for a secondary attack usage
                        if (CollapseDash(aiEntity, time))
                        {
                            if (expectWaiting)
                                RemoveFromBlockers(aiEntity);
                            gotDash = true;
                        }
                    }
                    // The earlier check only rejects a use that is still running at this time, and
                    // this one also requires that none is still running.
                    if (!gotDash && !inProgressUse)
                    {
                        CollapseEquipmentUse(aiEntity, time);
                    }
                    
                    if (!aiEntity.hasPlannedEquipmentUse || !aiEntity.plannedEquipmentUse.steps.Any(plannedUse => plannedUse.m_endsPlanning))
                    {
                        // We either didn't get a suggested use or it doesn't terminate planning - either way we can plan movement
                        // Note that one overexposure won't end planning
                        if (!gotDash && !inProgressMove)
                        {
                            // Blockers follow waiting units. A unit that was waiting and now moves
                            // is removed, and a unit that was moving and now waits is added.
                            var result = CollapseEarliestMove(aiEntity, time);
                            if (expectWaiting && !result.cancel)
                                RemoveFromBlockers(aiEntity);
                            if (!expectWaiting && result.cancel)
                                AddToBlockers(aiEntity);
                        }

                        // The last run time and fresh end times must be stored before the next run
                        // time is computed. Without them the node would be queued with stale
                        // times.
                        aiEntity.ReplaceLastBehaviourRunTime(time);
                        
                        aiEntityNode.UpdateTimes();
                        // An agent whose next run would not come after the current time is not
                        // re-queued, and its planning for this turn ends.
                        if (aiEntityNode.CalculateNextBehaviourRunTime() > time)
                            aiProcessingQueue.processingQueue.Enqueue(aiEntityNode, aiEntityNode.CalculateNextBehaviourRunTime());
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Joins the Move steps in the half-open range into one move action whose path runs through
        /// every step's end point. Wait and Dash steps inside the range are skipped.
        /// </summary>
        private bool CreateMoveActionFromSteps(AIEntity p_aiEntity, CombatEntity p_entity, List<PlannedMoveRecord> p_steps,
            int p_indexStartInclusive, int p_indexEndExclusive)
        {
            if (p_indexEndExclusive <= p_indexStartInclusive)
                return false;

            // Create an action entity which will then be translated back into soft data
            string keyAction = AIUtility.GetActionFromTable(p_aiEntity, AIActionType.Move);
            if (keyAction.Length <= 0)
                return false;

            float startTime = p_steps[p_indexStartInclusive].m_fromTime;
            var actionEntity = DataHelperAction.InstantiateAction(p_entity, keyAction, startTime, out var actionUsable, true);

            // An action that was instantiated but is not usable is marked destroyed, so nothing
            // partial is left on the timeline.
            if (!actionUsable)
            {
                if (actionEntity != null)
                    actionEntity.isDestroyed = true;
                return false;
            }
            
            List<Vector3> path = new List<Vector3>();
            List<AreaNavLink> links = new List<AreaNavLink>();
            for (int i = p_indexStartInclusive; i < p_indexEndExclusive; ++i)
            {
                var step = p_steps[i];
                if (step.m_type != PlannedMoveRecord.MovementType.Move)
                    continue;
                
                // Only the first Move step adds its start point. Each later step continues from
                // the previous end point.
                if (path.Count <= 0)
                    path.Add(step.m_from);
                path.Add(step.m_to);

                if (step.m_toNode == null || step.m_fromNode == null)
                    continue;
                // A link is added only when both nav nodes are known. The links list can therefore
                // be shorter than the path.
                links.Add(step.m_fromNode.GetLinks().FirstOrDefault(l => l.destinationIndex == step.m_toNode.GetNodeIndex()));
            }

            // The duration is recomputed from path length and estimated speed. For example, 12
            // units at a speed of 4 gives 3 seconds.
            var duration = PathUtility.GetPathLength(path) / p_aiEntity.estimatedMovementSpeed.speed;
            actionEntity.AIAction = true;
            actionEntity.ReplaceDuration(duration);
            actionEntity.ReplaceMovementPath(path, links);
            actionEntity.isMovementPathChanged = true;

            return true;
        }

        /// <summary>
        /// Creates a wait action at the given start that holds the given facing for the given
        /// duration.
        /// </summary>
        private bool CreateWaitActionFromSteps(AIEntity p_aiEntity, CombatEntity p_combatEntity, Vector3 p_desiredFacing, float p_startTime, float p_duration)
        {
            string keyAction = AIUtility.GetActionFromTable(p_aiEntity, AIActionType.Wait);
            if (keyAction.Length <= 0)
                return false;
            
            var actionEntity = DataHelperAction.InstantiateAction(p_combatEntity, keyAction, p_startTime, out var actionUsable, true);
            if (!actionUsable)
            {
                if (actionEntity != null)
                    actionEntity.isDestroyed = true;
                return false;
            }

            actionEntity.AIAction = true;
            actionEntity.ReplaceTargetedDirection(p_desiredFacing);
            actionEntity.ReplaceDuration(p_duration);
            return true;
        }

        private bool CreateDashAction(AIEntity p_aiEntity, CombatEntity p_combatEntity, Vector3 p_from, Vector3 p_to, float p_startTime)
        {
            // Create an action entity which will then be translated back into soft data
            string keyAction = AIUtility.GetActionFromTable(p_aiEntity, AIActionType.Dash);
            if (keyAction.Length <= 0)
                return false;

            DataContainerAction actionData = DataMultiLinker<DataContainerAction>.GetEntry(keyAction, false);
            if (actionData == null)
                return false;
            
            var actionEntity = DataHelperAction.InstantiateAction(p_combatEntity, keyAction, p_startTime, out var actionUsable, true);
            if (!actionUsable)
            {
                if (actionEntity != null)
                    actionEntity.isDestroyed = true;
                return false;
            }
            
            // we've already checked dash distance here so no need to check it here

            float distance = (p_to - p_from).magnitude;
            // just to reuse existing movement path handling logic, insert some intermediate points
            int count = Mathf.Max(1, Mathf.RoundToInt(distance / 3f));
            List<Vector3> path = new List<Vector3>();
            List<AreaNavLink> links = new List<AreaNavLink>();
            // One point is placed about every 3 units. A distance of 10 gives 3 segments and 4
            // points at t = 0, 1/3, 2/3 and 1, while a distance of 1 still gives 1 segment and 2
            // points.
            for (int i = 0; i <= count; ++i)
            {
                float t = (float)i / (float)count;
                path.Add(Vector3.Lerp(p_from, p_to, t));
                links.Add(reusedNavLink);
            }
            
            actionData.TryGetFloat("melee_duration_dash_out", out float durationDashOut, 0.26666f);
            actionData.TryGetFloat("melee_duration_dash_align", out float durationDashAlign, 0.10000f);
            actionEntity.ReplaceMovementDash(durationDashOut, durationDashAlign);
            actionEntity.isMovementPathChanged = true;
            actionEntity.ReplaceMovementPath(path, links);

            return true;
        }

        /// <summary>
        /// Walks each agent's steps in order and emits one action per run of same-type steps. A run
        /// of moves becomes one move action, a run of waits becomes one wait action lasting until
        /// the next step begins, and each dash becomes its own dash action.
        /// </summary>
        private void CreateMoveActionsFromPlans()
        {
            foreach (var aiEntity in plannedMovementEnts)
            {
                if (!aiEntity.isActiveAgent || !aiEntity.isPilotActive)
                    continue;
                var combatEntity = IDUtility.GetCombatEntity(aiEntity.contextLinkCombat.id);
                if (combatEntity == null)
                    continue;

                float startIdleTime = 0f;
                Vector3 desiredFacing = Vector3.forward;
                if (combatEntity.hasRotation)
                    desiredFacing = combatEntity.rotation.q * desiredFacing;
                
                var lastProcessedMoveType = PlannedMoveRecord.MovementType.None;
                var startIdleTimeF = -1f;
                List<PlannedMoveRecord> plannedMoves = aiEntity.plannedMovementSteps.steps;
                
                int moveStartIndex = 0;
                for (int i = 0; i < plannedMoves.Count; ++i)
                {
                    var plannedMove = plannedMoves[i];
                    // Reconstructed steps already have actions. Skipping one also moves the start
                    // of the next move run past it.
                    if (plannedMove.m_doNotMakeActions)
                    {
                        moveStartIndex = i + 1;
                        continue;
                    }
                    
                    // A change of type closes the previous run. The facing is taken from the new
                    // step first, so a wait ends facing the direction of the step that follows it.
                    if (lastProcessedMoveType != plannedMove.m_type)
                    {
                        var delta = plannedMove.m_to - plannedMove.m_from;
                        if (delta.sqrMagnitude > 0f)
                            desiredFacing = (plannedMove.m_to - plannedMove.m_from).normalized;
                        
                        if (lastProcessedMoveType == PlannedMoveRecord.MovementType.Wait)
                        {
                            if (plannedMove.m_fromTime > startIdleTimeF && desiredFacing.sqrMagnitude > 0f)
                                CreateWaitActionFromSteps(aiEntity, combatEntity, desiredFacing, startIdleTimeF, plannedMove.m_fromTime - startIdleTimeF);
                        }
                        else if (lastProcessedMoveType == PlannedMoveRecord.MovementType.Move)
                        {
                            // For example, steps W, M, M, W flush a move over indexes 1 and 2 when
                            // the second wait is reached.
                            if (i > moveStartIndex)
                                CreateMoveActionFromSteps(aiEntity, combatEntity, plannedMoves, moveStartIndex, i);
                        }
                        
                        lastProcessedMoveType = plannedMove.m_type;
                        
                        if (lastProcessedMoveType == PlannedMoveRecord.MovementType.Wait)
                            startIdleTimeF = plannedMove.m_fromTime;
                        else if (lastProcessedMoveType == PlannedMoveRecord.MovementType.Move)
                            moveStartIndex = i;
                        else if (lastProcessedMoveType == PlannedMoveRecord.MovementType.Dash)
                        {
                            // Resetting to None makes the step after a dash always start a new
                            // run, even when it is another dash.
                            lastProcessedMoveType = PlannedMoveRecord.MovementType.None;
                            CreateDashAction(aiEntity, combatEntity, plannedMove.m_from, plannedMove.m_to, plannedMove.m_fromTime);
                        }
                    }
                }

                if (lastProcessedMoveType == PlannedMoveRecord.MovementType.Wait)
                {
                    if (startIdleTime > startIdleTimeF && desiredFacing.sqrMagnitude > 0f)
                        CreateWaitActionFromSteps(aiEntity, combatEntity, desiredFacing, startIdleTimeF, startIdleTime - startIdleTimeF);
                }
                else if (lastProcessedMoveType == PlannedMoveRecord.MovementType.Move)
                {
                    if (plannedMoves.Count > moveStartIndex)
                        CreateMoveActionFromSteps(aiEntity, combatEntity, plannedMoves, moveStartIndex, plannedMoves.Count);
                }

            }
        }

        /// <summary>
        /// Creates equipment actions for planned uses inside this turn's window, then delays a
        /// landing unit's actions for this turn by its upkeep time.
        /// </summary>
        private void CreateUseActions()
        {
            var combatContext = Contexts.sharedInstance.combat;
            var turnNum = combatContext.currentTurn.i - (combatContext.Simulating ? 1 : 0);
            var turnDur = combatContext.turnLength.i;
            // For example, turn 3 with a length of 5 gives a window from 15 to 20.
            var simTimeStart = turnDur * turnNum;
            var simTimeEnd = simTimeStart + turnDur;
            
            foreach (var linkedCombatEntity in combatLinkedEntities)
            {
                if (!linkedCombatEntity.isActiveAgent || !linkedCombatEntity.isPilotActive)
                    continue;
                var combatEntity = IDUtility.GetCombatEntity(linkedCombatEntity.contextLinkCombat.id);
                if (combatEntity == null || !linkedCombatEntity.hasPlannedEquipmentUse)
                    continue;

                // New uses may not start before the last secondary-track action kept on the
                // timeline.
                float minTime = linkedCombatEntity.hasLastSecondaryTrackActionTime ? linkedCombatEntity.lastSecondaryTrackActionTime.t : 0f;

                // Create any needed transition actions
                foreach (var plannedUse in linkedCombatEntity.plannedEquipmentUse.steps)
                {
                    // Uses starting before the running minimum are skipped. After each created
                    // action the minimum moves to its end, so a use at 2 lasting 1.5 pushes it to
                    // 3.5 and a later use at 3 is dropped.
                    if (plannedUse.m_startTime < minTime)
                        continue;
                    if (plannedUse.m_ignoreActionCreation)
                        continue;

                    string action = AIUtility.GetActionFromTable(linkedCombatEntity, plannedUse.m_actionType);
                    if (action.Length <= 0)
                        continue;
                    DataContainerAction actionData = DataMultiLinker<DataContainerAction>.GetEntry(action, false);
                    if (actionData == null || !DataHelperAction.IsAvailableAtTime(actionData, combatEntity, plannedUse.m_startTime, actionData.dataCore.duration))
                        continue;

                    // This generated action will override the action previously planned on the action bar
                    var actionEntity = DataHelperAction.InstantiateAction(combatEntity, action, plannedUse.m_startTime, out var actionUsable, true);
                    
                    if (!actionUsable)
                    {
                        if (actionEntity != null)
                            actionEntity.isDestroyed = true;
                        continue;
                    }
                    
                    actionEntity.ReplaceTargetedEntity(plannedUse.m_targetID);
                    actionEntity.AIAction = true;
                    actionEntity.ReplaceAIActionRefID(plannedUse.m_useRefUID);

                    if (actionEntity.hasDuration)
                        minTime = actionEntity.duration.f + plannedUse.m_startTime;
                }
                
                // Apply upkeep (landing)
                if (!combatEntity.hasLandingData)
                    continue;
                
                float upkeepDur = 3f;
                if (combatEntity.hasLandingDataCustom)
                    upkeepDur = combatEntity.landingDataCustom.duration;
                var actionEnumerable = actionContext.GetEntitiesWithActionOwner(combatEntity.id.id);
                if (upkeepDur <= 0f || actionEnumerable.Count <= 0)
                    continue;
                
                // The actions are copied into a buffer first, so changes made inside the loop do
                // not touch the collection being iterated.
                actionBuffer.Clear();
                actionBuffer.AddRange(actionEnumerable);
                foreach (var actionEntity in actionBuffer)
                {
                    if (actionEntity.isDisposed || actionEntity.isDestroyed)
                        continue;
                    
                    if (!actionEntity.hasStartTime)
                        continue;

                    var startTime = actionEntity.startTime.f;
                    if (startTime < simTimeStart)
                        continue;
                    
                    // Actions shifted past the window are disposed of. With a window from 15 to 20
                    // and 3 s of upkeep, an action at 16 moves to 19, while one at 17.5 would
                    // reach 20.5 and is disposed of.
                    if (startTime + upkeepDur >= simTimeEnd)
                        actionEntity.isDisposed = true;
                    else
                        actionEntity.ReplaceStartTime(startTime + upkeepDur);
                }
            }
        }

        /// <summary>
        /// Builds each active agent's map from AI purpose to action key. For each purpose it picks
        /// the highest-weighted available action that declares that purpose.
        /// </summary>
        public void CreateActionTables()
        {
            foreach (var aiEntity in activeAgents)
            {
                if (!aiEntity.hasActionTable)
                    aiEntity.ReplaceActionTable(new Dictionary<AIActionType, string>());
                var actionTable = aiEntity.actionTable.table;
                actionTable.Clear();

                var combatEntity = IDUtility.GetCombatEntity(aiEntity.contextLinkCombat.id);
                var persistEntity = IDUtility.GetLinkedPersistentEntity(combatEntity);
                var actions = DataHelperAction.GetAvailableActions(combatEntity, true, false);
                actionPurposeListReused.Clear();
                
                foreach (var actionKey in actions)
                {
                    var action = DataMultiLinker<DataContainerAction>.GetEntry(actionKey, false);
                    if (action?.dataAI?.possibleActionTypes == null)
                        continue;
                    
                    foreach (var possibleActionType in action.dataAI.possibleActionTypes)
                    {
                        // Weights are either a data constant or a part stat scaled by the
                        // constant. An equipment weight whose part is missing skips only that
                        // purpose entry.
                        float weight = float.MinValue;

                        switch (possibleActionType.weightType)
                        {
                            case AIWeightType.DataConstant:
                                weight = possibleActionType.weightConstant;
                                break;
                            case AIWeightType.Equipment:
                                if (persistEntity == null)
                                    continue;
                                
                                var part = EquipmentUtility.GetPartInUnit(persistEntity, possibleActionType.partSocket, false);
                                if (part == null)
                                    continue;
                                
                                weight = DataHelperStats.GetCachedStatForPart(possibleActionType.statUsed, part) * possibleActionType.weightConstant;
                                break;
                            default:
                                // Any weight type other than these two throws, which stops table
                                // creation for every remaining agent.
                                throw new ArgumentOutOfRangeException();
                        }

                        actionPurposeListReused.Add((actionKey, possibleActionType.aiActionType, weight));
                    }
                }
                // Sorting by descending weight lets the first entry for each purpose win. For
                // example, two AttackMain actions weighted 5 and 8 leave the one weighted 8 in the
                // table.
                actionPurposeListReused.Sort((a, b) => -a.weight.CompareTo(b.weight));
                foreach (var (actionKey, actionType, weight) in actionPurposeListReused)
                {
                    if (!actionTable.ContainsKey(actionType))
                        actionTable.Add(actionType, actionKey);
                }
            }
        }

        /// <summary>
        /// Recomputes which agents may act and which have an active pilot. The groups built on
        /// these flags feed every later phase.
        /// </summary>
        private void MarkActiveAgents()
        {
            // Only modify unit/AI data after combat resolution phase has happened
            // This is done to keep unit intro and outro phase visualizations consistent
   
            activeAgents.GetEntities(tmpBuffer);
            // Both flags are cleared first, so units that no longer qualify drop out of the active
            // groups.
            foreach (var entity in tmpBuffer)
            {
                entity.isActiveAgent = false;
                entity.isPilotActive = false;
            }
            tmpBuffer.Clear();
            
            foreach (var aiEntity in behaviorOwners)
            {
                var persistEntity = IDUtility.GetLinkedPersistentEntity(aiEntity);
                if (persistEntity.isDestroyed)
                    continue;
                if (persistEntity.isWrecked)
                    continue;
                
                var combatEntity = IDUtility.GetCombatEntity(aiEntity.contextLinkCombat.id);
                if (combatEntity.isHidden)
                    continue;
                
                // Landing units stay active even when they are not functional yet, matching the
                // rule in CreateStartingPlannedSteps.
                if (!combatEntity.hasLandingData && !persistEntity.isFunctional)
                    continue;
                
                aiEntity.isActiveAgent = true;

                // Uncrewed units count as piloted with no pilot check. Crewed units need a linked
                // pilot that is not deceased, knocked out or ejected.
                if (combatEntity.isUnitUncrewed)
                {
                    aiEntity.isPilotActive = true;
                    continue;
                }
                
                var persistPilot = IDUtility.GetLinkedPilot(persistEntity);
                if (persistPilot == null)
                    continue;
                
                if (persistPilot.isDeceased)
                    continue;
                if (persistPilot.isKnockedOut || persistPilot.isEjected)
                    continue;
                aiEntity.isPilotActive = true;
            }
        }

        /// <summary>
        /// Advances the planning request one phase per call while combat is not simulating, so
        /// Start turns into Setup on the following call. StepCreation can take several calls when a
        /// behavior tree blocks. The request stays at Finished until it is replaced from elsewhere.
        /// </summary>
        public void Execute()
        {
            if (!aiContext.hasAIPlanningRequest)
                return;

            if (Contexts.sharedInstance.combat.Simulating)
                return;

            AINavigationService.ins.ProcessRequests();
            
            switch (aiContext.aIPlanningRequest.phase)
            {
                case AIPhase.Start:
                    aiContext.ReplaceAIPlanningRequest(AIPhase.Setup);
                    break;
                
                case AIPhase.Setup:
                    // The setup order matters. Active flags must exist before anything reads them.
                    // Actions must be disposed of before steps are rebuilt from the ones that
                    // remain. Action tables must precede the estimates and the reverse lookup.
                    // Plans must be cleared before they are rebuilt, and blockers and targets come
                    // after the rebuilt steps.
                    var currentTime = combatContext.simulationTime.f;
                    if (DataShortcuts.ai.debugAIBinding)
                        Debug.Log($"AI setup | Units affected: {combatLinkedEntities.count}");

                    aiContext.ReplaceSimulationTime(currentTime);
                    BTDebugDatabase.ins.Clear();
                    CombatAITargetingDebug.ins.Clear();
                    AINavigationService.ins.InvalidateTerrain();
                    MarkActiveAgents();
                    DeleteCurrentActions(currentTime);
                    RecordActionStartingTimes();
                    CreateActionTables();
                    UpdateEstimatedProperties();
                    ClearPlannedSteps();
                    CreateStartingPlannedSteps();
                    RebuildMovementBlockers();
                    PickTargets();
                    SetBlackboard();
                    ClearProcessingQueue();
                    aiContext.ReplaceAIPlanningRequest(AIPhase.StepCreation);
                    break;
                
                case AIPhase.StepCreation:
                    // Planning extends one turn length past the simulation time captured at setup.
                    bool done = CreateStepsUntil(aiContext.simulationTime.f + combatContext.turnLength.i);

                    // Could make this a counter instead if we want the ability to break planning AI into parts
                    if (done)
                        aiContext.ReplaceAIPlanningRequest(AIPhase.ActionCreation);
                    break;
                
                case AIPhase.ActionCreation:
                    // Move actions are created before use actions, so the landing upkeep shift
                    // also delays the move actions just made for this turn.
                    CreateMoveActionsFromPlans();
                    CreateUseActions();
                    aiContext.ReplaceAIPlanningRequest(AIPhase.Finished);
                    break;
                
                case AIPhase.Finished:
                    break;
            }
        }
    }
}
