// Stand-in for the Unity engine: UnityEngine.EventSystems (EventSystem, input modules, pointer events, handlers).
// The current EventSystem sends the mouse's click, drag and scroll to the topmost raycast-target Graphic under the
// mouse (by its RectTransform's screen rect) and up to the object that handles them.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public class EventSystem : UIBehaviour
    {
        static EventSystem _current;
        public static EventSystem current
        {
            get { if (_current == null) _current = FindAnyObjectByType<EventSystem>(); return _current; }
            set { _current = value; }
        }

        public int pixelDragThreshold = 10;
        public GameObject currentSelectedGameObject { get; private set; }

        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;
        /// <summary>
        /// The pointer data is ignored and only the field changes, with no deselect or select
        /// events sent; Unity sends OnDeselect to the old selection and OnSelect to the new one.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer) => currentSelectedGameObject = selected;
        public bool IsPointerOverGameObject() => Mouse.current != null && Hits(Mouse.current.position.ReadValue()).Count > 0;
        /// <summary>
        /// The pointer id is ignored and the mouse is tested instead; Unity checks the pointer with
        /// that id.
        /// </summary>
        public bool IsPointerOverGameObject(int pointerId) => IsPointerOverGameObject();

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            // Only gameObject, screenPosition and index are filled, so distance, depth and
            // sortingOrder stay 0; Unity's raycasters fill them and sort the results.
            foreach (var go in Hits(eventData.position))
                raycastResults.Add(new RaycastResult { gameObject = go, screenPosition = eventData.position, index = raycastResults.Count });
        }

        // Active, enabled raycast-target Graphics of canvases with a GraphicRaycaster whose screen rect holds the point,
        // inside every Mask above them and under no CanvasGroup that blocks raycasts; topmost (drawn last) first.
        static List<GameObject> Hits(Vector2 point)
        {
            var hits = new List<GameObject>();
            foreach (var (go, _) in Engine.DrawOrder())
            {
                var g = go.GetComponent<UI.Graphic>();
                if (g == null || !g.enabled || !g.raycastTarget || !(go.transform is RectTransform rt) || !rt.ScreenRect().Contains(point)) continue;
                var root = g.canvas != null ? g.canvas.rootCanvas : null;
                if (root == null || !(root.GetComponent<UI.GraphicRaycaster>() is UI.GraphicRaycaster gr) || !gr.enabled) continue;
                bool ok = true;
                for (var t = go.transform; t != null && ok; t = t.parent)
                {
                    if (t.GetComponent<CanvasGroup>() is CanvasGroup cg && cg.enabled && !cg.blocksRaycasts) ok = false;
                    if (t.GetComponent<UI.Mask>() is UI.Mask m && m.enabled && t is RectTransform mr && !mr.ScreenRect().Contains(point)) ok = false;
                }
                if (ok) hits.Add(go);
            }
            hits.Reverse();
            return hits;
        }

        // The object from go up its parents with an active handler T, as ExecuteEvents.GetEventHandler.
        static GameObject Handler<T>(GameObject go) where T : class, IEventSystemHandler
        {
            for (var t = go != null ? go.transform : null; t != null; t = t.parent)
                foreach (var c in t.GetComponents<T>())
                    if (!(c is Behaviour b) || b.isActiveAndEnabled) return t.gameObject;
            return null;
        }

        static void Send<T>(GameObject go, Action<T> call) where T : class, IEventSystemHandler
        {
            if (go == null) return;
            foreach (var c in go.GetComponents<T>())
                if (!(c is Behaviour b) || b.isActiveAndEnabled)
                {
                    try { call(c); }
                    catch (Exception e) { Engine.ReportException(e); }
                }
        }

        PointerEventData _pointer;

        // The left mouse button: pressed over a handler, a click when released over the same one; held and moved past
        // pixelDragThreshold, begin drag and drag; the wheel scrolls what is under the mouse.
        internal override void EngineUpdate()
        {
            var m = Mouse.current;
            if (m == null || current != this) return;
            var e = _pointer ??= new PointerEventData(this) { button = PointerEventData.InputButton.Left };
            e.position = m.position.ReadValue();
            e.delta = m.delta.ReadValue();
            e.scrollDelta = m.scroll.ReadValue();
            var b = m.leftButton;
            if (!b.wasPressedThisFrame && !b.wasReleasedThisFrame && e.scrollDelta == Vector2.zero && !(b.isPressed && e.pointerDrag != null && e.delta != Vector2.zero)) return;
            var hits = Hits(e.position);
            var over = hits.Count > 0 ? hits[0] : null;
            e.pointerEnter = over;
            e.pointerCurrentRaycast = new RaycastResult { gameObject = over, screenPosition = e.position };

            if (b.wasPressedThisFrame)
            {
                e.pressPosition = e.position;
                e.pointerPressRaycast = e.pointerCurrentRaycast;
                e.pointerPress = Handler<IPointerClickHandler>(over);
                e.pointerDrag = Handler<IDragHandler>(over);
                e.eligibleForClick = true;
                e.dragging = false;
            }
            if (b.isPressed && e.pointerDrag != null && e.delta != Vector2.zero)
            {
                if (!e.dragging && (!e.useDragThreshold || (e.position - e.pressPosition).sqrMagnitude >= pixelDragThreshold * pixelDragThreshold))
                {
                    Send<IBeginDragHandler>(e.pointerDrag, h => h.OnBeginDrag(e));
                    e.dragging = true;
                }
                if (e.dragging) Send<IDragHandler>(e.pointerDrag, h => h.OnDrag(e));
            }
            if (b.wasReleasedThisFrame)
            {
                if (e.pointerPress != null && e.eligibleForClick && Handler<IPointerClickHandler>(over) == e.pointerPress)
                {
                    // Always 1 here; Unity raises clickCount for each further click that comes
                    // soon after the last one.
                    e.clickCount = 1;
                    e.clickTime = Time.unscaledTime;
                    Send<IPointerClickHandler>(e.pointerPress, h => h.OnPointerClick(e));
                }
                if (e.dragging) Send<IEndDragHandler>(e.pointerDrag, h => h.OnEndDrag(e));
                e.pointerPress = e.pointerDrag = null;
                e.dragging = e.eligibleForClick = false;
            }
            if (e.scrollDelta != Vector2.zero) Send<IScrollHandler>(Handler<IScrollHandler>(over), h => h.OnScroll(e));
        }
    }

    public abstract class BaseInputModule : UIBehaviour { }

    public abstract class BaseRaycaster : UIBehaviour { }

    public abstract class AbstractEventData
    {
        protected bool m_Used;
        public virtual void Reset() => m_Used = false;
    }

    public class BaseEventData : AbstractEventData
    {
        readonly EventSystem _system;
        public BaseEventData(EventSystem eventSystem) { _system = eventSystem; }
    }

    public class PointerEventData : BaseEventData
    {
        /// <summary>
        /// Only Left here; Unity also has Right and Middle.
        /// </summary>
        public enum InputButton { Left = 0 }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public GameObject pointerEnter;
        public GameObject pointerPress;
        public GameObject pointerDrag;
        public RaycastResult pointerCurrentRaycast;
        public RaycastResult pointerPressRaycast;
        public bool eligibleForClick;
        public Vector2 position;
        public Vector2 delta;
        public Vector2 pressPosition;
        public float clickTime;
        public int clickCount;
        public Vector2 scrollDelta;
        public bool useDragThreshold = true;
        public bool dragging;
        public InputButton button;
        /// <summary>
        /// Always null here; in Unity it is the event camera of the press raycast's raycaster,
        /// which is null for a screen-space overlay canvas.
        /// </summary>
        public Camera pressEventCamera => null;
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
        public float distance;
        public float index;
        public int depth;
        public int sortingOrder;
        public Vector2 screenPosition;
    }

    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IScrollHandler : IEventSystemHandler { void OnScroll(PointerEventData eventData); }
}

namespace UnityEngine.InputSystem.UI
{
    // The Input System's UI module; nothing to drive here (Engine.Click drives the UI).
    public class InputSystemUIInputModule : UnityEngine.EventSystems.BaseInputModule { }
}
