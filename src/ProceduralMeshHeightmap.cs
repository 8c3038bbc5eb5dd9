/*
 * RebuildCubes fills one height array with a value for each grid point, starting at zero. AddCubes
 * raises the points under each box, first for the source holder and then, if asked, for the
 * neighbourhood holder. Because a point only ever goes up, the order of boxes and holders does not
 * change the result. The grid then becomes a square of vertices centred on the origin, with two
 * triangles per cell, written into a mesh that is reused.
 */
using UnityEngine;

/// <summary>
/// A square height map mesh raised over the boxes placed under its source holders: each cell
/// takes the height of the top of the highest box standing on it. Used to shape the briefing
/// table around what it shows.
/// </summary>
[RequireComponent(typeof(MeshFilter))]
public class ProceduralMeshHeightmap : MonoBehaviour
{
    public Transform source;
    public Transform sourceNeighborhood;
    public MeshFilter mf;
    public float size = 10f;
    public int resolution = 32;

    private Mesh mesh;

    /// <summary>
    /// With includeNeighborhood, the boxes under the neighborhood holder are raised too.
    /// </summary>
    public void RebuildCubes(bool includeNeighborhood)
    {
        if (mf == null)
            mf = GetComponent<MeshFilter>();
        if (mf == null)
            return;

        int cells = Mathf.Max(1, resolution);
        // Grid points, not cells: 32 cells give 33 × 33 points, and a point no box covers stays at
        // height 0.
        var heights = new float[(cells + 1) * (cells + 1)];
        AddCubes(source, heights, cells);
        if (includeNeighborhood)
            AddCubes(sourceNeighborhood, heights, cells);

        var vertices = new Vector3[heights.Length];
        // With size 10 and 32 cells each cell is 0.3125 wide.
        float step = size / cells;
        for (int z = 0; z <= cells; z++)
        {
            for (int x = 0; x <= cells; x++)
                vertices[z * (cells + 1) + x] = new Vector3(-size * 0.5f + x * step, heights[z * (cells + 1) + x], -size * 0.5f + z * step);
        }

        var triangles = new int[cells * cells * 6];
        int t = 0;
        for (int z = 0; z < cells; z++)
        {
            for (int x = 0; x < cells; x++)
            {
                int i = z * (cells + 1) + x;
                // Each cell's two triangles use its corner i, the point one row further in z (i +
                // cells + 1), the next point in x (i + 1), and the far corner (i + cells + 2).
                triangles[t++] = i;
                triangles[t++] = i + cells + 1;
                triangles[t++] = i + 1;
                triangles[t++] = i + 1;
                triangles[t++] = i + cells + 1;
                triangles[t++] = i + cells + 2;
            }
        }

        if (mesh == null)
        {
            mesh = new Mesh();
            mesh.name = name;
        }
        mesh.Clear();
        mesh.vertices = vertices;
        mesh.SetTriangles(triangles, 0);
        mesh.RecalculateBounds();
        mf.sharedMesh = mesh;
    }

    private void AddCubes(Transform holder, float[] heights, int cells)
    {
        if (holder == null)
            return;

        float step = size / cells;
        // Passing false skips inactive objects, and every active descendant at any depth counts as
        // a unit box scaled by its world scale.
        foreach (var cube in holder.GetComponentsInChildren<Transform>(false))
        {
            if (cube == holder)
                continue;

            // The box's footprint and top, in this mesh's space.
            var center = transform.InverseTransformPoint(cube.position);
            // Half the scale, taken into this mesh's space, gives the box's half-extents; Abs
            // covers negative scale or a flipped axis.
            var extents = transform.InverseTransformVector(cube.lossyScale) * 0.5f;
            float top = center.y + Mathf.Abs(extents.y);
            // Floor and ceiling widen the range to the grid points around the footprint. With size
            // 10, step 0.3125, centre x 0 and half-width 0.5, this gives (4.5 / 0.3125 = 14.4,
            // floored to 14) up to (5.5 / 0.3125 = 17.6, raised to 18).
            int xMin = Mathf.Clamp(Mathf.FloorToInt((center.x - Mathf.Abs(extents.x) + size * 0.5f) / step), 0, cells);
            int xMax = Mathf.Clamp(Mathf.CeilToInt((center.x + Mathf.Abs(extents.x) + size * 0.5f) / step), 0, cells);
            int zMin = Mathf.Clamp(Mathf.FloorToInt((center.z - Mathf.Abs(extents.z) + size * 0.5f) / step), 0, cells);
            int zMax = Mathf.Clamp(Mathf.CeilToInt((center.z + Mathf.Abs(extents.z) + size * 0.5f) / step), 0, cells);
            for (int z = zMin; z <= zMax; z++)
            {
                for (int x = xMin; x <= xMax; x++)
                {
                    int i = z * (cells + 1) + x;
                    // Only raising keeps the top of the highest box over each point.
                    if (heights[i] < top)
                        heights[i] = top;
                }
            }
        }
    }
}
