/*
 * Static helpers that read and write AI entity state for planning: last planned movement and
 * equipment steps, estimated heat, health, action-table lookups, suggestions, and line of sight
 * against other units' planned positions. Step queries look only at the last record in each list
 * and compare it with the planning time on the shared AI context. Time queries fall back to that
 * context's simulation time when nothing is planned. Heat, health, range and movement checks
 * follow the AI entity's links to its combat and persistent entities and read cached stats.
 * Suggestions are stored back on the AI entity as components, with equipment suggestions stamped
 * from a counter on the AI context.
 */
using System.Collections.Generic;

using UnityEngine;


using Random = UnityEngine.Random;

using PhantomBrigade.AI.Components;
using PhantomBrigade.Data;

namespace PhantomBrigade.AI
{
    public static class AIUtility
    {
        /// <summary>
        /// Marks an id that names no planned action; GetNextActionRefID starts its counter at 0 and
        /// pre-increments, so the ids it hands out begin at 1.
        /// </summary>
        public const uint InvalidPlannedActionUID = 0u;

        public static bool IsPlannedActionUIDValid(uint p_uid)
        {
            return p_uid != InvalidPlannedActionUID;
        }

        /// <summary>
        /// Returns the final entry of the planned equipment steps, or null when the component is
        /// absent or its list is null or empty; the "in the middle of" queries below inspect only
        /// this last step.
        /// </summary>
        public static PlannedEquipmentUseRecord GetLastPlannedEquipmentAction(AIEntity p_entity)
        {
            if (p_entity.hasPlannedEquipmentUse)
            {
                var steps = p_entity.plannedEquipmentUse.steps;
                int stepCount = steps != null ? steps.Count : 0;
                if (stepCount > 0)
                {
                    return steps[stepCount - 1];
                }
            }

            return null;
        }

        /// <summary>
        /// Movement counterpart of GetLastPlannedEquipmentAction: the last PlannedMoveRecord, or
        /// null when there is no component or no step.
        /// </summary>
        public static PlannedMoveRecord GetLastPlannedMovementStep(AIEntity p_entity)
        {
            if (p_entity.hasPlannedMovementSteps)
            {
                var steps = p_entity.plannedMovementSteps.steps;
                int stepCount = steps != null ? steps.Count : 0;
                if (stepCount > 0)
                {
                    return steps[stepCount - 1];
                }
            }

            return null;
        }

        /// <summary>
        /// Time at which planned movement finishes, taken as m_toTime of the last step; with no
        /// movement component or an empty list it returns the current simulation time from the AI
        /// context.
        /// </summary>
        public static float GetLastPlannedMovementTime(AIEntity p_entity)
        {
            if (p_entity.hasPlannedMovementSteps)
            {
                var steps = p_entity.plannedMovementSteps.steps;
                int count = steps.Count;
                if (count > 0)
                {
                    return steps[count - 1].m_toTime;
                }
            }

            return Contexts.sharedInstance.aI.simulationTime.f;
        }

        /// <summary>
        /// Equipment counterpart of GetLastPlannedMovementTime: EndTime of the last planned
        /// equipment step, or the simulation time when nothing is planned.
        /// </summary>
        public static float GetLastPlannedEquipmentTime(AIEntity p_entity)
        {
            if (p_entity.hasPlannedEquipmentUse)
            {
                var steps = p_entity.plannedEquipmentUse.steps;
                int count = steps.Count;
                if (count > 0)
                {
                    return steps[count - 1].EndTime;
                }
            }

            return Contexts.sharedInstance.aI.simulationTime.f;
        }

        /// <summary>
        /// Projects heat over the window p_fromTime..p_toTime, starting from the combat entity's
        /// current heat. For each planned equipment step overlapping the window it cools the unit
        /// over any idle gap, adds the step's heat in proportion to how much of it lies in the
        /// window, subtracts dissipation for the covered time, and clamps to 0..overheat_limit; the
        /// idle tail up to p_toTime is cooled at the end. Returns 0 when the combat or persistent
        /// link or the heat component is missing, and the current heat when nothing is planned.
        /// </summary>
        public static float CalculateEstimatedHeat(AIEntity p_entity, float p_fromTime, float p_toTime)
        {
            CombatEntity cEnt = IDUtility.GetLinkedCombatEntity(p_entity);
            PersistentEntity pEnt = IDUtility.GetLinkedPersistentEntity(cEnt);
            if(cEnt == null || pEnt == null)
            {
                return 0.0f;
            }

            if(!cEnt.hasHeat)
            {
                return 0.0f;
            }

            float heat = cEnt.heat.f;

            float overheatLimit = DataHelperStats.GetCachedStatForUnit("overheat_limit", pEnt, false, false);

            if(!p_entity.hasPlannedEquipmentUse)
            {
                return heat;
            }

            List<PlannedEquipmentUseRecord> steps = p_entity.plannedEquipmentUse.steps;
            // lastTime is the end of the last step counted so far, so idle gaps are measured
            // between consecutive overlapping steps in list order, beginning at p_fromTime.
            float lastTime = p_fromTime;
            for (int i = 0; i < steps.Count; i++)
            {
                PlannedEquipmentUseRecord step = steps[i];
                // Steps touching the window only at an edge are skipped: one ending exactly at
                // p_fromTime or starting exactly at p_toTime adds nothing.
                if (step.EndTime <= p_fromTime || step.m_startTime >= p_toTime)
                {
                    continue;
                }

                //Cool down when there is gap between actions
                if(step.m_startTime > lastTime)
                {
                    // Gap cooling uses plain dissipation over the idle time, without the
                    // multiplier that is applied to the covered time of a step further down.
                    heat -= ActionUtility.GetHeatDissipation(pEnt, step.m_startTime - lastTime);
                    heat = Mathf.Clamp(heat, 0.0f, overheatLimit);
                }

                float calculateTimeLength = 0.0f;

                //If the action is fully inside, just add its heat 
                if (step.EndTime <= p_toTime && step.m_startTime >= p_fromTime)
                {
                    heat += step.m_heatDelta;
                    lastTime = step.EndTime;
                    calculateTimeLength = step.m_duration;
                }
                else
                {
                    // Partial overlap counts only the part inside the window. Example: window
                    // 0..10 and a step starting at 8 with duration 4 and m_heatDelta 40 overlap on
                    // 8..10, so 2/4 of it adds 20 heat and lastTime becomes 10.
                    float startBounds = Mathf.Max(step.m_startTime, p_fromTime);
                    float endBounds = Mathf.Min(step.EndTime, p_toTime);
                    float fractionInside = endBounds - startBounds;
                    calculateTimeLength = fractionInside;
                    float heatToApply = step.m_heatDelta * Mathf.Clamp01(fractionInside / step.m_duration);
                    heat += heatToApply;
                    lastTime = endBounds;
                }

                if (calculateTimeLength > 0.0f)
                {
                    // Cooling over the covered span of a step is scaled by
                    // GetHeatDissipationMultiplier. Example: window 0..10 and a step from 2 to 6
                    // with delta 40: cool over 0..2, add 40, cool over 4 units times the
                    // multiplier, then the tail cools over 6..10.
                    heat -= ActionUtility.GetHeatDissipation(pEnt, calculateTimeLength) * CombatUtilities.GetHeatDissipationMultiplier();
                }
                
                // Clamping after every step means heat above the limit or below zero is dropped
                // rather than carried into later steps.
                heat = Mathf.Clamp(heat, 0.0f, overheatLimit);
            }

            //Apply last one
            if (p_toTime > lastTime)
            {
                // Cools across the idle time between the last counted step and the end of the
                // window.
                heat -= ActionUtility.GetHeatDissipation(pEnt, p_toTime - lastTime);
                heat = Mathf.Clamp(heat, 0.0f, overheatLimit);
            }

            return heat;
        }

        /// <summary>
        /// Returns the action name assigned to a slot; an empty string stands for no entry (no
        /// table component, null table or missing key), which the callers below test to pick their
        /// defaults.
        /// </summary>
        public static string GetActionFromTable(AIEntity p_entity, AIActionType p_actionType)
        {
            if (!p_entity.hasActionTable)
            {
                return "";
            }

            Dictionary<AIActionType, string> slotToActionNameDict = p_entity.actionTable.table;

            if (slotToActionNameDict == null || !slotToActionNameDict.ContainsKey(p_actionType))
            {
                return "";
            }

            return slotToActionNameDict[p_actionType];
        }

        /// <summary>
        /// True only when the last planned movement step spans the current planning time as judged
        /// by IsHappeningAtTime; earlier steps are not checked.
        /// </summary>
        public static bool GetIsInMiddleOfPlannedMove(AIEntity p_entity)
        {
            PlannedMoveRecord lastMove = GetLastPlannedMovementStep(p_entity);
            if(lastMove == null)
                return false;

            return lastMove.IsHappeningAtTime(PlanningTime());
        }

        // Should probably limit reasons for this query to something like "disable thinking". Otherwise, checks are biased towards fire mode stuff
        public static bool GetIsInMiddleOfPlannedEquipmentUse(AIEntity p_entity)
        {
            PlannedEquipmentUseRecord lastEquipUse = GetLastPlannedEquipmentAction(p_entity);
            if(lastEquipUse == null)
                return false;

            return lastEquipUse.IsHappeningAtTime(PlanningTime());
        }

        // Should probably limit reasons for this query to something like "disable thinking". Otherwise, checks are biased towards fire mode stuff
        public static AIActionType GetCurrentEquipmentUse(AIEntity p_entity)
        {
            PlannedEquipmentUseRecord lastEquipUse = GetLastPlannedEquipmentAction(p_entity);
            if(lastEquipUse == null)
                return AIActionType.None;

            if(!lastEquipUse.IsHappeningAtTime(PlanningTime()))
                return AIActionType.None;

            return lastEquipUse.m_actionType;
        }

        /// <summary>
        /// Prefers the plannedPosition component; otherwise uses the linked combat entity's
        /// position, replaced by landingData.positionFinal when landing data exists, and
        /// Vector3.zero when there is no combat entity or position.
        /// </summary>
        public static Vector3 GetPlannedPosition(AIEntity p_entity)
        {
            if(p_entity.hasPlannedPosition)
            {
                return p_entity.plannedPosition.v;
            }

            CombatEntity combatEnt = IDUtility.GetCombatEntity(p_entity.contextLinkCombat.id);
            if(combatEnt == null || !combatEnt.hasPosition)
            {
                return Vector3.zero;
            }

            Vector3 posResult = combatEnt.position.v;
            if(combatEnt.hasLandingData)
            {
                posResult = combatEnt.landingData.positionFinal;
            }

            return posResult;
        }

        /// <summary>
        /// Reports the combat entity's isMovementRestricted flag, treating a missing combat entity
        /// as unrestricted.
        /// </summary>
        public static bool GetIsMovementRestricted(AIEntity p_entity)
        {
            CombatEntity combatEnt = IDUtility.GetCombatEntity(p_entity.contextLinkCombat.id);
            if(combatEnt == null)
            {
                return false;
            }

            return combatEnt.isMovementRestricted;
        }

        public static void AddSuggestedMoveOption(AIEntity p_entity, AIMoveOption p_option)
        {
            // Creates the options list on first use so repeated calls append to the same list.
            if(!p_entity.hasSuggestedMoveOptions)
                p_entity.AddSuggestedMoveOptions(new List<AIMoveOption>());

            p_entity.suggestedMoveOptions.options.Add(p_option);
        }

        public static float PlanningTime()
        {
            return Contexts.sharedInstance.aI.planningTime.current;
        }

        public static float TurnTime()
        {
            return Contexts.sharedInstance.aI.planningTime.turnTime;
        }

        /// <summary>
        /// Issues the next equipment-use reference id from the AI context. The component is created
        /// holding 0 when absent, and the id is pre-incremented on the component read back from the
        /// context, so successive calls return 1, 2, 3 and so on.
        /// </summary>
        private static uint GetNextActionRefID()
        {
            AIContext aiContext = Contexts.sharedInstance.aI;
            if(!aiContext.hasNextActionRefID)
            {
                aiContext.ReplaceNextActionRefID(0);
            }

            NextActionRefID refs = aiContext.nextActionRefID;
            return ++refs.id;
        }

        public static uint AddSuggestedEquipmentUse(AIEntity p_entity, AIActionType p_actionType, int p_targetId)
        {
            uint newID = GetNextActionRefID();
            // Replace keeps a single pending suggestion per entity, so a newer call overwrites the
            // earlier one; only the returned id distinguishes the new suggestion from the one it
            // replaced.
            p_entity.ReplaceSuggestedEquipmentUse(new AIEquipmentUseSuggestion()
            {
                m_useRefUID = newID,
                m_actionType = p_actionType,
                m_targetID = p_targetId
            });

            return newID;
        }

        /// <summary>
        /// True when the action table holds a key for the slot, whatever name it maps to; no table
        /// component means unavailable.
        /// </summary>
        public static bool CheckActionAvailable(AIEntity p_entity, AIActionType p_actionType)
        {
            if(!p_entity.hasActionTable)
            {
                return false;
            }

            return p_entity.actionTable.table.ContainsKey(p_actionType);
        }

        /// <summary>
        /// Falls back to a default HealthInfo when no persistent unit is linked, so every field,
        /// minCriticalHealthNormalized included, is 0 there, whereas the persistent overload starts
        /// that field at 1.
        /// </summary>
        public static HealthInfo GetHealthInfo(CombatEntity combatEntity)
        {
            PersistentEntity persistentUnit = IDUtility.GetLinkedPersistentEntity(combatEntity);

            if (persistentUnit == null)
                return new HealthInfo();

            return GetHealthInfo(persistentUnit);
        }

        /// <summary>
        /// Totals barrier plus integrity across the unit's parts, each being its normalized value
        /// times the cached max stat ("barrier" or "hp"); a part lacking a component adds nothing
        /// for it. minCriticalHealthNormalized is the lowest (barrier+hp)/max among parts in
        /// critical sockets with a nonzero max, staying 1 if none. Example: a critical part with
        /// barrier 50 at 0.4 and hp 150 at 0.5 holds 20+75 = 95 of 200, giving 0.475.
        /// </summary>
        public static HealthInfo GetHealthInfo(PersistentEntity persistentUnit)
        {
            var parts = EquipmentUtility.GetPartsInUnit(persistentUnit);
            var unitData = persistentUnit.dataLinkUnitBlueprint.data;
            var result = new HealthInfo();
            float currentBarrier = 0;
            float currentBarrierMax = 0;
            result.minCriticalHealthNormalized = 1f;

            if (parts.Count > 0)
                foreach (var partEnt in parts)
                {
                    float partCurrentBarrier = 0;
                    float partCurrentBarrierMax = 0;
                    float partCurrentHealth = 0;
                    float partCurrentHealthMax = 0;

                    if (partEnt.hasBarrierNormalized)
                    {
                        partCurrentBarrierMax = DataHelperStats.GetCachedStatForPart("barrier", partEnt);
                        partCurrentBarrier = partEnt.barrierNormalized.f * partCurrentBarrierMax;
                    }

                    if (partEnt.hasIntegrityNormalized)
                    {
                        partCurrentHealthMax = DataHelperStats.GetCachedStatForPart("hp", partEnt);
                        partCurrentHealth = partEnt.integrityNormalized.f * partCurrentHealthMax;
                    }

                    float partTotalHealth = partCurrentBarrier + partCurrentHealth;
                    float partTotalHealthMax = partCurrentBarrierMax + partCurrentHealthMax;

                    // currentBarrier and currentBarrierMax accumulate barrier and integrity
                    // together and become currentHealth and currentHealthMax below.
                    currentBarrier += partTotalHealth;
                    currentBarrierMax += partTotalHealthMax;

                    string socketID = partEnt.partParentUnit.socket;
                    // The part's socket id selects the blueprint socket whose critical flag
                    // decides whether the part counts toward minCriticalHealthNormalized.
                    var socketData = unitData.sockets[socketID];
                    if (socketData.critical && partTotalHealthMax > 0)
                        result.minCriticalHealthNormalized = Mathf.Min(result.minCriticalHealthNormalized, partTotalHealth / partTotalHealthMax);
                }

            result.currentHealth = currentBarrier;
            result.currentHealthMax = currentBarrierMax;
            // A unit whose parts report no max values gets 0 normalized health instead of a
            // division by zero.
            result.currentHealthNormalized = currentBarrierMax > 0 ? currentBarrier / currentBarrierMax : 0.0f;

            return result;
        }

        /// <summary>
        /// Returns the planned heat stored on the AI entity (0 without a plannedHeat component)
        /// with the unit's overheat_limit; (0, 0) when there is no combat entity or it has no heat
        /// component, so live combat heat serves only as a presence check.
        /// </summary>
        public static (float currentHeat, float heatMax) GetHeatInfo(AIEntity p_entity)
        {
            CombatEntity combatEnt = IDUtility.GetCombatEntity(p_entity.contextLinkCombat.id);
            if(combatEnt == null || !combatEnt.hasHeat)
            {
                return (0.0f, 0.0f);
            }

            PersistentEntity persistentEnt = IDUtility.GetLinkedPersistentEntity(combatEnt);
            float heatMax = DataHelperStats.GetCachedStatForUnit("overheat_limit", persistentEnt, false, false);

            return (p_entity.hasPlannedHeat ? p_entity.plannedHeat.f : 0.0f, heatMax);
        }

        /// <summary>
        /// Heat change for the action in the given slot as ActionUtility.GetHeatChange reports it;
        /// 0 when the slot has no action name.
        /// </summary>
        public static float GetHeatDeltaForAction(AIEntity p_entity, AIActionType p_actionType)
        {
            PersistentEntity persistentEnt = IDUtility.GetPersistentEntity(p_entity.contextLinkPersistent.id);
            string actionName = GetActionFromTable(p_entity, p_actionType);

            float heatDelta = 0.0f;
            if(!string.IsNullOrEmpty(actionName))
            {
                heatDelta = ActionUtility.GetHeatChange(actionName, true, persistentEnt);
            }

            return heatDelta;
        }

        /// <summary>
        /// Optimal range as (min, max) from ActionUtility; when the slot has no action the fallback
        /// is 30 to 200.
        /// </summary>
        public static Vector2 GetOptimalRangeForAction(AIEntity p_entity, AIActionType p_actionType)
        {
            PersistentEntity persistentEnt = IDUtility.GetPersistentEntity(p_entity.contextLinkPersistent.id);
            string actionName = GetActionFromTable(p_entity, p_actionType);

            Vector2 result = new Vector2(30f, 200f);
            if(!string.IsNullOrEmpty(actionName))
            {
                result = ActionUtility.GetOptimalRange(actionName, persistentEnt);
            }

            return result;
        }

        /// <summary>
        /// Movement is disallowed only when the slot's action uses a part and the part in that
        /// socket carries the aihint_stopmovementtofire tag; a missing action, action data or part
        /// all allow movement.
        /// </summary>
        public static bool GetActionAllowsMovement(AIActionType p_actionType, AIEntity p_entity)
        {
            string action = GetActionFromTable(p_entity, p_actionType);
            if(action == "")
            {
                return true;
            }

            var data = DataMultiLinker<DataContainerAction>.GetEntry(action, true);
            if(data == null)
            {
                return true;
            }

            if(data.dataEquipment != null && data.dataEquipment.partUsed)
            {
                var partSocket = data.dataEquipment.partSocket;
                var persistentParent = IDUtility.GetPersistentEntity(p_entity.contextLinkPersistent.id);

                var part = EquipmentUtility.GetPartInUnit(persistentParent, partSocket, false, null);
                if(part == null)
                {
                    return true;
                }

                if(EquipmentUtility.IsPartTaggedAs(part, "aihint_stopmovementtofire"))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Finds the first unit that the segment from "from" to "to" runs into, using each other
        /// entity's planned position and estimated collision cylinder. It keeps the smallest hit
        /// parameter not above 1 and returns that entity with the point from + (to - from) * t, or
        /// (null, to) when nothing is hit. Example: from (0,0,0), to (0,0,100) and a best t of 0.25
        /// give (0,0,25). On equal parameters the later entity in the list wins.
        /// </summary>
        public static (AIEntity, Vector3) TestPlannedPositionLOS(List<AIEntity> entities, AIEntity excludeEnt, Vector3 from, Vector3 to)
        {
            var lastT = float.MaxValue;
            AIEntity hitEnt = null;

            foreach (var otherEnt in entities)
            {
                if (otherEnt == excludeEnt || !otherEnt.hasEstimatedCollisionVolume || !otherEnt.hasPlannedPosition) continue;

                var cV = otherEnt.estimatedCollisionVolume;
                var otherPos = otherEnt.plannedPosition.v;

                var t = TestCylinderIntersect(from, to, otherPos, cV.radius, cV.height);
                // TestCylinderIntersect reports a miss as float.MaxValue, which this check also
                // discards.
                if (t > 1f) continue;
                if (lastT < t) continue;
                lastT = t;
                hitEnt = otherEnt;
            }

            if (hitEnt == null) return (null, to);

            var result = from + (to - from) * lastT;

            return (hitEnt, result);
        }

        /// <summary>
        /// Returns the segment parameter (0 at from, 1 at to) where it meets a vertical cylinder,
        /// or float.MaxValue for a miss. The XZ-plane test comes first: x is the parameter nearest
        /// the cylinder axis, D its squared distance from it, and the line crosses the circle at x
        /// minus and plus sqrt((r²-D)/m1). Example: from (0,0,0), to (10,0,0), cylinder at (5,0,0)
        /// with radius 1 and height 2: m1 = 100, x = 0.5, D = 0, so t1 = 0.4, t2 = 0.6, and 0.4 is
        /// returned.
        /// </summary>
        public static float TestCylinderIntersect(Vector3 from, Vector3 to, Vector3 cylinderPos, float radius, float height)
        {
            Vector3 p1 = to - from;
            Vector3 p2 = cylinderPos - from;
            var p1_2d = new Vector2(p1.x, p1.z);
            var p2_2d = new Vector2(p2.x, p2.z);

            float m1 = p1_2d.sqrMagnitude;
            float dot = Vector2.Dot(p1_2d, p2_2d);
            float x = dot / m1;
            float D = p2_2d.sqrMagnitude - x * x * m1;

            float radius2 = radius * radius;

            // Nearest horizontal approach lies farther than the radius, so the line never reaches
            // the circle.
            if (D > radius2) return float.MaxValue;

            // T1 and T2 are parametrics of ray p1, defined by p1 * t, where t [0,1]
            // from p1 source to destination
            //
            // p1 * t = p
            // p1.x * t = p.x
            // t = p.x / p1.x;
            //
            // T1 and T2 are not coordinates of points p1 and p2 in the intersection,
            //      just an abstract parametric of the collision, could be negative values.
            float parameterMagnitude = Mathf.Sqrt((radius * radius - D) / m1);
            float t1 = x - parameterMagnitude;
            float t2 = x + parameterMagnitude;

            // Both crossings lie outside the segment on the same side: the segment ends before the
            // circle or starts after it.
            if (t2 < 0f || t1 > 1f) return float.MaxValue;

            bool isT1Inside = t1 >= 0f && t1 <= 1f;
            bool isT2Inside = t2 >= 0f && t2 <= 1f;

            // Min and max allow a negative height, spanning cylinderPos.y and cylinderPos.y +
            // height in either order.
            float zMin = Mathf.Min(cylinderPos.y, cylinderPos.y + height);
            float zMax = Mathf.Max(cylinderPos.y, cylinderPos.y + height);
            float raySegZMin, raySegZMax;

            // Height of the line at t1 (and at t2 below), interpolated from the Y change between
            // the endpoints.
            float zT1 = to.y - from.y;
            float zT1abs = t1 * zT1;
            float zInterceptT1 = zT1abs + from.y;

            float zT2 = to.y - from.y;
            float zT2abs = t2 * zT2;
            float zInterceptT2 = zT2abs + from.y;

            float fraction = t1;

            if (isT1Inside && isT2Inside)
            {
                raySegZMin = Mathf.Min(zInterceptT1, zInterceptT2);
                raySegZMax = Mathf.Max(zInterceptT1, zInterceptT2);
            }
            else if (isT1Inside)      // T2 is outside, T1 is inside
            {
                // The segment enters the circle at t1 and ends inside it, so its vertical span
                // inside runs from the entry height to to.y.
                raySegZMin = Mathf.Min(zInterceptT1, to.y);
                raySegZMax = Mathf.Max(zInterceptT1, to.y);
            }
            else      // T1 is outside
            {
                // Here t1 is below 0, so the segment starts inside the circle; the span runs from
                // from.y to the height at t2, and the reported parameter becomes t2.
                raySegZMin = Mathf.Min(from.y, zInterceptT2);
                raySegZMax = Mathf.Max(from.y, zInterceptT2);
                fraction = t2;
            }

            // Overlap test between the segment's height span inside the circle and the cylinder's
            // vertical extent.
            if (raySegZMin <= zMax && raySegZMax >= zMin)
            {
                return fraction;
            }
            else
            {
                return float.MaxValue;
            }
        }

        /// <summary>
        /// Health summary produced by GetHealthInfo, where every health value combines barrier and
        /// integrity.
        /// </summary>
        public struct HealthInfo
        {
            public float currentHealth;
            public float currentHealthMax;
            public float currentHealthNormalized;
            public float minCriticalHealthNormalized;
        }
    }
}
