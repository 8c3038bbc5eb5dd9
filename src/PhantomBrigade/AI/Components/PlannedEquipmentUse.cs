/*
 * Types for planned equipment use by AI agents. A suggestion names a use reference, an action type
 * and a target id. A timed record extends it with start, duration, heat change and flags. AI
 * components hold a single suggestion or a list of records, along with per-agent estimates:
 * movement speed, collision radius and height, primary, secondary and dash min/max ranges, and
 * planned heat. Strafe and last-movement targets are kept too.
 */
using System.Collections.Generic;
using Entitas;
using Entitas.VisualDebugging.Unity;

namespace PhantomBrigade.AI.Components
{
    public class AIEquipmentUseSuggestion
    {
        public uint m_useRefUID;
        public AIActionType m_actionType;
        public int m_targetID;

        /// <summary>
        /// MemberwiseClone keeps the runtime type, so calling this on a PlannedEquipmentUseRecord
        /// returns a full record copy, typed as the base class.
        /// </summary>
        public AIEquipmentUseSuggestion Clone()
        {
            return (AIEquipmentUseSuggestion)MemberwiseClone();
        }
    }

    [AI, DontDrawComponent]
    public sealed class SuggestedEquipmentUse : IComponent
    {
        public AIEquipmentUseSuggestion suggestion;
    }

    /// <summary>
    /// A suggestion placed on a timeline, so overlaps can be tested by time the same way as
    /// movement records.
    /// </summary>
    public class PlannedEquipmentUseRecord : AIEquipmentUseSuggestion
    {
        public float m_startTime;
        public float m_duration;
        public float m_heatDelta;
        public bool m_endsPlanning;

        public bool m_ignoreActionCreation;

        /// <summary>
        /// End of the use window. A record starting at 1.5 and lasting 2 ends at 3.5.
        /// </summary>
        public float EndTime
        {
            get
            {
                return m_startTime + m_duration;
            }
        }

        /// <summary>
        /// Open interval: in that example it is false at exactly 1.5 and 3.5, and it is always
        /// false for a zero duration.
        /// </summary>
        public bool IsHappeningAtTime( float p_time )
        {
            return p_time > m_startTime && p_time < m_startTime + m_duration;
        }
    }

    [AI, DontDrawComponent]
    public sealed class PlannedEquipmentUse : IComponent
    {
        public List<PlannedEquipmentUseRecord> steps;
    }

    [AI]
    public sealed class LastPlannedActionType : IComponent
    {
        public AIActionType actionType;
    }

    [AI]
    public sealed class LastSecondaryTrackActionTime : IComponent
    {
        public float t;
    }

    [AI]
    public sealed class EstimatedMovementSpeed : IComponent
    {
        public float speed;
    }

    [AI]
    public sealed class EstimatedCollisionVolume : IComponent
    {
        public float radius;
        public float height;
    }

    [AI]
    public sealed class EstimatedPrimaryRange : IComponent
    {
        public float min;
        public float max;
    }

    [AI]
    public sealed class EstimatedSecondaryRange : IComponent
    {
        public float min;
        public float max;
    }

    [AI]
    public sealed class EstimatedDashRange : IComponent
    {
        public float min;
        public float max;
    }

    [AI]
    public sealed class PlannedHeat : IComponent
    {
        public float f;
    }

    [AI]
    public sealed class StrafeTarget : IComponent
    {
        public UnityEngine.Vector3 target;
        public UnityEngine.Vector3 orbitPt;
    }

    [AI]
    public sealed class LastMovementTarget : IComponent
    {
        public UnityEngine.Vector3 target;
        public bool approach;
    }
}
