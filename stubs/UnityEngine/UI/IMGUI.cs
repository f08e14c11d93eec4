// Stand-in for the Unity engine: immediate-mode GUI (GUI, GUIStyle, GUIStyleState, GUIContent, GUISkin).
// Nothing is drawn: each frame's labels, boxes and buttons are recorded for Engine.ScreenText,
// and GUI.Button returns true once after Engine.Click armed its text (the nth button drawn with it).
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public class GUIContent
    {
        public static readonly GUIContent none = new GUIContent("");
        public string text;
        public Texture image;
        public string tooltip = "";

        public GUIContent() { text = ""; }
        public GUIContent(string text) { this.text = text ?? ""; }
        public GUIContent(string text, Texture image) { this.text = text ?? ""; this.image = image; }
        public GUIContent(string text, string tooltip) { this.text = text ?? ""; this.tooltip = tooltip; }
        public GUIContent(Texture image) { text = ""; this.image = image; }
        public GUIContent(GUIContent src) { text = src.text; image = src.image; tooltip = src.tooltip; }
    }

    public class GUIStyleState
    {
        public Color textColor = Color.black;
        public Texture2D background;
        internal GUIStyleState Copy() => new GUIStyleState { textColor = textColor, background = background };
    }

    public class GUIStyle
    {
        public string name = "";
        public int fontSize;
        public FontStyle fontStyle;
        public Font font;
        public TextAnchor alignment;
        public bool wordWrap;
        public bool richText;
        public bool stretchWidth = true, stretchHeight;
        public float fixedWidth, fixedHeight;
        public GUIStyleState normal = new GUIStyleState(), hover = new GUIStyleState(), active = new GUIStyleState(),
                             focused = new GUIStyleState(), onNormal = new GUIStyleState();
        public RectOffset padding = new RectOffset(), margin = new RectOffset(), border = new RectOffset();

        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            name = other.name; fontSize = other.fontSize; fontStyle = other.fontStyle; font = other.font;
            alignment = other.alignment; wordWrap = other.wordWrap; richText = other.richText;
            stretchWidth = other.stretchWidth; stretchHeight = other.stretchHeight;
            fixedWidth = other.fixedWidth; fixedHeight = other.fixedHeight;
            normal = other.normal.Copy(); hover = other.hover.Copy(); active = other.active.Copy();
            focused = other.focused.Copy(); onNormal = other.onNormal.Copy();
            padding = new RectOffset(other.padding.left, other.padding.right, other.padding.top, other.padding.bottom);
            margin = new RectOffset(other.margin.left, other.margin.right, other.margin.top, other.margin.bottom);
            border = new RectOffset(other.border.left, other.border.right, other.border.top, other.border.bottom);
        }

        public static GUIStyle none => new GUIStyle();
        public float lineHeight => Size * 1.15f;
        int Size => fontSize > 0 ? fontSize : 13;

        string Plain(string s)
        {
            s = s ?? "";
            return richText ? Regex.Replace(s, "<[^>]*>", "") : s;
        }

        // Estimates: half the font size a character, 1.15 font sizes a line, wrapped at the width when wordWrap.
        public float CalcHeight(GUIContent content, float width)
        {
            float charW = Size * 0.5f;
            int perLine = Math.Max(1, (int)((width - padding.horizontal) / charW));
            int lines = 0;
            foreach (var line in Plain(content.text).Split('\n'))
                lines += wordWrap ? Math.Max(1, (line.Length + perLine - 1) / perLine) : 1;
            return lines * lineHeight + padding.vertical;
        }
    }

    public sealed class GUISkin
    {
        public Font font;
        public GUIStyle box = Make("box", Color.white, TextAnchor.UpperCenter, true);
        public GUIStyle label = Make("label", Color.white, TextAnchor.UpperLeft, true);
        public GUIStyle button = Make("button", Color.white, TextAnchor.MiddleCenter, false);
        public GUIStyle toggle = Make("toggle", Color.white, TextAnchor.UpperLeft, false);
        public GUIStyle window = Make("window", Color.white, TextAnchor.UpperCenter, false);

        static GUIStyle Make(string name, Color text, TextAnchor anchor, bool wrap) =>
            new GUIStyle { name = name, alignment = anchor, wordWrap = wrap, normal = { textColor = text } };
    }

    public static class GUI
    {
        internal struct Drawn { public string kind, text; public Rect rect; public bool enabled; }

        static List<Drawn> _frame = new List<Drawn>();
        static List<Drawn> _last = new List<Drawn>();
        static string _armed;
        static int _armedSkip;
        static GUISkin _defaultSkin;
        static GUISkin _skin;

        public static Color color = Color.white;
        public static Color backgroundColor = Color.white;
        public static Color contentColor = Color.white;
        public static bool enabled = true;
        public static bool changed;
        public static int depth;
        public static Matrix4x4 matrix = Matrix4x4.identity;
        public static string tooltip = "";

        public static GUISkin skin
        {
            get => _skin ?? (_skin = _defaultSkin ?? (_defaultSkin = new GUISkin()));
            set => _skin = value;
        }

        // Called by Engine.Frame before the OnGUI pass: a fresh record and GUI state.
        internal static void BeginFrame()
        {
            _frame = new List<Drawn>();
            color = backgroundColor = contentColor = Color.white;
            enabled = true;
            changed = false;
            depth = 0;
            matrix = Matrix4x4.identity;
            _skin = null;
        }

        // Called by Engine.Frame after the OnGUI pass: keeps the record as last frame's; the armed click is spent.
        internal static void EndFrame()
        {
            _last = _frame;
            _frame = new List<Drawn>();
            _armed = null;
        }

        internal static void Reset()
        {
            _frame = new List<Drawn>();
            _last = new List<Drawn>();
            _armed = null;
            BeginFrame();
        }

        internal static IReadOnlyList<Drawn> LastFrame => _last;
        internal static void Arm(string text, int skip) { _armed = text; _armedSkip = skip; }

        static void Record(string kind, string text, Rect rect)
        {
            if (!string.IsNullOrEmpty(text)) _frame.Add(new Drawn { kind = kind, text = text, rect = rect, enabled = enabled });
        }

        public static void Label(Rect position, string text) => Record("label", text, position);
        public static void Label(Rect position, string text, GUIStyle style) => Record("label", text, position);
        public static void Label(Rect position, GUIContent content) => Record("label", content?.text, position);
        public static void Label(Rect position, GUIContent content, GUIStyle style) => Record("label", content?.text, position);
        /// <summary>
        /// Records nothing, since only text is kept; Unity draws the image.
        /// </summary>
        public static void Label(Rect position, Texture image) { }

        public static void Box(Rect position, string text) => Record("box", text, position);
        public static void Box(Rect position, string text, GUIStyle style) => Record("box", text, position);
        public static void Box(Rect position, GUIContent content) => Record("box", content?.text, position);
        public static void Box(Rect position, GUIContent content, GUIStyle style) => Record("box", content?.text, position);

        public static bool Button(Rect position, string text) => DoButton(position, text);
        public static bool Button(Rect position, string text, GUIStyle style) => DoButton(position, text);
        public static bool Button(Rect position, GUIContent content) => DoButton(position, content?.text);
        public static bool Button(Rect position, GUIContent content, GUIStyle style) => DoButton(position, content?.text);

        static bool DoButton(Rect position, string text)
        {
            Record("button", text, position);
            // The rect is only recorded: a button counts as clicked when its text matches the
            // armed one, not when the mouse is in the rect as in Unity. Each enabled match uses up
            // one skip before one returns true; with Arm("OK", 1), the first OK button gives
            // false, the second true, and later ones false again since the arm is then cleared.
            if (!enabled || _armed == null || text != _armed || _armedSkip-- > 0) return false;
            _armed = null;
            changed = true;
            return true;
        }

        /// <summary>
        /// Draws and records nothing; Unity draws the texture scaled into the rect.
        /// </summary>
        public static void DrawTexture(Rect position, Texture image) { }
    }
}
