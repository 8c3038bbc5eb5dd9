/*
 * Declares the components that carry pathfinding on the overworld: a Unique graph load request, a
 * Unique link to the A* AstarPath object, a per-entity Seeker, a request with start and end
 * points, and the Path, PathComplete and PathRequestFailed results. Each request and result
 * carries a requestUID, so a result can be matched to the request that produced it. The other
 * components hold destinations, position and direction targets, who targets an entity, and flags
 * about the position.
 */
using UnityEngine;
using Entitas;
using Entitas.CodeGeneration.Attributes;
using System.Collections.Generic;
using Pathfinding;
using Entitas.VisualDebugging.Unity;

namespace PhantomBrigade.Overworld.Components
{
    /// <summary>
    /// Cleanup(DestroyEntity) makes Entitas' generated cleanup destroy the entity that holds the
    /// request, and Unique allows only one at a time.
    /// </summary>
    [Overworld, Unique, Cleanup(CleanupMode.DestroyEntity)]
    public sealed class GraphLoadRequest : IComponent { public string s; }

    [Overworld, Unique]
    public sealed class PathfindingLink : IComponent { public AstarPath pathfinder; }

    [Overworld]
    public sealed class PathfindingSeeker : IComponent { public Seeker seeker; }

    [Overworld]
    public sealed class PathfindingRequest : IComponent 
    { 
        public Vector3 startPoint;
        public Vector3 endPoint;
        public int requestUID;
    }

    [Overworld]
    [DontDrawComponent]
    public sealed class Path : IComponent 
    { 
        public List<Vector3> points;
        public List<float> lengthsPerSegment;
        public float lengthTotal;
        /// <summary>
        /// Compare this with PathfindingRequest.requestUID to tell whether this path answers the
        /// current request.
        /// </summary>
        public int requestUID;
    }

    [Overworld]
    [DontDrawComponent]
    public sealed class PathComplete : IComponent { public int requestUID; }

    [Overworld]
    [DontDrawComponent]
    public sealed class PathRequestFailed : IComponent { public int requestUID; }

    [Overworld]
    public sealed class PathLength : IComponent { public float f; }

    [Overworld]
    public sealed class DestinationNodeId : IComponent { public int i; }

    [Overworld]
    public sealed class DestinationPosition : IComponent { public Vector3 v; }

    [Overworld, Unique]
    public sealed class PaintedAbilityTarget : IComponent { public Vector3 v; }

    [Overworld]
    public sealed class PositionTarget : IComponent { public Vector3 v; }

    [Overworld]
    public sealed class DirectionTarget : IComponent { public Vector3 v; }

    [Overworld]
    public sealed class DestinationEntity : IComponent { public int id; }

    /// <summary>
    /// A list, not a set, so each writer decides whether repeated IDs are allowed.
    /// </summary>
    [Overworld]
    public sealed class TargetedBy : IComponent { public List<int> id; }

    [Overworld]
    public sealed class PositionUnchecked : IComponent { }

    [Overworld]
    public sealed class PositionDetectedLast : IComponent { public Vector3 v; }

    [Overworld]
    public sealed class DestinationReached : IComponent { }
}
