// Stand-in for Unity's immediate-mode GUI (UnityEngine.GUI, GUILayout): it draws nothing, records each
// control drawn in a frame and answers the clicks and typing that the host queued.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Unity's enum also has ImageOnly and TextOnly; this one has only two values.
    /// </summary>
    public enum ImagePosition { ImageLeft, ImageAbove }

    public class RectOffset
    {
        public int left, right, top, bottom;

        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
    }

    public class GUIStyleState
    {
        public Color textColor;
    }

    public class GUIStyle
    {
        public int fontSize;
        public ImagePosition imagePosition;
        public RectOffset margin;
        public GUIStyleState normal = new GUIStyleState();
        public float fixedWidth, fixedHeight;
        public bool stretchHeight;
    }

    public class GUISkin
    {
        private readonly Dictionary<string, GUIStyle> styles = new Dictionary<string, GUIStyle>();
        public GUIStyle horizontalSlider = new GUIStyle();
        public GUIStyle horizontalSliderThumb = new GUIStyle();

        public GUIStyle GetStyle(string styleName)
        {
            return styles.TryGetValue(styleName, out GUIStyle s) ? s : styles[styleName] = new GUIStyle();
        }
    }

    public class GUIContent
    {
        public string text;
        public Texture image;

        public GUIContent(string text, Texture image) { this.text = text; this.image = image; }
    }

    public class GUILayoutOption { }

    public static class GUI
    {
        public delegate void WindowFunction(int id);

        // The host's side: what the last frame drew, and the clicks ("click", label) and typing
        // (old text, new text) to answer in the next frame.
        public static List<string> drawn = new List<string>();
        public static List<(string, string)> queued = new List<(string, string)>();
        public static GUISkin skin = new GUISkin();

        internal static bool Take(string key, string value)
        {
            int i = queued.FindIndex(q => q.Item1 == key && q.Item2 == value);
            if (i >= 0) { queued.RemoveAt(i); }
            return i >= 0;
        }

        internal static string Typed(string kind, string text)
        {
            drawn.Add(kind + ": " + text);
            int i = queued.FindIndex(q => q.Item1 == text && q.Item1 != "click");
            if (i < 0) { return text; }
            string typed = queued[i].Item2;
            queued.RemoveAt(i);
            return typed;
        }

        /// <summary>
        /// The position is ignored and the click is recorded as a layout button; Unity draws the
        /// button at that rectangle.
        /// </summary>
        public static bool Button(Rect position, string text) { return GUILayout.Button(text); }

        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text)
        {
            drawn.Add("Window: " + text);
            func(id);
            return clientRect;
        }
    }

    public static class GUILayout
    {
        public static GUILayoutOption Width(float width) { return new GUILayoutOption(); }

        public static GUILayoutOption Height(float height) { return new GUILayoutOption(); }

        public static void BeginVertical() { }

        public static void EndVertical() { }

        public static void BeginHorizontal() { }

        public static void EndHorizontal() { }

        public static void Space(float pixels) { }

        public static void FlexibleSpace() { }

        /// <summary>
        /// Returns the position unchanged, so the view never scrolls; Unity returns the position
        /// after the user scrolled.
        /// </summary>
        public static Vector2 BeginScrollView(Vector2 scrollPosition, bool alwaysShowHorizontal, bool alwaysShowVertical) { return scrollPosition; }

        public static void EndScrollView() { }

        public static void Label(string text, params GUILayoutOption[] options) { GUI.drawn.Add("Label: " + text); }

        /// <summary>
        /// The style is ignored here; Unity draws the label with it.
        /// </summary>
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { Label(text); }

        public static bool Button(string text, params GUILayoutOption[] options)
        {
            GUI.drawn.Add("Button: " + text);
            return GUI.Take("click", text);
        }

        public static string TextField(string text, params GUILayoutOption[] options) { return GUI.Typed("TextField", text); }

        public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options)
        {
            float typed = float.Parse(GUI.Typed("Slider", value.ToString()));
            return typed < leftValue ? leftValue : typed > rightValue ? rightValue : typed;
        }

        /// <summary>
        /// The column count and style are ignored; Unity lays the cells out in xCount columns.
        /// </summary>
        public static int SelectionGrid(int selected, string[] texts, int xCount, params GUILayoutOption[] options)
        {
            return Grid(selected, texts, texts);
        }

        public static int SelectionGrid(int selected, GUIContent[] contents, int xCount, GUIStyle style, params GUILayoutOption[] options)
        {
            return Grid(selected, contents.Select(c => c.text).ToArray(), contents.Select(c => c.text + " <" + c.image?.name + ">").ToArray());
        }

        private static int Grid(int selected, string[] texts, string[] shown)
        {
            GUI.drawn.Add("SelectionGrid: " + string.Join(" | ", shown.Select((t, i) => i == selected ? "[" + t + "]" : t)));
            int clicked = System.Array.FindIndex(texts, t => GUI.Take("click", t));
            return clicked >= 0 ? clicked : selected;
        }
    }
}

// OutLog names this namespace without using a type of it; C# needs one type for the namespace to exist.
namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
}
