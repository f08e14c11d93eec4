// Stand-in for the Unity engine: RectTransform (anchors, pivot, offsets; rect from the anchors or the plain layout of
// its parent's layout group, a root canvas covers the screen) and RectTransformUtility.
using System;

namespace UnityEngine
{
    public sealed partial class RectTransform : Transform
    {
        Vector2 m_anchorMin = new Vector2(0.5f, 0.5f), m_anchorMax = new Vector2(0.5f, 0.5f);
        Vector2 m_anchoredPosition = Vector2.zero, m_sizeDelta = new Vector2(100f, 100f), m_pivot = new Vector2(0.5f, 0.5f);

        RectTransform() { }

        public Vector2 anchorMin { get => m_anchorMin; set { m_anchorMin = value; hasChanged = true; } }
        public Vector2 anchorMax { get => m_anchorMax; set { m_anchorMax = value; hasChanged = true; } }
        public Vector2 anchoredPosition { get => m_anchoredPosition; set { m_anchoredPosition = value; hasChanged = true; } }
        public Vector2 sizeDelta { get => m_sizeDelta; set { m_sizeDelta = value; hasChanged = true; } }
        public Vector2 pivot { get => m_pivot; set { m_pivot = value; hasChanged = true; } }

        public Vector2 offsetMin
        {
            get => m_anchoredPosition - Vector2.Scale(m_sizeDelta, m_pivot);
            set
            {
                Vector2 offset = value - offsetMin;
                sizeDelta = m_sizeDelta - offset;
                anchoredPosition = m_anchoredPosition + Vector2.Scale(offset, Vector2.one - m_pivot);
            }
        }

        public Vector2 offsetMax
        {
            get => m_anchoredPosition + Vector2.Scale(m_sizeDelta, Vector2.one - m_pivot);
            set
            {
                Vector2 offset = value - offsetMax;
                sizeDelta = m_sizeDelta + offset;
                anchoredPosition = m_anchoredPosition + Vector2.Scale(offset, m_pivot);
            }
        }

        /// <summary>Size of the parent's rect; a RectTransform with no RectTransform parent sits in the screen.</summary>
        Vector2 ParentSize => m_parent is RectTransform p ? p.rect.size : new Vector2(Screen.width, Screen.height);

        public Rect rect
        {
            get
            {
                Vector2 size = RootCanvas ? new Vector2(Screen.width, Screen.height) / CanvasScale : Place().size;
                return new Rect(-m_pivot.x * size.x, -m_pivot.y * size.y, size.x, size.y);
            }
        }

        /// <summary>A root screen-space canvas: its rect is the screen (in canvas units).</summary>
        bool RootCanvas => GetComponent<Canvas>() is Canvas c && c.isRootCanvas && c.renderMode != RenderMode.WorldSpace;

        /// <summary>Screen pixels per canvas unit: the root canvas's scaleFactor (1 outside a screen-space canvas).</summary>
        internal float CanvasScale
        {
            get
            {
                var c = GetComponentInParent<Canvas>();
                c = c != null ? c.rootCanvas : null;
                return c != null && c.renderMode != RenderMode.WorldSpace && c.scaleFactor > 0f ? c.scaleFactor : 1f;
            }
        }

        /// <summary>This rect in the parent's rect (canvas units, from its bottom-left corner): the slot of the parent's
        /// layout group when one places it, else from the anchors and offsets.</summary>
        Rect Place()
        {
            Vector2 ps = ParentSize;
            if (m_parent is RectTransform p && p.GetComponent<UI.HorizontalOrVerticalLayoutGroup>() is UI.HorizontalOrVerticalLayoutGroup g
                && g.enabled && UI.HorizontalOrVerticalLayoutGroup.InLayout(this))
                return g.Slot(this, ps);
            Vector2 min = Vector2.Scale(ps, m_anchorMin) + offsetMin, max = Vector2.Scale(ps, m_anchorMax) + offsetMax;
            return new Rect(min.x, min.y, max.x - min.x, max.y - min.y);
        }

        /// <summary>The rect in screen pixels (bottom-left origin), placed up to the screen; localScale and rotation are left out.</summary>
        internal Rect ScreenRect()
        {
            if (RootCanvas) return new Rect(0, 0, Screen.width, Screen.height);
            Rect pr = m_parent is RectTransform p ? p.ScreenRect() : new Rect(0, 0, Screen.width, Screen.height);
            Rect r = Place();
            float s = CanvasScale;
            return new Rect(pr.x + r.x * s, pr.y + r.y * s, r.width * s, r.height * s);
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            Rect r = ScreenRect();
            fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0); fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0);
            fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0); fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0);
        }

        internal void CopyRect(RectTransform o)
        {
            m_anchorMin = o.m_anchorMin; m_anchorMax = o.m_anchorMax; m_anchoredPosition = o.m_anchoredPosition;
            m_sizeDelta = o.m_sizeDelta; m_pivot = o.m_pivot;
        }
    }

    public static class RectTransformUtility
    {
        /// <summary>A screen point in the rect's local space (origin at its pivot), from its place worked out from the anchors.</summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (rect == null) return false;
            Rect r = rect.ScreenRect();
            Vector2 pivotPos = r.min + Vector2.Scale(r.size, rect.pivot);
            localPoint = (screenPoint - pivotPos) / rect.CanvasScale;
            return true;
        }
    }
}
