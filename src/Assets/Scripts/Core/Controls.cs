/*
 * Answers per-action input queries by action-name string. Keyboard keys come from the Settings
 * bindings, and gamepad buttons and the public touch fields, written by on-screen buttons, serve
 * as alternatives. A touch press queued with PressFromTouch is not seen at once: Tick moves the
 * queue into the set that Pressed reads, at most once per frame, on the first query of a later
 * frame. Move picks one input source by priority. Look adds all its sources together.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

namespace DalriVan
{
    /// <summary>
    /// Sva upravljanja igre (tipkovnica/miš; kontroler i dodir služe kao nadomjestak).
    /// Pozivi: Held(akcija), Pressed(akcija), Move(), Look().
    /// </summary>
    public static class Controls
    {
        // Dodir (gumbi po ekranu na mobitelu pišu ovdje)
        public static Vector2 TouchMove;
        public static Vector2 TouchLook;
        public static bool TouchSprint;
        public static bool TouchCrouch;

        /// <summary>
        /// Actions that Pressed reports as touch presses in the current frame; _touchPressedNext
        /// collects PressFromTouch calls until the next Tick.
        /// </summary>
        private static readonly System.Collections.Generic.HashSet<string> _touchPressed = new();
        private static readonly System.Collections.Generic.HashSet<string> _touchPressedNext = new();
        /// <summary>
        /// Frame of the last Tick, so several queries in one frame swap the touch sets only once.
        /// </summary>
        private static int _frame;

        /// <summary>
        /// The same action pressed twice before the next Tick is stored once, because the queue is
        /// a set.
        /// </summary>
        public static void PressFromTouch(string action) => _touchPressedNext.Add(action);

        /// <summary>
        /// Runs at the start of Held and Pressed. A press queued in frame N is reported for the
        /// whole of the next frame in which any query runs, then dropped.
        /// </summary>
        private static void Tick()
        {
            if (_frame == Time.frameCount) return;
            _frame = Time.frameCount;
            _touchPressed.Clear();
            foreach (var a in _touchPressedNext) _touchPressed.Add(a);
            _touchPressedNext.Clear();
        }

        /// <summary>
        /// Returns null when there is no keyboard or the name is not in Settings.Actions, so
        /// callers fall through to the gamepad and touch checks.
        /// </summary>
        private static KeyControl KeyOf(string action)
        {
            var kb = Keyboard.current;
            if (kb == null || !Settings.Actions.ContainsKey(action)) return null;
            var key = Settings.Binding(action);
            // Lijevi Shift kao tipka → prihvati i desni Shift. Isto za Ctrl → desni Ctrl.
            if (key == Key.LeftShift && kb.rightShiftKey.isPressed) return kb.rightShiftKey;
            if (key == Key.LeftCtrl && kb.rightCtrlKey.isPressed) return kb.rightCtrlKey;
            return kb[key];
        }

        /// <summary>
        /// Any action can be held by its key, but only sprint and cucanj have gamepad and touch
        /// alternatives.
        /// </summary>
        public static bool Held(string action)
        {
            Tick();
            var k = KeyOf(action);
            if (k != null && k.isPressed) return true;
            var g = Gamepad.current;
            if (g != null)
            {
                if (action == "sprint" && g.leftStickButton.isPressed) return true;
                if (action == "cucanj" && g.buttonEast.isPressed) return true;
            }
            if (action == "sprint" && TouchSprint) return true;
            if (action == "cucanj" && TouchCrouch) return true;
            return false;
        }

        /// <summary>
        /// Touch presses are checked first. In the gamepad switch, most cases return their button
        /// state directly, so for those actions the mouse check below is never reached while a
        /// gamepad is connected. "napad" breaks out when the trigger was not pressed, so a left
        /// click can still count.
        /// </summary>
        public static bool Pressed(string action)
        {
            Tick();
            if (_touchPressed.Contains(action)) return true;
            var k = KeyOf(action);
            if (k != null && k.wasPressedThisFrame) return true;
            var g = Gamepad.current;
            if (g != null)
                switch (action)
                {
                    case "skok": return g.buttonSouth.wasPressedThisFrame;
                    case "interakcija": return g.buttonWest.wasPressedThisFrame;
                    case "inventar": return g.selectButton.wasPressedThisFrame;
                    case "pauza": return g.startButton.wasPressedThisFrame;
                    case "napad": if (g.rightTrigger.wasPressedThisFrame) return true; break;
                    case "moc_vatra": return g.rightShoulder.wasPressedThisFrame;
                    case "moc_krug": return g.leftShoulder.wasPressedThisFrame;
                    case "moc_um": return g.dpad.up.wasPressedThisFrame;
                    case "moc_haker": return g.dpad.left.wasPressedThisFrame;
                    case "moc_brzina": return g.dpad.right.wasPressedThisFrame;
                    case "moc_nevidljivost": return g.buttonNorth.wasPressedThisFrame;
                    case "moc_lampa": return g.dpad.down.wasPressedThisFrame;
                }
            // Lijevi klik miša = napad (kad je pogled uhvaćen)
            if (action == "napad" && Mouse.current != null && Cursor.lockState == CursorLockMode.Locked
                && Mouse.current.leftButton.wasPressedThisFrame) return true;
            return false;
        }

        /// <summary>
        /// Keys give -1, 0 or 1 per axis. Holding W and D gives (1,1), with length about 1.41,
        /// which the final clamp shortens to about (0.71,0.71). A stick past the 0.15 dead zone
        /// replaces the key vector, and touch past 0.05 replaces both.
        /// </summary>
        public static Vector2 Move()
        {
            Vector2 v = Vector2.zero;
            if (Held("naprijed")) v.y += 1f;
            if (Held("nazad")) v.y -= 1f;
            if (Held("desno")) v.x += 1f;
            if (Held("lijevo")) v.x -= 1f;
            var g = Gamepad.current;
            if (g != null)
            {
                var s = g.leftStick.ReadValue();
                if (s.magnitude > 0.15f) v = s;
            }
            if (TouchMove.magnitude > 0.05f) v = TouchMove;
            return Vector2.ClampMagnitude(v, 1f);
        }

        /// <summary>
        /// Sources are summed. The mouse counts only while the cursor is locked. A full stick
        /// deflection adds up to 180 per second on unscaled time, e.g. 3 in a 1/60 s frame, so it
        /// still turns while timeScale is zero.
        /// </summary>
        public static Vector2 Look()
        {
            Vector2 v = Vector2.zero;
            if (Mouse.current != null && Cursor.lockState == CursorLockMode.Locked)
                v += Mouse.current.delta.ReadValue() * Settings.Sensitivity;
            var g = Gamepad.current;
            if (g != null)
            {
                var s = g.rightStick.ReadValue();
                if (s.magnitude > 0.15f) v += s * 180f * Time.unscaledDeltaTime;
            }
            v += TouchLook * Settings.Sensitivity * 1.5f;
            // Touch look is consumed here, so each drag delta counts once even if Look is called
            // again.
            TouchLook = Vector2.zero;
            // Inversion applies to the combined mouse, stick and touch value.
            if (Settings.InvertY) v.y = -v.y;
            return v;
        }

        /// <summary>
        /// Raw vertical mouse scroll, 0 with no mouse; gamepad and touch add nothing.
        /// </summary>
        public static float Zoom()
        {
            if (Mouse.current == null) return 0f;
            return Mouse.current.scroll.ReadValue().y;
        }
    }
}
