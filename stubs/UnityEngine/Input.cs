// Stand-in for the Unity engine: UnityEngine.Input, Touch and the key codes. Nothing is read from a device: the
// host sets the touches and the keys pressed down in the next frame (cleared after it).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4
    }

    public enum KeyCode
    {
        None = 0,
        E = 101,
        Q = 113,
        W = 119
    }

    public struct Touch
    {
        public int fingerId { get; set; }

        public Vector2 position { get; set; }

        public Vector2 deltaPosition { get; set; }

        public float deltaTime { get; set; }

        public int tapCount { get; set; }

        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        static Touch[] _touches = new Touch[0];
        static readonly HashSet<KeyCode> _keysDown = new HashSet<KeyCode>();

        public static bool multiTouchEnabled { get; set; } = true;

        // The touches of the current frame; the host sets them.
        public static Touch[] touches
        {
            get { return (Touch[])_touches.Clone(); }
            set { _touches = value != null ? (Touch[])value.Clone() : new Touch[0]; }
        }

        public static int touchCount { get { return _touches.Length; } }

        public static Touch GetTouch(int index) { return _touches[index]; }

        public static bool GetKeyDown(KeyCode key) { return _keysDown.Contains(key); }

        // Makes GetKeyDown(key) true in the next frame.
        public static void PressKey(KeyCode key) { _keysDown.Add(key); }

        internal static void EndFrame() { _keysDown.Clear(); }
    }
}
