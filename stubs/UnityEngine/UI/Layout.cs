// Stand-in for the Unity engine: UnityEngine.UI layout and canvas helpers (layout groups, LayoutElement,
// ContentSizeFitter, CanvasScaler, GraphicRaycaster, masks, Shadow/Outline). They keep values; a horizontal or
// vertical group only gives its children a plain slot (RectTransform.rect, for hit-testing); nothing else is laid out.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class LayoutElement : UIBehaviour
    {
        public bool ignoreLayout { get; set; }
        public float minWidth { get; set; } = -1f;
        public float minHeight { get; set; } = -1f;
        public float preferredWidth { get; set; } = -1f;
        public float preferredHeight { get; set; } = -1f;
        public float flexibleWidth { get; set; } = -1f;
        public float flexibleHeight { get; set; } = -1f;
    }

    public abstract class LayoutGroup : UIBehaviour
    {
        public RectOffset padding { get; set; } = new RectOffset();
        public TextAnchor childAlignment { get; set; } = TextAnchor.UpperLeft;
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }
        public bool childForceExpandWidth { get; set; } = true;
        public bool childForceExpandHeight { get; set; } = true;
        public bool childControlWidth { get; set; } = true;
        public bool childControlHeight { get; set; } = true;

        // ---- the plain layout: children one after another along the axis at their preferred sizes from the padding,
        // placed by childAlignment; across, the inner size when expanded (flexible), else the preferred size up to it.
        // Spare space along the axis is not handed out and nothing shrinks.

        internal static bool InLayout(RectTransform rt) =>
            rt.gameObject.activeSelf && !(rt.GetComponent<LayoutElement>() is LayoutElement le && le.enabled && le.ignoreLayout);

        int MainAxis => this is VerticalLayoutGroup ? 1 : 0;

        static float Preferred(RectTransform rt, int axis)
        {
            float min = 0f, pref = 0f;
            if (rt.GetComponent<Text>() is Text t && t.enabled) pref = axis == 0 ? t.preferredWidth : t.preferredHeight;
            if (rt.GetComponent<HorizontalOrVerticalLayoutGroup>() is HorizontalOrVerticalLayoutGroup g && g.enabled) pref = g.Size(axis);
            if (rt.GetComponent<LayoutElement>() is LayoutElement le && le.enabled)
            {
                float m = axis == 0 ? le.minWidth : le.minHeight, p = axis == 0 ? le.preferredWidth : le.preferredHeight;
                if (m >= 0f) min = m;
                if (p >= 0f) pref = p;
            }
            return Mathf.Max(min, pref);
        }

        bool Controls(int axis) => axis == 0 ? childControlWidth : childControlHeight;
        float ChildSize(RectTransform rt, int axis) => Controls(axis) ? Preferred(rt, axis) : rt.sizeDelta[axis];
        float Pad(int axis) => axis == 0 ? padding.horizontal : padding.vertical;

        System.Collections.Generic.List<RectTransform> Children()
        {
            var list = new System.Collections.Generic.List<RectTransform>();
            for (int i = 0; i < transform.childCount; i++)
                if (transform.GetChild(i) is RectTransform c && InLayout(c)) list.Add(c);
            return list;
        }

        // The group's preferred size on an axis: the children's sizes summed along its axis, the largest across.
        internal float Size(int axis)
        {
            var kids = Children();
            float n = 0f;
            foreach (var c in kids) n = axis == MainAxis ? n + ChildSize(c, axis) : Mathf.Max(n, ChildSize(c, axis));
            if (axis == MainAxis && kids.Count > 1) n += spacing * (kids.Count - 1);
            return n + Pad(axis);
        }

        internal Rect Slot(RectTransform child, Vector2 size)
        {
            int main = MainAxis, cross = 1 - main;
            var kids = Children();
            int index = kids.IndexOf(child);
            float total = spacing * Mathf.Max(0, kids.Count - 1), before = 0f;
            for (int i = 0; i < kids.Count; i++)
            {
                float s = ChildSize(kids[i], main);
                if (i < index) before += s + spacing;
                total += s;
            }
            Vector2 align = new Vector2((int)childAlignment % 3 * 0.5f, 1f - (int)childAlignment / 3 * 0.5f);   // 0 left/bottom, 1 right/top
            Vector2 r = default, pos = default;

            // along: from the left (horizontal) or the top (vertical)
            r[main] = ChildSize(child, main);
            float spare = size[main] - Pad(main) - total;
            if (main == 0) pos.x = padding.left + spare * align.x + before;
            else pos.y = size.y - padding.top - spare * (1f - align.y) - before - r.y;

            // across
            float inner = size[cross] - Pad(cross);
            var le = child.GetComponent<LayoutElement>();
            float flex = le != null && le.enabled ? (cross == 0 ? le.flexibleWidth : le.flexibleHeight) : -1f;
            bool expand = cross == 0 ? childForceExpandWidth : childForceExpandHeight;
            r[cross] = Controls(cross) ? (expand || flex > 0f ? inner : Mathf.Min(inner, Preferred(child, cross))) : child.sizeDelta[cross];
            pos[cross] = (cross == 0 ? padding.left : padding.bottom) + (inner - r[cross]) * align[cross];
            return new Rect(pos, r);
        }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class ContentSizeFitter : UIBehaviour
    {
        /// <summary>
        /// Lacks MinSize, which Unity has as value 1.
        /// </summary>
        public enum FitMode { Unconstrained = 0, PreferredSize = 2 }
        /// <summary>
        /// Only kept: nothing is resized, while Unity's fitter sets the height to the preferred
        /// one; Unity also has horizontalFit.
        /// </summary>
        public FitMode verticalFit { get; set; }
    }

    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        /// <summary>
        /// Lacks ConstantPhysicalSize, Unity's third mode (value 2).
        /// </summary>
        public enum ScaleMode { ConstantPixelSize = 0, ScaleWithScreenSize = 1 }
        public enum ScreenMatchMode { MatchWidthOrHeight = 0, Expand = 1, Shrink = 2 }

        public ScaleMode uiScaleMode { get; set; } = ScaleMode.ConstantPixelSize;
        public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);
        public ScreenMatchMode screenMatchMode { get; set; } = ScreenMatchMode.MatchWidthOrHeight;
        public float matchWidthOrHeight { get; set; }
        public float scaleFactor { get; set; } = 1f;

        // Each frame, as Unity does, gives its canvas the scale for the screen.
        internal override void EngineUpdate()
        {
            var canvas = GetComponent<Canvas>();
            if (canvas == null) return;
            double s = scaleFactor;
            if (uiScaleMode == ScaleMode.ScaleWithScreenSize && referenceResolution.x > 0f && referenceResolution.y > 0f)
            {
                double w = Screen.width / (double)referenceResolution.x, h = Screen.height / (double)referenceResolution.y;
                double m = System.Math.Clamp(matchWidthOrHeight, 0f, 1f);
                s = screenMatchMode == ScreenMatchMode.Expand ? System.Math.Min(w, h)
                  : screenMatchMode == ScreenMatchMode.Shrink ? System.Math.Max(w, h)
                  : System.Math.Pow(2, System.Math.Log2(w) * (1 - m) + System.Math.Log2(h) * m);
            }
            canvas.scaleFactor = (float)s;
        }
    }

    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster { }

    public class Mask : UIBehaviour
    {
        public bool showMaskGraphic { get; set; } = true;
        public Graphic graphic => GetComponent<Graphic>();
    }

    public abstract class BaseMeshEffect : UIBehaviour { }

    public class Shadow : BaseMeshEffect
    {
        public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);
        public Vector2 effectDistance { get; set; } = new Vector2(1f, -1f);
    }

    public class Outline : Shadow { }
}
