/*
 * Builds a pannable, zoomable map panel at runtime. A masked view holds a content rect with the
 * map texture layers, and a sibling overlay holds markers, labels, blips and a pool of route
 * segments that are placed each frame. Pan and zoom live in two fields, _pan in view pixels and
 * _zoom as a multiplier of _base, and every marker is placed through ToView so it follows the same
 * transform as the image. Drag, scroll and the sidebar buttons change those fields and then call
 * Clamp. A click turns the pointer back into map uv to set or remove the shared MapData waypoint
 * and refresh the route.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DalriVan
{
    /// <summary>
    /// Full screen-ish map (key M). Real world image with pan + zoom + markers + legend.
    /// Drag with the mouse, scroll to zoom, click to set a waypoint.
    /// </summary>
    public class MapView : MonoBehaviour, IDragHandler, IBeginDragHandler, IScrollHandler, IPointerClickHandler
    {
        public PlayerController player;

        RectTransform _view;          // the visible square (clips content)
        RectTransform _content;       // the actual map image (pan/zoom target)
        /// <summary>
        /// Overlay is a child of _view beside _content, not inside it, so markers are not scaled
        /// with the image; their positions come from ToView instead.
        /// </summary>
        RectTransform _overlay;
        RawImage _img;

        /// <summary>
        /// Multiplier on _base, kept between 1 and the limit in ZoomBy; at 1 the whole map fits in
        /// 540 px on its longer side.
        /// </summary>
        float _zoom = 1f;
        Vector2 _pan;                 // content position inside view
        /// <summary>
        /// Set when a drag starts so that the click ending the drag can be told apart from a real
        /// click; cleared in OnPointerClick.
        /// </summary>
        bool _dragged;
        Text _info;
        RectTransform _me, _wp, _obj;
        RawImage _regionImg, _hubImg;
        Transform _travelList;
        /// <summary>
        /// Map size in view pixels at zoom 1. It stays zero until Start runs, and Update and
        /// OnPointerClick return early while it is zero.
        /// </summary>
        Vector2 _base;
        /// <summary>
        /// Fixed pool of 600 segments made in Start; Update draws at most this many segments of the
        /// route.
        /// </summary>
        readonly List<RectTransform> _routeSegs = new List<RectTransform>();
        /// <summary>
        /// Each blip pairs an icon with a callback that returns the tracked object's world
        /// position, or null to hide the icon.
        /// </summary>
        readonly List<(Image img, System.Func<Vector3?> target)> _blips = new List<(Image, System.Func<Vector3?>)>();
        /// <summary>
        /// showAt is the smallest _zoom at which the label or icon is shown.
        /// </summary>
        readonly List<(RectTransform rt, Vector3 pos, float showAt)> _labels = new List<(RectTransform, Vector3, float)>();

        void Start()
        {
            // pogled lijevo od legende: hvata klik, prevlačenje i točkić, reže kartu
            _view = UiKit.Rect(transform, "pogled", Vector2.zero, Vector2.one, Vector2.zero, new Vector2(-260, 0));
            // The Image gives the view a raycast target for drag, scroll and click, and the Mask
            // clips both the content and the overlay to the view rect.
            _view.gameObject.AddComponent<Image>().color = new Color(0.05f, 0.06f, 0.05f);
            _view.gameObject.AddComponent<Mask>();
            _content = UiKit.Rect(_view, "karta", new Vector2(.5f, .5f), new Vector2(.5f, .5f), Vector2.zero, Vector2.zero);
            _img = _content.gameObject.AddComponent<RawImage>();
            // The map image does not take raycasts, so pointer events hit the view's Image and
            // bubble up to this component's handlers.
            _img.raycastTarget = false;
            _regionImg = MapData.Layer(_content, "regija");
            _hubImg = MapData.Layer(_content, "pocetna_zona");
            _overlay = UiKit.Full(_view, "oznake");
            var w = MapData.World;
            // The longer world side is scaled to 540 px and the aspect ratio is kept. Example: a
            // 2000 x 1000 m world gives a factor of 0.27, so _base = (540, 270).
            _base = new Vector2(w.width, w.height) * (540f / Mathf.Max(w.width, w.height));

            for (int i = 0; i < 600; i++)
            {
                var seg = UiKit.Rect(_overlay, "ruta", Vector2.zero, Vector2.zero, Vector2.zero, Vector2.zero);
                seg.gameObject.AddComponent<Image>().raycastTarget = false;
                seg.gameObject.SetActive(false);
                _routeSegs.Add(seg);
            }

            // natpis se vidi od zuma pri kojem mjesto od `metres` zauzme `px` piksela
            float ShowAt(float metres, float px) => Mathf.Max(1f, px / (metres * _base.x / w.width));
            void Name(string text, Vector3 pos, float showAt)
            {
                var t = UiKit.Label(_overlay, text, 14, UiKit.TextC, TextAnchor.MiddleCenter);
                t.gameObject.AddComponent<Shadow>().effectColor = Color.black;
                t.rectTransform.sizeDelta = new Vector2(200, 22);
                _labels.Add((t.rectTransform, pos, showAt));
            }
            for (int i = 0; i < MapData.Areas.Length; i++)
            {
                var (name, r) = MapData.Areas[i];
                // Area names that MapData.Known rejects are shown as "???"; the rect centre's x
                // and y become world x and z.
                Name(MapData.Known(name, i) ? name : "???", new Vector3(r.center.x, 0, r.center.y), ShowAt(r.width, 20f));
            }
            if (OpenWorld.I != null)
                foreach (var t in OpenWorld.I.Towns) Name(t.name, new Vector3(t.c.x, t.baseH, t.c.y), ShowAt(t.R * 2f, 20f));
            // Only kinds listed in Poi.Shown get an icon: a diamond with the kind's letter, shown
            // once 100 m covers 30 px.
            foreach (var p in Poi.All().Where(x => Poi.Shown.Contains(x.kind)))
            {
                var ic = MapData.Icon(_overlay, MapData.Diamond, Poi.Col(p.kind), 18, "mjesto");
                var l = (RectTransform)UiKit.Label(ic.transform, Poi.Letter(p.kind), 9, Color.black, TextAnchor.MiddleCenter).transform;
                l.anchorMin = Vector2.zero; l.anchorMax = Vector2.one; l.offsetMin = l.offsetMax = Vector2.zero;
                _labels.Add((ic.rectTransform, p.pos, ShowAt(100f, 30f)));
            }

            // prijatelji i predmeti prate svoje objekte
            foreach (var n in FindObjectsByType<NpcBase>().Where(MapData.IsFriend))
                _blips.Add((MapData.Icon(_overlay, MapData.Circle, MapData.Friend, 12, "prijatelj"), () => n ? n.transform.position : (Vector3?)null));
            foreach (var k in Interactable.All.OfType<Pickup>())
                _blips.Add((MapData.Icon(_overlay, MapData.Diamond, new Color(0.95f, 0.85f, 0.3f), 11, "predmet"),
                    () => k && k.gameObject.activeInHierarchy ? k.transform.position : (Vector3?)null));

            // Made after the labels and blips so these draw above them; _me is also moved to the
            // end each frame.
            _wp = MapData.Icon(_overlay, MapData.Circle, MapData.RouteWaypoint, 16, "marker").rectTransform;
            _obj = MapData.Icon(_overlay, MapData.Star, MapData.RouteObjective, 24, "cilj").rectTransform;
            _me = MapData.Icon(_overlay, MapData.Arrow, Color.white, 22, "ja").rectTransform;
            BuildSidebar();
        }

        /// <summary>
        /// Builds a 240 px wide strip on the right edge, which the view leaves free by stopping 260
        /// px short. It holds legend rows, the info text, the hints, the zoom buttons and, in the
        /// open world, the fast-travel list.
        /// </summary>
        void BuildSidebar()
        {
            var side = UiKit.Rect(transform, "legenda", new Vector2(1, 0), new Vector2(1, 1),
                new Vector2(-250, 10), new Vector2(-10, -10));
            side.gameObject.AddComponent<Image>().color = new Color(0, 0, 0, 0.62f);
            var box = UiKit.VBox(side, 6, 12);
            var boxRt = (RectTransform)box.transform;
            boxRt.anchorMin = Vector2.zero; boxRt.anchorMax = Vector2.one;
            boxRt.offsetMin = boxRt.offsetMax = Vector2.zero;
            box.childControlWidth = true; box.childForceExpandWidth = true;

            UiKit.Label(box.transform, "LEGENDA", 18, UiKit.Red);
            Legend(box.transform, MapData.Arrow, Color.white, "Ti (Mirza)");
            Legend(box.transform, MapData.Star, MapData.RouteObjective, "Cilj misije");
            Legend(box.transform, MapData.Circle, MapData.RouteWaypoint, "Tvoj marker");
            Legend(box.transform, MapData.Circle, MapData.Friend, "Prijatelj");
            Legend(box.transform, MapData.Diamond, new Color(0.95f, 0.85f, 0.3f), "Predmet");
            Legend(box.transform, MapData.Dot, MapData.EnemyC, "Stražar (na radaru)");
            // One row per shown kind, with the same letter and colour as the map icons.
            foreach (var k in Poi.Shown)
                Legend(box.transform, MapData.Diamond, Poi.Col(k), Poi.Letter(k) + " · " + Poi.Label(k));
            UiKit.Label(box.transform, "", 6);

            // Empty here; Update rewrites it every frame.
            _info = UiKit.Label(box.transform, "", 15, UiKit.TextC);
            UiKit.Label(box.transform, "", 6);
            UiKit.Label(box.transform,
                Settings.IsMobile
                    ? "Prevuci: pomjeri\nDugmad: zum\nDodir: postavi / ukloni marker"
                    : "Točkić ili + −: zum\nPrevuci mišem: pomjeri\nKlik: postavi / ukloni marker\nM: zatvori",
                14, UiKit.Muted);
            var zoomRow = UiKit.HBox(box.transform, 6);
            // Vector2.zero is the point _pan is measured from, so these buttons zoom about the
            // point that _pan places at the view's origin.
            UiKit.Btn(zoomRow.transform, "+", () => ZoomBy(1.35f, Vector2.zero), 60, 40, 24);
            UiKit.Btn(zoomRow.transform, "−", () => ZoomBy(1f / 1.35f, Vector2.zero), 60, 40, 24);
            UiKit.Btn(zoomRow.transform, "◎", CenterOnPlayer, 60, 40, 20);
            // The route is refreshed with true right after the waypoint is cleared so it is
            // recomputed at once.
            UiKit.Btn(box.transform, "Ukloni marker", () => { MapData.HasWaypoint = false;
                MapData.UpdateRoute(player.transform.position, true); }, 200, 36, 15);
            if (OpenWorld.I != null)
            {
                // Fast travel exists only when OpenWorld.I is set; its list starts hidden and
                // ToggleTravel opens it.
                UiKit.Btn(box.transform, "Brzo putovanje ▾", ToggleTravel, 200, 36, 15);
                _travelList = UiKit.ScrollArea(box.transform, 230);
                _travelList.parent.gameObject.SetActive(false);
            }
        }

        // Fast travel: list the start hall and every discovered town.
        void ToggleTravel()
        {
            // Each time the list opens it is cleared and rebuilt, so towns found since the last
            // opening appear.
            if (_travelList == null) return;
            var go = _travelList.parent.gameObject;
            bool b = !go.activeSelf;
            go.SetActive(b);
            if (!b) return;
            UiKit.Clear(_travelList);
            var w = OpenWorld.I;
            // The start hall is always listed, at a fixed world point.
            UiKit.Btn(_travelList, "Stara Hala (početak)", () => Travel(new Vector3(-3f, 0.1f, 31f), "Stara Hala"), 190, 32, 14);
            int n = 0;
            // Only discovered towns are listed, sorted by kind in descending order and then by
            // name; n counts them so the hint below shows when none are found.
            foreach (var t in w.Towns.Where(t => GameState.Discovered.Contains(t.name)).OrderByDescending(t => t.kind).ThenBy(t => t.name))
            {
                var town = t; n++;
                UiKit.Btn(_travelList, t.name + " (" + t.KindName.ToLowerInvariant() + ")",
                    () => Travel(w.TownTravelPoint(town), town.name), 190, 32, 14);
            }
            if (n == 0) UiKit.Label(_travelList, "Još nisi otkrio nijedno naselje. Pronađi ih putevima, pa se ovdje vraćaj brzo.", 13, UiKit.Muted);
        }
        void Travel(Vector3 pos, string name)
        {
            // The HUD is closed only when FastTravel reports success and a GameController instance
            // exists.
            if (OpenWorld.I.FastTravel(pos, name))
                if (GameController.I) GameController.I.hud.Close(true);
        }

        void Legend(Transform parent, Sprite s, Color c, string text)
        {
            var row = UiKit.HBox(parent, 8);
            // The host's LayoutElement keeps each icon in a 20 px slot inside the row.
            var iconHost = new GameObject("ik", typeof(RectTransform));      // fixed-size host
            iconHost.transform.SetParent(row.transform, false);
            var le = iconHost.AddComponent<LayoutElement>();
            le.preferredWidth = 20; le.preferredHeight = 20;
            MapData.Icon(iconHost.transform, s, c, 16, "ikona");
            UiKit.Label(row.transform, text, 15, UiKit.TextC);
        }

        void CenterOnPlayer()
        {
            // Negates the player's pixel offset from the map centre so the player lands where
            // _pan's origin is. Example: uv (0.75, 0.5), _base (540, 270), zoom 2 gives _pan =
            // (-270, 0), and Clamp may then limit it.
            if (player) _pan = -(MapData.ToUv(player.transform.position) - new Vector2(0.5f, 0.5f)) * _base * _zoom;
            Clamp();
        }

        // ------- pan / zoom -------
        public void OnBeginDrag(PointerEventData e) => _dragged = true;
        /// <summary>
        /// Dividing by the canvas scaleFactor turns screen pixels into canvas units, so the map
        /// moves with the pointer.
        /// </summary>
        public void OnDrag(PointerEventData e) { _pan += e.delta / GetComponentInParent<Canvas>().scaleFactor; Clamp(); }

        public void OnScroll(PointerEventData e)
        {
            // lp is the pointer in view-local coordinates and becomes the point the zoom is
            // anchored on.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(_view, e.position, e.pressEventCamera, out var lp);
            ZoomBy(e.scrollDelta.y > 0 ? 1.2f : 1f / 1.2f, lp);
        }

        /// <summary>
        /// Clamps the new zoom and then recomputes f as the ratio actually applied, so scaling _pan
        /// about `around` keeps the map point under `around` in place. Example: _zoom 1 and f 1.35
        /// with _pan (100, 0) around zero give (135, 0); already at the limit, f becomes 1 and _pan
        /// does not change.
        /// </summary>
        void ZoomBy(float f, Vector2 around)
        {
            // The open world is much bigger than the old park, so it allows a much deeper zoom-in.
            float maxZoom = OpenWorld.I != null ? 160f : 7f;
            float z = Mathf.Clamp(_zoom * f, 1f, maxZoom);
            f = z / _zoom;
            _pan = around + (_pan - around) * f;
            _zoom = z;
            Clamp();
        }

        void Clamp()
        {
            Vector2 size = _base * _zoom;
            Vector2 view = _view.rect.size;
            // Lets the content go 60 px past each view edge. Example: 540 px content in an 800 px
            // view gives -70, which becomes 0, so the map is held centred; 1080 px content gives
            // 200.
            float mx = Mathf.Max(0, (size.x - view.x) / 2 + 60);
            float my = Mathf.Max(0, (size.y - view.y) / 2 + 60);
            _pan = new Vector2(Mathf.Clamp(_pan.x, -mx, mx), Mathf.Clamp(_pan.y, -my, my));
        }

        // ------- click: set / remove waypoint -------
        public void OnPointerClick(PointerEventData e)
        {
            // The click that ends a drag clears the flag, and it is discarded only if the event
            // still reports dragging.
            if (_dragged) { _dragged = false; if (e.dragging) return; }
            if (_base == Vector2.zero) return;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(_view, e.position, e.pressEventCamera, out var lp);
            // Inverse of ToView: lp equal to _pan gives uv (0.5, 0.5), the map centre.
            Vector2 uv = (lp - _pan) / (_base * _zoom) + new Vector2(0.5f, 0.5f);
            // Clicks outside the image area are ignored.
            if (uv.x < 0 || uv.y < 0 || uv.x > 1 || uv.y > 1) return;
            Vector3 world = MapData.FromUv(uv);

            // A click within 18 view pixels of the current waypoint removes it; any other click
            // sets or moves it.
            if (MapData.HasWaypoint && Vector2.Distance(ToView(MapData.Waypoint), lp) < 18f)
            {
                MapData.HasWaypoint = false;
                GameState.Say("Marker uklonjen.");
            }
            else
            {
                // Snap to whatever surface is under the click; fall back to the terrain height.
                if (Physics.Raycast(world + Vector3.up * 600f, Vector3.down, out var hit, 1200f, ~0, QueryTriggerInteraction.Ignore))
                    world.y = hit.point.y;
                else if (OpenWorld.I != null)
                    world.y = OpenWorld.I.Height(world.x, world.z);
                MapData.Waypoint = world;
                MapData.HasWaypoint = true;
                GameState.Say("Marker postavljen — prati ljubičastu rutu.");
                Audio.I.Play("klik", 0.6f);
            }
            // Passes true so the route is recomputed at once for the changed waypoint.
            if (player) MapData.UpdateRoute(player.transform.position, true);
        }

        /// <summary>
        /// Offset from the map centre in uv, times the current content size, plus _pan; the same
        /// transform Update applies to _content.
        /// </summary>
        Vector2 ToView(Vector3 world) => _pan + (MapData.ToUv(world) - new Vector2(0.5f, 0.5f)) * _base * _zoom;

        void Update()
        {
            if (_base == Vector2.zero || _content == null) return;
            _content.sizeDelta = _base * _zoom;
            _content.anchoredPosition = _pan;
            MapData.UpdateLayers(_img, _regionImg, _hubImg);

            foreach (var (img, target) in _blips)
            {
                if (img == null) continue;
                // A null result hides the blip for this frame; it reappears when the callback
                // returns a position again.
                var t = target();
                img.gameObject.SetActive(t != null);
                if (t != null) img.rectTransform.anchoredPosition = ToView(t.Value);
            }

            // Labels show only when zoomed in far enough.
            foreach (var (rt, pos, showAt) in _labels)
            {
                bool show = _zoom >= showAt;
                // SetActive is called only when the state changes.
                if (rt.gameObject.activeSelf != show) rt.gameObject.SetActive(show);
                if (show) rt.anchoredPosition = ToView(pos);
            }

            if (player)
            {
                // The per-frame refresh passes false, while the click handler and the remove
                // button pass true after they change the waypoint.
                MapData.UpdateRoute(player.transform.position, false);
                _me.anchoredPosition = ToView(player.transform.position);
                _me.localRotation = Quaternion.Euler(0, 0, MapData.MapAngle(player.transform.forward));
            }

            _wp.gameObject.SetActive(MapData.HasWaypoint);
            if (MapData.HasWaypoint) _wp.anchoredPosition = ToView(MapData.Waypoint);

            // label is kept for the info text below.
            bool hasObj = MapData.ObjectivePosition(out Vector3 op, out string label);
            _obj.gameObject.SetActive(hasObj);
            if (hasObj) _obj.anchoredPosition = ToView(op);

            // route line preview (waypoint or objective colour)
            var c = MapData.RouteToWaypoint ? MapData.RouteWaypoint : MapData.RouteObjective;
            // N route points make N - 1 segments, capped at the pool size. An empty route gives
            // -1, so every segment is hidden.
            int usedR = Mathf.Min(MapData.Route.Count - 1, _routeSegs.Count);
            for (int i = 0; i < _routeSegs.Count; i++)
            {
                var seg = _routeSegs[i];
                if (i < usedR)
                {
                    seg.gameObject.SetActive(true);
                    MapData.Segment(seg, ToView(MapData.Route[i]), ToView(MapData.Route[i + 1]), 5f);
                    seg.GetComponent<Image>().color = c;
                }
                else seg.gameObject.SetActive(false);
            }
            // Moves the player arrow to the end of the overlay so it draws above every other
            // marker.
            _me.SetAsLastSibling();
            if (_info)
            {
                string here = player ? MapData.LocationName(player.transform.position) : "—";
                float dist = 0; // total route length, km when far
                // Adds up straight-line distances between consecutive route points.
                for (int i = 0; i + 1 < MapData.Route.Count; i++) dist += Vector3.Distance(MapData.Route[i], MapData.Route[i + 1]);
                _info.text = "<b>Lokacija:</b> " + here
                           + "\n<b>Cilj:</b> " + (hasObj ? label : "—")
                           + "\n"
                           + (MapData.Route.Count > 1 ? (dist > 1500 ? $"<b>Ruta:</b> {dist / 1000f:0.0} km" : $"<b>Ruta:</b> {dist:0} m") : "")
                           + (OpenWorld.I != null ? $"\n<b>Otkriveno:</b> {OpenWorld.I.Towns.Count(t => GameState.Discovered.Contains(t.name))}/{OpenWorld.I.Towns.Count} naselja" : "");
                _info.supportRichText = true;
            }
        }
    }
}
