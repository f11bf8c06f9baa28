// Stand-in for the Unity engine's Input: the keyboard and axes are fed by the launcher (or a test) through
// Press/Release/SetAxis; GetKeyDown is true for the frame a key went down. The mouse is where MoveMouse put it
// (screen pixels from the bottom left); its left button is the key Mouse0.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        Escape = 27, J = 106, K = 107, L = 108, F7 = 288, F8 = 289, F9 = 290, Mouse0 = 323
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_Down = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_PendingDown = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_PendingUp = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();

        static Vector3 s_MousePosition;

        public static Vector3 mousePosition { get { return s_MousePosition; } }

        public static bool GetKey(KeyCode key) { return s_Held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return s_Down.Contains(key); }
        public static bool GetMouseButton(int button) { return s_Held.Contains(KeyCode.Mouse0 + button); }
        public static float GetAxis(string axisName) { float v; return s_Axes.TryGetValue(axisName, out v) ? v : 0f; }

        /// <summary>The key goes down at the next frame and stays held until Release.</summary>
        public static void Press(KeyCode key) { s_PendingDown.Add(key); }
        /// <summary>The key goes up at the next frame.</summary>
        public static void Release(KeyCode key) { s_PendingUp.Add(key); }
        /// <summary>Sets an axis ("Horizontal", "Vertical", ...) until it is set again.</summary>
        public static void SetAxis(string axisName, float value) { s_Axes[axisName] = Mathf.Clamp(value, -1f, 1f); }
        /// <summary>Puts the mouse at a screen point until it is moved again.</summary>
        public static void MoveMouse(float x, float y) { s_MousePosition = new Vector3(x, y, 0f); }

        internal static void BeginFrame()
        {
            foreach (KeyCode k in s_PendingDown) { if (s_Held.Add(k)) s_Down.Add(k); }
            foreach (KeyCode k in s_PendingUp) s_Held.Remove(k);
            s_PendingDown.Clear();
            s_PendingUp.Clear();
        }

        internal static void EndFrame()
        {
            s_Down.Clear();
        }

        internal static void Reset()
        {
            s_Held.Clear(); s_Down.Clear(); s_PendingDown.Clear(); s_PendingUp.Clear(); s_Axes.Clear(); s_MousePosition = Vector3.zero;
        }
    }
}
