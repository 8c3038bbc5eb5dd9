// Stand-in for the Shapes drawing library: shape components keep their geometry and colours; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

namespace Shapes
{
    public enum ShapesBlendMode { Transparent, Additive }

    public class ShapeRenderer : MonoBehaviour
    {
        public virtual Color Color { get; set; } = Color.white;
    }

    public class Disc : ShapeRenderer
    {
        public float Radius = 1f;
        public float Thickness = 0.5f;
        public float AngRadiansStart;
        public float AngRadiansEnd = Mathf.PI * 2f;
        public float DashSpacing;
    }

    public class Line : ShapeRenderer
    {
        public Color ColorStart = Color.white;
        public Color ColorEnd = Color.white;
        public float DashOffset;
        public Vector3 Start;
        public Vector3 End = Vector3.right;

        // Setting the one colour sets both ends, and it reads back as the start colour.
        public override Color Color
        {
            get => ColorStart;
            set { ColorStart = value; ColorEnd = value; }
        }
    }

    public class Rectangle : ShapeRenderer
    {
        public float Width = 1f;
        public float Height = 1f;
    }

    public class Sphere : ShapeRenderer
    {
        public float Radius = 1f;
    }

    public class Cone : ShapeRenderer
    {
        public float Radius = 1f;
        public float Length = 1f;
    }

    public class Quad : ShapeRenderer
    {
        public Vector3 A, B, C, D;
        public Color ColorA = Color.white, ColorB = Color.white, ColorC = Color.white, ColorD = Color.white;

        // Setting the one colour sets all four corners, and it reads back as corner A.
        public override Color Color
        {
            get => ColorA;
            set { ColorA = value; ColorB = value; ColorC = value; ColorD = value; }
        }
    }

    public struct PolylinePoint
    {
        public Vector3 point;
        public Color color;
        public float thickness;
    }

    public class Polyline : ShapeRenderer
    {
        public List<PolylinePoint> points = new List<PolylinePoint>();
        public float Thickness = 0.125f;
        public bool Closed;
        public Vector4 FillDataPrimary;
        public Vector4 FillDataSecondary;

        public int Count => points.Count;

        public PolylinePoint this[int index] => points[index];

        public void SetPoints(IEnumerable<PolylinePoint> newPoints)
        {
            points.Clear();
            points.AddRange(newPoints);
        }

        public void SetPoints(IEnumerable<Vector3> newPoints)
        {
            points.Clear();
            foreach (Vector3 p in newPoints)
                points.Add(new PolylinePoint { point = p, color = Color.white, thickness = 1f });
        }

        public void SetPoints(IReadOnlyList<Vector3> newPoints, IReadOnlyList<Color> colors)
        {
            points.Clear();
            for (int i = 0; i < newPoints.Count; i++)
                points.Add(new PolylinePoint { point = newPoints[i], color = i < colors.Count ? colors[i] : Color.white, thickness = 1f });
        }

        public void SetPointPosition(int index, Vector3 position)
        {
            PolylinePoint p = points[index];
            p.point = position;
            points[index] = p;
        }

        public void SetPointColor(int index, Color color)
        {
            PolylinePoint p = points[index];
            p.color = color;
            points[index] = p;
        }
    }

    // Immediate-mode drawing: the style state is kept; the draw calls draw nothing.
    public static class Draw
    {
        public static ShapesBlendMode BlendMode = ShapesBlendMode.Transparent;
        public static Color Color = Color.white;
        public static float LineThickness = 0.05f;

        public static void Line(Vector3 start, Vector3 end) { }
        public static void Line(Vector3 start, Vector3 end, Color color) { }
        public static void Sphere(Vector3 position, float radius, Color color) { }
        public static void Text(Vector3 position, float angle, string content, float fontSize) { }
        public static void Text(Vector3 position, Quaternion rotation, string content, float fontSize, Color color) { }
    }
}
