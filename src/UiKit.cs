/*
 * Builds uGUI screens from code. MakeCanvas creates a screen-overlay canvas scaled from a
 * 1920×1080 reference divided by Settings.UiScale, and makes sure an EventSystem exists. Each
 * other builder creates one GameObject under the given parent, adds the components it needs and
 * returns them, so a screen is put together by nesting calls. Layout groups size their children
 * from the LayoutElement sizes the builders set. Window and ScrollArea return the inner Transform
 * that content should be added to. The colours and the built-in font are shared by every builder.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;

namespace DalriVan
{
    // Gradnja 2D interfejsa iz kôda: platno, okviri, natpisi, dugmad, polja, klizači.
    public static class UiKit
    {
        public static readonly Color Bg = new Color(0.06f, 0.04f, 0.04f, 0.94f);     // tamni okvir
        public static readonly Color Red = new Color(0.88f, 0.16f, 0.10f);           // naslovi
        public static readonly Color TextC = new Color(0.93f, 0.90f, 0.86f);         // obični tekst
        public static readonly Color Muted = new Color(0.74f, 0.71f, 0.66f);         // pomoćni tekst (#BDB5A8)
        static readonly Color DugmeC = new Color(0.24f, 0.07f, 0.05f, 0.95f);
        static readonly Color PoljeC = new Color(0f, 0f, 0f, 0.55f);

        /// <summary>
        /// Loaded on the first Label call and reused afterwards.
        /// </summary>
        static Font _slova;

        // Platno preko cijelog ekrana; veličina prati postavku „Veličina interfejsa“.
        public static Canvas MakeCanvas(string name, int sortOrder)
        {
            var go = new GameObject(name, typeof(RectTransform));
            var c = go.AddComponent<Canvas>();
            c.renderMode = RenderMode.ScreenSpaceOverlay;
            c.sortingOrder = sortOrder;
            var s = go.AddComponent<CanvasScaler>();
            s.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            // Dividing the reference by UiScale makes the UI larger as the setting grows: at 1.25
            // the reference becomes 1536×864, so each unit covers more screen pixels. The scale is
            // read only here, so canvases that already exist keep their old size after the setting
            // changes.
            s.referenceResolution = new Vector2(1920, 1080) / Settings.UiScale;
            // A value of 0.5 weighs width and height equally, so wide and tall screens both scale
            // partway.
            s.matchWidthOrHeight = 0.5f;
            go.AddComponent<GraphicRaycaster>();
            // bez EventSystema dugmad ne primaju klikove
            if (UnityEngine.Object.FindAnyObjectByType<EventSystem>() == null)
                new GameObject("EventSystem", typeof(EventSystem), typeof(InputSystemUIInputModule));
            return c;
        }

        public static RectTransform Rect(Transform parent, string name, Vector2 anchorMin, Vector2 anchorMax, Vector2 offsetMin, Vector2 offsetMax)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            var rt = (RectTransform)go.transform;
            rt.anchorMin = anchorMin; rt.anchorMax = anchorMax;
            rt.offsetMin = offsetMin; rt.offsetMax = offsetMax;
            return rt;
        }

        public static RectTransform Full(Transform parent, string name)
        {
            return Rect(parent, name, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
        }

        public static Image Panel(Transform parent, Color color, string name)
        {
            var img = Full(parent, name).gameObject.AddComponent<Image>();
            img.color = color;
            return img;
        }

        public static VerticalLayoutGroup VBox(Transform parent, float spacing, int padding = 0, string name = "kolona")
        {
            var v = Niz<VerticalLayoutGroup>(parent, spacing, name, TextAnchor.UpperLeft);
            v.padding = new RectOffset(padding, padding, padding, padding);
            return v;
        }

        public static HorizontalLayoutGroup HBox(Transform parent, float spacing) => Niz<HorizontalLayoutGroup>(parent, spacing, "red", TextAnchor.MiddleLeft);

        // kolona ili red: djeca u svojoj veličini, bez razvlačenja
        static T Niz<T>(Transform parent, float spacing, string name, TextAnchor align) where T : HorizontalOrVerticalLayoutGroup
        {
            var g = new GameObject(name, typeof(RectTransform));
            g.transform.SetParent(parent, false);
            var l = g.AddComponent<T>();
            l.spacing = spacing;
            l.childAlignment = align;
            // Children take their preferred sizes from their LayoutElements and are not stretched
            // to fill the group, which is why Label and Btn set LayoutElement sizes.
            l.childControlWidth = l.childControlHeight = true;
            l.childForceExpandWidth = l.childForceExpandHeight = false;
            return l;
        }

        public static Text Label(Transform parent, string text, int size, Color? color = null, TextAnchor anchor = TextAnchor.UpperLeft)
        {
            var go = new GameObject("natpis", typeof(RectTransform));
            go.transform.SetParent(parent, false);
            var t = go.AddComponent<Text>();
            if (_slova == null) _slova = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
            t.font = _slova;
            t.fontSize = size;
            t.color = color ?? TextC;
            t.alignment = anchor;
            t.text = text;
            // Labels ignore raycasts, so clicks on a button's caption still reach the button's
            // Image.
            t.raycastTarget = false;
            // Setting minHeight to the font size keeps a label at least one line tall in a layout.
            go.AddComponent<LayoutElement>().minHeight = size;
            return t;
        }

        public static Button Btn(Transform parent, string label, Action onClick, float w = 240f, float h = 44f, int fontSize = 20)
        {
            var go = new GameObject("dugme", typeof(RectTransform));
            go.transform.SetParent(parent, false);
            var img = go.AddComponent<Image>();
            img.color = DugmeC;
            var b = go.AddComponent<Button>();
            b.targetGraphic = img;
            // The lambda adapts the plain Action to the UnityAction that the click event expects.
            b.onClick.AddListener(() => onClick());
            var le = go.AddComponent<LayoutElement>();
            le.preferredWidth = w;
            le.minHeight = le.preferredHeight = h;
            // The caption is stretched over the whole button, inset 8 units at the sides and 2 at
            // the top and bottom, and centred.
            Ispuni(Label(go.transform, label, fontSize, TextC, TextAnchor.MiddleCenter), 8, 2);
            return b;
        }

        public static void SetText(Button b, string text)
        {
            // Takes the first Text found under the button; for a button made by Btn, that is its
            // caption.
            b.GetComponentInChildren<Text>().text = text;
        }

        // Centrirani tamni prozor s crvenim naslovom; vraća mjesto za sadržaj.
        public static Transform Window(Transform parent, Vector2 size, string title, bool scroll = false)
        {
            // Both anchors sit at the centre, so offsets of ±size/2 give a box of that size
            // centred on the parent; for 800×600 the offsets are (−400,−300) and (400,300).
            var okvir = Rect(parent, "prozor", new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), -size / 2, size / 2);
            okvir.gameObject.AddComponent<Image>().color = Bg;
            var v = VBox(okvir, 10, 24, "sadrzaj");
            Ispuni(v, 0, 0);
            v.childAlignment = TextAnchor.UpperCenter;
            var naslov = Label(v.transform, title, 30, Red, TextAnchor.MiddleCenter);
            naslov.fontStyle = FontStyle.Bold;
            // flexibleWidth lets the title take the column's spare width, so its centred text sits
            // in the middle.
            naslov.GetComponent<LayoutElement>().flexibleWidth = 1;
            // With scroll, content goes into a list of height size.y − 100 (500 for a 600-tall
            // window) instead of straight into the column.
            return scroll ? ScrollArea(v.transform, size.y - 100) : v.transform;
        }

        // Područje s klizanjem: korijen je ujedno i maska, sadržaj raste s djecom.
        public static Transform ScrollArea(Transform parent, float height)
        {
            var go = new GameObject("klizanje", typeof(RectTransform));
            go.transform.SetParent(parent, false);
            // The Image gives the Mask a shape to clip against, and its 0.25 alpha lightly darkens
            // the area.
            go.AddComponent<Image>().color = new Color(0, 0, 0, 0.25f);
            go.AddComponent<Mask>();
            var le = go.AddComponent<LayoutElement>();
            le.preferredHeight = height;
            le.flexibleWidth = 1;

            var v = VBox(go.transform, 6, 8, "lista");
            var cr = (RectTransform)v.transform;
            // Anchored along the top edge with a top pivot, the list keeps its top fixed and grows
            // downward as the size fitter raises its height to the children's total preferred
            // height.
            cr.anchorMin = new Vector2(0, 1); cr.anchorMax = Vector2.one;
            cr.pivot = new Vector2(0.5f, 1);
            cr.offsetMin = cr.offsetMax = Vector2.zero;
            v.gameObject.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            var sr = go.AddComponent<ScrollRect>();
            sr.viewport = (RectTransform)go.transform;
            sr.content = cr;
            sr.horizontal = false;
            sr.scrollSensitivity = 30;
            // Returns the list, not the root, so callers add rows inside the scrolled content.
            return cr;
        }

        // Red s natpisom lijevo; kontrole se dodaju desno od njega.
        public static Transform Row(Transform parent, string label, float labelWidth = 360f)
        {
            var r = HBox(parent, 10);
            // A fixed label width lines up the controls of rows stacked under each other.
            Label(r.transform, label, 19, TextC, TextAnchor.MiddleLeft).GetComponent<LayoutElement>().preferredWidth = labelWidth;
            return r.transform;
        }

        public static InputField MakeInput(Transform parent, string text, string placeholder, float width)
        {
            var go = new GameObject("unos", typeof(RectTransform));
            go.transform.SetParent(parent, false);
            go.AddComponent<Image>().color = PoljeC;
            var le = go.AddComponent<LayoutElement>();
            le.preferredWidth = width;
            le.minHeight = le.preferredHeight = 40;
            var f = go.AddComponent<InputField>();

            var opis = Label(go.transform, placeholder, 18, Muted, TextAnchor.MiddleLeft);
            opis.fontStyle = FontStyle.Italic;
            var t = Label(go.transform, "", 18, TextC, TextAnchor.MiddleLeft);
            // Rich text is turned off so that typed characters such as < appear as typed.
            t.supportRichText = false;
            Ispuni(opis, 10, 4); Ispuni(t, 10, 4);
            // The placeholder shows while the field is empty. Both texts use the same insets, so
            // the typed text and the placeholder line up.
            f.textComponent = t;
            f.placeholder = opis;
            f.text = text;
            return f;
        }

        public static Toggle MakeToggle(Transform parent, bool value, Action<bool> onChange)
        {
            var go = new GameObject("prekidac", typeof(RectTransform));
            go.transform.SetParent(parent, false);
            go.SetActive(false);   // Toggle pri uključenju prikaže kvačicu prema isOn
            var le = go.AddComponent<LayoutElement>();
            le.minWidth = le.preferredWidth = 36;
            le.minHeight = le.preferredHeight = 36;
            var bg = go.AddComponent<Image>();
            bg.color = PoljeC;
            // Inset by 7 units on each side, the check mark is a 22×22 square inside the 36×36
            // box.
            var kvacica = Rect(go.transform, "kvacica", Vector2.zero, Vector2.one, new Vector2(7, 7), new Vector2(-7, -7));
            var tg = go.AddComponent<Toggle>();
            tg.targetGraphic = bg;
            tg.graphic = kvacica.gameObject.AddComponent<Image>();
            tg.graphic.color = Red;
            tg.isOn = value;
            go.SetActive(true);
            // The listener is added after isOn is set, so the starting value does not call
            // onChange.
            tg.onValueChanged.AddListener(v => onChange(v));
            return tg;
        }

        public static Slider MakeSlider(Transform parent, float min, float max, float value, Action<float> onChange)
        {
            var go = new GameObject("klizac", typeof(RectTransform));
            go.transform.SetParent(parent, false);
            var le = go.AddComponent<LayoutElement>();
            le.preferredWidth = 320;
            le.minHeight = le.preferredHeight = 20;
            go.AddComponent<Image>().color = PoljeC;
            // punjenje i ručica idu unutar užeg područja da ručica ne izlazi preko ivica
            var staza = Rect(go.transform, "staza", Vector2.zero, Vector2.one, new Vector2(10, 0), new Vector2(-10, 0));
            var puno = Full(staza, "punjenje");
            puno.gameObject.AddComponent<Image>().color = Red;
            var rucica = Full(staza, "rucica");
            // Under full-stretch anchors, sizeDelta adds to the parent's size. The handle ends up
            // 20 units wide, because the slider sets its horizontal anchors to a single point, and
            // 10 units taller than the track, overhanging 5 above and 5 below.
            rucica.sizeDelta = new Vector2(20, 10);
            var ri = rucica.gameObject.AddComponent<Image>();
            ri.color = TextC;
            var s = go.AddComponent<Slider>();
            s.fillRect = puno;
            s.handleRect = rucica;
            s.targetGraphic = ri;
            // Slider clamps value into the min–max range, so the limits are set before the value,
            // as done here.
            s.minValue = min; s.maxValue = max;
            s.value = value;
            // Added after value is set, so the starting value does not fire onChange.
            s.onValueChanged.AddListener(v => onChange(v));
            return s;
        }

        // raširi po roditelju, s razmakom od ivica
        static void Ispuni(Component c, float x, float y)
        {
            var r = (RectTransform)c.transform;
            r.anchorMin = Vector2.zero; r.anchorMax = Vector2.one;
            r.offsetMin = new Vector2(x, y); r.offsetMax = new Vector2(-x, -y);
        }

        public static void Clear(Transform t)
        {
            // Destroy takes effect after the current update, so the children still count in
            // childCount until then.
            for (int i = t.childCount - 1; i >= 0; i--)
                UnityEngine.Object.Destroy(t.GetChild(i).gameObject);
        }
    }
}
