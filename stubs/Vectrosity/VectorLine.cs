// Stand-in for Vectrosity lines: keeps the points and look of each line on its own object; builds and draws no mesh.
using System.Collections.Generic;
using UnityEngine;

namespace Vectrosity
{
    public enum LineType { Continuous, Discrete }

    public enum Joins { Fill, Weld, None }

    public class VectorLine
    {
        public List<Vector3> points3;
        public float lineWidth;
        public LineType lineType;
        public Joins joins = Joins.None;
        public Material material;
        public bool continuousTexture;
        public float textureScale;
        public RectTransform rectTransform { get; private set; }

        public VectorLine(string name, List<Vector3> points, float width, LineType lineType)
        {
            points3 = points;
            lineWidth = width;
            this.lineType = lineType;
            rectTransform = new GameObject(name, typeof(RectTransform)).GetComponent<RectTransform>();
        }

        public string name
        {
            get => rectTransform.name;
            set => rectTransform.name = value;
        }

        public int layer
        {
            get => rectTransform.gameObject.layer;
            set => rectTransform.gameObject.layer = value;
        }

        // Would redraw the line every frame; nothing is drawn here.
        public void Draw3DAuto() { }

        // Fills the existing points with a Catmull-Rom curve through the given control points, in equal steps.
        public void MakeSpline(Vector3[] splinePoints, int segments, bool loop)
        {
            int count = splinePoints.Length;
            if (count < 2 || segments < 1) return;
            int spans = loop ? count : count - 1;
            for (int i = 0; i <= segments && i < points3.Count; i++)
            {
                float t = (float)i / segments * spans;
                int span = Mathf.Min((int)t, spans - 1);
                float u = t - span;
                Vector3 p0 = ControlPoint(splinePoints, span - 1, loop);
                Vector3 p1 = ControlPoint(splinePoints, span, loop);
                Vector3 p2 = ControlPoint(splinePoints, span + 1, loop);
                Vector3 p3 = ControlPoint(splinePoints, span + 2, loop);
                float u2 = u * u, u3 = u2 * u;
                points3[i] = 0.5f * (2f * p1 + (p2 - p0) * u + (2f * p0 - 5f * p1 + 4f * p2 - p3) * u2 + (3f * p1 - p0 - 3f * p2 + p3) * u3);
            }
        }

        private static Vector3 ControlPoint(Vector3[] points, int index, bool loop)
        {
            int count = points.Length;
            if (loop) return points[((index % count) + count) % count];
            return points[Mathf.Clamp(index, 0, count - 1)];
        }

        public static void Destroy(ref VectorLine line)
        {
            if (line == null) return;
            if (line.rectTransform != null)
                Object.Destroy(line.rectTransform.gameObject);
            line = null;
        }
    }
}
