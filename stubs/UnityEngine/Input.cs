// Stand-in for Unity's Input (keys, mouse axes, typed text) and KeyCode; the host feeds it before each frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space, KeypadEnter, BackQuote, Tilde,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow, DownArrow, RightArrow, LeftArrow, LeftShift, RightShift, LeftControl, RightControl, LeftAlt,
        Mouse0, Mouse1, Mouse2,
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> Released = new HashSet<KeyCode>();
        private static HashSet<KeyCode> Now = new HashSet<KeyCode>();
        private static HashSet<KeyCode> Before = new HashSet<KeyCode>();
        private static Vector2 HeldMouse, Mouse;
        private static string Typed = "";

        public static string inputString { get; private set; } = "";

        public static bool GetKey(KeyCode key) => Now.Contains(key);
        public static bool GetKeyDown(KeyCode key) => Now.Contains(key) && !Before.Contains(key);
        public static bool GetKeyUp(KeyCode key) => !Now.Contains(key) && Before.Contains(key);
        public static float GetAxis(string axisName) => axisName == "Mouse X" ? Mouse.x : axisName == "Mouse Y" ? Mouse.y : 0f;

        /// <summary>Host side: holds or lets go of a key from the next frame on.</summary>
        public static void SetKey(KeyCode key, bool held)
        {
            if (held) Held.Add(key);
            else if (Held.Remove(key)) Released.Add(key);
        }

        /// <summary>Host side: the mouse movement of each frame from the next one on.</summary>
        public static void SetMouse(Vector2 delta) => HeldMouse = delta;

        /// <summary>Host side: text typed on the next frame.</summary>
        public static void Type(string text) => Typed += text;

        internal static void BeginFrame()
        {
            // A key let go of and held again between two frames is pressed anew.
            Before = new HashSet<KeyCode>(Now);
            Before.RemoveWhere(k => Released.Contains(k) && Held.Contains(k));
            Released.Clear();
            Now = new HashSet<KeyCode>(Held);
            Mouse = HeldMouse;
            inputString = Typed;
            Typed = "";
        }

        internal static void Reset()
        {
            Held.Clear();
            Released.Clear();
            Now.Clear();
            Before.Clear();
            HeldMouse = Mouse = Vector2.zero;
            Typed = inputString = "";
        }
    }
}
