// Stand-in for the engine (UnityEngine.Input): no input device is attached, so nothing is pressed and the
// mouse stays still; SetKey lets a test hold a key down and SetAxis move an axis (the mouse's motion). The pointer
// sits at the screen's centre, where the engine keeps a locked cursor.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
        static readonly Dictionary<KeyCode, int> s_ChangedFrame = new Dictionary<KeyCode, int>();
        static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();

        // Holds or releases a key from the next frame on (for tests; no device feeds it).
        public static void SetKey(KeyCode key, bool down)
        {
            if (down ? s_Held.Add(key) : s_Held.Remove(key)) s_ChangedFrame[key] = Time.frameCount + 1;
        }

        static bool ChangedThisFrame(KeyCode key)
        {
            int frame;
            return s_ChangedFrame.TryGetValue(key, out frame) && frame == Time.frameCount;
        }

        public static bool GetKey(KeyCode key) { return s_Held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return s_Held.Contains(key) && ChangedThisFrame(key); }
        public static bool GetKeyUp(KeyCode key) { return !s_Held.Contains(key) && ChangedThisFrame(key); }
        public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }
        // Sets an axis (e.g. "Mouse X") until set again (for tests; no device feeds it).
        public static void SetAxis(string axisName, float value) { s_Axes[axisName] = value; }

        public static float GetAxis(string axisName)
        {
            float value;
            return s_Axes.TryGetValue(axisName, out value) ? value : 0f;
        }
        public static string[] GetJoystickNames() { return new string[0]; }

        public static bool anyKey { get { return s_Held.Count > 0; } }
        public static bool anyKeyDown
        {
            get
            {
                foreach (KeyCode key in s_Held) if (ChangedThisFrame(key)) return true;
                return false;
            }
        }
        public static string inputString { get { return ""; } }
        public static Vector3 mousePosition { get { return new Vector3(Screen.width / 2, Screen.height / 2, 0f); } }
        public static Vector2 mouseScrollDelta { get { return Vector2.zero; } }
    }
}
