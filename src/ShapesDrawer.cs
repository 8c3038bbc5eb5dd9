using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Debug shapes drawn in the world: lines, highlighted lines, spheres and labels. Each is kept
/// with its colour, thickness and how long it lasts (zero or less: one frame), optionally under
/// an ID so a group can be cleared at once; a negative thickness means the default. The shapes
/// are only kept here, to be drawn by whatever draws them.
/// </summary>
public static class ShapesDrawer
{
    public enum ShapeType
    {
        Line,
        LineHighlighted,
        Sphere,
        Text
    }

    public class Shape
    {
        public ShapeType type;
        public Vector3 from;
        public Vector3 to;
        public float size;
        public Color color;
        public float highlight;
        public bool? zTest;
        public string text;
        public string id;
        public float timeEnd;
    }

    public const float thicknessDefault = 1f;

    public static readonly List<Shape> shapes = new List<Shape>();

    private static void Add(Shape shape, float duration)
    {
        float time = Time.time;
        // Shapes past their time are dropped as new ones arrive.
        shapes.RemoveAll(s => s.timeEnd < time);
        shape.timeEnd = time + Mathf.Max(0f, duration);
        shapes.Add(shape);
    }

    public static void DrawLine(Vector3 from, Vector3 to, Color color, float thickness = -1f, float duration = 0f, bool? zTest = null, string id = null)
    {
        Add(new Shape { type = ShapeType.Line, from = from, to = to, color = color, size = thickness < 0f ? thicknessDefault : thickness, zTest = zTest, id = id }, duration);
    }

    public static void DrawLineHighlighted(Vector3 from, Vector3 to, Color color, float thickness = -1f, float duration = 0f, float highlight = -1f, string id = null)
    {
        Add(new Shape { type = ShapeType.LineHighlighted, from = from, to = to, color = color, size = thickness < 0f ? thicknessDefault : thickness, highlight = highlight, id = id }, duration);
    }

    public static void DrawSphere(Vector3 position, float radius, Color color, float duration = 0f, string id = null)
    {
        Add(new Shape { type = ShapeType.Sphere, from = position, to = position, size = radius, color = color, id = id }, duration);
    }

    public static void DrawText(Vector3 position, string text, Color color, float duration = 0f, string id = null)
    {
        Add(new Shape { type = ShapeType.Text, from = position, to = position, text = text, color = color, id = id }, duration);
    }

    public static void ClearByID(string id)
    {
        shapes.RemoveAll(s => s.id == id);
    }

    public static void ClearAll()
    {
        shapes.Clear();
    }
}
