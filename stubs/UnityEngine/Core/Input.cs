// Stand-in for the Unity engine (Input): a phone with no input device; no touch, key or mouse unless a test's own Input.Set* call gives one (applied at the next frame's start).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

    public enum DeviceOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, FaceUp = 5, FaceDown = 6 }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public class Gyroscope
    {
        public bool enabled;
        public Quaternion attitude { get; internal set; } = Quaternion.identity;
    }

    public enum KeyCode
    {
        None = 0, Tab = 9, Return = 13, Escape = 27, Space = 32, Plus = 43, Minus = 45, Alpha0 = 48, Alpha1 = 49,
        Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53, Alpha9 = 57, A = 97, C = 99, D = 100, E = 101, F = 102,
        G = 103, H = 104, I = 105, L = 108, M = 109, O = 111, P = 112, Q = 113, R = 114, S = 115, V = 118, W = 119,
        X = 120, Y = 121, Z = 122, Delete = 127, KeypadMinus = 269, KeypadPlus = 270, KeypadEnter = 271, UpArrow = 273,
        DownArrow = 274, RightArrow = 275, LeftArrow = 276, F1 = 282, F12 = 293, RightShift = 303, LeftShift = 304,
        RightControl = 305, LeftControl = 306, LeftAlt = 308, Menu = 319, Mouse0 = 323
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>(), s_Down = new HashSet<KeyCode>(), s_Up = new HashSet<KeyCode>();
        static readonly Dictionary<KeyCode, bool> s_PendingKeys = new Dictionary<KeyCode, bool>();
        static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();
        static Touch[] s_Touches = new Touch[0];
        static Vector3 s_MousePosition;
        static Vector3 s_Acceleration;
        static DeviceOrientation s_Orientation = DeviceOrientation.Portrait;
        static readonly Gyroscope s_Gyro = new Gyroscope();
        public static bool simulateMouseWithTouches = true;

        public static int touchCount { get { return s_Touches.Length; } }
        public static Touch[] touches { get { return (Touch[])s_Touches.Clone(); } }
        public static Touch GetTouch(int index)
        {
            if (index < 0 || index >= s_Touches.Length) throw new ArgumentException("Index out of bounds.");
            return s_Touches[index];
        }

        public static bool GetKey(KeyCode key) { return s_Held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return s_Down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return s_Up.Contains(key); }

        public static Vector3 mousePosition { get { return s_MousePosition; } }
        public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }

        /// <summary>
        /// An axis name that was never set gives 0 here; Unity throws an ArgumentException for an
        /// axis that is not set up in the Input Manager.
        /// </summary>
        public static float GetAxis(string axisName) { float v; return s_Axes.TryGetValue(axisName, out v) ? v : 0f; }

        public static Vector3 acceleration { get { return s_Acceleration; } }
        public static Gyroscope gyro { get { return s_Gyro; } }
        public static DeviceOrientation deviceOrientation { get { return s_Orientation; } }

        // ---- test-only setters ----
        /// The touches that every following frame reports, until the next call.
        public static void SetTouches(params Touch[] touches) { s_Touches = touches != null ? (Touch[])touches.Clone() : new Touch[0]; }
        /// Presses (true) or releases a key; GetKeyDown/GetKeyUp report it during the next frame only.
        public static void SetKey(KeyCode key, bool down) { s_PendingKeys[key] = down; }
        /// Moves the mouse to position and presses/releases the button (0 left, 1 right, 2 middle) from the next frame.
        public static void SetMouse(Vector3 position, int button, bool down) { s_MousePosition = position; SetKey(KeyCode.Mouse0 + button, down); }

        internal static void BeginFrame()
        {
            s_Down.Clear();
            s_Up.Clear();
            foreach (KeyValuePair<KeyCode, bool> p in s_PendingKeys)
            {
                if (p.Value) { if (s_Held.Add(p.Key)) s_Down.Add(p.Key); }
                else if (s_Held.Remove(p.Key)) s_Up.Add(p.Key);
            }
            s_PendingKeys.Clear();
        }

        internal static void Reset()
        {
            s_Held.Clear(); s_Down.Clear(); s_Up.Clear(); s_PendingKeys.Clear(); s_Axes.Clear();
            s_Touches = new Touch[0];
            s_MousePosition = Vector3.zero;
            s_Acceleration = Vector3.zero;
            s_Orientation = DeviceOrientation.Portrait;
            s_Gyro.enabled = false;
            s_Gyro.attitude = Quaternion.identity;
        }
    }
}
