/*
 * Builds on-screen touch controls under the HUD root: a floating joystick where a finger lands on
 * the left 45% of the screen, a camera-drag area on the rest, and fixed action buttons. Each frame
 * Update reads Enhanced Touch touches and tracks at most one stick finger and one camera finger by
 * finger index. It writes a normalized Controls.TouchMove and adds drag deltas, in canvas units,
 * to Controls.TouchLook. Buttons call Controls.PressFromTouch, flip Controls.TouchSprint or
 * TouchCrouch, or call HUD methods. Touches that begin over a Button are never used for the stick
 * or the camera, and while a HUD menu is open the stick resets and the camera finger is released.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem.EnhancedTouch;
using Touch = UnityEngine.InputSystem.EnhancedTouch.Touch;

namespace DalriVan
{
    // Mobilne kontrole: virtualni joystick lijevo (hodanje), prevlačenje desne strane
    // ekrana (kamera), dugmad akcija. Šalju pritiske kroz istu rutu kao tipkovnica, pa
    // važe svi postavci i tokovi.
    public class TouchControls : MonoBehaviour
    {
        /// <summary>
        /// Assigned by Create. Update reads MenuOpen from it, and the top-right buttons call its
        /// Toggle and OpenChat.
        /// </summary>
        public Hud hud;
        RectTransform _base;
        RectTransform _knob;
        RectTransform _rt;
        /// <summary>
        /// -1 means no finger is assigned to that role.
        /// </summary>
        int _stickFinger = -1, _camFinger = -1;
        /// <summary>
        /// Both are stored in screen pixels and converted to canvas units only when used.
        /// </summary>
        Vector2 _stickCenter, _camLast;
        /// <summary>
        /// Largest knob offset in canvas units; this offset maps to a TouchMove length of 1.
        /// </summary>
        const float StickR = 110f;
        /// <summary>
        /// Shared by all instances and built once by CircleSprite.
        /// </summary>
        static Sprite _circle;

        public static TouchControls Create(Hud hud)
        {
            var go = new GameObject("MobilneKontrole", typeof(RectTransform));
            go.transform.SetParent(hud.root, false);
            // As the first sibling, this panel draws behind the HUD's other children.
            go.transform.SetAsFirstSibling();
            var rt = (RectTransform)go.transform;
            rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one;
            rt.offsetMin = rt.offsetMax = Vector2.zero;
            var tc = go.AddComponent<TouchControls>();
            tc.hud = hud; tc._rt = rt;
            tc.Build();
            return tc;
        }

        /// <summary>
        /// Touch.activeTouches reports touches only while Enhanced Touch support is enabled.
        /// </summary>
        void OnEnable() => EnhancedTouchSupport.Enable();

        void Build()
        {
            _base = Circle("baza", 220, new Color(1, 1, 1, 0.08f));
            _knob = Circle("rucica", 90, new Color(0.85f, 0.1f, 0.06f, 0.45f));
            // The joystick stays hidden until a stick touch begins.
            _base.gameObject.SetActive(false); _knob.gameObject.SetActive(false);

            // dugmad desno
            Btn("SKOK", new Vector2(1, 0), new Vector2(-170, 170), 120, () => Controls.PressFromTouch("skok"));
            Btn("E", new Vector2(1, 0), new Vector2(-310, 110), 110, () => Controls.PressFromTouch("interakcija"));
            Btn("UDARAC", new Vector2(1, 0), new Vector2(-170, 310), 110, () => Controls.PressFromTouch("napad"));

            // dodatne radnje — prebacivanje
            Text sprintLabel = null, crouchLabel = null;
            // Btn returns the label, and the lambda reads sprintLabel after the assignment, so it
            // tints the label red while the toggle is on.
            sprintLabel = Btn("SPRINT", new Vector2(1, 0), new Vector2(-320, 260), 96,
                () => { Controls.TouchSprint = !Controls.TouchSprint; sprintLabel.color = Controls.TouchSprint ? UiKit.Red : UiKit.TextC; });
            crouchLabel = Btn("ČUČNI", new Vector2(1, 0), new Vector2(-440, 120), 96,
                () => { Controls.TouchCrouch = !Controls.TouchCrouch; crouchLabel.color = Controls.TouchCrouch ? UiKit.Red : UiKit.TextC; });
            Btn("MOZAK", new Vector2(1, 0), new Vector2(-450, 250), 96, () => Controls.PressFromTouch("mozak"));

            // gore desno
            string[] lbl = { "☰", "TORBA", "MISIJE", "MAPA" };
            string[] act = { "pause", "inventory", "journal", "map" };
            for (int i = 0; i < lbl.Length; i++)
            { string a = act[i]; Btn(lbl[i], new Vector2(1, 1), new Vector2(-70 - i * 120, -150), 100, () => hud.Toggle(a), 54); }
            // Net.Active is checked only when the buttons are built; CHAT continues the 120-unit
            // spacing at -550.
            if (Net.Active) Btn("CHAT", new Vector2(1, 1), new Vector2(-550, -150), 100, () => hud.OpenChat(), 54);
        }

        RectTransform Circle(string name, float d, Color c)
        {
            // Anchored bottom-left, so anchoredPosition is measured from the panel's bottom-left
            // corner, matching screen positions multiplied by the scale.
            var rt = UiKit.Rect(transform, name, Vector2.zero, Vector2.zero, Vector2.zero, Vector2.zero);
            rt.sizeDelta = new Vector2(d, d);
            var img = rt.gameObject.AddComponent<Image>();
            // Non-raycast images do not block the buttons or count as hits in OverButton.
            img.color = c; img.raycastTarget = false;
            img.sprite = CircleSprite();
            return rt;
        }

        /// <summary>
        /// A negative h gives a d×d circle. Otherwise the button is a d×h rectangle using the
        /// Image's default sprite.
        /// </summary>
        Text Btn(string text, Vector2 anchor, Vector2 pos, float d, System.Action cb, float h = -1f)
        {
            var rt = UiKit.Rect(transform, "t_" + text, anchor, anchor, Vector2.zero, Vector2.zero);
            rt.sizeDelta = new Vector2(d, h < 0 ? d : h);
            rt.anchoredPosition = pos;
            var img = rt.gameObject.AddComponent<Image>();
            img.color = new Color(0.1f, 0.05f, 0.05f, 0.55f);
            if (h < 0) img.sprite = CircleSprite();
            var btn = rt.gameObject.AddComponent<Button>();
            btn.onClick.AddListener(() => cb());
            var l = UiKit.Label(rt, text, 20, UiKit.TextC, TextAnchor.MiddleCenter);
            var lrt = (RectTransform)l.transform;
            lrt.anchorMin = Vector2.zero; lrt.anchorMax = Vector2.one;
            lrt.offsetMin = lrt.offsetMax = Vector2.zero;
            return l;
        }

        /// <summary>
        /// Generates the 64×64 white circle texture once and caches the sprite.
        /// </summary>
        static Sprite CircleSprite()
        {
            if (_circle) return _circle;
            int n = 64;
            var tex = new Texture2D(n, n);
            for (int y = 0; y < n; y++)
                for (int x = 0; x < n; x++)
                {
                    // d is the distance from the texture centre divided by the 32-pixel radius.
                    // Alpha is 1 below 0.92, then (1−d)·12, so d=0.96 gives 0.48 and d≥1 gives 0,
                    // which makes the corners transparent.
                    float d = Vector2.Distance(new Vector2(x, y), new Vector2(n - 1, n - 1) / 2f) / (n / 2f);
                    tex.SetPixel(x, y, new Color(1, 1, 1, d < 0.92f ? 1 : Mathf.Clamp01((1 - d) * 12)));
                }
            tex.Apply();
            _circle = Sprite.Create(tex, new Rect(0, 0, n, n), Vector2.one * 0.5f);
            return _circle;
        }

        /// <summary>
        /// Raycasts all UI at the point and returns true if any hit object has a Button on itself
        /// or a parent. It returns false when there is no EventSystem.
        /// </summary>
        bool OverButton(Vector2 screenPos)
        {
            var es = UnityEngine.EventSystems.EventSystem.current;
            if (es == null) return false;
            var ped = new UnityEngine.EventSystems.PointerEventData(es) { position = screenPos };
            var res = new System.Collections.Generic.List<UnityEngine.EventSystems.RaycastResult>();
            es.RaycastAll(ped, res);
            foreach (var r in res)
                if (r.gameObject.GetComponentInParent<Button>()) return true;
            return false;
        }

        void Update()
        {
            // While a menu is open no touch is read, and any stick or camera finger is dropped.
            if (hud.MenuOpen) { ResetStick(); _camFinger = -1; return; }
            // pretvorba iz stvarnih piksela u jedinice platna
            float scale = _rt.rect.width / Screen.width;
            foreach (var t in Touch.activeTouches)
            {
                int f = t.finger.index;
                Vector2 pos = t.screenPosition;
                if (t.phase == UnityEngine.InputSystem.TouchPhase.Began)
                {
                    // A touch skipped here never gets a role, so its later phases are ignored as
                    // well.
                    if (OverButton(pos)) continue;
                    // A second finger on the left is ignored while one already drives the stick,
                    // and the same holds for the camera side.
                    if (pos.x < Screen.width * 0.45f && _stickFinger < 0)
                    {
                        _stickFinger = f; _stickCenter = pos;
                        _base.gameObject.SetActive(true); _knob.gameObject.SetActive(true);
                        _base.anchoredPosition = pos * scale;
                        _knob.anchoredPosition = pos * scale;
                    }
                    else if (pos.x >= Screen.width * 0.45f && _camFinger < 0)
                    {
                        _camFinger = f; _camLast = pos;
                    }
                }
                else if (t.phase == UnityEngine.InputSystem.TouchPhase.Moved ||
                         t.phase == UnityEngine.InputSystem.TouchPhase.Stationary)
                {
                    if (f == _stickFinger)
                    {
                        // The offset is clamped to StickR in canvas units. At scale 0.5, a
                        // 300-pixel drag becomes 150, is clamped to 110 and gives a TouchMove
                        // length of 1.
                        Vector2 d = Vector2.ClampMagnitude((pos - _stickCenter) * scale, StickR);
                        _knob.anchoredPosition = _stickCenter * scale + d;
                        Controls.TouchMove = d / StickR;
                    }
                    else if (f == _camFinger)
                    {
                        // The delta is added here and never reset by this class.
                        Controls.TouchLook += (pos - _camLast) * scale;
                        _camLast = pos;
                    }
                }
                else if (t.phase == UnityEngine.InputSystem.TouchPhase.Ended ||
                         t.phase == UnityEngine.InputSystem.TouchPhase.Canceled)
                {
                    // One finger can hold only one role, but both checks run independently.
                    if (f == _stickFinger) ResetStick();
                    if (f == _camFinger) _camFinger = -1;
                }
            }
        }

        void ResetStick()
        {
            _stickFinger = -1;
            Controls.TouchMove = Vector2.zero;
            // Unity's object bool check skips hiding when the joystick objects are missing or
            // destroyed.
            if (_base)
            {
                _base.gameObject.SetActive(false);
                _knob.gameObject.SetActive(false);
            }
        }
    }
}
