// Stand-in for UnityEngine.Input: what the host's device lines set (host/Device.cs): the touches and the back key ("Cancel"),
// and a desktop's pointer, mouse buttons, keys and axes, each held until set again; on a phone these stay let go.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        static readonly HashSet<int> mouseButtons = new HashSet<int>();
        static readonly HashSet<string> buttonsDown = new HashSet<string>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static Vector3 mousePosition;
        public static Touch[] touches = new Touch[0];

        public static void SetKey(KeyCode key, bool down)
        {
            Hold(keys, key, down);
        }

        public static void SetMouseButton(int button, bool down)
        {
            Hold(mouseButtons, button, down);
        }

        public static void SetButtonDown(string buttonName, bool down)
        {
            Hold(buttonsDown, buttonName, down);
        }

        // Held ones are in their set until let go.
        static void Hold<T>(HashSet<T> held, T item, bool down)
        {
            if (down)
                held.Add(item);
            else
                held.Remove(item);
        }

        public static void SetAxis(string axisName, float value)
        {
            axes[axisName] = value;
        }

        public static bool GetKey(KeyCode key)
        {
            return keys.Contains(key);
        }

        public static bool GetMouseButton(int button)
        {
            return mouseButtons.Contains(button);
        }

        public static bool GetButtonDown(string buttonName)
        {
            return buttonsDown.Contains(buttonName);
        }

        public static float GetAxis(string axisName)
        {
            float v;
            return axes.TryGetValue(axisName, out v) ? v : 0f;
        }

        internal static void Reset()
        {
            keys.Clear();
            mouseButtons.Clear();
            buttonsDown.Clear();
            axes.Clear();
            mousePosition = Vector3.zero;
            touches = new Touch[0];
        }
    }

    public enum KeyCode
    {
        None = 0,
        C = 99
    }

    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled
    }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }
}
