/*
 * Draws a circular radar that follows the player. Inside a circular mask, a content rect holds the
 * map layers and a pool of route segments; it is rotated with the camera and shifted so the player
 * sits at the centre. A separate blip layer outside the mask holds the arrow, the north marker,
 * the objective, the waypoint and pooled enemy and friend dots. The Start coroutine builds the UI,
 * waits for MapData.Snapshot, sizes the content to a fixed metres-per-radius scale and only then
 * sets _ready. Each Update builds a RadarFrame and places content with ToContent and blips with
 * ToRadar.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DalriVan
{
    /// <summary>
    /// Round radar in the bottom-left corner (top-left and smaller on mobile): the baked map
    /// texture inside a circular mask with the player arrow, objective, waypoint and route.
    /// </summary>
    public class Minimap : MonoBehaviour
    {
        public PlayerController player;
        RectTransform _root, _content, _blipLayer, _me, _obj, _wp, _north;
        RawImage _img, _regionImg, _hubImg;
        Text _street;
        CanvasGroup _cg;

        // Routes are drawn like the map: world positions -> radar pixels via a rotation.
        readonly List<RectTransform> _segs = new List<RectTransform>();
        /// <summary>
        /// Dots are drawn only within this radius less 4 px, and the objective and waypoint are
        /// clamped inside it.
        /// </summary>
        const float Radius = 105f;                       // visible radar radius, px

        float _friendT;
        readonly List<Image> _enemyPool = new List<Image>();
        readonly List<Image> _friendPool = new List<Image>();
        readonly List<NpcBase> _friends = new List<NpcBase>();

        /// <summary>
        /// Metres from the centre to the rim; with Radius 105 this gives about 1.91 px per metre.
        /// </summary>
        float MetersVisible = 55f;
        /// <summary>
        /// Set at the end of Start; Update does nothing before that.
        /// </summary>
        bool _ready;

        // Radar frame: map uv of the centre, pixels per metre, heading rotation and content size.
        struct RadarFrame
        {
            /// <summary>
            /// Map uv of the player, which is the radar centre.
            /// </summary>
            public Vector2 uv;
            public float pxPerM;
            /// <summary>
            /// Rotation by the negative camera yaw about z, applied to the content and to blip
            /// offsets.
            /// </summary>
            public Quaternion rot;
            /// <summary>
            /// Whole world size in radar pixels, used by ToContent.
            /// </summary>
            public Vector2 size;
        }

        public static Minimap Create(Transform hudRoot, PlayerController p)
        {
            // The component's Start coroutine builds all of its UI after this returns.
            var go = new GameObject("Minimapa", typeof(RectTransform));
            go.transform.SetParent(hudRoot, false);
            var m = go.AddComponent<Minimap>();
            m.player = p;
            return m;
        }

        IEnumerator Start()
        {
            _root = (RectTransform)transform;
            // On mobile the root is scaled by 0.75, so the 210 px radar takes about 158 canvas
            // units.
            float size = 210f;
            if (Settings.IsMobile)
            {
                // Clear of the action wheel, objective banner, wanted stars and HP/AP.
                _root.anchorMin = _root.anchorMax = new Vector2(0, 1);
                _root.pivot = new Vector2(0, 1);
                _root.anchoredPosition = new Vector2(16, -124);
                _root.localScale = Vector3.one * 0.75f;
            }
            else
            {
                _root.anchorMin = _root.anchorMax = new Vector2(0, 0);
                _root.pivot = new Vector2(0, 0);
                _root.anchoredPosition = new Vector2(18, 34);
            }
            _root.sizeDelta = new Vector2(size, size);

            // dark ring backing + clipped map
            MapData.Icon(transform, MapData.Circle, new Color(0, 0, 0, 0.75f), size + 10, "obrub");
            var clip = MapData.Icon(transform, MapData.Circle, Color.white, size, "maska");
            // The circle is used only as the clip shape and is not drawn; the background below
            // supplies the fill.
            clip.gameObject.AddComponent<Mask>().showMaskGraphic = false;
            MapData.Icon(clip.transform, MapData.Circle, new Color(0.12f, 0.16f, 0.11f), size, "pozadina");

            _content = UiKit.Rect(clip.transform, "sadrzaj", new Vector2(.5f, .5f), new Vector2(.5f, .5f), Vector2.zero, Vector2.zero);
            _img = _content.gameObject.AddComponent<RawImage>();
            _img.raycastTarget = false;
            _regionImg = MapData.Layer(_content, "regija");
            _hubImg = MapData.Layer(_content, "pocetna_zona");

            // 120 segments; routes with more points are drawn only up to this count.
            for (int i = 0; i < 120; i++)
            {
                var seg = UiKit.Rect(_content, "ruta", Vector2.zero, Vector2.zero, Vector2.zero, Vector2.zero);
                seg.gameObject.AddComponent<Image>().raycastTarget = false;
                seg.gameObject.SetActive(false);
                _segs.Add(seg);
            }
            // Child of the root rather than the mask, so blips are not clipped and stay upright
            // while the content rotates.
            _blipLayer = UiKit.Rect(transform, "oznake", new Vector2(.5f, .5f), new Vector2(.5f, .5f), Vector2.zero, Vector2.zero);
            // red ring around the radar
            MapData.Icon(transform, MapData.Ring, new Color(0.85f, 0.1f, 0.06f, 0.9f), size + 6, "prsten");
            _obj = MapData.Icon(_blipLayer, MapData.Star, MapData.RouteObjective, 18, "cilj").rectTransform;
            _wp = MapData.Icon(_blipLayer, MapData.Circle, MapData.RouteWaypoint, 13, "marker").rectTransform;
            _me = MapData.Icon(_blipLayer, MapData.Arrow, Color.white, 20, "ja").rectTransform;
            _north = MapData.Icon(_blipLayer, MapData.Circle, new Color(0.05f, 0.05f, 0.05f, 0.95f), 20, "sjever").rectTransform;
            var nl = (RectTransform)UiKit.Label(_north.transform, "S", 13, Color.white, TextAnchor.MiddleCenter).transform;
            nl.anchorMin = Vector2.zero; nl.anchorMax = Vector2.one; nl.offsetMax = nl.offsetMin = Vector2.zero;

            // current street under the radar
            _street = UiKit.Label(transform, "", 13, UiKit.TextC, TextAnchor.UpperCenter);
            var sr = (RectTransform)_street.transform;
            sr.anchorMin = new Vector2(0, 0); sr.anchorMax = new Vector2(1, 0);
            sr.pivot = new Vector2(.5f, 1); sr.sizeDelta = new Vector2(80, 20);
            sr.anchoredPosition = new Vector2(0, -2);
            _street.gameObject.AddComponent<Shadow>().effectColor = Color.black;

            // Builds the snapshot if it is missing, then polls each frame until it exists.
            if (MapData.Snapshot == null) yield return StartCoroutine(MapData.Build());
            while (MapData.Snapshot == null) yield return null;
            MapData.UpdateLayers(_img, _regionImg, _hubImg);
            // baked PNG may use another size: map world meters onto pixels ourselves
            _content.sizeDelta = new Vector2(MapData.World.width, MapData.World.height)
                                 * (Radius / MetersVisible);
            _ready = true;
        }

        Image Pool(List<Image> pool, int i, Color c, float size)
        {
            while (pool.Count <= i) pool.Add(MapData.Icon(_blipLayer, MapData.Dot, c, size, "tacka"));
            pool[i].gameObject.SetActive(true);
            return pool[i];
        }

        static Vector2 ToRadar(Vector3 w, ref RadarFrame f)
        {
            // uv difference times world size gives metres, then times pxPerM gives pixels, then it
            // is rotated. Example: a target 10 m east is about 19.1 px before rotation.
            Vector2 d = (MapData.ToUv(w) - f.uv) * new Vector2(MapData.World.width, MapData.World.height) * f.pxPerM;
            return (Vector2)(f.rot * (Vector3)d);
        }

        // Keeps a blip inside the radar circle, `margin` px from the rim.
        internal static Vector2 ClampToRim(Vector2 v, float margin)
        {
            // Vectors already inside Radius - margin are returned unchanged.
            if (!(v.magnitude > Radius - margin)) return v;
            // Example: Radius 105 and margin 9 move a point 300 px away to 96 px in the same
            // direction.
            return v.normalized * (Radius - margin);
        }

        /// <summary>
        /// Not rotated, because these offsets are used inside the content rect, which is rotated
        /// itself.
        /// </summary>
        static Vector2 ToContent(Vector3 w, ref RadarFrame f) => (MapData.ToUv(w) - f.uv) * f.size;

        bool _hasObj;
        Vector3 _objPos;

        void Update()
        {
            // The CanvasGroup is added on the first Update and then reused.
            if (_cg == null) _cg = gameObject.AddComponent<CanvasGroup>();
            _cg.alpha = player && player.menuOpen ? 0f : 1f;     // sakriven dok je meni otvoren
            // Nothing is moved while the radar is hidden or not yet ready.
            if (!_ready || player == null || player.menuOpen) return;
            Vector3 pp = player.transform.position;
            MapData.UpdateRoute(pp, false);
            MapData.UpdateLayers(_img, _regionImg, _hubImg);

            // svakih pola sekunde: prijatelji, cilj i ime mjesta
            _friendT -= Time.unscaledDeltaTime;
            if (_friendT <= 0f)
            {
                _friendT = 0.5f;
                _friends.Clear();
                // Scanning the scene is limited to this half-second refresh; the dots between
                // refreshes use the cached list.
                foreach (var n in FindObjectsByType<NpcBase>()) if (MapData.IsFriend(n)) _friends.Add(n);
                _hasObj = MapData.ObjectivePosition(out _objPos, out _);
                _street.text = MapData.LocationName(pp);
            }

            // radar se okreće s kamerom; karta se pomjeri tako da je igrač u sredini
            float yaw = MapData.MapAngle(player.cam.transform.forward);
            var f = new RadarFrame { uv = MapData.ToUv(pp), pxPerM = Radius / MetersVisible, rot = Quaternion.Euler(0, 0, -yaw) };
            f.size = new Vector2(MapData.World.width, MapData.World.height) * f.pxPerM;
            // mid is also subtracted from every segment end below, so segments are placed relative
            // to the same point as the content.
            Vector2 mid = ToContent(MapData.FromUv(new Vector2(.5f, .5f)), ref f);   // središte karte od igrača
            _content.localRotation = f.rot;
            _content.anchoredPosition = (Vector2)(f.rot * (Vector3)mid);

            var rc = MapData.RouteToWaypoint ? MapData.RouteWaypoint : MapData.RouteObjective;
            for (int i = 0; i < _segs.Count; i++)
            {
                // Segment i is shown only when route point i + 1 exists.
                bool on = i + 1 < MapData.Route.Count;
                _segs[i].gameObject.SetActive(on);
                if (!on) continue;
                MapData.Segment(_segs[i], ToContent(MapData.Route[i], ref f) - mid, ToContent(MapData.Route[i + 1], ref f) - mid, 4f);
                _segs[i].GetComponent<Image>().color = rc;
            }

            int ne = 0, nf = 0;
            foreach (var e in Enemy.All)
            {
                if (!e || e.IsDead) continue;
                var v = ToRadar(e.transform.position, ref f);
                // Enemies beyond the rim are skipped rather than clamped, unlike the objective and
                // the waypoint.
                if (v.magnitude < Radius - 4f) Pool(_enemyPool, ne++, MapData.EnemyC, 9f).rectTransform.anchoredPosition = v;
            }
            foreach (var n in _friends)
            {
                if (!n) continue;
                var v = ToRadar(n.transform.position, ref f);
                if (v.magnitude < Radius - 4f) Pool(_friendPool, nf++, MapData.Friend, 10f).rectTransform.anchoredPosition = v;
            }
            // Pool slots not used this frame are hidden.
            for (int i = ne; i < _enemyPool.Count; i++) _enemyPool[i].gameObject.SetActive(false);
            for (int i = nf; i < _friendPool.Count; i++) _friendPool[i].gameObject.SetActive(false);

            // cilj i marker ostaju na rubu kad su daleko
            _obj.gameObject.SetActive(_hasObj);
            if (_hasObj) _obj.anchoredPosition = ClampToRim(ToRadar(_objPos, ref f), 9f);
            _wp.gameObject.SetActive(MapData.HasWaypoint);
            if (MapData.HasWaypoint) _wp.anchoredPosition = ClampToRim(ToRadar(MapData.Waypoint, ref f), 7f);
            // The player's heading minus the camera yaw, because the whole radar is already turned
            // by -yaw.
            _me.localRotation = Quaternion.Euler(0, 0, MapData.MapAngle(player.transform.forward) - yaw);
            // North marker: the rotated up vector, placed 10 px inside the rim.
            _north.anchoredPosition = (Vector2)(f.rot * Vector3.up) * (Radius - 10f);
        }
    }
}
