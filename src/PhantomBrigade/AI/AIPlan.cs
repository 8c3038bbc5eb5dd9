/*
 * Holds an AI plan as two serializable lists, waypoints and environment targets. DeepCopy fills
 * this plan as an independent copy of another plan.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PhantomBrigade.AI
{
    [System.Serializable]
    public class AIPlan
    {
        public List<AIWaypoint> waypoints;

        public List<AIEnvironmentTarget> environmentTargets;

        /// <summary>
        /// Replaces both lists with new ones, so anything this plan held before is dropped rather
        /// than appended to. A null list in the source becomes an empty list here, not null. Each
        /// element is rebuilt field by field, so later edits to the source's waypoint or target
        /// objects do not reach this plan. The source itself must not be null.
        /// </summary>
        public void DeepCopy(AIPlan source)
        {
            waypoints = new List<AIWaypoint>();
            environmentTargets = new List<AIEnvironmentTarget>();

            if (source.waypoints != null)
            {
                for (int i = 0; i < source.waypoints.Count; i++)
                {
                    var tempWaypoint = new AIWaypoint();
                    tempWaypoint.position = source.waypoints[i].position;
                    tempWaypoint.holdPosition = source.waypoints[i].holdPosition;
                    waypoints.Add(tempWaypoint);
                }
            }

            if (source.environmentTargets != null)
            {
                for (int i = 0; i < source.environmentTargets.Count; i++)
                {
                    var tempTarget = new AIEnvironmentTarget();
                    tempTarget.target = source.environmentTargets[i].target;
                    environmentTargets.Add(tempTarget);
                }
            }
        }
    }

    [System.Serializable]
    public class AIWaypoint
    {
        public Vector3 position;

        public bool holdPosition;
    }

    [System.Serializable]
    public class AIEnvironmentTarget
    {
        public Vector3 target;
    }
}
