// Stand-in for the Unity engine (immediate-mode GUI and gizmos): styles keep their settings; nothing is drawn, a button reports pressed only once a test's Press names its label, and fields return the values they were given.
namespace UnityEngine
{
    /// <summary>
    /// A press queued by GUI.Press sits in one static field, and the first GUILayout.Button drawn
    /// with that label clears it.
    /// </summary>
    public class GUIStyleState
    {
        public Color textColor { get; set; } = Color.black;
        public Texture2D background { get; set; }
    }

    public class GUIStyle
    {
        public string name { get; set; } = "";
        public Font font { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool wordWrap { get; set; }
        public bool richText { get; set; } = true;
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public GUIStyleState hover { get; set; } = new GUIStyleState();
        public GUIStyleState active { get; set; } = new GUIStyleState();
        public float fixedWidth { get; set; }
        public float fixedHeight { get; set; }

        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            if (other == null)
                return;
            name = other.name;
            font = other.font;
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            alignment = other.alignment;
            wordWrap = other.wordWrap;
            richText = other.richText;
            normal = new GUIStyleState { textColor = other.normal.textColor, background = other.normal.background };
            hover = new GUIStyleState { textColor = other.hover.textColor, background = other.hover.background };
            active = new GUIStyleState { textColor = other.active.textColor, background = other.active.background };
            fixedWidth = other.fixedWidth;
            fixedHeight = other.fixedHeight;
        }
    }

    public sealed class GUISkin : Object
    {
        public GUIStyle box { get; } = new GUIStyle { name = "box" };
        public GUIStyle label { get; } = new GUIStyle { name = "label" };
    }

    public sealed class GUILayoutOption
    {
        internal GUILayoutOption() { }
    }

    public class GUI
    {
        private static GUISkin current;
        private static string pressed;

        /// Test entry: the next button drawn with this label reports one press.
        public static void Press(string label) { pressed = label; }

        internal static bool Pressed(string label)
        {
            if (label == null || label != pressed) return false;
            pressed = null;
            return true;
        }

        public static GUISkin skin
        {
            // There is no setter here, unlike Unity; the first read creates the one skin that
            // every later read returns.
            get { return current ?? (current = new GUISkin()); }
        }
    }

    public class GUILayout
    {
        /// <summary>
        /// Width and Height ignore their argument, so layout options carry no size.
        /// </summary>
        public static GUILayoutOption Width(float width) { return new GUILayoutOption(); }
        public static GUILayoutOption Height(float height) { return new GUILayoutOption(); }

        public static void Label(string text, params GUILayoutOption[] options) { }
        public static bool Button(string text, params GUILayoutOption[] options) { return GUI.Pressed(text); }
        public static string TextField(string text, GUIStyle style, params GUILayoutOption[] options) { return text; }
        public static bool Toggle(bool value, string text, params GUILayoutOption[] options) { return value; }
        public static void Space(float pixels) { }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        public static void BeginArea(Rect screenRect) { }
        public static void EndArea() { }
    }

    public class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static void DrawLine(Vector3 from, Vector3 to) { }
    }
}
