// Stand-in for the Unity engine: UnityEngine.InputSystem (Key, controls, Keyboard, Mouse, Gamepad, touch)
// with the input state fed by the Engine entry (EngineInput.cs).
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    // Unity's key names and values.
    public enum Key
    {
        None = 0, Space, Enter, Tab, Backquote, Quote, Semicolon, Comma, Period, Slash, Backslash,
        LeftBracket, RightBracket, Minus, Equals,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
        /// <summary>
        /// Unity's alias names, such as LeftWindows for LeftMeta or AltGr for RightAlt, are not
        /// defined in this stub.
        /// </summary>
        LeftShift, RightShift, LeftAlt, RightAlt, LeftCtrl, RightCtrl, LeftMeta, RightMeta, ContextMenu,
        Escape, LeftArrow, RightArrow, UpArrow, DownArrow, Backspace, PageDown, PageUp, Home, End,
        Insert, Delete, CapsLock, NumLock, PrintScreen, ScrollLock, Pause,
        NumpadEnter, NumpadDivide, NumpadMultiply, NumpadPlus, NumpadMinus, NumpadPeriod, NumpadEquals,
        Numpad0, Numpad1, Numpad2, Numpad3, Numpad4, Numpad5, Numpad6, Numpad7, Numpad8, Numpad9,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        OEM1, OEM2, OEM3, OEM4, OEM5, IMESelected
    }

    public enum TouchPhase { None, Began, Moved, Ended, Canceled, Stationary }

    public abstract class InputControl
    {
        public string name { get; internal set; }
        public InputDevice device { get; internal set; }
        /// <summary>
        /// ToString gives only the control's name in this stub, unlike Unity, which gives the
        /// control's layout and path.
        /// </summary>
        public override string ToString() => name;
    }

    public abstract class InputControl<TValue> : InputControl where TValue : struct
    {
        public abstract TValue ReadValue();
    }

    public abstract class InputDevice : InputControl { }

    // Keeps the frame the input state belongs to and applies what the Engine entry queued.
    internal static class InputState
    {
        internal static int frame;
        static List<(ButtonControl c, bool down)> _pending = new List<(ButtonControl, bool)>();
        static Vector2 _delta, _scroll;
        static readonly Dictionary<int, (Vector2 pos, bool down)> _fingers = new Dictionary<int, (Vector2, bool)>();   // as the entry set them
        internal static readonly List<EnhancedTouch.Touch> touches = new List<EnhancedTouch.Touch>();

        internal static void Queue(ButtonControl c, bool down) => _pending.Add((c, down));
        internal static void SetFinger(int index, Vector2 pos, bool down) => _fingers[index] = (pos, down);
        internal static void AddDelta(Vector2 d) => _delta += d;
        internal static void AddScroll(Vector2 s) => _scroll += s;

        // Called by Engine.Frame before anything else: a control changes at most once a frame,
        // so a press and its release queued together last one frame each.
        internal static void BeginFrame()
        {
            frame++;
            var changed = new HashSet<ButtonControl>();
            var keep = new List<(ButtonControl, bool)>();
            foreach (var e in _pending)
            {
                if (changed.Contains(e.c)) { keep.Add(e); continue; }
                if (e.c.down == e.down) continue;
                e.c.Set(e.down);
                changed.Add(e.c);
            }
            _pending = keep;

            var kb = Keyboard.current;
            bool any = false, anyNew = false;
            foreach (var k in kb.allKeys) { any |= k.down; anyNew |= k.pressedFrame == frame; }
            kb.anyKey.Set(any);
            if (anyNew) kb.anyKey.pressedFrame = frame;

            var m = Mouse.current;
            m.delta.value = _delta;
            m.position.value += _delta;
            m.scroll.value = _scroll;
            _delta = _scroll = Vector2.zero;

            // touches: Began when a finger comes down, Moved or Stationary while it stays, Ended the frame it is lifted
            var onScreen = new Dictionary<int, Vector2>();   // fingers down last frame, where they were
            foreach (var x in touches) if (x.phase != TouchPhase.Ended) onScreen[x.finger.index] = x.screenPosition;
            touches.Clear();
            foreach (var (f, (pos, down)) in _fingers)
            {
                bool was = onScreen.TryGetValue(f, out var last);
                if (!was && !down) continue;
                var phase = !was ? TouchPhase.Began : !down ? TouchPhase.Ended : pos != last ? TouchPhase.Moved : TouchPhase.Stationary;
                touches.Add(new EnhancedTouch.Touch { finger = new EnhancedTouch.Finger { index = f }, screenPosition = pos, delta = was ? pos - last : Vector2.zero, phase = phase });
            }
        }

        // Called by Engine.Frame at the very end: motion lasts one frame.
        internal static void EndFrame()
        {
            var m = Mouse.current;
            m.delta.value = Vector2.zero;
            m.scroll.value = Vector2.zero;
        }

        // Releases everything (for a fresh start).
        internal static void Reset()
        {
            _pending.Clear();
            _delta = _scroll = Vector2.zero;
            _fingers.Clear(); touches.Clear();
            Keyboard.current = new Keyboard();
            Mouse.current = new Mouse();
        }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class AxisControl : InputControl<float>
    {
        internal float value;
        public override float ReadValue() => value;
    }

    public class ButtonControl : AxisControl
    {
        internal bool down;
        internal int pressedFrame = -1, releasedFrame = -1;

        public bool isPressed => down;
        public bool wasPressedThisFrame => pressedFrame == InputState.frame;
        public bool wasReleasedThisFrame => releasedFrame == InputState.frame;
        public override float ReadValue() => down ? 1f : 0f;

        internal void Set(bool d)
        {
            if (d && !down) pressedFrame = InputState.frame;
            if (!d && down) releasedFrame = InputState.frame;
            down = d;
        }
    }

    public class KeyControl : ButtonControl
    {
        public Key keyCode { get; internal set; }
    }

    public class Vector2Control : InputControl<Vector2>
    {
        internal Vector2 value;
        /// <summary>
        /// Each read of x or y builds a new control holding the value at that moment, so a kept
        /// reference does not follow later changes, unlike Unity, where they are the same live
        /// child controls.
        /// </summary>
        public AxisControl x => new AxisControl { name = "x", value = value.x };
        public AxisControl y => new AxisControl { name = "y", value = value.y };
        public override Vector2 ReadValue() => value;
    }

    public class StickControl : Vector2Control
    {
        public ButtonControl up { get; } = new ButtonControl { name = "up" };
        public ButtonControl down { get; } = new ButtonControl { name = "down" };
        public ButtonControl left { get; } = new ButtonControl { name = "left" };
        public ButtonControl right { get; } = new ButtonControl { name = "right" };
    }

    public class DpadControl : Vector2Control
    {
        public ButtonControl up { get; } = new ButtonControl { name = "up" };
        public ButtonControl down { get; } = new ButtonControl { name = "down" };
        public ButtonControl left { get; } = new ButtonControl { name = "left" };
        public ButtonControl right { get; } = new ButtonControl { name = "right" };
    }
}

namespace UnityEngine.InputSystem
{
    using UnityEngine.InputSystem.Controls;

    public class Keyboard : InputDevice
    {
        public static Keyboard current { get; internal set; } = new Keyboard();

        readonly KeyControl[] _keys;
        public IReadOnlyList<KeyControl> allKeys { get; }
        public ButtonControl anyKey { get; } = new ButtonControl { name = "anyKey" };

        public Keyboard()
        {
            name = "Keyboard";
            var values = (Key[])Enum.GetValues(typeof(Key));
            _keys = new KeyControl[values.Length];
            var all = new List<KeyControl>();
            foreach (var k in values)
            {
                var c = new KeyControl { keyCode = k, name = k.ToString(), device = this };
                _keys[(int)k] = c;
                if (k != Key.None && k != Key.IMESelected) all.Add(c);
            }
            allKeys = all;
        }

        public KeyControl this[Key key] => _keys[(int)key];

        public KeyControl rightShiftKey => this[Key.RightShift];
        public KeyControl rightCtrlKey => this[Key.RightCtrl];
    }

    public class Pointer : InputDevice
    {
        public Vector2Control position { get; } = new Vector2Control { name = "position" };
        public Vector2Control delta { get; } = new Vector2Control { name = "delta" };
        public ButtonControl press { get; } = new ButtonControl { name = "press" };
    }

    public class Mouse : Pointer
    {
        public static Mouse current { get; internal set; } = new Mouse();

        public Vector2Control scroll { get; } = new Vector2Control { name = "scroll" };
        public ButtonControl leftButton { get; } = new ButtonControl { name = "leftButton" };
        public ButtonControl rightButton { get; } = new ButtonControl { name = "rightButton" };
        public ButtonControl middleButton { get; } = new ButtonControl { name = "middleButton" };

        public Mouse()
        {
            name = "Mouse";
            position.value = new Vector2(Screen.width / 2f, Screen.height / 2f);   // the middle of the 1920x1080 screen
        }
    }

    // No gamepad is connected: current stays null.
    public class Gamepad : InputDevice
    {
        public static Gamepad current { get; internal set; }

        public ButtonControl buttonSouth { get; } = new ButtonControl { name = "buttonSouth" };
        public ButtonControl buttonEast { get; } = new ButtonControl { name = "buttonEast" };
        public ButtonControl buttonWest { get; } = new ButtonControl { name = "buttonWest" };
        public ButtonControl buttonNorth { get; } = new ButtonControl { name = "buttonNorth" };
        public ButtonControl leftShoulder { get; } = new ButtonControl { name = "leftShoulder" };
        public ButtonControl rightShoulder { get; } = new ButtonControl { name = "rightShoulder" };
        public ButtonControl leftTrigger { get; } = new ButtonControl { name = "leftTrigger" };
        public ButtonControl rightTrigger { get; } = new ButtonControl { name = "rightTrigger" };
        public ButtonControl startButton { get; } = new ButtonControl { name = "start" };
        public ButtonControl selectButton { get; } = new ButtonControl { name = "select" };
        public ButtonControl leftStickButton { get; } = new ButtonControl { name = "leftStickPress" };
        public StickControl leftStick { get; } = new StickControl { name = "leftStick" };
        public StickControl rightStick { get; } = new StickControl { name = "rightStick" };
        public DpadControl dpad { get; } = new DpadControl { name = "dpad" };
    }
}

namespace UnityEngine.InputSystem.EnhancedTouch
{
    public static class EnhancedTouchSupport
    {
        public static bool enabled { get; private set; }
        public static void Enable() => enabled = true;
    }

    public class Finger
    {
        public int index { get; internal set; }
    }

    // The touches of this frame, fed by Engine.Finger.
    public struct Touch
    {
        /// <summary>
        /// The list is returned whether or not EnhancedTouchSupport.Enable was called, unlike
        /// Unity, which throws InvalidOperationException while enhanced touch is not enabled.
        /// </summary>
        public static IReadOnlyList<Touch> activeTouches => InputState.touches;

        public Finger finger { get; internal set; }
        public Vector2 screenPosition { get; internal set; }
        public Vector2 delta { get; internal set; }
        public TouchPhase phase { get; internal set; }
    }
}
