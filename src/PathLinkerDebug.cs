/*
 * Receives per-unit path data through the static UpdatePaths and draws it as scene gizmos, placing
 * each stage of the data at its own height above the ground. One instance registers itself as ins
 * in Awake, and UpdatePaths records nothing until that has happened, while the game is playing and
 * while debug is on. Data is kept by owner ID in dictionaries that hold the references passed in,
 * and a later call for the same owner replaces the earlier entry. OnDrawGizmos reads those
 * dictionaries on every gizmo pass, and ExportPath turns the selected unit's processed paths into
 * named capsule markers carrying distance and time figures.
 */
using System;
using System.Collections.Generic;
using Area;
using UnityEngine;
using UnityEngine.AI;
using PhantomBrigade;
using PhantomBrigade.Combat.Systems;
using PhantomBrigade.Action.Components;

public class PathLinkerDebug : MonoBehaviour
{
    /// <summary>
    /// Set to the last instance whose Awake ran; UpdatePaths writes into this instance and returns
    /// early while it is null.
    /// </summary>
    public static PathLinkerDebug ins;

    /// <summary>
    /// Forwards to PathLinker.debug, which is a separate switch from the debug field below.
    /// </summary>
    public static bool debugSystem { get { return PathLinker.debug; } set { PathLinker.debug = value; } }
    /// <summary>
    /// Gates both gizmo drawing and data capture; turning it off stops new paths being stored but
    /// leaves earlier ones in the dictionaries.
    /// </summary>
    public static bool debug;

    /// <summary>
    /// Picked by casting a link type to int; in the per-segment colouring, an index outside this
    /// list falls back to white.
    /// </summary>
    public List<Color> linkColors;

    /// <summary>
    /// separationColor joins consecutive paths and marks near-duplicate combined points;
    /// bridgeColor draws 16-unit vertical ticks from original-path points.
    /// </summary>
    public Color separationColor;
    public Color bridgeColor;

    /// <summary>
    /// directionColor draws each processed point's direction vector; startColor and stopColor mark
    /// processed paths flagged as start or end.
    /// </summary>
    public Color directionColor;
    public Color startColor;
    public Color stopColor;

    /// <summary>
    /// Every dictionary is keyed by the owner ID given to UpdatePaths and stores the passed
    /// references, not copies.
    /// </summary>
    private Dictionary<int, List<MovementPath>> pathsOriginal;
    private Dictionary<int, List<Vector3>> pathsCombined;
    private Dictionary<int, List<AreaNavLinkType>> linksCombined;
    private Dictionary<int, List<int>> idsCombined;
    private Dictionary<int, List<int>> pathsStartingIndexes;
    private Dictionary<int, MovementPathProcessed> pathsSplines;
    private Dictionary<int, List<MovementPathProcessed>> pathsProcessed;

    #region Main

    public void Awake()
    {
        ins = this;
    }

    #endregion

    #region Display

    /// <summary>
    /// Draws each stored stage at a fixed height: original paths from 3 units up, combined points
    /// at 10, splines at 12 and processed paths from 17 up; a stage is skipped while its dictionary
    /// is null.
    /// </summary>
    public void OnDrawGizmos()
    {
        if (!debug)
        {
            return;
        }

        // Restored at the end so gizmos drawn afterwards keep the colour they expect.
        Color prevColor = Gizmos.color;

        if (pathsOriginal != null)
        {
            var bridgeOffset = new Vector3(0f, 16f, 0f);

            foreach (var pathCollectionPair in pathsOriginal)
            {
                var pathCollection = pathCollectionPair.Value;
                if (pathCollection == null)
                {
                    continue;
                }

                for (int i = 0, n = pathCollection.Count; i < n; i++)
                {
                    MovementPath path = pathCollection[i];

                    // Each segment k reads links[k], so a path is drawn only when it has exactly
                    // one link fewer than points; 4 points need 3 links.
                    if ((path.points.Count - 1) != path.links.Count)
                    {
                        continue;
                    }

                    // Each path in a collection sits one unit higher than the one before, so path
                    // 0 draws at 2 and path 3 at 5, keeping overlapping paths apart.
                    var heightOffset = new Vector3(0f, 2f + i, 0f);

                    if (i > 0)
                    {
                        MovementPath pathPrevious = pathCollection[i - 1];
                        // The separator from the previous path's last point to this path's first
                        // is drawn one unit below this path's layer, at 1 + i.
                        var offset = new Vector3(0f, 1f + i, 0f);
                        Vector3 pointPrevEnd = pathPrevious.points[pathPrevious.points.Count - 1] + offset;
                        Vector3 pointNext = path.points[0] + offset;

                        Gizmos.color = separationColor;
                        Gizmos.DrawLine(pointPrevEnd, pointNext);
                        Gizmos.DrawSphere(pointPrevEnd, 0.1f);

                        Gizmos.color = bridgeColor;
                        Gizmos.DrawLine(pointPrevEnd, pointPrevEnd + bridgeOffset);
                    }

                    for (int k = 0, m = path.points.Count - 1; k < m; k++)
                    {
                        Vector3 pos = path.points[k] + heightOffset;
                        Vector3 posNext = path.points[k + 1] + heightOffset;

                        int linkType = (int)path.links[k].type;
                        Gizmos.color = UtilityMath.IsValidIndex(linkType, linkColors) ? linkColors[linkType] : Color.white;
                        Gizmos.DrawLine(pos, posNext);
                        // The first point of each path gets a larger sphere so the start of every
                        // path stands out.
                        Gizmos.DrawSphere(pos, k == 0 ? 0.25f : 0.1f);

                        Gizmos.color = bridgeColor;
                        Gizmos.DrawLine(pos, pos + bridgeOffset);
                    }
                }
            }
        }

        // The combined layer also needs the link and start-index dictionaries; an owner with no
        // links entry is skipped.
        if (pathsCombined != null && linksCombined != null && pathsStartingIndexes != null)
        {
            var heightOffset = new Vector3(0f, 10f, 0f);

            foreach (var pair in pathsCombined)
            {
                var pathPoints = pair.Value;
                if (pathPoints == null)
                {
                    continue;
                }

                var pathLinks = linksCombined.ContainsKey(pair.Key) ? linksCombined[pair.Key] : null;
                if (pathLinks == null)
                {
                    continue;
                }

                for (int i = 0, n = pathPoints.Count - 1; i < n; i++)
                {
                    Vector3 pos = pathPoints[i] + heightOffset;
                    Vector3 posNext = pathPoints[i + 1] + heightOffset;

                    float sqrDistance = (posNext - pos).sqrMagnitude;
                    // Both ends carry the same offset, so this is the true gap; points closer than
                    // about 0.22 units (squared distance under 0.05) count as duplicates and get a
                    // wire cube plus a log line on every gizmo pass instead of a link-coloured
                    // segment.
                    if (sqrDistance < 0.05f)
                    {
                        Gizmos.color = separationColor;
                        Gizmos.DrawLine(pos, posNext);
                        Gizmos.DrawSphere(pos, 0.1f);
                        Gizmos.DrawSphere(posNext, 0.1f);
                        Gizmos.DrawWireCube(pos, Vector3.one);
                        Debug.Log($"Unit {pair.Key} has duplicate combined path points {i} and {i+1} at locations {pos} and {posNext}");
                    }
                    else
                    {
                        // Link i colours the segment from point i to i + 1, so the link list is
                        // read up to index Count - 2 of the points.
                        int linkType = (int)pathLinks[i];
                        Gizmos.color = UtilityMath.IsValidIndex(linkType, linkColors) ? linkColors[linkType] : Color.white;
                        Gizmos.DrawLine(pos, posNext);
                        Gizmos.DrawSphere(pos, 0.1f);
                    }
                }

                // Start indexes outside the point list are ignored; valid ones get a larger sphere
                // in the Horizontal colour.
                if (pathsStartingIndexes.ContainsKey(pair.Key))
                {
                    var indexes = pathsStartingIndexes[pair.Key];

                    for (int i = 0, n = indexes.Count; i < n; i++)
                    {
                        var index = indexes[i];
                        if (UtilityMath.IsValidIndex(index, pathPoints))
                        {
                            Vector3 pos = pathPoints[index] + heightOffset;
                            Gizmos.color = linkColors[(int) AreaNavLinkType.Horizontal];
                            Gizmos.DrawSphere(pos, 0.25f);
                        }
                    }
                }
            }
        }

        if (pathsSplines != null)
        {
            // Splines carry no link data here, so every segment uses the Horizontal colour at
            // height 12.
            var heightOffset = new Vector3(0f, 12f, 0f);

            foreach (var pair in pathsSplines)
            {
                var path = pair.Value;
                if (path == null)
                {
                    continue;
                }

                for (int i = 0, n = path.points.Count - 1; i < n; i++)
                {
                    Vector3 pos = path.points[i] + heightOffset;
                    Vector3 posNext = path.points[i + 1] + heightOffset;

                    Gizmos.color = linkColors[(int) AreaNavLinkType.Horizontal];
                    Gizmos.DrawLine(pos, posNext);
                    Gizmos.DrawSphere(pos, 0.1f);
                }
            }
        }

        if (pathsProcessed != null)
        {
            foreach (var pathCollectionPair in pathsProcessed)
            {
                var pathCollection = pathCollectionPair.Value;
                if (pathCollection == null)
                {
                    continue;
                }

                for (int i = 0, n = pathCollection.Count; i < n; i++)
                {
                    MovementPathProcessed path = pathCollection[i];

                    // Processed paths stack from 17 upward, one unit per path, with the separator
                    // one unit lower, as in the original-path layer.
                    var heightOffset = new Vector3(0f, 17f + i, 0f);

                    if (i > 0)
                    {
                        MovementPathProcessed pathPrevious = pathCollection[i - 1];
                        var offset = new Vector3(0f, 16f + i, 0f);
                        Vector3 pointPrevEnd = pathPrevious.points[pathPrevious.points.Count - 1] + offset;
                        Vector3 pointNext = path.points[0] + offset;

                        Gizmos.color = separationColor;
                        Gizmos.DrawLine(pointPrevEnd, pointNext);
                    }

                    for (int k = 0, m = path.points.Count - 1; k < m; k++)
                    {
                        Vector3 pos = path.points[k] + heightOffset;
                        Vector3 posNext = path.points[k + 1] + heightOffset;

                        // links[k] colours segment k, and directions is read for every point,
                        // including directions[k + 1] on the last segment.
                        int linkType = (int)path.links[k];
                        Gizmos.color = UtilityMath.IsValidIndex(linkType, linkColors) ? linkColors[linkType] : Color.white;
                        Gizmos.DrawLine(pos, posNext);

                        // A path flagged as start gets a large start-coloured sphere on its first
                        // point, otherwise a 0.1 sphere in the segment colour; later points get
                        // 0.05.
                        if (k == 0)
                        {
                            if (path.start)
                            {
                                Gizmos.color = startColor;
                                Gizmos.DrawSphere(pos, 0.25f);
                            }
                            else
                            {
                                Gizmos.DrawSphere(pos, 0.1f);
                            }
                        }
                        else
                        {
                            Gizmos.DrawSphere(pos, 0.05f);
                        }

                        // points.Count - 2 is the last segment index, so the final point is drawn
                        // exactly once here; with 5 points this happens at k = 3.
                        if (k == path.points.Count - 2)
                        {
                            if (path.end)
                            {
                                Gizmos.color = stopColor;
                                Gizmos.DrawSphere(posNext, 0.25f);
                            }
                            else
                            {
                                Gizmos.DrawSphere(posNext, 0.1f);
                            }
                        }

                        Gizmos.color = directionColor;

                        // Direction vectors are drawn at their stored length from each point,
                        // without normalising.
                        Gizmos.DrawLine(pos, pos + path.directions[k]);

                        if (k == path.points.Count - 2)
                        {
                            Gizmos.DrawLine(posNext, posNext + path.directions[k + 1]);
                        }
                    }
                }
            }
        }

        Gizmos.color = prevColor;
    }

    /// <summary>
    /// Stores one owner's data for every stage in a single call, creating each dictionary on first
    /// use; null arguments are stored as they are, and the original, combined, spline and processed
    /// layers skip an owner whose entry is null.
    /// </summary>
    public static void UpdatePaths(int ownerID,
        List<MovementPath> pathsOriginal,
        List<Vector3> pathCombined, 
        List<AreaNavLinkType> linksCombined, 
        List<int> idsCombined,
        List<int> pathsStartingIndexes,
        MovementPathProcessed pathSpline,
        List<MovementPathProcessed> pathsProcessed)
    {
        // With debug off, outside play mode or before any instance has woken, nothing is recorded,
        // so turning debug on shows only paths updated after that.
        if (!Application.isPlaying || ins == null || !debug)
        {
            return;
        }

        if (ins.pathsOriginal == null)
        {
            ins.pathsOriginal = new Dictionary<int, List<MovementPath>>();
        }

        // Assigning through the indexer replaces an existing owner's entry, so each owner keeps
        // only its latest data; Add runs only for new IDs.
        if (ins.pathsOriginal.ContainsKey(ownerID))
        {
            ins.pathsOriginal[ownerID] = pathsOriginal;
        }
        else
        {
            ins.pathsOriginal.Add(ownerID, pathsOriginal);
        }

        if (ins.pathsCombined == null)
        {
            ins.pathsCombined = new Dictionary<int, List<Vector3>>();
        }

        if (ins.pathsCombined.ContainsKey(ownerID))
        {
            ins.pathsCombined[ownerID] = pathCombined;
        }
        else
        {
            ins.pathsCombined.Add(ownerID, pathCombined);
        }

        if (ins.linksCombined == null)
        {
            ins.linksCombined = new Dictionary<int, List<AreaNavLinkType>>();
        }

        if (ins.linksCombined.ContainsKey(ownerID))
        {
            ins.linksCombined[ownerID] = linksCombined;
        }
        else
        {
            ins.linksCombined.Add(ownerID, linksCombined);
        }

        if (ins.idsCombined == null)
        {
            ins.idsCombined = new Dictionary<int, List<int>>();
        }

        if (ins.idsCombined.ContainsKey(ownerID))
        {
            ins.idsCombined[ownerID] = idsCombined;
        }
        else
        {
            ins.idsCombined.Add(ownerID, idsCombined);
        }

        if (ins.pathsStartingIndexes == null)
        {
            ins.pathsStartingIndexes = new Dictionary<int, List<int>>();
        }

        if (ins.pathsStartingIndexes.ContainsKey(ownerID))
        {
            ins.pathsStartingIndexes[ownerID] = pathsStartingIndexes;
        }
        else
        {
            ins.pathsStartingIndexes.Add(ownerID, pathsStartingIndexes);
        }

        if (ins.pathsSplines == null)
        {
            ins.pathsSplines = new Dictionary<int, MovementPathProcessed>();
        }

        if (ins.pathsSplines.ContainsKey(ownerID))
        {
            ins.pathsSplines[ownerID] = pathSpline;
        }
        else
        {
            ins.pathsSplines.Add(ownerID, pathSpline);
        }

        if (ins.pathsProcessed == null)
        {
            ins.pathsProcessed = new Dictionary<int, List<MovementPathProcessed>>();
        }

        if (ins.pathsProcessed.ContainsKey(ownerID))
        {
            ins.pathsProcessed[ownerID] = pathsProcessed;
        }
        else
        {
            ins.pathsProcessed.Add(ownerID, pathsProcessed);
        }
    }

    #endregion

    /// <summary>
    /// Builds a root object named after the selected unit and places a quarter-size capsule at
    /// every processed path point. It needs a selected unit with stored processed paths, a combat
    /// entity and a linked persistent entity, and otherwise logs which one is absent and stops.
    /// </summary>
    public void ExportPath()
    {
        CombatContext context = Contexts.sharedInstance.combat;
        if (!context.hasUnitSelected)
        {
            Debug.Log("No selected entity");
            return;
        }

        int id = context.unitSelected.id;

        var pathsProcessed = this.pathsProcessed != null && this.pathsProcessed.ContainsKey(id) ? this.pathsProcessed[id] : null;
        if (pathsProcessed == null)
        {
            Debug.Log("Paths collection is null");
            return;
        }

        var combatEntity = id.GetCombatEntity();
        if (combatEntity == null)
        {
            Debug.Log("No combat entity");
            return;
        }

        var campaignEntity = combatEntity.GetLinkedPersistentEntity();
        if (campaignEntity == null)
        {
            Debug.Log("No campaign entity");
            return;
        }

        // Times below are distance divided by this speed, so 12 m at speed 4 reads as 3 s; a speed
        // of 0 gives infinity or NaN.
        float speed = combatEntity.movementSpeedCurrent.f;

        var parentGameObject = new GameObject($"PathExport_Unit_{id}");

        for (int i = 0; i < pathsProcessed.Count; i++)
        {
            var path = pathsProcessed[i];
            // Tracking restarts for each path, and link state starts as Horizontal, so a first
            // link of any other type counts as a change.
            var linkPrev = AreaNavLinkType.Horizontal;
            int linkChangePoint = 0;
            
            float distanceTotalFromStart = 0f;
            float distanceFromLinkChange = 0f;
            float timeTotalFromStart = 0f;
            float timeFromLinkChange = 0f;

            for (int j = 0; j < path.points.Count; j++)
            {
                var pos = path.points[j];

                var link = AreaNavLinkType.Horizontal;
                float distanceDelta = 0f;
                float timeDelta = 0f;

                // Point j is reached over links[j - 1]; point 0 has no incoming link and is
                // treated as Horizontal with zero distance.
                if (j > 0)
                {
                    link = path.links[j - 1];
                    distanceDelta = Vector3.Distance(pos, path.points[j - 1]);
                    distanceTotalFromStart += distanceDelta;
                    distanceFromLinkChange += distanceDelta;
                }

                // On a change, the in-link distance restarts at this segment's length and
                // linkChangePoint becomes j - 1, where the new link begins; with segments of 3 m
                // and 5 m and links Horizontal then another type, point 2 shows linkChangePoint 1
                // and 5 m in link.
                bool linkChangeDetected = link != linkPrev;
                linkPrev = link;
                if (linkChangeDetected)
                {
                    distanceFromLinkChange = distanceDelta;
                    linkChangePoint = (j - 1);
                }

                timeTotalFromStart = distanceTotalFromStart / speed;
                timeFromLinkChange = distanceFromLinkChange / speed;
                
                var marker = PrimitiveHelper.CreatePrimitive(PrimitiveType.Capsule, false);
                marker.transform.parent = parentGameObject.transform;
                marker.transform.position = pos;
                // Each capsule faces along its point's direction, so directions needs one entry
                // per point.
                marker.transform.rotation = Quaternion.LookRotation(path.directions[j]);
                marker.transform.localScale = Vector3.one * 0.25f;
                // The whole readout lives in the object name, so it can be read straight from the
                // hierarchy.
                marker.name = j == 0
                    ? $"Path/point: {i}/{j} | First point | Distance (total/in link/to prev. point): 0m | Time (total/in link/from prev. point): 0s"
                    : $"Path/point: {i}/{j} | Link (starting from {linkChangePoint}): {link} | Distance (total/in link/to prev. point): {distanceTotalFromStart}m / {distanceFromLinkChange}m / {distanceDelta}m | Time (total/in link/from prev. point): {timeTotalFromStart}s / {timeFromLinkChange}s / {timeDelta}s";
                marker.GetComponent<MeshRenderer>().sharedMaterial = PrimitiveHelper.GetDefaultMaterial();
            }
        }
    }
}
