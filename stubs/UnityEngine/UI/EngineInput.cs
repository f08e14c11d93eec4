// Stand-in for the Unity engine: the entry's input feed (keys, mouse, touch), applied at the start of the next frame.
using UnityEngine.InputSystem;

namespace UnityEngine
{
    public static partial class Engine
    {
        /// The key is down for the next frame and released the frame after.
        public static void PressKey(Key key)
        {
            var k = Keyboard.current[key];
            InputState.Queue(k, true);
            InputState.Queue(k, false);
        }

        /// The key goes down (or up) at the next frame and stays so.
        public static void HoldKey(Key key, bool down) => InputState.Queue(Keyboard.current[key], down);

        /// Moves the mouse: the delta of the next frame, and the position moves by it.
        public static void MoveMouse(float dx, float dy) => InputState.AddDelta(new Vector2(dx, dy));

        /// Mouse button 0 left, 1 right, 2 middle goes down (or up) at the next frame.
        public static void MouseButton(int button, bool down)
        {
            var m = Mouse.current;
            var b = button == 1 ? m.rightButton : button == 2 ? m.middleButton : m.leftButton;
            InputState.Queue(b, down);
            if (button == 0) InputState.Queue(m.press, down);
        }

        /// Finger `index` is down (or lifted) at the screen point from the next frame on.
        public static void Finger(int index, Vector2 position, bool down) => InputState.SetFinger(index, position, down);

        /// Scrolls the mouse wheel for the next frame (positive is up).
        public static void Scroll(float amount) => InputState.AddScroll(new Vector2(0f, amount));

        // Engine.Reset: every key and button up, nothing queued.
        static partial void ResetInput() => InputState.Reset();
    }
}
