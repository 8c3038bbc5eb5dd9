/*
 * Draws and maintains 3D Vectrosity lines for tactical overlays: painted and planned movement
 * paths, wait markers, targeting arcs and lines, range circles and objective markers. The static
 * entry points check play mode and the single instance, clear any earlier lines with the same unit
 * and action IDs, and call CreateLine. CreateLine builds a VectorLine from the points, parents it
 * under a shared holder and applies shader values through RepaintLine with one shared
 * MaterialPropertyBlock. Each VectorLineInfo keeps its last settings, fill and transition values,
 * so selection changes, time highlighting, pings and turn changes can repaint it without the
 * original inputs. Awake must run before any static call, since it sets the instance, the property
 * block and the holder.
 */
using UnityEngine;
using Vectrosity;
using System.Collections.Generic;

using PhantomBrigade;
using PhantomBrigade.Data.UI;
using PhantomBrigade.Functions;
using PhantomBrigade.Input.Components;

using Area;

/// <summary>
/// Scene component reached through the static instance. Lines are grouped into per-category lists,
/// and the lists are keyed by unit and action IDs so that single actions can be replaced or
/// removed.
/// </summary>
public class CIHelperVectorLines : MonoBehaviour
{
    /// <summary>
    /// Set in Awake. The static entry points go through it; those that skip the null check need
    /// Awake to have run first.
    /// </summary>
    static CIHelperVectorLines ins;
    /// <summary>
    /// Turns on the Debug.Log tracing inside TrimVectorPath.
    /// </summary>
    public bool log;

    [Header("Core")]
    public float widthMultiplier = 1f;
    /// <summary>
    /// Lerp factor that pulls a flat interior point toward the midpoint of its neighbours. For
    /// example, with B=(0,0,0), A=(1,0,1), C=(2,0,0) the midpoint is (1,0,0), so 0.5 moves A to
    /// (1,0,0.5). A value of 0 leaves points unchanged.
    /// </summary>
    public float lineSmoothing = 0.5f;

    /// <summary>
    /// Spline sample multiplier for painted paths: 6 processed points times 4 gives 24 evenly
    /// spaced samples.
    /// </summary>
    public int pathSubdivision = 4;
    /// <summary>
    /// Width in seconds of the window around a single projected time. The default of 0.5 highlights
    /// time-0.25 to time+0.25.
    /// </summary>
    public float pathHighlightTimeSlice = 0.5f;

    /// <summary>
    /// Tint that the ping blends toward at the peak of its animation.
    /// </summary>
    public Color colorPing = Color.red.WithAlpha(1f);
    /// <summary>
    /// Ping blend weight for color, brightness, width and fill. Its keys rise from 0 to 1 by 0.1,
    /// hold until 0.9 and drop back to 0 at 1.
    /// </summary>
    public AnimationCurve pingCurveFillOverride = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.1f, 1f), new Keyframe(0.9f, 1f), new Keyframe(1f, 0f));
    /// <summary>
    /// Replacement X fill start used during a ping, blended in by the override curve.
    /// </summary>
    public AnimationCurve pingCurveFillFrom = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.1f, 0f), new Keyframe(0.9f, 1f), new Keyframe(1f, 0f));
    /// <summary>
    /// Replacement X fill end used during a ping, blended in by the override curve.
    /// </summary>
    public AnimationCurve pingCurveFillTo = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(0.1f, 0.1f), new Keyframe(0.9f, 1f), new Keyframe(1f, 1f));

    /// <summary>
    /// Cached shader property IDs, used with the MaterialPropertyBlock. They must match the
    /// property names of the line shader.
    /// </summary>
    int shaderID_TintColor = Shader.PropertyToID("_TintColor");
    int shaderID_Brightness = Shader.PropertyToID("_Brightness");
    int shaderID_FillExtents = Shader.PropertyToID("_FillExtents");
    int shaderID_FillTransitions = Shader.PropertyToID("_FillTransitions");
    int shaderID_InvFade = Shader.PropertyToID("_InvFade");
    int shaderID_Texture = Shader.PropertyToID("_MainTex");

    [Header("Painted action visualizations")]
    public VectorLineSettings settingsWaitPainted;
    /// <summary>
    /// Holds a single reused line while a wait is being painted.
    /// </summary>
    List<VectorLineInfo> linesWaitPainted;
    /// <summary>
    /// Vertical wait markers created next to planned paths, filtered by unit and action ID and
    /// revealed by the time interval highlight.
    /// </summary>
    List<VectorLineInfo> linesWaitHighlighted;

    public VectorLineSettings settingsPathPainted;
    /// <summary>
    /// Holds a single reused line for the path being painted; it is replaced on each change.
    /// </summary>
    List<VectorLineInfo> linesPathPainted;

    public VectorLineSettings settingsTargetPainted;
    /// <summary>
    /// Arc part of the painted targeting shape, reused as one line.
    /// </summary>
    List<VectorLineInfo> linesTargetPaintedPrimary;
    /// <summary>
    /// Straight tick drawn ahead of an unbounded arc, reused as one line.
    /// </summary>
    List<VectorLineInfo> linesTargetPaintedSecondary;

    public VectorLineSettings settingsRange;
    /// <summary>
    /// Holds exactly rangeCircleCount circles once built; any other count makes OnRangeChange
    /// rebuild them.
    /// </summary>
    List<VectorLineInfo> linesRange;

    [Header("Planned action visualizations")]
    public VectorLineSettings settingsPathsPlanned;
    /// <summary>
    /// The Future variants are chosen when an action starts at or after the end of the current
    /// turn. The time selection settings replace both variants in Time_Placement UI mode.
    /// </summary>
    public VectorLineSettings settingsPathsPlannedFuture;
    public VectorLineSettings settingsPathsHighlighted;
    public VectorLineSettings settingsPathsHighlightedFuture;
    public VectorLineSettings settingsPathsTimeSelection;
    /// <summary>
    /// Planned path lines; IsPathAvailableAtLocation searches their points for hit testing.
    /// </summary>
    List<VectorLineInfo> linesPathsPlanned;
    /// <summary>
    /// Duplicates of planned paths created with an empty X fill (0 to 0).
    /// OnPaintedTimeIntervalForPath widens the fill to show where the unit is during a time window.
    /// </summary>
    List<VectorLineInfo> linesPathsHighlighted;

    public VectorLineSettings settingsTargetsPlanned;
    public VectorLineSettings settingsTargetsPlannedLine;
    /// <summary>
    /// Planned targeting lines and defensive arcs. Arcs keep local points around the origin so that
    /// redraws can move them.
    /// </summary>
    List<VectorLineInfo> linesTargetsPlanned;

    [Header("Other visualizations")]
    public VectorLineSettings settingsObjective;
    /// <summary>
    /// Objective markers. They store the step index in the unitID slot and the action index in the
    /// actionID slot, so the same filters apply.
    /// </summary>
    List<VectorLineInfo> linesObjective;

    public VectorLineSettings settingsSensor;
    List<VectorLineInfo> linesSensor;

    public VectorLineSettings settingsMelee;
    public VectorLineSettings settingsMeleeBlocked;
    public VectorLineSettings settingsMeleeRing;
    List<VectorLineInfo> linesMelee;

    /// <summary>
    /// Two-point buffer reused on every painted wait change to avoid an allocation. CreateLine
    /// copies its points into its own list.
    /// </summary>
    List<Vector3> reusedPointsWait;
    List<Vector3> reusedPointsMeleeVictim;
    List<Vector3> reusedPointsMeleeAttacker;

    /// <summary>
    /// One property block shared by every repaint and ping frame. It is cleared before each use so
    /// that values from one line never carry over to another.
    /// </summary>
    MaterialPropertyBlock mpb;
    /// <summary>
    /// Fallback material for settings that have none, loaded in Awake.
    /// </summary>
    Material defaultMaterial;

    /// <summary>
    /// Scratch list for ClearLinesMatchingFilter. It is rebuilt on every call.
    /// </summary>
    List<VectorLineInfo> linesFromLastRemoval;
    List<VectorLineInfo> linesFromLastSelection;
    /// <summary>
    /// Result list returned by FilterLines. The next FilterLines call overwrites it, so a caller
    /// must finish with the result before filtering again.
    /// </summary>
    List<VectorLineInfo> linesFromLastSearch;

    /// <summary>
    /// OnRangeChange draws three circles: minimum, current and maximum range.
    /// </summary>
    static int rangeCircleCount = 3;
    /// <summary>
    /// Point count per range circle. With 64 sides each step is 5.625 degrees, and 65 points close
    /// the loop.
    /// </summary>
    static int rangeCircleSides = 64;

    Transform holder;
    /// <summary>
    /// Starts at -1 so that the first projected time, normally 0 or more, is never treated as
    /// unchanged.
    /// </summary>
    float projectedTimeLast = -1f;

    /// <summary>
    /// Path fade length before scaling. OnPlannedPathChange scales it by fadeLengthBaseline / path
    /// length and clamps the result to 0.25.
    /// </summary>
    float fadeEndValue = 0.1f;
    float fadeLengthBaseline = 20f;

    /// <summary>
    /// Runs before any static call can draw. It sets the instance, the property block, the material
    /// fallback and the holder.
    /// </summary>
    void Awake()
    {
        ins = this;
        mpb = new MaterialPropertyBlock();

        if (defaultMaterial == null)
        {
            // Loads from a Resources folder; the load returns null if the asset is missing from
            // that path.
            defaultMaterial = Resources.Load<Material>("Content/Materials/LineMaterialDefault");
        }

        if (holder == null)
        {
            // Creates a new root GameObject that holds every line, so SetVisible can hide all
            // lines at once.
            holder = new GameObject("Holder_VectorLines").transform;
        }
    }

    /// <summary>
    /// Turns world points into a configured VectorLineInfo. It offsets and optionally smooths the
    /// points, then either creates a new line or rewrites the single reused line. It records local
    /// points and IDs, applies the material and texture options, caches the action timing and
    /// finally paints the shader values.
    /// </summary>
    void CreateLine
    (
        ref List<VectorLineInfo> lines,
        VectorLineSettings settings,
        List<Vector3> points,
        bool friendly,
        bool selected,
        int unitID = IDUtility.invalidID, 
        int actionID = IDUtility.invalidID,
        float fillXFrom = 0f, 
        float fillXTo = 1f, 
        float fillYFrom = 0f, 
        float fillYTo = 1f, 
        float transitionXFrom = 0.1f, 
        float transitionXTo = 0.1f, 
        float transitionYFrom = 0.1f, 
        float transitionYTo = 0.1f,
        bool reuseOneLine = false
    )
    {
        // Null points or settings draw nothing and leave the list unchanged.
        if (points == null || settings == null)
        {
            return;
        }

        // Lines are never created outside play mode.
        if (!Application.isPlaying)
        {
            return;
        }

        // A line needs at least two points; shorter input is ignored.
        if (points.Count < 2)
        {
            return;
        }

        int curveCount = 10;
        bool smooth = settings.smooth;

        // Two points cannot make a useful spline, so smoothing is turned off. This also means the
        // straight points are used directly.
        if (points.Count == 2)
        {
            if (smooth)
                smooth = false;
        }

        List<Vector3> pointsLocal = new List<Vector3>(points.Count);
        Vector3 pointA = Vector3.zero;
        Vector3 pointB = Vector3.zero;
        Vector3 pointC = Vector3.zero;

        // The vertical offset from the settings is applied to every point here. Later point
        // rewrites that bypass CreateLine add it themselves.
        Vector3 offset = new Vector3(0f, settings.verticalOffset, 0f);

        // Only an interior point whose Y exactly equals the Y of both neighbours is pulled toward
        // their midpoint. Points on slopes, steps and both ends keep their position, so height
        // changes stay sharp.
        if (smooth)
        {
            bool lerped = false;
            int countTotal = points.Count;

            for (int i = 0, iLimit = points.Count; i < iLimit; i++)
            {
                pointA = points[i];
                lerped = false;

                if (i > 0 && i < countTotal - 1)
                {
                    pointC = points[i + 1];
                    // pointB still holds the previous original point, not the smoothed one. The
                    // test compares exact floats, so only perfectly flat runs are smoothed.
                    if (pointB.y == pointA.y && pointA.y == pointC.y)
                    {
                        lerped = true;
                        pointsLocal.Add(Vector3.Lerp(pointA, (pointB + pointC) / 2f, lineSmoothing) + offset);
                    }
                }

                if (!lerped)
                {
                    pointsLocal.Add(pointA + offset);
                }

                pointB = pointA;
            }
        }
        else
        {
            for (int i = 0, iLimit = points.Count; i < iLimit; i++)
            {
                pointA = points[i];
                pointsLocal.Add(pointA + offset);
            }
        }

        // Creates the list lazily; the ref parameter makes the new list land in the caller's
        // field.
        if (lines == null)
        {
            lines = new List<VectorLineInfo>();
        }

        VectorLineInfo info = null;
        // Five spline samples per point. For example, 6 local points give 30 segments, and
        // MakeSpline fills 31 positions.
        curveCount = pointsLocal.Count * 5;

        // In reuse mode the list holds one line at index 0 whose points are rewritten on each
        // call. Name, width and type come only from the first creation.
        if (reuseOneLine)
        {
            if (lines.Count == 0)
            {
                info = new VectorLineInfo();

                if (smooth)
                {
                    // Created with capacity only (count 0), so the size check below always
                    // replaces it with a list of curveCount+1 entries on the first call.
                    info.line = new VectorLine(settings.name, new List<Vector3>(curveCount + 1), settings.width * widthMultiplier, settings.type);
                }
                else
                {
                    info.line = new VectorLine(settings.name, pointsLocal, settings.width * widthMultiplier, settings.type);
                }

                // Lets Vectrosity redraw the line by itself, so later edits to points3 appear
                // without an explicit draw call.
                info.line.Draw3DAuto();
                lines.Add(info);
            }

            info = lines[0];

            if (smooth)
            {
                // MakeSpline writes into the existing points3 and needs exactly curveCount+1
                // entries. A different input length therefore forces a new list.
                if (info.line.points3.Count != curveCount + 1)
                    info.line.points3 = new List<Vector3>(new Vector3[curveCount + 1]);

                info.line.MakeSpline(pointsLocal.ToArray(), curveCount, settings.loop);
            }
            else
                info.line.points3 = pointsLocal;
        }
        else
        {
            info = new VectorLineInfo();

            if (smooth)
            {
                // The list is sized up front because MakeSpline fills existing entries rather than
                // appending.
                info.line = new VectorLine(settings.name, new List<Vector3>(new Vector3[curveCount + 1]), settings.width * widthMultiplier, settings.type);
            }
            else
            {
                info.line = new VectorLine(settings.name, pointsLocal, settings.width * widthMultiplier, settings.type);
            }

            info.line.Draw3DAuto();
            lines.Add(info);

            if (smooth)
            {
                info.line.MakeSpline(pointsLocal.ToArray(), curveCount, settings.loop);
            }
        }

        // localPoints is a snapshot of points3, used as the untransformed source by
        // RetransformLines and OnPlannedTargetRedraw.
        if (info.localPoints == null)
        {
            info.localPoints = new List<Vector3>();
        }

        // Reuses the snapshot list when the sizes match and rebuilds it only when the point count
        // changed.
        if (info.localPoints.Count != info.line.points3.Count)
        {
            info.localPoints.Clear();

            for (int i = 0; i < info.line.points3.Count; i++)
            {
                info.localPoints.Add(info.line.points3[i]);
            }
        }
        else
        {
            for (int i = 0; i < info.line.points3.Count; i++)
            {
                info.localPoints[i] = info.line.points3[i];
            }
        }

        // Identity and selection data read later by the filters, RepaintLines, AnimatePing and the
        // faction color lookup.
        info.settingsLast = settings;
        info.actionID = actionID;
        info.unitID = unitID;
        info.friendly = friendly;
        info.selected = selected;

        info.line.layer = Constants.EnvironmentLayer;
        info.line.material = settings.material != null ? settings.material : defaultMaterial;

        // Without a texture in the settings the earlier textureLast stays, which matters when a
        // reused line changes settings.
        if (settings.texture != null)
        {
            info.textureLast = settings.texture;
        }

        info.line.continuousTexture = settings.continuousTexture;

        if (settings.textureScaleUsed)
        {
            info.line.textureScale = settings.textureScale;
        }

        info.line.joins = settings.joins;

        // RepaintLine and AnimatePing need this renderer to apply the property block; without it,
        // repaints are skipped.
        info.renderer = info.line.rectTransform.gameObject.GetComponent<MeshRenderer>();
        info.line.rectTransform.SetParent(holder);

        // Caches the action's start and duration. OnExecutionEnd uses them to choose the future
        // style, and the hit-test warning uses them in its message.
        if (actionID != IDUtility.invalidID)
        {
            ActionEntity action = IDUtility.GetActionEntity(actionID);
            if (action != null && action.hasStartTime && action.hasDuration)
            {
                info.actionStartTime = action.startTime.f;
                info.actionDuration = action.duration.f;
            }
        }

        // Applies color, brightness, fill and fade, and records them as the last values for later
        // repaints.
        RepaintLine(info, settings, fillXFrom, fillXTo, fillYFrom, fillYTo, transitionXFrom, transitionXTo, transitionYFrom, transitionYTo);
    }

    /// <summary>
    /// Samples the spline at evenly spaced times from 0 to 1 inclusive and draws the samples as a
    /// line. With 5 segments the times are 0, 0.25, 0.5, 0.75 and 1. With 1 segment the divisor is
    /// zero.
    /// </summary>
    void CreateLineFromSpline
    (
        BezierSplineData spline,
        ref List<VectorLineInfo> lines,
        VectorLineSettings settings,
        int segments,
        bool friendly,
        bool selected,
        int unitID = IDUtility.invalidID, 
        int actionID = IDUtility.invalidID,
        float fillXFrom = 0f, 
        float fillXTo = 1f, 
        float fillYFrom = 0f, 
        float fillYTo = 1f
    )
    {
        List<Vector3> points = new List<Vector3>();
        float progress = 0f;
        Vector3 position = Vector3.zero;

        for (int i = 0; i < segments; i++)
        {
            progress = (float)i / (float)(segments - 1);
            position = spline.GetPositionAtTime(progress);
            points.Add(position);
        }

        CreateLine(ref lines, settings, points, friendly, selected, unitID, actionID, fillXFrom, fillXTo, fillXFrom, fillXTo);
    }

    /// <summary>
    /// Builds a cone or arc from origin toward direction into linesPrimary. When the range is
    /// unbounded it also adds a straight tick in linesSecondary. Both lists may be the same list.
    /// </summary>
    void CreateTargetingArc
    (
        ref List<VectorLineInfo> linesPrimary,
        ref List<VectorLineInfo> linesSecondary,
        VectorLineSettings settings, 
        Vector3 origin, 
        Vector3 direction, 
        bool friendly,
        bool selected,
        float angle = 45f,
        float minDistance = 0f,
        float maxDistance = 30f,
        int unitID = IDUtility.invalidID, 
        int actionID = IDUtility.invalidID,
        bool reuseOneLine = false
    )
    {
        List<Vector3> points = new List<Vector3>();
        direction = direction.Flatten();
        // An angle of 1 degree or less means no cone edges: the angle becomes 60 for the arc only.
        // A maxDistance above 1 means the range is bounded.
        bool distantLine = angle > 1f;
        bool distantLimited = maxDistance > 1f;

        if (!distantLine)
        {
            angle = 60;            
        }

        // Clamped after distantLimited was decided, so a maxDistance of 0 still counts as
        // unbounded.
        minDistance = Mathf.Max(0f, minDistance);
        maxDistance = Mathf.Max(1f, maxDistance);

        // Half angles on each side of the direction; 45 degrees gives -22.5 and +22.5 around the Y
        // axis.
        float offsetLeft = -angle / 2f;
        float offsetRight = angle / 2f;
        Vector3 directionLeft = Quaternion.Euler(0f, offsetLeft, 0f) * direction;
        Vector3 directionRight = Quaternion.Euler(0f, offsetRight, 0f) * direction;

        // The left edge starts at the far end, so the line runs from the left far point to the
        // inner arc and on to the right far point.
        if (distantLimited && distantLine)
        {
            points.Add(origin + directionLeft * maxDistance);
        }

        // With a bounded range and no minimum, the inner arc collapses to the origin, which gives
        // a wedge: left far point, origin, right far point.
        if (distantLimited && minDistance == 0f)
        {
            points.Add(origin);
        }
        else
        {
            // One segment per whole 5 degrees, with at least 2. An angle of 45 gives (45-0)/5 = 9
            // segments, and 47 also gives (47-2)/5 = 9. The loop then adds segments+1 points.
            int arcSegments = Mathf.RoundToInt((angle - (angle % 5f)) / 5f);
            arcSegments = Mathf.Max(2, arcSegments);

            for (int i = 0; i <= arcSegments; i++)
            {
                float progress = (float)i / (float)arcSegments;
                Vector3 rotationVector = Quaternion.Euler(0f, Mathf.Lerp(offsetLeft, offsetRight, progress), 0) * direction;

                // A bounded arc is drawn at the minimum distance; an unbounded arc is drawn at a
                // fixed radius of 9.
                if (distantLimited)
                {
                    points.Add(origin + rotationVector * minDistance);
                }
                else
                {
                    points.Add(origin + rotationVector * 9f);
                }
            }
        }

        if (distantLimited && distantLine)
        {
            points.Add(origin + directionRight * maxDistance);
        }

        // The X fill of 0.1 to 0.9 with 0.1 transitions lets the shader fade the two ends.
        CreateLine(ref linesPrimary, settings, points, friendly, selected, unitID, actionID, 0.1f, 0.9f, 0.0f, 1f, 0.1f, 0.1f, 0.1f, 0.1f, reuseOneLine);

        // Unbounded case: adds a straight line from 9 to 15 units along the direction, starting
        // where the arc sits.
        if (!distantLimited)
        {
            List<Vector3> pointsSlanted = new List<Vector3>(2);
            pointsSlanted.Add(origin + direction * 9f);
            pointsSlanted.Add(origin + direction * 15f);

            CreateLine(ref linesSecondary, settings, pointsSlanted, friendly, selected, unitID, actionID, 0.0f, 1f, 0.0f, 1f, 0.1f, 0.1f, 0.1f, 0.1f, reuseOneLine);
        }
    }

    /// <summary>
    /// Rewrites each active line's points3 from its localPoints through a translate-and-rotate
    /// matrix. Lines that are inactive, or whose local and world point counts differ, are left
    /// untouched.
    /// </summary>
    void RetransformLines(List<VectorLineInfo> lines, Vector3 position, Quaternion rotation)
    {
        if (lines == null)
        {
            return;
        }

        Matrix4x4 matrix = Matrix4x4.identity;
        bool matrixCreated = false;

        for (int i = 0, iLimit = lines.Count; i < iLimit; i++)
        {
            VectorLineInfo li = lines[i];

            if
            (
                li != null &&
                li.line != null &&
                li.line.points3 != null &&
                li.localPoints != null &&
                li.localPoints.Count == li.line.points3.Count &&
                li.line.rectTransform.gameObject.activeSelf
            )
            {
                if (!matrixCreated)
                {
                    matrix = Matrix4x4.TRS(position, rotation, Vector3.one);
                }

                // Always transforms from localPoints, never from the current points3, so repeated
                // calls do not compound.
                for (int p = 0, pLimit = li.line.points3.Count; p < pLimit; p++)
                {
                    li.line.points3[p] = matrix.MultiplyPoint3x4(li.localPoints[p]);
                }
            }
        }
    }

    /// <summary>
    /// Repaints each line with its own recorded settings and fill values. The list must not be
    /// null.
    /// </summary>
    void RepaintLines(List<VectorLineInfo> lines)
    {
        for (int i = 0, iLimit = lines.Count; i < iLimit; i++)
        {
            VectorLineInfo li = lines[i];
            RepaintLine(li, li.settingsLast, li.fillXFromLast, li.fillXToLast, li.fillYFromLast, li.fillYToLast, li.transitionXFromLast, li.transitionXToLast, li.transitionYFromLast, li.transitionYToLast);
        }
    }

    /// <summary>
    /// Applies one set of settings and fill values to every line in a possibly null list.
    /// </summary>
    void RepaintLines
    (
        List<VectorLineInfo> lines,
        VectorLineSettings settings,
        float fillXFrom = 0f,
        float fillXTo = 1f,
        float fillYFrom = 0f,
        float fillYTo = 1f,
        float transitionXFrom = 0.1f,
        float transitionXTo = 0.1f,
        float transitionYFrom = 0.1f,
        float transitionYTo = 0.1f
    )
    {
        if (lines == null)
        {
            return;
        }

        for (int i = 0, iLimit = lines.Count; i < iLimit; i++)
        {
            VectorLineInfo li = lines[i];
            RepaintLine(li, settings, fillXFrom, fillXTo, fillYFrom, fillYTo, transitionXFrom, transitionXTo, transitionYFrom, transitionYTo);
        }
    }

    /// <summary>
    /// Fills the shared property block with tint, brightness, fill extents, transitions, depth fade
    /// and texture, and records these as the line's last values. Inactive lines are skipped, so
    /// they keep older values and their recorded values are not updated.
    /// </summary>
    void RepaintLine
    (
        VectorLineInfo li,
        VectorLineSettings settings,
        float fillXFrom = 0f,
        float fillXTo = 1f,
        float fillYFrom = 0f,
        float fillYTo = 1f,
        float transitionXFrom = 0.1f,
        float transitionXTo = 0.1f,
        float transitionYFrom = 0.1f,
        float transitionYTo = 0.1f,
        Color color = default(Color)
    )
    {
        if (li == null || li.line == null || !li.line.rectTransform.gameObject.activeSelf || li.renderer == null)
        {
            return;
        }

        mpb.Clear();

        // default(Color) is transparent black, used here to mean no override; an explicit
        // transparent black tint therefore cannot be requested.
        if (color == default(Color))
        {
            // Without a faction override the selected or normal color comes from the settings.
            // With one, DataHelperUI picks a faction color from the friendly and selected flags.
            if (string.IsNullOrEmpty(settings.colorOverrideFromFaction))
            {
                mpb.SetColor(shaderID_TintColor, li.selected ? settings.colorSelected : settings.color);
            }
            else
            {
                mpb.SetColor(shaderID_TintColor, DataHelperUI.GetFactionColor(settings.colorOverrideFromFaction, li.friendly, li.selected));
            }
        }
        else
        {
            mpb.SetColor(shaderID_TintColor, color);
        }

        mpb.SetFloat(shaderID_Brightness, settings.brightness);
        mpb.SetVector(shaderID_FillExtents, new Vector4(fillXFrom, fillXTo, fillYFrom, fillYTo));
        mpb.SetVector(shaderID_FillTransitions, new Vector4(transitionXFrom, transitionXTo, transitionYFrom, transitionYTo));
        mpb.SetFloat(shaderID_InvFade, settings.depthFade);

        if (li.textureLast != null)
        {
            mpb.SetTexture(shaderID_Texture, li.textureLast);
        }

        // Stored so that RepaintLines, AnimatePing and OnExecutionEnd can redraw without the
        // original inputs.
        li.settingsLast = settings;
        li.fillXFromLast = fillXFrom;
        li.fillXToLast = fillXTo;
        li.fillYFromLast = fillYFrom;
        li.fillYToLast = fillYTo;
        li.transitionXFromLast = transitionXFrom;
        li.transitionXToLast = transitionXTo;
        li.transitionYFromLast = transitionYFrom;
        li.transitionYToLast = transitionYTo;

        li.renderer.SetPropertyBlock(mpb);
    }

    /// <summary>
    /// Starts a one-second unscaled-time tween from 0 to 1 with sine easing, calling AnimatePing
    /// each update. It cancels any tween already running on the same GameObject, so repeated pings
    /// restart instead of stacking.
    /// </summary>
    void PingLine(VectorLineInfo li)
    {
        if (li == null || li.line == null || !li.line.rectTransform.gameObject.activeSelf)
        {
            return;
        }

        LeanTween.cancelIfTweening(li.line.rectTransform.gameObject);
        LTDescr lt = LeanTween.value(li.line.rectTransform.gameObject, 0f, 1f, 1f);
        lt.setEase(LeanTweenType.easeInOutSine);
        lt.setOnUpdate(AnimatePing, li);
        lt.setIgnoreTimeScale(true);
    }

    /// <summary>
    /// Draws one ping frame by blending the line's last color, brightness, fill and width toward
    /// the ping values by the override curve. At value 1 the curve is 0, so the final frame writes
    /// the base values back, with the width set to settings.width.
    /// </summary>
    void AnimatePing(float value, object arg)
    {
        VectorLineInfo li = arg as VectorLineInfo;
        if (li == null || li.line == null || li.settingsLast == null)
        {
            return;
        }

        float blendMinMax = pingCurveFillOverride.Evaluate(value);
        float blendMin = pingCurveFillFrom.Evaluate(value);
        float blendMax = pingCurveFillTo.Evaluate(value);
        Vector4 sourceCurrent = new Vector4(li.fillXFromLast, li.fillXToLast, li.fillYFromLast, li.fillYToLast);
        // The ping replaces only the X fill range with the curve values; the Y fill range is kept.
        Vector4 sourceInflated = new Vector4(blendMin, blendMax, li.fillYFromLast, li.fillYToLast);

        mpb.Clear();

        // The ping always starts from the unselected faction color or from the plain settings
        // color.
        Color colorBase = li.settingsLast.color;
        if (!string.IsNullOrEmpty(li.settingsLast.colorOverrideFromFaction))
        {
            colorBase = DataHelperUI.GetFactionColor(li.settingsLast.colorOverrideFromFaction, li.friendly, false);
        }

        colorBase = Color.Lerp(colorBase, colorPing, blendMinMax);

        mpb.SetColor(shaderID_TintColor, colorBase);
        // Brightness rises to 1.5 times and width to 2 times the settings value at the peak of the
        // blend.
        mpb.SetFloat(shaderID_Brightness, Mathf.Lerp(li.settingsLast.brightness, li.settingsLast.brightness * 1.5f, blendMinMax));
        mpb.SetVector(shaderID_FillExtents, Vector4.Lerp(sourceCurrent, sourceInflated, blendMinMax));
        mpb.SetVector(shaderID_FillTransitions, new Vector4(li.transitionXFromLast, li.transitionXToLast, li.transitionYFromLast, li.transitionYToLast));
        mpb.SetFloat(shaderID_InvFade, li.settingsLast.depthFade);

        li.line.lineWidth = Mathf.Lerp(li.settingsLast.width, li.settingsLast.width * 2f, blendMinMax);

        li.renderer.SetPropertyBlock(mpb);
    }

    /// <summary>
    /// Destroys the paint, wait and planned path and target lines. Range circles and objective
    /// markers are not cleared here. Needs the instance to exist.
    /// </summary>
    public static void ClearEverything()
    {
        ins.ClearLines(ins.linesWaitPainted);
        ins.ClearLines(ins.linesWaitHighlighted);

        ins.ClearLines(ins.linesPathPainted);

        ins.ClearLines(ins.linesTargetPaintedPrimary);
        ins.ClearLines(ins.linesTargetPaintedSecondary);

        ins.ClearLines(ins.linesPathsPlanned);
        ins.ClearLines(ins.linesPathsHighlighted);
        ins.ClearLines(ins.linesTargetsPlanned);
    }

    /// <summary>
    /// Destroys every VectorLine in the list and empties it. The list object itself is kept, so
    /// fields and ref holders still point to a usable list.
    /// </summary>
    void ClearLines(List<VectorLineInfo> lines)
    {
        if (!Application.isPlaying || lines == null || lines.Count == 0)
        {
            return;
        }

        // Clearing the search result would destroy the lines but leave their entries in the source
        // list, so this case is reported as an error.
        if (lines == linesFromLastSearch)
        {
            Debug.LogError("Detected destruction of lines in a filter results list: this wouldn't correctly clear the primary line collection, use ClearLinesMatchingFilter instead!");
        }

        for (int i = 0; i < lines.Count; i++)
        {
            VectorLineInfo li = lines[i];
            if (li != null && li.line != null)
            {
                VectorLine.Destroy(ref li.line);
            }
        }

        lines.Clear();
    }

    /// <summary>
    /// Destroys lines whose unit and action IDs match, where invalidID acts as a wildcard. For
    /// example, unit 5 with no action ID removes every line of unit 5. Matches are collected first
    /// and removed afterwards, so the source list is not changed while it is being iterated.
    /// </summary>
    void ClearLinesMatchingFilter(List<VectorLineInfo> lines, int unitID = IDUtility.invalidID, int actionID = IDUtility.invalidID)
    {
        if (!Application.isPlaying || lines == null || lines.Count == 0)
        {
            return;
        }

        if (linesFromLastRemoval == null)
        {
            linesFromLastRemoval = new List<VectorLineInfo>();
        }
        else
        {
            linesFromLastRemoval.Clear();
        }

        for (int i = 0, iLimit = lines.Count; i < iLimit; i++)
        {
            VectorLineInfo li = lines[i];

            if (li == null)
            {
                continue;
            }

            bool filterPassed1 = unitID == IDUtility.invalidID || unitID == li.unitID;
            bool filterPassed2 = actionID == IDUtility.invalidID || actionID == li.actionID;

            if (filterPassed1 && filterPassed2)
            {
                linesFromLastRemoval.Add(li);
            }
        }

        for (int i = 0, iLimit = linesFromLastRemoval.Count; i < iLimit; i++)
        {
            VectorLineInfo li = linesFromLastRemoval[i];

            lines.Remove(li);

            if (li.line != null)
            {
                VectorLine.Destroy(ref li.line);
            }
        }
    }

    /// <summary>
    /// Returns the lines whose IDs match, with invalidID as a wildcard. The result is the shared
    /// linesFromLastSearch list, never null and possibly empty, and the next call overwrites it.
    /// </summary>
    List<VectorLineInfo> FilterLines(List<VectorLineInfo> lines, int unitID = IDUtility.invalidID, int actionID = IDUtility.invalidID)
    {
        if (linesFromLastSearch == null)
        {
            linesFromLastSearch = new List<VectorLineInfo>();
        }
        else
        {
            linesFromLastSearch.Clear();
        }

        if (lines != null)
        {
            for (int i = 0, iLimit = lines.Count; i < iLimit; i++)
            {
                VectorLineInfo li = lines[i];

                if (li == null)
                {
                    continue;
                }

                bool filterPassed1 = unitID == IDUtility.invalidID || unitID == li.unitID;
                bool filterPassed2 = actionID == IDUtility.invalidID || actionID == li.actionID;

                if (filterPassed1 && filterPassed2)
                {
                    linesFromLastSearch.Add(li);
                }
            }
        }

        return linesFromLastSearch;
    }

    /// <summary>
    /// Returns a new list using the same flat-run smoothing as CreateLine but without a vertical
    /// offset. A null input returns null.
    /// </summary>
    List<Vector3> SmoothLine(List<Vector3> points)
    {
        if (points == null)
        {
            return null;
        }

        Vector3 pointA = Vector3.zero;
        Vector3 pointB = Vector3.zero;
        Vector3 pointC = Vector3.zero;

        List<Vector3> result = new List<Vector3>(points.Count);
        bool lerped = false;

        for (int i = 0, iLimit = points.Count; i < iLimit; i++)
        {
            pointA = points[i];
            lerped = false;

            if (i > 0 && i < iLimit - 1)
            {
                pointC = points[i + 1];
                if (pointB.y == pointA.y && pointA.y == pointC.y)
                {
                    lerped = true;
                    result.Add(Vector3.Lerp(pointA, (pointB + pointC) / 2f, lineSmoothing));
                }
            }

            if (!lerped)
            {
                result.Add(pointA);
            }

            pointB = pointA;
        }

        return result;
    }

    /// <summary>
    /// Turns navigation points and their links into drawable points. It inserts extra points over
    /// jump links so the line shows the climb or drop, then optionally resamples a Bezier spline.
    /// It needs exactly one link per gap, and at least two points.
    /// </summary>
    List<Vector3> ProcessPathIntoPoints(List<Vector3> points, List<AreaNavLink> links, int subdivisionMultiplier = 1)
    {
        // Sanity checks

        if (points == null || links == null)
        {
            Debug.LogError("Path processing failed! Received data: " + points.ToStringNullCheck() + " points, " + links.ToStringNullCheck() + " links");
            return null;
        }
        else if (points.Count -1 != links.Count || points.Count < 2)
        {
            Debug.LogError(string.Format("Path processing failed! Received {0} points but {1} links", points.Count, links.Count));
            return null;
        }

        // Process points

        List<Vector3> pointsProcessed = new List<Vector3>(points.Count);
        Vector3 pointA = Vector3.zero;
        Vector3 pointB = Vector3.zero;

        // The first point is added once here; each loop pass then adds any jump helpers and the
        // segment's end point.
        pointsProcessed.Add(points[0]);

        for (int i = 0, iLimit = points.Count - 1; i < iLimit; i++)
        {
            AreaNavLink link = links[i];
            pointA = points[i];
            pointB = points[i+1];

            // Jump up: a point at the midpoint at the target height. From (0,0,0) to (2,3,0) this
            // inserts (1,3,0), so the line rises first and then runs flat.
            if (link.type == AreaNavLinkType.JumpUp)
            {
                Vector3 mid = (pointA + pointB) / 2f;
                pointsProcessed.Add(new Vector3(mid.x, pointB.y, mid.z));
            }
            else if (link.type == AreaNavLinkType.JumpDown)
            {
                Vector3 mid = (pointA + pointB) / 2f;
                pointsProcessed.Add(new Vector3(mid.x, pointA.y, mid.z));
            }
            else if (link.type == AreaNavLinkType.JumpOverClimb)
            {
                pointsProcessed.Add(Vector3.Lerp(pointA, pointB, 0.333f) + new Vector3(0f, 3f, 0f));
                pointsProcessed.Add(Vector3.Lerp(pointA, pointB, 0.666f) + new Vector3(0f, 3f, 0f));
            }
            else if (link.type == AreaNavLinkType.JumpOverDrop)
            {
                pointsProcessed.Add(Vector3.Lerp(pointA, pointB, 0.333f) + new Vector3(0f, 1.5f, 0f));
                pointsProcessed.Add(Vector3.Lerp(pointA, pointB, 0.666f) + new Vector3(0f, 1.5f, 0f));
            }

            pointsProcessed.Add(pointB);
        }

        // Resamples evenly in spline time. For example, 2 points with one climb link become 4
        // processed points, and a multiplier of 4 gives 16 samples.
        if (subdivisionMultiplier > 1)
        {
            BezierSplineData spline = new BezierSplineData(pointsProcessed);
            int segments = pointsProcessed.Count * subdivisionMultiplier;
            pointsProcessed = new List<Vector3>(segments);

            for (int i = 0; i < segments; i++)
            {
                float progress = (float)i / (float)(segments - 1);

                Vector3 position = spline.GetPositionAtTime(progress);
                pointsProcessed.Add(position);
            }
        }

        return pointsProcessed;
    }

    /// <summary>
    /// Returns the part of a polyline between the fractions from and to of its total length, with
    /// interpolated end points. Both fractions are clamped to 0 to 1, and to must be greater than
    /// from, otherwise null is returned. The source needs at least two points.
    /// </summary>
    public List<Vector3> TrimVectorPath(List<Vector3> pointsSource, float from, float to)
    {
        from = Mathf.Clamp01(from);
        to = Mathf.Clamp01(to);

        if (to <= from)
        {
            Debug.Log("Invalid interval requested for path highlighting: " + from + " -> " + to);
            return null;
        }
               
        // Segment lengths and their total are computed first; the fractions are then scaled into
        // distances along the path.
        List<float> distancesSource = new List<float>(pointsSource.Count - 1);
        float distanceTotal = 0f;
        float loopsTotal = 0f;

        for (int i = 0, iLimit = pointsSource.Count - 1; i < iLimit; i++)
        {
            Vector3 pa = pointsSource[i];
            Vector3 pb = pointsSource[i + 1];

            float distance = Vector3.Distance(pa, pb);
            distanceTotal += distance;

            distancesSource.Add(distance);
        }

        if (log)
        {
            Debug.Log("Input points: " + pointsSource.Count + " | Distance reached in total: " + distanceTotal + " | Distances: " + distancesSource.Count);
        }

        float requestFromScaled = distanceTotal * from;
        float requestToScaled = distanceTotal * to;

        if (log)
        {
            Debug.Log("From: " + from + " (scaled: " + requestFromScaled + ") | To: " + to + " (scaled: " + requestToScaled + ")");
        }

        // Walks segments until the running total passes the start distance. Example: lengths
        // [2,3,5] (total 10) and from 0.3 give a start distance of 3; the total goes 2 then 5, so
        // the index is 1.
        int fromInfoIndex = 0;
        float fromInfoDistance = distancesSource[0];
        distanceTotal = fromInfoDistance;
        loopsTotal = 0f;

        while (distanceTotal <= requestFromScaled)
        {
            fromInfoIndex++;

            if (log)
            {
                Debug.Log("Calculating from info | Loop: " + loopsTotal + " | Index used for distances: " + fromInfoIndex + " which resolves to " + (UtilityMath.IsValidIndex(fromInfoIndex, distancesSource) ? distancesSource[fromInfoIndex].ToString() : "error") + " | Distance so far: " + distanceTotal);
            }

            fromInfoDistance = distancesSource[fromInfoIndex];
            distanceTotal += fromInfoDistance;
            loopsTotal++;

            // Caps the walk at 100 steps so a bad input cannot loop forever.
            if (loopsTotal > 100)
            {
                Debug.Log("Bailing out after 100 iterations, recheck the algorithm");
                break;
            }
        }

        // In the example, 5-3 = 2 remains in segment 1 (length 3), so the factor is 1-2/3 ≈ 0.333,
        // which is distance 2+1 = 3.
        float fromInfoDifferenceTotal = distanceTotal - requestFromScaled;
        // The factor is measured from the start of the segment to the request, as a
        // fraction of that segment's length.
        float fromInfoLerp = 1f - fromInfoDifferenceTotal / fromInfoDistance;

        if (log)
        {
            Debug.Log("From info resolved | Distance reached: " + distanceTotal + " | From difference: " + fromInfoDifferenceTotal + " | Lerp factor: " + fromInfoLerp);
        }

        int toInfoIndex = 0;
        float toInfoDistance = distancesSource[0];
        distanceTotal = toInfoDistance;
        loopsTotal = 0f;

        // Same walk for the end, kept within the last segment. A to of 0.8 gives 8; the total goes
        // 2, 5, 10 and stops at index 2, so the factor is 1-(10-8)/5 = 0.6, which is distance 5+3
        // = 8.
        while (distanceTotal <= requestToScaled && toInfoIndex < distancesSource.Count - 1)
        {
            toInfoIndex++;

            if (log)
            {
                Debug.Log("Calculating to info | Loop: " + loopsTotal + " | Index used for distances: " + toInfoIndex + " which resolves to " + (UtilityMath.IsValidIndex(toInfoIndex, distancesSource) ? distancesSource[toInfoIndex].ToString() : "error") + " | Distance so far: " + distanceTotal);
            }

            toInfoDistance = distancesSource[toInfoIndex];
            distanceTotal += toInfoDistance;
            loopsTotal++;

            if (loopsTotal > 100)
            {
                Debug.Log("Bailing out after 100 iterations, recheck the algorithm");
                break;
            }
        }

        float toInfoDifferenceTotal = distanceTotal - requestToScaled;
        float toInfoLerp = 1f - toInfoDifferenceTotal / toInfoDistance;

        if (log)
        {
            Debug.Log("From info resolved | Distance reached: " + distanceTotal + " | From difference: " + toInfoDifferenceTotal + " | Lerp factor: " + toInfoLerp);
        }

        // Builds the output: the interpolated start point, then each whole vertex, then the
        // interpolated end point. In the example this is the point one third along segment 1,
        // vertex 2, and the point 0.6 along segment 2.
        bool startReached = false;
        List<Vector3> pointsFinal = new List<Vector3>(pointsSource.Count);

        for (int i = 0, iLimit = pointsSource.Count - 1; i < iLimit; i++)
        {
            Vector3 pa = pointsSource[i];
            Vector3 pb = pointsSource[i + 1];

            float d = distancesSource[i];

            if (!startReached)
            {
                if (fromInfoIndex <= i)
                {
                    startReached = true;

                    Vector3 fromPoint = Vector3.Lerp(pa, pb, fromInfoLerp);
                    pointsFinal.Add(fromPoint);
                }
            }
            else
            {
                pointsFinal.Add(pa);

                if (toInfoIndex <= i)
                {
                    Vector3 toPoint = Vector3.Lerp(pa, pb, toInfoLerp);
                    pointsFinal.Add(toPoint);
                    break;
                }
            }
        }

        return pointsFinal;
    }

    /// <summary>
    /// Draws a diamond of four sides rotated 45 degrees around each position. The fifth point
    /// closes the loop. With the default radius of 3.5 the corners lie 3.5 units from the centre.
    /// Markers for the same step and action are cleared first, so repeated calls replace them.
    /// </summary>
    public static void OnObjectiveActionPointTargetsAdded(List<Vector3> positions, int stepIndex, int actionIndex, float radius = 3.5f)
    {
        if (!Application.isPlaying || ins == null)
        {
            return;
        }

        ins.ClearLinesMatchingFilter(ins.linesObjective, stepIndex, actionIndex);

        float angle = 45f;
        int circleSides = 4;

        for (int i = 0; i < positions.Count; i++)
        {
            Vector3 position = positions[i];
            List<Vector3> circlePoints = new List<Vector3>(circleSides);

            // Corners at 45, 135, 225 and 315 degrees, then 405, which repeats the first corner to
            // close the shape.
            for (int j = 0; j < circleSides+1; j++)
            {
                Vector3 forward = Quaternion.Euler(0f, angle + (360f * j / circleSides), 0f) * Vector3.forward;
                Vector3 pos = position + forward * radius;
                circlePoints.Add(pos);
            }

            ins.CreateLine(ref ins.linesObjective, ins.settingsObjective, circlePoints, true, true, stepIndex, actionIndex);
        }
    }

    /// <summary>
    /// Resolves persistent names to linked combat entities that have a position and draws radius-6
    /// markers there. Names that do not resolve are skipped. If none resolve, earlier markers for
    /// this step and action stay.
    /// </summary>
    public static void OnObjectiveActionEntityTargetsAdded(List<string> persistentNamesInternal, int stepIndex, int actionIndex)
    {
        if (!Application.isPlaying || ins == null)
        {
            return;
        }

        List<Vector3> positions = new List<Vector3>(persistentNamesInternal.Count);

        for (int i = 0; i < persistentNamesInternal.Count; i++)
        {
            string sid = persistentNamesInternal[i];
            PersistentEntity persistentEntity = Contexts.sharedInstance.persistent.GetEntityWithNameInternal(sid);
            if (persistentEntity != null)
            {
                CombatEntity cEntity = persistentEntity.GetLinkedCombatEntity();
                if (cEntity != null && cEntity.hasPosition)
                {
                    positions.Add(cEntity.position.v);
                }
            }
        }

        if (positions.Count > 0)
        {
            OnObjectiveActionPointTargetsAdded(positions, stepIndex, actionIndex, 6f);
        }
    }

    public static void OnObjectiveActionPing(int stepIndex, int actionIndex)
    {
        if (!Application.isPlaying || ins == null)
        {
            return;
        }

        // FilterLines never returns null, so the check always passes; an empty result pings
        // nothing.
        List<VectorLineInfo> lines = ins.FilterLines(ins.linesObjective, stepIndex, actionIndex);
        if (lines != null)
        {
            Debug.Log(string.Format("Pinging {0} lines", lines.Count));

            foreach (VectorLineInfo li in lines)
            {
                ins.PingLine(li);
            }
        }
    }

    public static void OnObjectiveActionRemoved(int stepIndex, int actionIndex)
    {
        if (!Application.isPlaying || ins == null)
        {
            return;
        }

        // Removes only the markers of one action within the step.
        ins.ClearLinesMatchingFilter(ins.linesObjective, stepIndex, actionIndex);
    }

    public static void OnObjectiveStepRemoved(int stepIndex)
    {
        if (!Application.isPlaying || ins == null)
        {
            return;
        }

        // The action index is left as a wildcard, so every marker of the step is removed.
        ins.ClearLinesMatchingFilter(ins.linesObjective, stepIndex);
    }

    /// <summary>
    /// Sets the selection flag on the unit's planned paths, highlights and targets, then repaints
    /// them with their recorded values. The shared search list is reused three times, which works
    /// because each result is fully used before the next FilterLines call.
    /// </summary>
    public static void OnSelectedUnitChange(int unitID, bool selected)
    {
        if (!Application.isPlaying || ins == null)
        {
            return;
        }

        List<VectorLineInfo> lines = null;

        lines = ins.FilterLines(ins.linesPathsPlanned, unitID);
        for (int i = 0; i < lines.Count; i++)
        {
            lines[i].selected = selected;
        }
        ins.RepaintLines(lines);

        lines = ins.FilterLines(ins.linesPathsHighlighted, unitID);
        for (int i = 0; i < lines.Count; i++)
        {
            lines[i].selected = selected;
        }
        ins.RepaintLines(lines);

        lines = ins.FilterLines(ins.linesTargetsPlanned, unitID);
        for (int i = 0; i < lines.Count; i++)
        {
            lines[i].selected = selected;
        }
        ins.RepaintLines(lines);
    }

    public static void OnPaintedPathChange(List<Vector3> points, List<AreaNavLink> links, bool friendly)
    {
        if (!Application.isPlaying || ins == null)
        {
            return;
        }

        if (points == null || links == null)
        {
            return;
        }

        // Null from ProcessPathIntoPoints makes CreateLine return early, which leaves the previous
        // painted line in place.
        List<Vector3> pointsProcessed = ins.ProcessPathIntoPoints(points, links, ins.pathSubdivision);
        // Reuse mode keeps one painted path line and rewrites its points on each change. The X
        // fill of 0.1 to 0.9 fades both ends.
        ins.CreateLine(ref ins.linesPathPainted, ins.settingsPathPainted, pointsProcessed, friendly, true, IDUtility.invalidID, IDUtility.invalidID, 0.1f, 0.9f, 0.0f, 1f, 0.1f, 0.1f, 0.1f, 0.1f, true);
    }

    /// <summary>
    /// Destroys the painted path line; needs the instance to exist.
    /// </summary>
    public static void OnPaintedPathEnd()
    {
        ins.ClearLines(ins.linesPathPainted);
    }

    /// <summary>
    /// Shows three range circles around position, colored between the normal and selected colors by
    /// the damage fractions. They are rebuilt only when the list does not hold exactly three
    /// circles; otherwise their points are rewritten in place.
    /// </summary>
    public static void OnRangeChange
    (
        Vector3 position, 
        Vector3 direction,
        float rangeMin,
        float rangeMinOptimal,
        float rangeCurrent,
        float rangeMaxOptimal,
        float rangeMax,
        float damageMin,
        float damageCurrent,
        float damageMax
    )
    {
        if (!Application.isPlaying || ins == null)
        {
            return;
        }

        bool createLines = ins.linesRange == null || ins.linesRange.Count != rangeCircleCount;

        if (createLines)
        {
            ins.ClearLines(ins.linesRange);
        }
        else
        {
            // Only in-place updates need this offset; newly created circles get it from
            // CreateLine.
            position += new Vector3(0f, ins.settingsRange.verticalOffset, 0f);
        }

        // The yaw of the direction, so that every circle starts its points in the facing
        // direction.
        float angleShift = Quaternion.LookRotation(direction).eulerAngles.y;

        // The damage values are lerp factors: 0 gives the normal range color and 1 the selected
        // color.
        Color colorMin = Color.Lerp(ins.settingsRange.color, ins.settingsRange.colorSelected, damageMin);
        Color colorCurrent = Color.Lerp(ins.settingsRange.color, ins.settingsRange.colorSelected, damageCurrent);
        Color colorMax = Color.Lerp(ins.settingsRange.color, ins.settingsRange.colorSelected, damageMax);

        // Called in index order 0, 1, 2. When creating, each CreateLine appends, so the index
        // matches the new entry.
        RangeCircleUpdate(position, rangeMin, angleShift, createLines, 0, colorMin);
        RangeCircleUpdate(position, rangeCurrent, angleShift, createLines, 1, colorCurrent);
        RangeCircleUpdate(position, rangeMax, angleShift, createLines, 2, colorMax);

        ins.SetLinesVisible(ins.linesRange, true);
    }

    static void RangeCircleUpdate(Vector3 position, float radius, float angleShift, bool createLines, int lineIndex, Color color)
    {
        CircleUpdate(ref ins.linesRange, ins.settingsRange, position, radius, angleShift, createLines, lineIndex, color, rangeCircleSides);
    }

    /// <summary>
    /// Writes sides+1 points around position so the loop closes. It either creates the line, or
    /// rewrites its points3 reusing the existing list when the size matches. It then repaints with
    /// the explicit color.
    /// </summary>
    static void CircleUpdate(ref List<VectorLineInfo> lines, VectorLineSettings settings, Vector3 position, float radius, float angleShift, bool createLines, int lineIndex, Color color, int sides)
    {
        int circlePointsCount = sides + 1;
        // When not creating, a line at lineIndex must already exist.
        List<Vector3> circlePoints = (createLines || lines[lineIndex].line.points3.Count != circlePointsCount) ? new List<Vector3>(new Vector3[circlePointsCount]) : lines[lineIndex].line.points3;

        for (int i = 0; i < circlePointsCount; i++)
        {
            Vector3 forward = Quaternion.Euler(0f, angleShift + (360f * i / sides), 0f) * Vector3.forward;
            Vector3 pos = position + forward * radius;
            circlePoints[i] = pos;
        }

        if (createLines)
        {
            ins.CreateLine(ref lines, settings, circlePoints, false, false, IDUtility.invalidID, IDUtility.invalidID, 0f, 1f, 0f, 1f, 0.1f, 0.1f, 0.1f, 0.1f, false);
        }
        else
        {
            lines[lineIndex].line.points3 = circlePoints;
        }

        ins.RepaintLine(lines[lineIndex], settings, 0f, 1f, 0f, 1f, 0.1f, 0.1f, 0.1f, 0.1f, color);
    }

    /// <summary>
    /// Hides the circles instead of destroying them, so the next OnRangeChange can update them in
    /// place. Needs the instance to exist.
    /// </summary>
    public static void OnRangeEnd()
    {
        ins.SetLinesVisible(ins.linesRange, false);
    }

    public static void OnPaintedWaitChange(Vector3 origin, Vector3 target, bool friendly)
    {
        if (!Application.isPlaying || ins == null)
        {
            return;
        }

        if (ins.reusedPointsWait == null)
        {
            ins.reusedPointsWait = new List<Vector3>(new Vector3[2]);
        }

        ins.reusedPointsWait[0] = origin;
        ins.reusedPointsWait[1] = target;

        // A straight two-point line in reuse mode; smoothing is turned off because there are only
        // two points.
        ins.CreateLine(ref ins.linesWaitPainted, ins.settingsWaitPainted, ins.reusedPointsWait, friendly, true, IDUtility.invalidID, IDUtility.invalidID, 0f, 1f, 0.0f, 1f, 0.1f, 0.1f, 0.1f, 0.1f, true);
    }

    public static void OnPaintedWaitEnd()
    {
        // Destroys the painted wait line; needs the instance to exist.
        ins.ClearLines(ins.linesWaitPainted);
    }

    /// <summary>
    /// Draws the painted targeting arc and tints its primary line between the normal and selected
    /// colors by falloff. Defensive targeting forces a 90 degree arc with no range limits, which
    /// gives a radius-9 arc of 18 segments plus the straight tick from 9 to 15.
    /// </summary>
    public static void OnPaintedTargetChange(Vector3 origin, Vector3 target, float falloff, bool friendly, bool selected, float angle, bool defensive, float minRange = 0f, float maxRange = 0f)
    {
        if (!Application.isPlaying || ins == null)
        {
            return;
        }

        if (defensive)
        {
            minRange = maxRange = 0f;
            angle = 90f;
        }

        ins.CreateTargetingArc(ref ins.linesTargetPaintedPrimary, ref ins.linesTargetPaintedSecondary, ins.settingsTargetPainted, origin, (target - origin).normalized.Flatten(), friendly, selected, angle, minRange, maxRange, reuseOneLine: true);

        Color color = Color.Lerp(ins.settingsTargetPainted.color, ins.settingsTargetPainted.colorSelected, falloff);
        // Index 0 exists because reuse mode always leaves exactly one line in the primary list
        // after CreateLine.
        ins.RepaintLine(ins.linesTargetPaintedPrimary[0], ins.settingsTargetPainted, 0f, 1f, 0f, 1f, 0.1f, 0.1f, 0.1f, 0.1f, color);
    }

    public static void OnPaintedTargetEnd()
    {
        if (!Application.isPlaying || ins == null)
        {
            return;
        }

        ins.ClearLines(ins.linesTargetPaintedPrimary);
        ins.ClearLines(ins.linesTargetPaintedSecondary);
    }

    /// <summary>
    /// Shows or hides the highlighted path copies for a projected time. It skips times roughly
    /// equal to the last one. A duration of 0 uses a slice around the time, and any other duration
    /// highlights time to time+duration.
    /// </summary>
    public static void OnProjectedTimeChange(float time, bool showProjections = false, float duration = 0f)
    {
        if (!Application.isPlaying || ins == null || time.RoughlyEqual(ins.projectedTimeLast))
        {
            return;
        }

        ins.projectedTimeLast = time;
        ins.SetLinesVisible(ins.linesPathsHighlighted, showProjections);

        if (showProjections)
        {
            if (duration == 0f)
            {
                OnPaintedTimeInterval(time);
            }
            else
            {
                OnPaintedTimeInterval(time, time + duration);
            }
        }
    }

    /// <summary>
    /// Highlights the window from to to on every wait marker and highlighted path. The end of the
    /// current turn is turnLength*(currentTurn+1); with length 5 and turn 2 it is 15, and it
    /// decides which actions use the future style.
    /// </summary>
    public static void OnPaintedTimeInterval(float from, float to)
    {
        if (!Application.isPlaying || ins == null || ins.linesPathsHighlighted == null)
        {
            return;
        }

        int currentTurn = Contexts.sharedInstance.combat.currentTurn.i;
        float turnEndTime = Contexts.sharedInstance.combat.turnLength.i * (currentTurn + 1);

        // In Time_Placement UI mode every highlight uses the time selection style.
        bool timeVisualizationMode = Contexts.sharedInstance.input.combatUIMode.e == CombatUIModes.Time_Placement;

        if (ins.linesWaitHighlighted != null)
        {
            for (int i = 0; i < ins.linesWaitHighlighted.Count; i++)
            {
                OnPaintedTimeIntervalForWait(ins.linesWaitHighlighted[i], from, to, turnEndTime, timeVisualizationMode);
            }
        }

        if (ins.linesPathsHighlighted != null)
        {
            for (int i = 0; i < ins.linesPathsHighlighted.Count; i++)
            {
                OnPaintedTimeIntervalForPath(ins.linesPathsHighlighted[i], from, to, turnEndTime, timeVisualizationMode);
            }
        }
    }

    public static void OnPaintedTimeInterval(float time)
    {
        if (!Application.isPlaying || ins == null || ins.linesPathsHighlighted == null)
        {
            return;
        }

        // Centres the slice on time and clamps the start at 0. With time 0.1 and a slice of 0.5
        // the window is 0 to 0.35.
        float from = Mathf.Max(0f, time - ins.pathHighlightTimeSlice * 0.5f);
        float to = time + ins.pathHighlightTimeSlice * 0.5f;

        int currentTurn = Contexts.sharedInstance.combat.currentTurn.i;
        float turnEndTime = Contexts.sharedInstance.combat.turnLength.i * (currentTurn + 1);

        bool timeVisualizationMode = Contexts.sharedInstance.input.combatUIMode.e == CombatUIModes.Time_Placement;

        if (ins.linesWaitHighlighted != null)
        {
            for (int i = 0; i < ins.linesWaitHighlighted.Count; i++)
            {
                OnPaintedTimeIntervalForWait(ins.linesWaitHighlighted[i], from, to, turnEndTime, timeVisualizationMode);
            }
        }

        if (ins.linesPathsHighlighted != null)
        {
            for (int i = 0; i < ins.linesPathsHighlighted.Count; i++)
            {
                OnPaintedTimeIntervalForPath(ins.linesPathsHighlighted[i], from, to, turnEndTime, timeVisualizationMode);
            }
        }
    }

    /// <summary>
    /// Maps the global time window into the action's 0 to 1 span and uses it as the X fill. With
    /// start 4, duration 2 and a window of 4.5 to 5.5 the fill is 0.25 to 0.75. The line is made
    /// visible first so that RepaintLine does not skip it.
    /// </summary>
    static void OnPaintedTimeIntervalForPath(VectorLineInfo li, float from, float to, float turnEndTime, bool timePlacementMode)
    {
        if (li == null)
        {
            return;
        }

        ActionEntity action = IDUtility.GetActionEntity(li.actionID);
        if (action == null || !action.hasStartTime || !action.hasDuration)
        {
            return;
        }

        float actionStartTime = action.startTime.f;
        float actionDuration = action.duration.f;
        float actionEndTime = action.startTime.f;
        float actionMaxTime = actionStartTime + actionDuration;

        bool actionOutsideCurrentTurn = actionStartTime >= turnEndTime;
        VectorLineSettings settings = timePlacementMode ? ins.settingsPathsTimeSelection : (actionOutsideCurrentTurn ? ins.settingsPathsHighlightedFuture : ins.settingsPathsHighlighted);
        
        float fromScaled = Mathf.Clamp01((from - actionStartTime) / actionDuration);
        float toScaled = Mathf.Clamp01((to - actionStartTime) / actionDuration);

        li.timeFromLast = from;
        li.timeToLast = to;

        ins.SetLineVisible(li, true);
        ins.RepaintLine(li, settings, fromScaled, toScaled);
    }

    /// <summary>
    /// Works like the path highlight, but over the wait period that ends at the action start. With
    /// start 6 and a wait of 1.5 the span is 4.5 to 6. Actions without a wait hide their marker.
    /// </summary>
    static void OnPaintedTimeIntervalForWait(VectorLineInfo li, float from, float to, float turnEndTime, bool timePlacementMode)
    {
        if (li == null)
        {
            return;
        }

        ActionEntity action = IDUtility.GetActionEntity(li.actionID);
        if (action == null || !action.hasStartTime || !action.hasDuration)
        {
            return;
        }

        // Read without a has-check; the action is expected to carry a processed movement path.
        PhantomBrigade.Action.Components.MovementPathProcessed movement = action.movementPathProcessed;
        if (movement.precedingWait == 0f)
        {
            ins.SetLineVisible(li, false);
            return;
        }

        float actionWaitTime = (action.startTime.f - movement.precedingWait);
        float actionWaitDuration = movement.precedingWait;
        float actionEndTime = action.startTime.f;
        float actionMaxTime = actionWaitTime + actionWaitDuration;

        bool actionOutsideCurrentTurn = actionWaitTime >= turnEndTime;
        VectorLineSettings settings = timePlacementMode ? ins.settingsPathsTimeSelection : (actionOutsideCurrentTurn ? ins.settingsPathsHighlightedFuture : ins.settingsPathsHighlighted);

        float fromScaled = Mathf.Clamp01((from - actionWaitTime) / actionWaitDuration);
        float toScaled = Mathf.Clamp01((to - actionWaitTime) / actionWaitDuration);

        li.timeFromLast = from;
        li.timeToLast = to;

        ins.SetLineVisible(li, true);
        ins.RepaintLine(li, settings, fromScaled, toScaled);
    }

    /// <summary>
    /// Hides all highlighted paths and wait markers together.
    /// </summary>
    static void OnAbsentTimeInterval()
    {
        if (!Application.isPlaying || ins == null)
        {
            return;
        }

        ins.SetLinesVisible(ins.linesPathsHighlighted, false);
        ins.SetLinesVisible(ins.linesWaitHighlighted, false);
    }

    /// <summary>
    /// Replaces one action's planned path line, its highlight copy and its optional wait marker.
    /// The three lists are cleared by unit and action before the new lines are created, so calling
    /// it again for the same action leaves no duplicates.
    /// </summary>
    public static void OnPlannedPathChange(int unitCombatID, int actionID, List<Vector3> points, bool start, bool end, float length, float precedingWait, bool outsideCurrentTurn, bool friendly, bool selected)
    {
        if (!Application.isPlaying || ins == null)
        {
            return;
        }

        if (points == null || points.Count < 2)
        {
            return;
        }

        ins.ClearLinesMatchingFilter(ins.linesPathsPlanned, unitCombatID, actionID);
        ins.ClearLinesMatchingFilter(ins.linesPathsHighlighted, unitCombatID, actionID);
        ins.ClearLinesMatchingFilter(ins.linesWaitHighlighted, unitCombatID, actionID);

        // Fades are sized relative to a 20-unit baseline. A length of 40 gives a scale of 0.5, so
        // the ends fade over 0.05 and the side fade is 0.05. A length of 5 gives a scale of 4, so
        // the end fade is clamped to 0.25 and the side fade is 0.4. A length of 0 is treated as 1.
        float baselineScale = ins.fadeLengthBaseline / (length > 0f ? length : 1f);
        // Fades only the ends flagged as the start or end of the path, so joined consecutive
        // segments read as one line.
        float fadeFrom = start ? Mathf.Clamp(ins.fadeEndValue * baselineScale, 0.0f, 0.25f) : 0f;
        float fadeTo = end ? 1f - Mathf.Clamp(ins.fadeEndValue * baselineScale, 0.0f, 0.25f) : 1f;
        float fadeHoriz = 0.1f * baselineScale;
        VectorLineSettings settingsNormal = outsideCurrentTurn ? ins.settingsPathsPlannedFuture : ins.settingsPathsPlanned;
        VectorLineSettings settingsHighlighted = outsideCurrentTurn ? ins.settingsPathsHighlightedFuture : ins.settingsPathsHighlighted;
        List<Vector3> pointsSmooth = points;

        ins.CreateLine(ref ins.linesPathsPlanned, settingsNormal, pointsSmooth, friendly, selected, unitCombatID, actionID, fadeFrom, fadeTo, 0.0f, 1f, fadeHoriz, fadeHoriz, 0.1f, 0.1f);
        // An X fill of 0 to 0 hides the copy until a time window widens its fill.
        ins.CreateLine(ref ins.linesPathsHighlighted, settingsHighlighted, pointsSmooth, friendly, selected, unitCombatID, actionID, 0f, 0f, 0.0f, 1f, fadeHoriz, fadeHoriz, 0.1f, 0.1f);

        if (precedingWait > 0f)
        {
            // An up-and-back vertical stroke at the path start, 5 units tall per second of wait; a
            // 1.5 second wait gives 7.5 units.
            List<Vector3> pointsWait = new List<Vector3>(3);
            pointsWait.Add(pointsSmooth[0]);
            pointsWait.Add(pointsSmooth[0] + Vector3.up * precedingWait * 5f);
            pointsWait.Add(pointsSmooth[0]);

            ins.CreateLine(ref ins.linesWaitHighlighted, settingsHighlighted, pointsWait, friendly, selected, unitCombatID, actionID, 0f, 0f, 0.0f, 1f);
        }
    }

    /// <summary>
    /// Removes the planned, highlight and wait lines of one action.
    /// </summary>
    public static void OnPlannedPathRemoval(int unitID, int actionID)
    {
        if (!Application.isPlaying || ins == null)
        {
            return;
        }

        ins.ClearLinesMatchingFilter(ins.linesPathsPlanned, unitID, actionID);
        ins.ClearLinesMatchingFilter(ins.linesPathsHighlighted, unitID, actionID);
        ins.ClearLinesMatchingFilter(ins.linesWaitHighlighted, unitID, actionID);
    }

    /// <summary>
    /// The action ID is left as a wildcard, so all planned lines of the unit are removed.
    /// </summary>
    public static void OnPlannedPathsRemoval(int unitID)
    {
        if (!Application.isPlaying || ins == null)
        {
            return;
        }

        ins.ClearLinesMatchingFilter(ins.linesPathsPlanned, unitID);
        ins.ClearLinesMatchingFilter(ins.linesPathsHighlighted, unitID);
        ins.ClearLinesMatchingFilter(ins.linesWaitHighlighted, unitID);
    }

    /// <summary>
    /// Replaces one action's targeting visual. A defensive target gets an unbounded 90 degree arc
    /// built around the world origin facing forward. Otherwise it gets a two-point line. The redraw
    /// call at the end places either one at the real origin and target.
    /// </summary>
    public static void OnPlannedTargetChange(int unitID, int actionID, bool friendly, bool selected, Vector3 origin, Vector3 target, bool defensive = false)
    {
        if (!Application.isPlaying || ins == null)
        {
            return;
        }

        ins.ClearLinesMatchingFilter(ins.linesTargetsPlanned, unitID, actionID);

        if (defensive)
        {
            // Both ref parameters point at the same list, so the arc and its tick both land in
            // linesTargetsPlanned, and a later redraw moves both.
            ins.CreateTargetingArc(ref ins.linesTargetsPlanned, ref ins.linesTargetsPlanned, ins.settingsTargetsPlanned, Vector3.zero, Vector3.forward, friendly, selected, 90f, 0f, 0f, unitID, actionID);
        }
        else
        {
            List<Vector3> targetingPoints = new List<Vector3>(2) { origin, target };
            ins.CreateLine(ref ins.linesTargetsPlanned, ins.settingsTargetsPlannedLine, targetingPoints, friendly, selected, unitID, actionID);
        }

        OnPlannedTargetRedraw(unitID, actionID, true, origin, target);
    }

    public static void OnPlannedTargetRemoval(int unitID, int actionID)
    {
        if (!Application.isPlaying || ins == null)
        {
            return;
        }

        // Removes the targeting lines of one action.
        ins.ClearLinesMatchingFilter(ins.linesTargetsPlanned, unitID, actionID);
    }

    public static void OnPlannedTargetsRemoval(int unitID)
    {
        if (!Application.isPlaying || ins == null)
        {
            return;
        }

        // The action ID is left as a wildcard, so every targeting line of the unit is removed.
        ins.ClearLinesMatchingFilter(ins.linesTargetsPlanned, unitID);
    }

    /// <summary>
    /// Shows the holder again and repaints every planned path with the normal or future style,
    /// based on the cached action start against the current turn end. The recorded fill and
    /// transition values are kept.
    /// </summary>
    public static void OnExecutionEnd()
    {
        if (!Application.isPlaying || ins == null)
        {
            return;
        }

        SetVisible(true);

        if (ins.linesPathsPlanned == null)
        {
            return;
        }

        int currentTurn = Contexts.sharedInstance.combat.currentTurn.i;
        float turnEndTime = Contexts.sharedInstance.combat.turnLength.i * (currentTurn + 1);

        for (int i = 0; i < ins.linesPathsPlanned.Count; i++)
        {
            VectorLineInfo li = ins.linesPathsPlanned[i];
            VectorLineSettings settings = li.actionStartTime >= turnEndTime ? ins.settingsPathsPlannedFuture : ins.settingsPathsPlanned;
            ins.RepaintLine(li, settings, li.fillXFromLast, li.fillXToLast, li.fillYFromLast, li.fillYToLast, li.transitionXFromLast, li.transitionXToLast, li.transitionYFromLast, li.transitionYToLast);
        }
    }

    /// <summary>
    /// Shows or hides one action's targeting lines and, when both positions are given, moves them.
    /// A lone two-point line gets its ends set directly with the vertical offset. Arcs are rotated
    /// and translated from their local points. A position equal to the zero vector counts as not
    /// given, so the default arguments only toggle visibility.
    /// </summary>
    public static void OnPlannedTargetRedraw(int unitID, int actionID, bool visible, Vector3 origin = default(Vector3), Vector3 target = default(Vector3))
    {
        if (!Application.isPlaying || ins == null)
        {
            return;
        }

        List<VectorLineInfo> lines = ins.FilterLines(ins.linesTargetsPlanned, unitID, actionID);

        if (lines == null || lines.Count == 0)
        {
            return;
        }

        ins.SetLinesVisible(lines, visible);

        if (visible && origin != default(Vector3) && target != default(Vector3))
        {
            VectorLineInfo li = lines[0];
            if (lines.Count == 1 && li.localPoints.Count == 2)
            {
                List<Vector3> pointsPrimary = li.line.points3;
                // Writes both the world points and the local snapshot so that a later retransform
                // would match.
                li.localPoints[0] = pointsPrimary[0] = origin + ins.settingsTargetsPlannedLine.verticalOffset * Vector3.up;
                li.localPoints[1] = pointsPrimary[1] = target + ins.settingsTargetsPlannedLine.verticalOffset * Vector3.up;
            }
            else
            {
                Vector3 targetingDirection = (target - origin).Flatten();
                Quaternion targetingRotation = Quaternion.LookRotation(targetingDirection.normalized);
                // The rotation faces the flattened direction from origin to target; the arc's
                // local points, built facing forward from zero, are moved there.
                ins.RetransformLines(lines, origin, targetingRotation);
            }
        }
    }

    /// <summary>
    /// Hides or shows every line at once through the holder; each line's own active flag is left as
    /// it is.
    /// </summary>
    public static void SetVisible(bool visible)
    {
        if (!Application.isPlaying || ins == null || ins.holder == null)
        {
            return;
        }

        ins.holder.gameObject.SetActive(visible);
    }

    void SetLinesVisible(List<VectorLineInfo> lines, bool visible)
    {
        if (lines == null)
        {
            return;
        }

        for (int i = 0, iLimit = lines.Count; i < iLimit; i++)
        {
            SetLineVisible(lines[i], visible);
        }
    }

    /// <summary>
    /// SetActive is called only when the state changes. The info itself must not be null.
    /// </summary>
    void SetLineVisible(VectorLineInfo li, bool visible)
    {
        if (li.line == null || li.line.rectTransform == null)
        {
            return;
        }

        if (li.line.rectTransform.gameObject.activeSelf != visible)
        {
            li.line.rectTransform.gameObject.SetActive(visible);
        }
    }

    /// <summary>
    /// Finds the nearest point on any planned path within lineSelectionDistance, optionally only
    /// for one unit. It returns that path's unit and action IDs, the position and the fraction of
    /// the path's length before that point. The out values are reset first, so they stay invalid or
    /// zero on a miss.
    /// </summary>
    public static bool IsPathAvailableAtLocation(Vector3 location, float lineSelectionDistance, int unitIDRequired, out int unitID, out int actionID, out float timeInAction, out Vector3 positionInAction)
    {
        unitID = IDUtility.invalidID;
        actionID = IDUtility.invalidID;
        timeInAction = 0f;
        positionInAction = Vector3.zero;

        if (!Application.isPlaying || ins == null)
        {
            return false;
        }

        if (ins.linesPathsPlanned == null)
        {
            return false;
        }

        float distanceSqrRequired = lineSelectionDistance * lineSelectionDistance;
        // The closest distance starts at the threshold, so only points within range can be chosen.
        float distanceSqrClosest = distanceSqrRequired;
        Vector3 pointSegmentClosest = Vector3.zero;
        int lineSegmentClosest = 0;
        VectorLineInfo lineClosest = null;

        bool unitFilter = unitIDRequired != IDUtility.invalidID;

        for (int i = 0, iLimit = ins.linesPathsPlanned.Count; i < iLimit; i++)
        {
            VectorLineInfo li = ins.linesPathsPlanned[i];
            if (li?.line?.points3 == null)
            {                
                continue;
            }
            else if (li.line.points3.Count < 2)
            {
                continue;
            }

            List<Vector3> pointsLine = li.line.points3;

            for (int j = 0, jLimit = pointsLine.Count - 1; j < jLimit; j++)
            {
                if (!unitFilter || li.unitID == unitIDRequired)
                {
                    Vector3 a = pointsLine[j];
                    Vector3 b = pointsLine[j + 1];

                    Vector3 res = ins.GetClosestPointOnLineSegment(a, b, location);

                    Vector3 dif = res - location;

                    if (Mathf.Abs(dif.x) <= distanceSqrRequired && Mathf.Abs(dif.y) <= distanceSqrRequired && Mathf.Abs(dif.z) <= distanceSqrRequired)
                    {
                        float distanceSqr = Vector3.SqrMagnitude(res - location);

                        // The comparison uses <=, so a later segment at equal distance replaces an
                        // earlier one.
                        if (distanceSqr <= distanceSqrRequired && distanceSqr <= distanceSqrClosest)
                        {
                            lineClosest = li;
                            unitID = li.unitID;
                            actionID = li.actionID;
                            lineSegmentClosest = j;
                            pointSegmentClosest = res;
                            distanceSqrClosest = distanceSqr;
                        }
                    }

                }
            }

            // The scan stops after the line that was closest on the previous call, so lines after
            // it in the list are not checked this time.
            if (lastClosestLine == li)
            {
                break;
            }
        }

        // Converts the chosen segment into a fraction of length. With segment lengths 2, 3 and 5
        // and the closest point 1 unit into segment 1, the result is (2+1)/10 = 0.3. The variable
        // named time accumulates the full length.
        if (lineClosest != null)
        {
            List<Vector3> pointsLine = lineClosest.line.points3;
            float time = 0f;
            float distanceSearched = 0f;

            for (int j = 0, jLimit = pointsLine.Count - 1; j < jLimit; j++)
            {
                Vector3 a = pointsLine[j];
                Vector3 b = pointsLine[j + 1];

                float segmentToEndDistance = Vector3.Distance(a, b);
                time += segmentToEndDistance;

                if (lineSegmentClosest > j)
                {
                    distanceSearched += segmentToEndDistance;
                }
                else if (lineSegmentClosest == j)
                {
                    bool segmentReallyTooTiny = UtilityMath.RoughlyEqual(segmentToEndDistance, 0f);

                    // A zero-length segment adds no distance and uses its start point as the
                    // position.
                    if (segmentReallyTooTiny)
                    {
                        Debug.LogWarning(string.Format("Bad zero-length segment detected in line {0} at segment {1} for action between {2}s and {3}s", lineClosest.line.name, j, lineClosest.actionStartTime, lineClosest.actionStartTime + lineClosest.actionDuration));

                        positionInAction = a;
                    }
                    else
                    {
                        float segmentSearchedDistance = Vector3.Distance(a, pointSegmentClosest);
                        distanceSearched += segmentSearchedDistance;
                        float lerpClosest = segmentReallyTooTiny ? 0f : (segmentSearchedDistance / segmentToEndDistance);
                        positionInAction = Vector3.Lerp(a, b, lerpClosest);
                    }
                }
            }

            // Guards against an all-zero-length path, which would divide by zero.
            timeInAction = time.RoughlyEqual(0f) ? 0f : distanceSearched / time;
        }

        // Remembered even when nothing was found, in which case the next scan has no early stop.
        lastClosestLine = lineClosest;

        return lineClosest != null;
    }

    static VectorLineInfo lastClosestLine;

    /// <summary>
    /// Returns the fraction of the line's length before the given point on the given segment,
    /// computed as in IsPathAvailableAtLocation. A null line gives 0.
    /// </summary>
    static float GetTimeInAction(VectorLineInfo lineClosest, int lineSegmentUsed, Vector3 lineProjectionUsed)
    {
        if (lineClosest != null)
        {
            List<Vector3> pointsLine = lineClosest.line.points3;
            float time = 0f;
            float distanceSearched = 0f;

            for (int j = 0, jLimit = pointsLine.Count - 1; j < jLimit; j++)
            {
                Vector3 a = pointsLine[j];
                Vector3 b = pointsLine[j + 1];

                float segmentToEndDistance = Vector3.Distance(a, b);
                time += segmentToEndDistance;

                if (lineSegmentUsed > j)
                {
                    distanceSearched += segmentToEndDistance;
                }
                else if (lineSegmentUsed == j)
                {
                    float segmentSearchedDistance = Vector3.Distance(a, lineProjectionUsed);
                    distanceSearched += segmentSearchedDistance;
                }
            }

            return distanceSearched / time;
        }

        return 0f;
    }

    /// <summary>
    /// Projects point onto the segment with t = (AP·AB)/|AB|² and clamps to the end points. For
    /// A=(0,0,0), B=(10,0,0) and P=(4,3,0), t is 0.4, which gives (4,0,0). For P=(-2,1,0), t is
    /// negative and A is returned.
    /// </summary>
    Vector3 GetClosestPointOnLineSegment(Vector3 segmentA, Vector3 segmentB, Vector3 point)
    {
        Vector3 AP = point - segmentA;
        Vector3 AB = segmentB - segmentA;

        float AB_sqrMagnitude = AB.sqrMagnitude;
        float AP_AB = Vector3.Dot(AP, AB);

        float distance = AP_AB / AB_sqrMagnitude;

        if (distance < 0f)
        {
            return segmentA;
        }
        else if (distance > 1f)
        {
            return segmentB;
        }
        else
        {
            return segmentA + AB * distance;
        }
    }
}
