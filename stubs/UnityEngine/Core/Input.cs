// Stand-in for UnityEngine.Input: keys and axes that the host holds, releases and sets.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        A = 97,
        D = 100,
        S = 115,
        W = 119,
        X = 120,
        Z = 122
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> pressedSinceFrame = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> downThisFrame = new HashSet<KeyCode>();
        private static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        /// <summary>Holds (true) or releases (false) a key; a hold shows as GetKeyDown in the next frame.</summary>
        public static void SetKey(KeyCode key, bool down)
        {
            if (down && held.Add(key))
            {
                pressedSinceFrame.Add(key);
            }
            else if (!down)
            {
                held.Remove(key);
            }
        }

        /// <summary>Sets an axis, as a stick or the arrow keys would, clamped to [-1, 1].</summary>
        public static void SetAxis(string axisName, float value)
        {
            axes[axisName] = Mathf.Clamp(value, -1f, 1f);
        }

        internal static void BeginFrame()
        {
            downThisFrame.Clear();
            downThisFrame.UnionWith(pressedSinceFrame);
            pressedSinceFrame.Clear();
        }

        internal static void Reset()
        {
            held.Clear();
            pressedSinceFrame.Clear();
            downThisFrame.Clear();
            axes.Clear();
        }

        public static bool GetKey(KeyCode key)
        {
            return held.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return downThisFrame.Contains(key);
        }

        public static float GetAxis(string axisName)
        {
            return axes.TryGetValue(axisName, out float v) ? v : 0f;
        }
    }

    public static class Screen
    {
        public static int width = 1280;
        public static int height = 720;
    }
}
