// Stand-in for UnityEngine.Input: the device's touches and the back key ("Cancel") that the host sets; a phone has no keys,
// mouse or axes, so nothing else is ever pressed.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        static readonly HashSet<string> buttonsDown = new HashSet<string>();

        public static Vector3 mousePosition;
        public static Touch[] touches = new Touch[0];

        public static void SetButtonDown(string buttonName, bool down)
        {
            if (down)
                buttonsDown.Add(buttonName);
            else
                buttonsDown.Remove(buttonName);
        }

        public static bool GetKey(KeyCode key)
        {
            return false;
        }

        public static bool GetMouseButton(int button)
        {
            return false;
        }

        public static bool GetButtonDown(string buttonName)
        {
            return buttonsDown.Contains(buttonName);
        }

        public static float GetAxis(string axisName)
        {
            return 0f;
        }

        internal static void Reset()
        {
            buttonsDown.Clear();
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
