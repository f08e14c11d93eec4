// Stand-in for the Unity engine: RectTransform (anchors, pivot, offsets; rect from the anchors, no layout) and RectTransformUtility.
using System;

namespace UnityEngine
{
    public sealed partial class RectTransform : Transform
    {
        public enum Axis { Horizontal = 0, Vertical = 1 }
        public enum Edge { Left = 0, Right = 1, Top = 2, Bottom = 3 }

        Vector2 m_anchorMin = new Vector2(0.5f, 0.5f), m_anchorMax = new Vector2(0.5f, 0.5f);
        Vector2 m_anchoredPosition = Vector2.zero, m_sizeDelta = new Vector2(100f, 100f), m_pivot = new Vector2(0.5f, 0.5f);

        RectTransform() { }

        public Vector2 anchorMin { get => m_anchorMin; set { m_anchorMin = value; hasChanged = true; } }
        public Vector2 anchorMax { get => m_anchorMax; set { m_anchorMax = value; hasChanged = true; } }
        public Vector2 anchoredPosition { get => m_anchoredPosition; set { m_anchoredPosition = value; hasChanged = true; } }
        public Vector3 anchoredPosition3D
        {
            get => new Vector3(m_anchoredPosition.x, m_anchoredPosition.y, localPosition.z);
            set { anchoredPosition = new Vector2(value.x, value.y); var lp = localPosition; lp.z = value.z; localPosition = lp; }
        }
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
                Vector2 size = Vector2.Scale(ParentSize, m_anchorMax - m_anchorMin) + m_sizeDelta;
                return new Rect(-m_pivot.x * size.x, -m_pivot.y * size.y, size.x, size.y);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            int i = (int)axis;
            Vector2 ps = ParentSize;
            Vector2 sd = m_sizeDelta;
            if (i == 0) sd.x = size - ps.x * (m_anchorMax.x - m_anchorMin.x);
            else sd.y = size - ps.y * (m_anchorMax.y - m_anchorMin.y);
            sizeDelta = sd;
        }

        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
        {
            int axis = edge == Edge.Left || edge == Edge.Right ? 0 : 1;
            bool end = edge == Edge.Right || edge == Edge.Top;
            float a = end ? 1f : 0f;
            Vector2 aMin = m_anchorMin, aMax = m_anchorMax, ap = m_anchoredPosition, sd = m_sizeDelta;
            if (axis == 0) { aMin.x = a; aMax.x = a; sd.x = size; ap.x = end ? -inset - size * (1f - m_pivot.x) : inset + size * m_pivot.x; }
            else { aMin.y = a; aMax.y = a; sd.y = size; ap.y = end ? -inset - size * (1f - m_pivot.y) : inset + size * m_pivot.y; }
            anchorMin = aMin; anchorMax = aMax; sizeDelta = sd; anchoredPosition = ap;
        }

        public void ForceUpdateRectTransforms() { }

        /// <summary>The rect in screen pixels (bottom-left origin), from the anchors up to the screen; scale and rotation are left out.</summary>
        internal Rect ScreenRect()
        {
            Rect pr = m_parent is RectTransform p ? p.ScreenRect() : new Rect(0, 0, Screen.width, Screen.height);
            Vector2 min = pr.min + Vector2.Scale(pr.size, m_anchorMin) + offsetMin;
            Vector2 max = pr.min + Vector2.Scale(pr.size, m_anchorMax) + offsetMax;
            return new Rect(min.x, min.y, max.x - min.x, max.y - min.y);
        }

        public void GetLocalCorners(Vector3[] fourCornersArray)
        {
            Rect r = rect;
            fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0); fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0);
            fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0); fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0);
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
            localPoint = screenPoint - pivotPos;
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) => RectangleContainsScreenPoint(rect, screenPoint, null);
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
            => rect != null && rect.ScreenRect().Contains(screenPoint);
    }
}
