// Stand-in for the Unity engine: Canvas, CanvasGroup, RenderMode and RectOffset.
namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, WorldSpace = 2 }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode = RenderMode.ScreenSpaceOverlay;
        public int sortingOrder;
        public float scaleFactor = 1f;

        Canvas Parent() { var p = transform.parent; return p != null ? p.GetComponentInParent<Canvas>() : null; }
        public bool isRootCanvas => Parent() == null;
        public Canvas rootCanvas { get { var c = this; Canvas p; while ((p = c.Parent()) != null) c = p; return c; } }
    }

    public sealed class CanvasGroup : Behaviour
    {
        /// <summary>
        /// Only stored here; in Unity it fades every graphic under the group.
        /// </summary>
        public float alpha = 1f;
        public bool interactable = true;
        public bool blocksRaycasts = true;
        public bool ignoreParentGroups;
    }

    public class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom)
        { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
        public int horizontal => left + right;
        public int vertical => top + bottom;
        public override string ToString() => $"RectOffset (l:{left} r:{right} t:{top} b:{bottom})";
    }
}
