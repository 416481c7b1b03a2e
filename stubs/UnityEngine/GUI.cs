// Stand-in for the Unity engine: the immediate-mode GUI (GUI, GUILayout, GUISkin, GUIStyle, GUILayoutOption,
// TextAnchor). Nothing is drawn and nothing is typed: controls return the value they were given, except that a
// button or toggle whose label the host pressed this frame (FrameLoop.PressGuiButton) reports the press. A window
// runs its contents at once.
namespace UnityEngine
{
    public enum TextAnchor
    {
        UpperLeft = 0,
        UpperCenter = 1,
        UpperRight = 2,
        MiddleLeft = 3,
        MiddleCenter = 4,
        MiddleRight = 5,
        LowerLeft = 6,
        LowerCenter = 7,
        LowerRight = 8
    }

    public class GUIStyleState
    {
        public Color textColor { get; set; } = Color.black;

        public Texture2D background { get; set; }
    }

    public class GUIStyle
    {
        public GUIStyle()
        {
            normal = new GUIStyleState();
            padding = new RectOffset();
        }

        public GUIStyle(GUIStyle other) : this()
        {
            if (other == null) return;
            name = other.name;
            normal = new GUIStyleState { textColor = other.normal.textColor, background = other.normal.background };
            padding = new RectOffset(other.padding.left, other.padding.right, other.padding.top, other.padding.bottom);
            fontSize = other.fontSize;
            alignment = other.alignment;
            fixedWidth = other.fixedWidth;
            fixedHeight = other.fixedHeight;
            stretchWidth = other.stretchWidth;
        }

        public string name { get; set; } = "";

        public GUIStyleState normal { get; set; }

        public RectOffset padding { get; set; }

        public int fontSize { get; set; }

        public TextAnchor alignment { get; set; }

        public float fixedWidth { get; set; }

        public float fixedHeight { get; set; }

        public bool stretchWidth { get; set; }
    }

    public sealed class GUISkin : Object
    {
        public GUIStyle label { get; set; } = new GUIStyle { name = "label" };

        public GUIStyle button { get; set; } = new GUIStyle { name = "button" };

        public GUIStyle textField { get; set; } = new GUIStyle { name = "textfield" };

        public GUIStyle horizontalScrollbar { get; set; } = new GUIStyle { name = "horizontalscrollbar" };

        public GUIStyle verticalScrollbar { get; set; } = new GUIStyle { name = "verticalscrollbar" };

        /// <summary>
        /// Only these five styles are searched, and a name that matches none logs the warning and
        /// returns a fresh style carrying that name. Unity also searches the skin's custom styles,
        /// and for a name it cannot find it returns the skin's error style.
        /// </summary>
        public GUIStyle GetStyle(string styleName)
        {
            foreach (GUIStyle s in new[] { label, button, textField, horizontalScrollbar, verticalScrollbar })
            {
                if (string.Equals(s.name, styleName, System.StringComparison.OrdinalIgnoreCase)) return s;
            }
            Debug.LogWarning("Unable to find style '" + styleName + "' in skin '" + name + "'");
            return new GUIStyle { name = styleName };
        }
    }

    public sealed class GUILayoutOption
    {
        internal readonly string _kind;
        internal readonly float _value;

        internal GUILayoutOption(string kind, float value)
        {
            _kind = kind;
            _value = value;
        }
    }

    public static class GUI
    {
        public delegate void WindowFunction(int id);

        public static Color color { get; set; } = Color.white;

        public static Color backgroundColor { get; set; } = Color.white;

        public static GUISkin skin { get; set; } = new GUISkin { name = "GameSkin" };

        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text)
        {
            if (func != null) func(id);
            return clientRect;
        }
    }

    public static class GUILayout
    {
        public static GUILayoutOption Width(float width) { return new GUILayoutOption("Width", width); }

        public static GUILayoutOption Height(float height) { return new GUILayoutOption("Height", height); }

        public static GUILayoutOption MinWidth(float minWidth) { return new GUILayoutOption("MinWidth", minWidth); }

        public static GUILayoutOption MaxWidth(float maxWidth) { return new GUILayoutOption("MaxWidth", maxWidth); }

        public static GUILayoutOption MinHeight(float minHeight) { return new GUILayoutOption("MinHeight", minHeight); }

        public static void Label(string text, params GUILayoutOption[] options) { }

        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { }

        public static void Label(Texture image, GUIStyle style, params GUILayoutOption[] options) { }

        public static void Box(string text, params GUILayoutOption[] options) { }

        public static bool Button(string text, params GUILayoutOption[] options) { return FrameLoop.IsPressed(text); }

        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) { return FrameLoop.IsPressed(text); }

        public static bool Toggle(bool value, string text, params GUILayoutOption[] options) { return FrameLoop.IsPressed(text) ? !value : value; }

        public static string TextField(string text, params GUILayoutOption[] options) { return text; }

        public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options) { return value; }

        // The index of the pressed label, else the selected one.
        public static int SelectionGrid(int selected, string[] texts, int xCount, params GUILayoutOption[] options)
        {
            for (int i = 0; texts != null && i < texts.Length; i++)
            {
                if (FrameLoop.IsPressed(texts[i])) return i;
            }
            return selected;
        }

        public static void Space(float pixels) { }

        public static void BeginHorizontal(params GUILayoutOption[] options) { }

        public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options) { }

        public static void EndHorizontal() { }

        public static void BeginVertical(params GUILayoutOption[] options) { }

        public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) { }

        public static void EndVertical() { }

        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }

        public static Vector2 BeginScrollView(Vector2 scrollPosition, GUIStyle horizontalScrollbar, GUIStyle verticalScrollbar, params GUILayoutOption[] options) { return scrollPosition; }

        public static void EndScrollView() { }

        public static void BeginArea(Rect screenRect) { }

        public static void EndArea() { }
    }
}
