// Stand-in for the Unity engine: the entry's UI driving (Click, Type) and the screen as text (ScreenText).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine.UI;

namespace UnityEngine
{
    public static partial class Engine
    {
        /// Clicks the nth (from 1) active, interactable Button whose label is (else contains) the text, case-insensitive,
        /// counted in drawing order; else arms the IMGUI GUI.Button drawn last frame with that text (it returns true
        /// in the next OnGUI); else flips the Toggle with that label. Exact matches come before containing ones.
        /// Returns the label clicked, or null.
        public static string Click(string text, int nth = 1)
        {
            if (text == null) return null;
            text = text.Trim();
            var nodes = DrawOrder();
            foreach (bool exact in new[] { true, false })
            {
                int left = nth;
                foreach (var (go, _) in nodes)
                {
                    var b = go.GetComponent<Button>();
                    if (b == null || !b.enabled || !b.IsInteractable()) continue;
                    string label = ButtonLabel(b);
                    if (label != null && Matches(label, text, exact) && --left == 0) { b.onClick.Invoke(); return label; }
                }
                var drawn = GUI.LastFrame;
                for (int i = 0; i < drawn.Count; i++)
                {
                    var d = drawn[i];
                    if (d.kind == "button" && d.enabled && Matches(d.text, text, exact) && --left == 0)
                    {
                        GUI.Arm(d.text, Enumerable.Range(0, i).Count(j => drawn[j].kind == "button" && drawn[j].enabled && drawn[j].text == d.text));
                        return d.text;
                    }
                }
                foreach (var (go, _) in nodes)
                {
                    var t = go.GetComponent<Toggle>();
                    if (t == null || !t.enabled || !t.IsInteractable()) continue;
                    string label = RowLabel(t, text, exact);
                    if (label != null && --left == 0) { t.isOn = !t.isOn; return label; }
                }
            }
            return null;
        }

        /// Moves the first active, interactable Slider whose row label is (else contains) the text to the value,
        /// as a drag would: the value is clamped and onValueChanged runs. Returns the label, or null.
        public static string Slide(string label, float value)
        {
            label = (label ?? "").Trim();
            var nodes = DrawOrder();
            foreach (bool exact in new[] { true, false })
                foreach (var (go, _) in nodes)
                {
                    var s = go.GetComponent<Slider>();
                    if (s == null || !s.enabled || !s.IsInteractable()) continue;
                    string found = RowLabel(s, label, exact);
                    if (found != null) { s.value = value; return found; }
                }
            return null;
        }

        /// Types into the first active InputField whose placeholder text or text contains `field`
        /// (case-insensitive): sets its text (onValueChanged), then ends the edit (onEndEdit).
        public static bool Type(string field, string text)
        {
            field = (field ?? "").Trim();
            foreach (var (go, _) in DrawOrder())
            {
                var f = go.GetComponent<InputField>();
                if (f == null || !f.enabled || f.readOnly || !f.IsInteractable()) continue;
                string ph = f.placeholder is Text p ? p.text : "";
                if (Contains(ph, field) || Contains(f.text, field)) { f.TypeIn(text ?? ""); return true; }
            }
            return false;
        }

        /// The screen as text: the scene, the main camera's position, every visible UI Text in drawing order,
        /// then the labels, boxes and buttons IMGUI drew last frame; one a line.
        public static string ScreenText()
        {
            var sb = new StringBuilder();
            sb.Append("scene: ").Append(SceneName).Append('\n');
            var cam = Camera.main;
            if (cam != null)
            {
                var p = cam.transform.position;
                sb.Append(string.Format(CultureInfo.InvariantCulture, "camera: ({0:0.00}, {1:0.00}, {2:0.00})", p.x, p.y, p.z));
            }
            else sb.Append("camera: none");
            sb.Append('\n');
            foreach (var (go, alpha) in DrawOrder())
            {
                var t = go.GetComponent<Text>();
                if (t == null || !t.enabled || string.IsNullOrEmpty(t.text)) continue;
                if (t.color.a * t.fadeAlpha * alpha <= 0.001f) continue;   // faded out: not on the screen
                sb.Append(t.text).Append('\n');
            }
            foreach (var d in GUI.LastFrame) sb.Append(d.text).Append('\n');
            return sb.ToString();
        }

        // Engine.Reset: no IMGUI record or armed click, no current EventSystem.
        static partial void ResetUi()
        {
            GUI.Reset();
            UnityEngine.EventSystems.EventSystem.current = null;
        }

        // Every active GameObject under an enabled root Canvas, with the CanvasGroup alpha above it:
        // canvases by sortingOrder, then depth-first by sibling index.
        internal static List<(GameObject go, float alpha)> DrawOrder()
        {
            var roots = Object.FindObjectsByType<Canvas>(FindObjectsSortMode.InstanceID)
                .Where(c => c != null && c.enabled && c.isRootCanvas && c.gameObject.activeInHierarchy)
                .Select((c, i) => (c, i)).OrderBy(x => x.c.sortingOrder).ThenBy(x => x.i).Select(x => x.c);
            var list = new List<(GameObject, float)>();
            foreach (var c in roots) Walk(c.transform, 1f, list);
            return list;
        }

        static void Walk(Transform t, float alpha, List<(GameObject, float)> list)
        {
            if (!t.gameObject.activeSelf) return;
            var canvas = t.GetComponent<Canvas>();
            if (canvas != null && !canvas.enabled) return;
            var g = t.GetComponent<CanvasGroup>();
            if (g != null && g.enabled) alpha = g.ignoreParentGroups ? g.alpha : alpha * g.alpha;
            list.Add((t.gameObject, alpha));
            for (int i = 0; i < t.childCount; i++) Walk(t.GetChild(i), alpha, list);
        }

        static string ButtonLabel(Button b)
        {
            foreach (var t in b.GetComponentsInChildren<Text>())
                if (t.enabled && !string.IsNullOrEmpty(t.text)) return t.text;
            return null;
        }

        // A toggle's or slider's label: a Text in its children (not a toggle's check mark), else a Text on a sibling (a row's label).
        static string RowLabel(Selectable control, string text, bool exact)
        {
            foreach (var t in control.GetComponentsInChildren<Text>())
                if (t != (control as Toggle)?.graphic && t.enabled && Matches(t.text, text, exact)) return t.text;
            var p = control.transform.parent;
            if (p == null) return null;
            for (int i = 0; i < p.childCount; i++)
            {
                var t = p.GetChild(i).GetComponent<Text>();
                if (t != null && t.enabled && t.gameObject.activeSelf && Matches(t.text, text, exact)) return t.text;
            }
            return null;
        }

        static bool Matches(string label, string text, bool exact) =>
            exact ? string.Equals((label ?? "").Trim(), text, StringComparison.OrdinalIgnoreCase) : Contains(label, text);

        static bool Contains(string s, string part) =>
            (s ?? "").IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0;
    }
}
