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
            if (down)
                keys.Add(key);
            else
                keys.Remove(key);
        }

        public static void SetMouseButton(int button, bool down)
        {
            if (down)
                mouseButtons.Add(button);
            else
                mouseButtons.Remove(button);
        }

        public static void SetButtonDown(string buttonName, bool down)
        {
            if (down)
                buttonsDown.Add(buttonName);
            else
                buttonsDown.Remove(buttonName);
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
