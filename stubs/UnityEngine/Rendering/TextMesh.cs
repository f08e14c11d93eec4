// Stand-in for the Unity engine: TextMesh (3D text, values kept) with TextAnchor, TextAlignment, FontStyle and Font.
namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    /// <summary>
    /// Unlike Unity, these enums lack TextAlignment.Right and FontStyle.BoldAndItalic.
    /// </summary>
    public enum TextAlignment { Left, Center }
    public enum FontStyle { Normal, Bold, Italic }

    public class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
    }

    [RequireComponent(typeof(MeshRenderer))]
    public sealed class TextMesh : Component
    {
        public string text { get; set; } = "";
        public Color color { get; set; } = Color.white;
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor anchor { get; set; } = TextAnchor.UpperLeft;
        public TextAlignment alignment { get; set; } = TextAlignment.Left;
        public float characterSize { get; set; } = 1f;
        public float lineSpacing { get; set; } = 1f;
        public bool richText { get; set; } = true;
    }
}
