/*
 * Data types for planning agent movement. AIMoveOption is a candidate move between navigation
 * nodes with its costs. PlannedMoveRecord is a timed straight segment from m_from at m_fromTime to
 * m_to at m_toTime, and a position can be sampled from it at any time. AI components hold lists of
 * these per agent, along with a suggested dash, a planned position, and unique components for
 * movement blockers and a next action reference id.
 */
using System.Collections.Generic;
using Entitas;
using Entitas.CodeGeneration.Attributes;
using Entitas.VisualDebugging.Unity;
using PhantomBrigade.Data;
using UnityEngine;
using Area;

namespace PhantomBrigade.AI.Components
{
    public class AIMoveOption
    {
        public Vector3 m_from;
        public IAreaNavNode m_fromNode;
        public IAreaNavNode m_toNode;
        public uint m_fromCost;
        public uint m_costBase;
        public uint m_costOfMove;
        public AreaNavLinkType m_linkType;

        /// <summary>
        /// Adds only the base cost and the move cost. m_fromCost is not part of the sum.
        /// </summary>
        public uint CostCombined
        {
            get
            {
                return m_costBase + m_costOfMove;
            }
        }

        /// <summary>
        /// Shallow copy: value fields are duplicated, while the node references stay shared with
        /// the original.
        /// </summary>
        public AIMoveOption Clone()
        {
            return (AIMoveOption)MemberwiseClone();
        }
    }

    /// <summary>
    /// DontDrawComponent keeps the Entitas visual debugger from drawing this list-holding
    /// component.
    /// </summary>
    [AI]
        [DontDrawComponent]
    public sealed class SuggestedMoveOptions : IComponent
    {
        public List<AIMoveOption> options;
    }

    [AI]
        [DontDrawComponent]
    public sealed class SuggestedActions : IComponent
    {
        public List<DataBlockScenarioUnitChangeAction> actions;
    }

    [AI]
    public sealed class SuggestedDash : IComponent
    {
        public Vector3 from;
        public Vector3 to;
    }

    [AI]
    public sealed class PlannedPosition : IComponent
    {
        public Vector3 v;
    }

    public class PlannedMoveRecord
    {
        public enum MovementType
        {
            None,
            Wait,
            Move,
            Dash
        }

        public MovementType m_type;
        public bool m_doNotMakeActions;

        public Vector3 m_from;
        public Vector3 m_to;
        public float m_fromTime;
        public float m_toTime;

        public IAreaNavNode m_fromNode;
        public IAreaNavNode m_toNode;

        /// <summary>
        /// Axis-aligned box spanning both endpoints. For example, from (0,0,0) to (2,0,-1) gives
        /// min (0,0,-1) and max (2,0,0).
        /// </summary>
        public Bounds GetBounds()
        {
            Bounds bounds = new Bounds( m_from, Vector3.zero );
            bounds.Encapsulate( m_to );
            return bounds;
        }

        /// <summary>
        /// Clamps to m_from at or before the start and to m_to at or after the end, and
        /// interpolates linearly in between. For example, times 2 to 6 with p_time 3 give progress
        /// 0.25.
        /// </summary>
        public Vector3 GetPosAtTime( float p_time )
        {
            if( p_time <= m_fromTime )
                return m_from;
            else if( p_time >= m_toTime )
                return m_to;

            float progress = ( p_time - m_fromTime ) / ( m_toTime - m_fromTime );

            // A NaN p_time or NaN record time fails both comparisons above and reaches here, so
            // the start position is returned instead of a NaN lerp.
            if( float.IsNaN( progress ) )
                return m_from;
            else
                return Vector3.Lerp( m_from, m_to, progress );
        }

        /// <summary>
        /// Strict bounds: this is false exactly at either endpoint, and always false for a
        /// zero-length interval.
        /// </summary>
        public bool IsHappeningAtTime( float p_time )
        {
            return p_time > m_fromTime && p_time < m_toTime;
        }

        /// <summary>
        /// Travel time is straight-line distance divided by speed: 10 units at speed 4 sets
        /// m_toTime to m_fromTime + 2.5. Zero speed gives infinity, or NaN when the distance is
        /// also zero.
        /// </summary>
        public void RecalcToTime( float p_speed )
        {
            m_toTime = m_fromTime + ( m_to - m_from ).magnitude / p_speed;
        }
    }

    [AI]
        [DontDrawComponent]
    public sealed class PlannedMovementSteps : IComponent
    {
        public List<PlannedMoveRecord> steps;
    }

    [AI, FlagPrefix( "" )]
    public sealed class WaitedLastTime : IComponent
    {
    }

    [AI, Unique]
    public sealed class MovementBlockers : IComponent
    {
        public List<MovementBlocker> blockers;
    }

    [AI, Unique]
    public sealed class NextActionRefID : IComponent
    {
        public uint id;
    }
}
