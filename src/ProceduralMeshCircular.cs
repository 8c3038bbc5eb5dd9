/*
 * Rebuild walks each loop in turn, lays segments + 1 pairs of vertices (inner radius, then outer)
 * along the arc, joins each neighbouring pair of pairs into a quad of two triangles, and writes
 * the result into one mesh that is kept and reused on every rebuild.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A flat circular mesh made of concentric loops, each a band between an inner and an outer
/// radius, over an arc of the given angle centred on the forward axis (360 for a full ring).
/// Rebuild regenerates the mesh after the arc or the loops change.
/// </summary>
[RequireComponent(typeof(MeshFilter))]
public class ProceduralMeshCircular : MonoBehaviour
{
    [Serializable]
    public class VertexColor
    {
        public Color colorIn = Color.white;
        public Color colorOut = Color.white;
    }

    [Serializable]
    public class MeshLoop
    {
        public float radiusIn;
        public float radiusOut = 1f;
        public VertexColor customVertexColor = new VertexColor();
    }

    public MeshRenderer mr;
    public MeshFilter mf;
    public float arc = 360f;
    public int segments = 64;
    public List<MeshLoop> loops = new List<MeshLoop>();

    private Mesh mesh;

    public void Rebuild()
    {
        if (mf == null)
            mf = GetComponent<MeshFilter>();
        if (mf == null)
            return;

        if (mesh == null)
        {
            mesh = new Mesh();
            mesh.name = name;
        }

        // At least one segment, so the angle step below never divides by zero.
        int segmentCount = Mathf.Max(1, segments);
        float arcClamped = Mathf.Clamp(arc, 0f, 360f);
        var vertices = new List<Vector3>();
        var triangles = new List<int>();
        if (loops != null)
        {
            foreach (var loop in loops)
            {
                if (loop == null)
                    continue;

                // Index of this loop's first vertex, so its triangles point past the vertices of
                // earlier loops.
                int start = vertices.Count;
                for (int s = 0; s <= segmentCount; s++)
                {
                    // The angle runs from -arc/2 to +arc/2; with arc 90 and 2 segments it takes
                    // -45, 0 and 45 degrees.
                    float angle = (-arcClamped * 0.5f + arcClamped * s / segmentCount) * Mathf.Deg2Rad;
                    // Sine on x and cosine on z put angle 0 on the forward (+Z) axis.
                    var direction = new Vector3(Mathf.Sin(angle), 0f, Mathf.Cos(angle));
                    vertices.Add(direction * loop.radiusIn);
                    vertices.Add(direction * loop.radiusOut);
                }

                for (int s = 0; s < segmentCount; s++)
                {
                    // i and i + 1 are this step's inner and outer vertex; i + 2 and i + 3 are the
                    // next step's.
                    int i = start + s * 2;
                    triangles.Add(i);
                    triangles.Add(i + 1);
                    triangles.Add(i + 3);
                    triangles.Add(i);
                    triangles.Add(i + 3);
                    triangles.Add(i + 2);
                }
            }
        }

        // Clearing first drops the old triangles before the vertex count changes.
        mesh.Clear();
        mesh.vertices = vertices.ToArray();
        mesh.SetTriangles(triangles.ToArray(), 0);
        mesh.RecalculateBounds();
        mf.sharedMesh = mesh;
    }
}
