// Stand-in for the engine's immediate-mode GUI and fonts: keeps styles and the clipboard text; draws nothing and reports no input.
namespace UnityEngine
{
    public static class GUI
    {
        public static GUISkin skin { get; set; } = new GUISkin();

        /// <summary>Nothing is drawn.</summary>
        public static void Label(Rect position, string text, GUIStyle style) { }
    }

    public static class GUILayout
    {
        /// <summary>Nothing is laid out or drawn; a slider with no input keeps its value.</summary>
        public static void Label(string text, params GUILayoutOption[] options) { }
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        public static void Space(float pixels) { }
        public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options) => value;
        public static GUILayoutOption ExpandWidth(bool expand) => new GUILayoutOption(expand);
    }

    public sealed class GUILayoutOption
    {
        internal readonly object value;
        internal GUILayoutOption(object value) { this.value = value; }
    }

    public static class GUIUtility
    {
        /// <summary>
        /// The text is only kept in this property. The engine's property reads and writes the
        /// operating system clipboard.
        /// </summary>
        public static string systemCopyBuffer { get; set; } = "";
    }

    public sealed class GUISkin : ScriptableObject
    {
        public GUIStyle box { get; set; } = new GUIStyle();
    }

    public class GUIStyle
    {
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public int fontSize { get; set; }
        public TextAnchor alignment { get; set; }
    }

    public class GUIStyleState
    {
        public Color textColor { get; set; }
    }

    public class Font : Object { }

    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
}
