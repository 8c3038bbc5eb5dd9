/*
 * Turns a layered grid of true/false cells into contour polylines and smoothed splines, and draws
 * them as editor gizmos. Cells live flat in mainPoints one Y slice after another, and one slice
 * can be copied into a 2D array for editing and written back. GenerateLines3D walks a corner grid
 * one larger than the cells in X and Z. For each corner edge whose two flanking cells differ it
 * adds a segment, chaining segments into Line objects through per-slice records of occupied
 * corners and open line ends. GetSplinesFromArea then joins lines that share endpoints, marks
 * loops, fits splines through PathUtilitySecondary.MakeCatmullRomSpline, softens them, flips Z and
 * scales them. lineBoundsX and lineBoundsZ must keep the same values from when corner indices are
 * encoded until they are decoded.
 */
using UnityEngine;

using System.Collections.Generic;

using PhantomBrigade;

[ExecuteInEditMode]
public class ProceduralAreaIsolines : MonoBehaviour
{
    /// <summary>
    /// Cell counts along X, Y and Z; mainPoints must hold exactly
    /// mainBoundsX*mainBoundsZ*mainBoundsY values, and the update and generation methods stop
    /// unless X and Z are at least 2 and Y at least 1.
    /// </summary>
    public int mainBoundsX = 4;

    public int mainBoundsY = 1;

    public int mainBoundsZ = 4;

    /// <summary>
    /// Y slice mirrored in mainPointsEditor; UpdateEditable clamps it to 0..mainBoundsY-1, and
    /// ApplyEditable relies on it already being in that range.
    /// </summary>
    public int mainPointsEditorDepth;

    /// <summary>
    /// Copy of one Y slice indexed [x, z]; as it is not serialized it stays null until
    /// UpdateEditable allocates it.
    /// </summary>
    [System.NonSerialized]
    public bool[,] mainPointsEditor;

    /// <summary>
    /// All cells, slice by slice: index = x + z*mainBoundsX + y*mainBoundsX*mainBoundsZ, so with
    /// 4×4 slices the cell x=1, z=2 on slice 1 sits at 1+8+16=25. It is null until UpdateMain
    /// allocates it.
    /// </summary>
    [System.NonSerialized]
    public bool[] mainPoints;

    /// <summary>
    /// Corner grid sizes, each one more than the matching main bound so corners surround every
    /// cell; set by GenerateLines3D and by the gizmo pass, and read whenever line indices are
    /// decoded.
    /// </summary>
    public int lineBoundsX;

    public int lineBoundsZ;

    /// <summary>
    /// Slice-local corners that have already emitted an edge; cleared for each slice, and any edge
    /// whose target corner is in here is skipped.
    /// </summary>
    public System.Collections.Generic.HashSet<int> linePointsOccupied = new System.Collections.Generic.HashSet<int>();

    /// <summary>
    /// Maps a slice-local corner where a line currently ends to that line's index in lines, so the
    /// next edge starting at that corner extends the line instead of opening a new one.
    /// </summary>
    public System.Collections.Generic.SortedDictionary<int, int> linePointsEnds = new System.Collections.Generic.SortedDictionary<int, int>();

    /// <summary>
    /// Polylines of corner indices with the slice offset added, making them 3D indices into a
    /// lineBoundsX × lineBoundsZ × mainBoundsY grid.
    /// </summary>
    public List<Line> lines;

    /// <summary>
    /// Spline versions of lines; GenerateSplines rebuilds this list and the later pipeline steps
    /// edit it in place.
    /// </summary>
    public List<LineSmooth> linesSpline;

    /// <summary>
    /// Spline segments per line segment; GenerateSplines multiplies each line's segment count by
    /// this value.
    /// </summary>
    public int lineSplineSegments = 1;

    /// <summary>
    /// Weight that SoftenSplines uses to pull points toward their neighbors' midpoint; it is
    /// clamped to 0..1 there.
    /// </summary>
    public float lineSplineSoftening = 0.5f;

    public Transform holder;

    /// <summary>
    /// Spacing between grid points in gizmo drawing; positions are multiplied by it before the
    /// transform is applied.
    /// </summary>
    public int gizmoGridSize;

    public bool gizmoMainPointsVisible;

    public float gizmoMainPointSize = 1f;

    public bool gizmoLinesVisible;

    public float gizmoLinePointSize = 0.25f;

    public float gizmoLineArrowSize = 0.25f;

    public bool gizmoLinesSplineVisible;

    /// <summary>
    /// True only for grids under 100 cells, e.g. 4×1×4 = 16; reading it while mainPoints is null
    /// throws.
    /// </summary>
    private bool ArePointsVisible => mainPoints.Length < 100;

    /// <summary>
    /// Reused buffer of world positions for the main-point cubes, cleared at the start of each
    /// gizmo pass.
    /// </summary>
    private List<Vector3> gizmoPointPositions = new List<Vector3>();

    /// <summary>
    /// Makes mainPoints match the current bounds and then refreshes the editable slice. A change in
    /// total size allocates a fresh array, so every cell resets to false. An equal size keeps the
    /// contents even when X and Z were swapped, e.g. 4×1×8 to 8×1×4.
    /// </summary>
    private void UpdateMain()
    {
        if (mainBoundsX < 2 || mainBoundsZ < 2 || mainBoundsY < 1)
        {
            Debug.LogWarning("Main bounds XYZ too small!");
            return;
        }
        int pointCount = mainBoundsX * mainBoundsZ * mainBoundsY;
        if (mainPoints == null)
        {
            mainPoints = new bool[pointCount];
        }
        else if (mainPoints.Length != pointCount)
        {
            Debug.LogWarning($"Resizing main points array from {mainPoints.Length} to {pointCount}");
            mainPoints = new bool[pointCount];
        }
        UpdateEditable();
    }

    /// <summary>
    /// Copies the slice at mainPointsEditorDepth into the 2D editor array, reallocating that array
    /// when its shape differs from the bounds. mainPoints must already have the full X*Z*Y length,
    /// which UpdateMain ensures before it calls this.
    /// </summary>
    private void UpdateEditable()
    {
        if (mainBoundsX < 2 || mainBoundsZ < 2 || mainBoundsY < 1)
        {
            Debug.LogWarning("Main bounds XYZ too small!");
            return;
        }
        if (mainPointsEditor == null)
        {
            mainPointsEditor = new bool[mainBoundsX, mainBoundsZ];
        }
        else
        {
            int lengthX = mainPointsEditor.GetLength(0);
            int lengthZ = mainPointsEditor.GetLength(1);
            bool matchesX = lengthX == mainBoundsX;
            bool matchesZ = lengthZ == mainBoundsZ;
            if (!matchesX || !matchesZ)
            {
                Debug.LogWarning($"Editable array has incorrect size: ({lengthX}, {lengthZ}) -> ({mainBoundsX}, {mainBoundsZ})");
                mainPointsEditor = new bool[mainBoundsX, mainBoundsZ];
            }
        }
        // Clamping keeps the slice offset inside mainPoints; e.g. depth 5 with mainBoundsY 3
        // becomes 2.
        if (mainPointsEditorDepth < 0 || mainPointsEditorDepth >= mainBoundsY)
        {
            Debug.LogWarning($"Depth has incorrect value {mainPointsEditorDepth}, not in range: (0, {mainBoundsY}), clamping");
            mainPointsEditorDepth = Mathf.Clamp(mainPointsEditorDepth, 0, mainBoundsY - 1);
        }
        // Example with X=4, Z=4 and depth 2: the offset is 32, and i=5 decodes to x=1, z=1 and
        // reads mainPoints[37].
        int sliceSize = mainBoundsX * mainBoundsZ;
        int sliceOffset = sliceSize * mainPointsEditorDepth;
        for (int i = 0; i < sliceSize; i++)
        {
            bool pointValue = mainPoints[i + sliceOffset];
            Get2DCoordFromIndex(i, mainBoundsX, mainBoundsZ, out var x, out var z);
            mainPointsEditor[x, z] = pointValue;
        }
    }

    /// <summary>
    /// Writes the 2D slice back into mainPoints at mainPointsEditorDepth, the reverse of
    /// UpdateEditable. Both arrays are checked against the bounds first, and nothing is written on
    /// a mismatch. The depth is not clamped here, so it must already be in range.
    /// </summary>
    private void ApplyEditable()
    {
        int lengthX = mainPointsEditor.GetLength(0);
        int lengthZ = mainPointsEditor.GetLength(1);
        if (lengthX != mainBoundsX || lengthZ != mainBoundsZ)
        {
            Debug.LogWarning($"Editable 2D array has incorrect size ({lengthX}, {lengthZ}), not ({mainBoundsX}, {mainBoundsZ}) can't be applied");
            return;
        }
        int pointCount = mainBoundsX * mainBoundsZ * mainBoundsY;
        if (mainPoints.Length != pointCount)
        {
            Debug.LogWarning($"Main points array has incorrect length ({mainPoints.Length} not {pointCount}), editable array can't be applied");
            return;
        }
        int sliceOffset = mainBoundsX * mainBoundsZ * mainPointsEditorDepth;
        for (int i = 0; i < mainBoundsX; i++)
        {
            for (int j = 0; j < mainBoundsZ; j++)
            {
                bool pointValue = mainPointsEditor[i, j];
                // x + z*mainBoundsX is the same within-slice index that Get2DCoordFromIndex
                // decodes in UpdateEditable, so a round trip puts each cell back where it came
                // from.
                int indexFrom2DCoords = GetIndexFrom2DCoords(i, j, mainBoundsX);
                mainPoints[indexFrom2DCoords + sliceOffset] = pointValue;
            }
        }
    }

    /// <summary>
    /// Draws the main cells as cubes, then the raw lines with end arrows, then the splines, each
    /// behind its own toggle. Cells are drawn only when Y is at least 2 and mainPoints has the full
    /// length. That block also refreshes lineBoundsX and lineBoundsZ, which the line block reads
    /// next.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        if (mainBoundsX >= 2 && mainBoundsZ >= 2 && mainBoundsY >= 2 && mainPoints != null && mainBoundsX * mainBoundsZ * mainBoundsY == mainPoints.Length)
        {
            lineBoundsX = mainBoundsX + 1;
            lineBoundsZ = mainBoundsZ + 1;
            Transform transform = base.transform;
            int sliceSize = mainBoundsX * mainBoundsZ;
            Vector3 cubeSize = Vector3.one * gizmoMainPointSize;
            if (gizmoMainPointsVisible)
            {
                gizmoPointPositions.Clear();
                for (int sliceIndex = 0; sliceIndex < mainBoundsY; ++sliceIndex)
                {
                    int sliceOffset = sliceSize * sliceIndex;
                    for (int pointIndex = 0; pointIndex < sliceSize; ++pointIndex)
                    {
                        if (mainPoints[pointIndex + sliceOffset])
                        {
                            int x;
                            int z;
                            Get2DCoordFromIndex(pointIndex, mainBoundsX, mainBoundsZ, out x, out z);
                            // Grid space maps x to +X, the slice to -Y and z to -Z before scaling
                            // and the transform into world space.
                            Vector3 pointPosition = new Vector3((float)x, (float)-sliceIndex, (float)-z) * (float)gizmoGridSize;
                            gizmoPointPositions.Add(transform.TransformPoint(pointPosition));
                        }
                    }
                }
                foreach (Vector3 center in gizmoPointPositions)
                    Gizmos.DrawCube(center, cubeSize);
            }
        }
        if (lines != null && gizmoLinesVisible)
        {
            Transform transform = base.transform;
            Color color = Gizmos.color;
            int lineBoundsX = this.lineBoundsX;
            int lineBoundsZ = this.lineBoundsZ;
            Vector3 pointCubeSize = Vector3.one * gizmoLinePointSize;
            // A corner with the same (x, z) as a cell lies half a cell before it on both axes, so
            // this shift puts corner (x, z) between cells x-1 and x and between z-1 and z.
            Vector3 halfCellShift = new Vector3(-0.5f, 0.0f, 0.5f) * (float)gizmoGridSize;
            // Rotating the travel direction by ±150° about up turns it almost backward, giving the
            // two arms of an arrowhead at the line's last point.
            Quaternion rotation1 = Quaternion.AngleAxis(-150f, Vector3.up);
            Quaternion rotation2 = Quaternion.AngleAxis(150f, Vector3.up);
            for (int index = 0; index < lines.Count; ++index)
            {
                Line line = lines[index];
                // Lines with fewer than two points draw nothing, not even their point cubes.
                if (line.points.Count >= 2)
                {
                    Gizmos.color = Color.HSVToRGB((float)index * 0.0423f % 1f, 0.75f, 1f);
                    Vector3 previousPosition = Vector3.zero;
                    int count = line.points.Count;
                    int pointIndex = 0;
                    while (pointIndex < count)
                    {
                        int point = line.points[pointIndex];
                        int x;
                        int y;
                        int z;
                        // Stored indices carry the slice offset, so the 3D decode yields the slice
                        // as y.
                        Get3DCoordFromIndex(point, lineBoundsX, lineBoundsZ, out x, out y, out z);
                        Vector3 pointPosition = transform.TransformPoint(new Vector3((float)x, (float)-y, (float)-z) * (float)gizmoGridSize + halfCellShift);
                        if (pointIndex > 0)
                        {
                            Gizmos.DrawLine(previousPosition, pointPosition);
                            if (pointIndex == count - 1)
                            {
                                Vector3 direction = (pointPosition - previousPosition).normalized;
                                // The arrow's apex is pulled back half a point-cube size along the
                                // travel direction, so it meets the last point's cube instead of
                                // its center.
                                Vector3 from = pointPosition - direction * (gizmoLinePointSize * 0.5f);
                                Vector3 to1 = rotation1 * direction * gizmoLineArrowSize + from;
                                Vector3 to2 = rotation2 * direction * gizmoLineArrowSize + from;
                                Gizmos.DrawLine(from, to1);
                                Gizmos.DrawLine(from, to2);
                                // Loops carry no repeated closing point, so the closing segment
                                // back to the first point is drawn here, in a color halfway to
                                // white, and the previous color is restored afterward.
                                if (line.loop)
                                {
                                    Color gizmosColorInitial = Gizmos.color;
                                    int firstPoint = line.points[0];
                                    int x1;
                                    int y1;
                                    int z1;
                                    Get3DCoordFromIndex(firstPoint, lineBoundsX, lineBoundsZ, out x1, out y1, out z1);
                                    Vector3 firstPointPosition = transform.TransformPoint(new Vector3((float)x1, (float)-y1, (float)-z1) * (float)gizmoGridSize + halfCellShift);
                                    Gizmos.color = Color.Lerp(gizmosColorInitial, Color.white, 0.5f);
                                    Gizmos.DrawLine(pointPosition, firstPointPosition);
                                    Gizmos.color = gizmosColorInitial;
                                }
                            }
                        }
                        Gizmos.DrawCube(pointPosition, pointCubeSize);
                        previousPosition = pointPosition;
                        ++pointIndex;
                    }
                }
            }
            // Restores the gizmo color saved before the loop so later drawing starts from it.
            Gizmos.color = color;
        }
        if (linesSpline == null || !gizmoLinesSplineVisible)
            return;
        Transform transform1 = base.transform;
        Color colorInitial = Gizmos.color;
        Vector3 splineShift = new Vector3(-0.5f, 0.0f, 0.5f) * (float)gizmoGridSize;
        for (int splineIndex = 0; splineIndex < linesSpline.Count; ++splineIndex)
        {
            LineSmooth lineSmooth = linesSpline[splineIndex];
            Gizmos.color = Color.HSVToRGB((float)splineIndex * 0.0423f % 1f, 0.75f, 1f);
            Vector3 previousPosition = Vector3.zero;
            int count = lineSmooth.points.Count;
            int pointIndex = 0;
            while (pointIndex < count)
            {
                Vector3 point = lineSmooth.points[pointIndex];
                // Uses the same scale and half-cell shift as the line gizmos, applied to whatever
                // coordinates linesSpline holds at draw time.
                Vector3 pointPosition = transform1.TransformPoint(point * (float)gizmoGridSize + splineShift);
                if (pointIndex > 0)
                {
                    Gizmos.DrawLine(previousPosition, pointPosition);
                }
                else if (lineSmooth.loop)
                {
                    // For a loop, the closing segment from the last point to the first is drawn
                    // once, in white, while visiting the first point.
                    Vector3 lastPoint = lineSmooth.points[count - 1];
                    Vector3 from = transform1.TransformPoint(lastPoint * (float)gizmoGridSize + splineShift);
                    Color gizmosColorInitial = Gizmos.color;
                    Gizmos.color = Color.white;
                    Gizmos.DrawLine(from, pointPosition);
                    Gizmos.color = gizmosColorInitial;
                }
                previousPosition = pointPosition;
                ++pointIndex;
            }
        }
        Gizmos.color = colorInitial;
    }

    /// <summary>
    /// Tells whether a step from corner i leaves the corner grid: direction 0 goes toward z-1
    /// (blocked on the first row), 1 toward x+1 (last column), 2 toward z+1 (last row) and 3 toward
    /// x-1 (first column). With lineBoundsX=5, i=9 has x=4, so direction 1 is blocked because
    /// (9+1)%5 == 0.
    /// </summary>
    private bool IsDirectionUnavailable(int i, int direction)
    {
        switch (direction)
        {
            case 0:
                return i < lineBoundsX;
            case 1:
                return (i + 1) % lineBoundsX == 0;
            case 2:
                return i >= lineBoundsX * (lineBoundsZ - 1);
            case 3:
                return i % lineBoundsX == 0;
            default:
                return false;
        }
    }

    /// <summary>
    /// Returns the adjacent corner in the given direction, or -1 when the step leaves the grid;
    /// e.g. i=7 with lineBoundsX=5 gives 2, 8, 12 and 6 for directions 0 to 3.
    /// </summary>
    private int GetNeighborLineIndex(int i, int direction)
    {
        if (IsDirectionUnavailable(i, direction))
        {
            return -1;
        }
        switch (direction)
        {
            case 0:
                return i - lineBoundsX;
            case 1:
                return i + 1;
            case 2:
                return i + lineBoundsX;
            case 3:
                return i - 1;
            default:
                return -1;
        }
    }

    private bool IsPointLineOccupied(int i)
    {
        return linePointsOccupied.Contains(i);
    }

    private int GetIndexFrom2DCoords(int x, int z, int boundsX)
    {
        return x + z * boundsX;
    }

    /// <summary>
    /// z is taken modulo boundsZ, so an index that includes a slice offset still yields its
    /// within-slice z; e.g. boundsX=5, boundsZ=5, i=38 gives x=3, z=2.
    /// </summary>
    private void Get2DCoordFromIndex(int i, int boundsX, int boundsZ, out int x, out int z)
    {
        x = i % boundsX;
        z = i / boundsX % boundsZ;
    }

    /// <summary>
    /// Example with boundsX=5 and boundsZ=5: i=38 gives x=3, y=1 (38/25) and z=2 (7%5).
    /// </summary>
    private void Get3DCoordFromIndex(int i, int boundsX, int boundsZ, out int x, out int y, out int z)
    {
        x = i % boundsX;
        y = i / (boundsX * boundsZ);
        z = i / boundsX % boundsZ;
    }

    //usually z = i / boundsX
    private int GetNeighborMainIndex(int i, int directionDiagonal, int x, int z)
    {
        // Maps corner i to one of its four surrounding cells, because a corner's index exceeds
        // that of the cell with the same (x, z) by z. Directions 0 to 3 give cells (x-1, z-1), (x,
        // z-1), (x, z) and (x-1, z). With lineBoundsX=5, corner (2, 1) is i=7 and yields cells 1,
        // 2, 6 and 5. Results are slice-local; callers add the slice offset.
        switch (directionDiagonal)
        {
            case 0:
                return i - z - lineBoundsX;
            case 1:
                return i - z - lineBoundsX + 1;
            case 2:
                return i - z;
            case 3:
                return i - z - 1;
            default:
                return -1;
        }
    }

    /// <summary>
    /// Emits one contour segment from lineIndexOrigin to its neighbor in the given direction when
    /// the two cells flanking that edge differ. The segment extends a line that currently ends at
    /// the origin, or else starts a new line. mainIndexOffset picks the cell slice, and
    /// lineIndexOffset turns slice-local corners into the 3D indices stored in lines.
    /// </summary>
    private void TryGenerateLine(int lineIndexOrigin, int direction, int mainIndexOffset, int lineIndexOffset, int lineBoundsX, int lineBoundsZ)
    {
        int neighborLineIndex = GetNeighborLineIndex(lineIndexOrigin, direction);
        if (neighborLineIndex == -1)
        {
            return;
        }

        // On the outer ring of corners, an edge has a cell on only one side. Each direction
        // therefore needs the origin to be inside the grid on its three neighboring sides.
        bool isDirectionUnavailable0 = IsDirectionUnavailable(lineIndexOrigin, 0);
        bool isDirectionUnavailable1 = IsDirectionUnavailable(lineIndexOrigin, 1);
        bool isDirectionUnavailable2 = IsDirectionUnavailable(lineIndexOrigin, 2);
        bool isDirectionUnavailable3 = IsDirectionUnavailable(lineIndexOrigin, 3);
        Get2DCoordFromIndex(lineIndexOrigin, lineBoundsX, lineBoundsZ, out int x, out int z);
        int a = -1;
        int b = -1;

        // a and b are the two cells on either side of the edge; for direction 0 (toward z-1) they
        // are (x-1, z-1) and (x, z-1), and the others follow around the corner.
        switch (direction)
        {
            case 0:
                if (isDirectionUnavailable3 || isDirectionUnavailable0 || isDirectionUnavailable1)
                    return;

                a = GetNeighborMainIndex(lineIndexOrigin, 0, x, z);
                b = GetNeighborMainIndex(lineIndexOrigin, 1, x, z);
                break;
            case 1:
                if (isDirectionUnavailable0 || isDirectionUnavailable1 || isDirectionUnavailable2)
                    return;

                a = GetNeighborMainIndex(lineIndexOrigin, 1, x, z);
                b = GetNeighborMainIndex(lineIndexOrigin, 2, x, z);
                break;
            case 2:
                if (isDirectionUnavailable1 || isDirectionUnavailable2 || isDirectionUnavailable3)
                    return;

                a = GetNeighborMainIndex(lineIndexOrigin, 2, x, z);
                b = GetNeighborMainIndex(lineIndexOrigin, 3, x, z);
                break;
            case 3:
                if (isDirectionUnavailable2 || isDirectionUnavailable3 || isDirectionUnavailable0)
                    return;

                a = GetNeighborMainIndex(lineIndexOrigin, 3, x, z);
                b = GetNeighborMainIndex(lineIndexOrigin, 0, x, z);
                break;
        }

        if (a < 0)
        {
            return;
        }
        if (b < 0)
        {
            return;
        }

        // Adding the slice offset turns the slice-local cell indices into full mainPoints indices.
        bool pointAValue = mainPoints[a + mainIndexOffset];
        bool pointBValue = mainPoints[b + mainIndexOffset];

        // Differing values mean the edge separates a set cell from an unset one, which is where
        // the isoline runs.
        if (pointAValue != pointBValue)
        {
            // Only origins are marked as occupied, so an edge is dropped when its target corner
            // has already emitted an edge in this slice.
            if (linePointsOccupied.Contains(neighborLineIndex))
            {
                return;
            }

            Get2DCoordFromIndex(neighborLineIndex, lineBoundsX, lineBoundsZ, out int neighborX, out int neighborZ);

            linePointsOccupied.Add(lineIndexOrigin);

            // When continuing a line, the origin stops being an open end. The neighbor becomes the
            // line's new end unless another line already ends there; in that case this line has no
            // open end and is not extended further in this slice.
            if (linePointsEnds.ContainsKey(lineIndexOrigin))
            {
                int lineIndex = linePointsEnds[lineIndexOrigin];
                Line line = lines[lineIndex];
                line.points.Add(neighborLineIndex + lineIndexOffset);
                linePointsEnds.Remove(lineIndexOrigin);

                if (!linePointsEnds.ContainsKey(neighborLineIndex))
                {
                    linePointsEnds.Add(neighborLineIndex, lineIndex);

                    Debug.Log($"Edge around {lineIndexOrigin} → {neighborLineIndex} ({x},{z} → {neighborX},{neighborZ}) direction {direction} | Main point indexes: {a}, {b} | Continuing line {lineIndex} (length {line.points.Count})");
                }
                else
                {
                    Debug.Log($"Edge around {lineIndexOrigin} → {neighborLineIndex} ({x},{z} → {neighborX},{neighborZ}) direction {direction} | Main point indexes: {a}, {b} | Ending line {lineIndex} (length {line.points.Count})");
                }
            }
            else
            {
                // When starting a line, its index is its position after Add, and its neighbor is
                // registered as an open end under the same duplicate rule.
                int lineIndex = lines.Count;

                Line line = new Line();
                line.points = new List<int>();
                line.points.Add(lineIndexOrigin + lineIndexOffset);
                line.points.Add(neighborLineIndex + lineIndexOffset);
                lines.Add(line);

                if (!linePointsEnds.ContainsKey(neighborLineIndex))
                {
                    linePointsEnds.Add(neighborLineIndex, lineIndex);

                    Debug.Log($"Edge around {lineIndexOrigin} → {neighborLineIndex} ({x},{z} → {neighborX},{neighborZ}) direction {direction} | Main point indexes: {a}, {b} | New line {lineIndex} (length 2) that can be continued from {neighborLineIndex}");
                }
                else
                {
                    Debug.Log($"Edge around {lineIndexOrigin} → {neighborLineIndex} ({x},{z} → {neighborX},{neighborZ}) direction {direction} | Main point indexes: {a}, {b} | New line {lineIndex} (length 2) that can't be continued due to existing line ending at {neighborLineIndex}");
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds lines from mainPoints one Y slice at a time. The occupied set and open-end map are
    /// cleared for each slice, so lines never continue across slices. Every corner is visited in
    /// index order and tried toward directions 0, 1 and 2.
    /// </summary>
    private void GenerateLines3D()
    {
        if (mainBoundsX < 2 || mainBoundsZ < 2 || mainBoundsY < 1)
        {
            Debug.LogWarning("Main bounds are too small");
            return;
        }

        int totalPointsExpected = mainBoundsX * mainBoundsZ * mainBoundsY;

        if (totalPointsExpected != mainPoints.Length)
        {
            Debug.LogWarning($"Main points have length {mainPoints.Length}, not {totalPointsExpected} (X by Z by Y), resizing and aborting");
            return;
        }

        // These corner grid sizes must still hold when GenerateSplines and the gizmos decode the
        // stored indices.
        lineBoundsX = mainBoundsX + 1;
        lineBoundsZ = mainBoundsZ + 1;

        int linePointsPerSlice = lineBoundsX * lineBoundsZ;
        int mainPointsPerSlice = mainBoundsX * mainBoundsZ;

        lines.Clear();
        linePointsOccupied.Clear();
        linePointsEnds.Clear();

        for (int i = 0; i < mainBoundsY; i++)
        {
            int mainIndexOffset = mainPointsPerSlice * i;
            linePointsOccupied.Clear();
            linePointsEnds.Clear();

            for (int j = 0; j < linePointsPerSlice; j++)
            {
                for (int k = 0; k < 3; k++)
                {
                    // Example with 4×4 cells: there are 25 corners per slice, so slice 2 stores
                    // its corners with offset 50.
                    TryGenerateLine(j, k, mainIndexOffset, linePointsPerSlice * i, lineBoundsX, lineBoundsZ);
                }
            }
        }
    }

    private void GenerateFromArea()
    {

    }

    /// <summary>
    /// Merges lines that share endpoints, then marks lines that close on themselves as loops. Every
    /// line needs at least one point because the first and last points are read unchecked;
    /// TryGenerateLine always creates lines with at least two.
    /// </summary>
    private void CombineLines()
    {
        if (lines == null || lines.Count == 0)
            return;

        Debug.LogWarning($"CombineLines | Lines at start: {lines.Count}");

        //combine lines ending with the same point

        for (int i = lines.Count - 1; i >= 0; i--)
        {
            // Lines are visited from the end, so removing line i leaves the indices still to visit
            // unchanged; after a merge the inner loop stops, since the indices past i have
            // shifted.
            Line lineI = lines[i];
            int lineICount = lineI.points.Count;
            int lineIEnd = lineI.points[lineICount - 1];

            for (int j = 0; j < lines.Count; j++)
            {
                if (j != i)
                {
                    Line lineJ = lines[j];
                    int lineJCount = lineJ.points.Count;

                    if (lineJ.points[lineJCount - 1] == lineIEnd)
                    {
                        Debug.Log($"o->o<-o End-to-end join | Line {j} (x{lineICount}) gains all points of line {i} (x{lineJCount})");

                        // Line i is appended in reverse, skipping its last point because it equals
                        // line j's last; e.g. j = [9, 8, 7] and i = [5, 6, 7] give j = [9, 8, 7,
                        // 6, 5].
                        for (int k = lineICount - 2; k >= 0; k--)
                        {
                            int pointIK = lineI.points[k];
                            lineJ.points.Add(pointIK);
                        }

                        lines.RemoveAt(i);
                        break;
                    }
                }
            }
        }

        //combine lines starting/ending with the same point

        for (int i = lines.Count - 1; i >= 0; i--)
        {
            Line lineI = lines[i];
            int lineICount = lineI.points.Count;
            int lineIStart = lineI.points[0];

            for (int j = 0; j < lines.Count; j++)
            {
                if (j != i)
                {
                    Line lineJ = lines[j];
                    int lineJCount = lineJ.points.Count;

                    // Joins a line that starts where line j ends, skipping its first point as a
                    // duplicate; e.g. j = [1, 2, 3] and i = [3, 4, 5] give [1, 2, 3, 4, 5]. The j
                    // != i check keeps a line that starts where it ends from being joined to
                    // itself.
                    if (lineJ.points[lineJCount - 1] == lineIStart)
                    {
                        Debug.Log($"o->o->o End-to-start join | Line {j} (x{lineICount}) gains all points of line {i} (x{lineJCount})");

                        for (int k = 1; k < lineICount; k++)
                        {
                            int pointIK = lineI.points[k];
                            lineJ.points.Add(pointIK);
                        }

                        lines.RemoveAt(i);
                        break;
                    }
                }
            }
        }

        //mark loops

        int totalLoops = 0;

        for (int i = 0, l = lines.Count; i < l; i++)
        {
            Line lineI = lines[i];
            int lineICount = lineI.points.Count;
            int lineIStart = lineI.points[0];
            int lineIEnd = lineI.points[lineICount - 1];

            // A line that returns to its start becomes a loop and loses its repeated closing
            // point, e.g. [3, 4, 9, 8, 3] becomes [3, 4, 9, 8]; from then on the loop flag stands
            // for the closure.
            if (lineIStart == lineIEnd)
            {
                totalLoops += 1;
                lineI.loop = true;
                lineI.points.RemoveAt(lineICount - 1);
            }
        }

        Debug.LogWarning($"CombineLines | Lines at end: {lines.Count} | Loops: {totalLoops}");
    }

    /// <summary>
    /// Fits one spline per line and replaces the contents of linesSpline. Corner indices are
    /// decoded with the current lineBoundsX and lineBoundsZ and mapped to (x, -y, -z) in grid
    /// units.
    /// </summary>
    private void GenerateSplines()
    {
        if (lines == null || lines.Count == 0)
            return;

        //make sure lines are combined at this point so we don't generate some spline trash that was going to be fixed after line combination step

        if (linesSpline == null)
            linesSpline = new List<LineSmooth>();
        else
            linesSpline.Clear();

        for (int i = 0, l = lines.Count; i < l; i++)
        {
            Line line = lines[i];
            int linePointsCount = line.points.Count;
            Vector3[] smoothPoints = new Vector3[linePointsCount];

            for (int j = 0; j < linePointsCount; j++)
            {
                int point = line.points[j];
                Get3DCoordFromIndex(point, lineBoundsX, lineBoundsZ, out int x, out int y, out int z);
                Vector3 v = new Vector3(x, -y, -z);
                smoothPoints[j] = v;
            }

            // A loop has one extra segment, the closing one: 4 points with lineSplineSegments 2
            // request 8 segments as a loop and 6 when open.
            int lineSegmentsCount = line.loop ? linePointsCount * lineSplineSegments : (linePointsCount - 1) * lineSplineSegments;
            List<Vector3> splinePoints = PathUtilitySecondary.MakeCatmullRomSpline(smoothPoints, lineSegmentsCount, 0, line.loop);

            // Drops the final returned point of a looped spline, leaving the loop flag to stand
            // for the closing segment.
            if (line.loop)
                splinePoints.RemoveAt(splinePoints.Count - 1);

            LineSmooth lineSpline = new LineSmooth();
            lineSpline.loop = line.loop;
            lineSpline.points = splinePoints;

            linesSpline.Add(lineSpline);
        }
    }

    /// <summary>
    /// Moves each spline point toward the midpoint of its neighbors by lineSplineSoftening. Values
    /// are read from the unsoftened list and written to a copy, so every result depends only on the
    /// original points; the copy then replaces the spline's list.
    /// </summary>
    private void SoftenSplines()
    {
        if (linesSpline == null || linesSpline.Count == 0)
            return;

        float blend = Mathf.Clamp01(lineSplineSoftening);

        for (int i = 0, l = linesSpline.Count; i < l; i++)
        {
            LineSmooth lineSpline = linesSpline[i];
            int lineSplinePointsCount = lineSpline.points.Count;
            List<Vector3> innerList = lineSpline.points;
            List<Vector3> buffer = new List<Vector3>(lineSpline.points);

            if (lineSpline.loop)
            {
                for (int j = 0; j < lineSplinePointsCount; j++)
                {
                    Vector3 previous = (j == 0) ? innerList[lineSplinePointsCount - 1] : innerList[j - 1];
                    Vector3 current = innerList[j];
                    Vector3 next = (j == lineSplinePointsCount - 1) ? innerList[0] : innerList[j + 1];
                    // Example with blend 0.5: previous (0,0,0), current (1,0,1) and next (2,0,0)
                    // have midpoint (1,0,0), so the point moves to (1,0,0.5).
                    Vector3 smoothed = Vector3.Lerp(current, Vector3.Lerp(previous, next, 0.5f), blend);
                    buffer[j] = smoothed;
                }
            }
            else
            {
                for (int j = 0; j < lineSplinePointsCount; j++)
                {
                    // An open end uses itself as the missing neighbor, so it moves only half as
                    // far toward its single neighbor: current (0,0,0), next (2,0,0) and blend 0.5
                    // give (0.5,0,0).
                    Vector3 previous = (j == 0) ? innerList[j] : innerList[j - 1];
                    Vector3 current = innerList[j];
                    Vector3 next = (j == lineSplinePointsCount - 1) ? innerList[j] : innerList[j + 1];
                    Vector3 smoothed = Vector3.Lerp(current, Vector3.Lerp(previous, next, 0.5f), blend);
                    buffer[j] = smoothed;
                }
            }

            lineSpline.points = buffer;
        }
    }

    /// <summary>
    /// Negates z of every spline point in place, turning the -z used during fitting back into +z; y
    /// keeps its negative sign.
    /// </summary>
    private void Invert()
    {
        if (linesSpline == null || linesSpline.Count == 0)
            return;

        for (int i = 0; i < linesSpline.Count; i++)
        {
            LineSmooth lineSpline = linesSpline[i];
            int linePointsCount = lineSpline.points.Count;
            List<Vector3> innerList = lineSpline.points;

            for (int j = 0; j < linePointsCount; j++)
            {
                Vector3 point = innerList[j];
                Vector3 pointInvertedZ = new Vector3(point.x, point.y, -point.z);
                innerList[j] = pointInvertedZ;
            }
        }
    }

    /// <summary>
    /// Scales spline points uniformly by one over the larger corner-grid dimension, so proportions
    /// are kept. For 4×4 cells the corner grid is 5 and the factor 0.2, so x from 0 to 4 maps to 0
    /// to 0.8. Y is scaled by the same factor.
    /// </summary>
    private void Normalize()
    {
        if (linesSpline == null || linesSpline.Count == 0)
            return;

        if (lineBoundsX <= 0 || lineBoundsZ <= 0 || mainBoundsY <= 0)
            return;

        int mainBoundsHorizontal = Mathf.Max(lineBoundsX, lineBoundsZ);
        float factor = 1.0f / mainBoundsHorizontal;

        for (int i = 0; i < linesSpline.Count; i++)
        {
            LineSmooth lineSpline = linesSpline[i];
            int linePointsCount = lineSpline.points.Count;
            List<Vector3> innerList = lineSpline.points;

            for (int j = 0; j < linePointsCount; j++)
            {
                Vector3 position = innerList[j];
                innerList[j] = position * factor;
            }
        }
    }

    /// <summary>
    /// Polyline of 3D corner indices; when loop is set the closing point is not repeated.
    /// </summary>
    [System.Serializable]
    public class Line
    {
        public bool loop;
        public List<int> points;
    }

    /// <summary>
    /// Counterpart of Line that holds positions instead of corner indices.
    /// </summary>
    [System.Serializable]
    public class LineSmooth
    {
        public bool loop;
        public List<Vector3> points;
    }

    /// <summary>
    /// Runs the spline pipeline on the current lines. Lines are combined before fitting so splines
    /// follow the merged paths, and softening happens before the Z flip and scaling. Returns the
    /// same list instance that linesSpline holds.
    /// </summary>
    public List<LineSmooth> GetSplinesFromArea()
    {
        GenerateFromArea();
        CombineLines();
        GenerateSplines();
        SoftenSplines();
        Invert();
        Normalize();
        return linesSpline;
    }
}
