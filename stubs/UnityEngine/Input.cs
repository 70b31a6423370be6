// Stand-in for Unity's Input: key, mouse and axis state for the current frame, set by the console device.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space, Delete,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow, DownArrow, RightArrow, LeftArrow,
        RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>(), s_Down = new HashSet<KeyCode>();
        internal static readonly bool[] s_MouseHeld = new bool[3], s_MouseDown = new bool[3], s_MouseUp = new bool[3];
        internal static Vector3 s_MousePosition;
        internal static Vector2 s_MouseDelta;
        internal static float s_Scroll;

        public static bool GetKey(KeyCode key) { return s_Held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return s_Down.Contains(key); }
        public static bool GetMouseButton(int button) { return s_MouseHeld[button]; }
        public static bool GetMouseButtonDown(int button) { return s_MouseDown[button]; }
        public static bool GetMouseButtonUp(int button) { return s_MouseUp[button]; }
        public static Vector3 mousePosition { get { return s_MousePosition; } }

        public static float GetAxis(string axisName)
        {
            switch (axisName)
            {
                case "Horizontal": return Axis(KeyCode.D, KeyCode.RightArrow) - Axis(KeyCode.A, KeyCode.LeftArrow);
                case "Vertical": return Axis(KeyCode.W, KeyCode.UpArrow) - Axis(KeyCode.S, KeyCode.DownArrow);
                case "Mouse X": return s_MouseDelta.x * 0.1f;
                case "Mouse Y": return s_MouseDelta.y * 0.1f;
                case "Mouse ScrollWheel": return s_Scroll;
            }
            throw new System.ArgumentException("Input Axis " + axisName + " is not setup.");
        }

        static float Axis(KeyCode a, KeyCode b) { return s_Held.Contains(a) || s_Held.Contains(b) ? 1f : 0f; }

        internal static void EndFrame()
        {
            s_Down.Clear();
            for (int i = 0; i < 3; i++) { s_MouseDown[i] = false; s_MouseUp[i] = false; }
            s_MouseDelta = Vector2.zero;
            s_Scroll = 0f;
        }

        internal static void Reset()
        {
            EndFrame();
            s_Held.Clear();
            for (int i = 0; i < 3; i++) s_MouseHeld[i] = false;
            s_MousePosition = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
        }
    }
}
