// Stand-in for UnityEngine's Input, Touch, TouchPhase and KeyCode: the host sets the touches (kept until
// it sets others), the mouse, and keys pressed for one frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase
    {
        Began,
        Moved,
        Ended
    }

    public enum KeyCode
    {
        Escape = 27,
        Menu = 319
    }

    public struct Touch
    {
        public int fingerId { get; }
        public Vector2 position { get; }
        public Vector2 deltaPosition { get; }
        public TouchPhase phase { get; }

        public Touch(int fingerId, Vector2 position, Vector2 deltaPosition, TouchPhase phase)
        {
            this.fingerId = fingerId;
            this.position = position;
            this.deltaPosition = deltaPosition;
            this.phase = phase;
        }
    }

    public static class Input
    {
        private static Touch[] s_touches = new Touch[0];
        private static HashSet<KeyCode> s_keys_down = new HashSet<KeyCode>();
        private static Vector3 s_mouse_position = Vector3.zero;
        private static bool s_mouse_up;

        public static int touchCount
        {
            get { return s_touches.Length; }
        }

        public static Touch[] touches
        {
            get { return (Touch[])s_touches.Clone(); }
        }

        public static Touch GetTouch(int index)
        {
            return s_touches[index];
        }

        public static Vector3 mousePosition
        {
            get { return s_mouse_position; }
        }

        public static bool GetMouseButtonUp(int button)
        {
            return button == 0 && s_mouse_up;
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return s_keys_down.Contains(key);
        }

        // Host: the fingers on the screen from now on; set_touches() clears them. (Two overloads, since the
        // property touches reserves the name set_touches(Touch[]).)
        public static void set_touches()
        {
            s_touches = new Touch[0];
        }

        public static void set_touches(Touch first, params Touch[] more)
        {
            s_touches = new Touch[more.Length + 1];
            s_touches[0] = first;
            more.CopyTo(s_touches, 1);
        }

        // Host: the key is pressed down during the next frame.
        public static void set_key_down(KeyCode key)
        {
            s_keys_down.Add(key);
        }

        // Host: the mouse position, and whether the left button is released during the next frame.
        public static void set_mouse(Vector3 position, bool button_up)
        {
            s_mouse_position = position;
            s_mouse_up = button_up;
        }

        internal static void end_frame()
        {
            s_keys_down.Clear();
            s_mouse_up = false;
        }

        internal static void reset()
        {
            end_frame();
            s_touches = new Touch[0];
            s_mouse_position = Vector3.zero;
        }
    }
}
