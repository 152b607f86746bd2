// Stand-ins for UnityEngine.GUILayout, GUIStyle, FontStyle and Gizmos (immediate-mode GUI and editor
// gizmos: nothing is drawn) and SystemInfo (the fixed figures of a mid-range phone).
using System;

namespace UnityEngine
{
    public enum FontStyle
    {
        Normal = 0,
        Bold = 1
    }

    public class GUIStyle
    {
        public int fontSize;
        public FontStyle fontStyle;
    }

    public static class GUILayout
    {
        public static void Label(string text)
        {
        }
    }

    public static class Gizmos
    {
        public static Color color = Color.white;

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }

        public static void DrawSphere(Vector3 center, float radius)
        {
        }

        public static void DrawWireMesh(Mesh mesh, Vector3 position, Quaternion rotation, Vector3 scale)
        {
        }
    }

    public static class SystemInfo
    {
        /// <summary>Main memory in megabytes.</summary>
        public static int systemMemorySize
        {
            get { return 3072; }
        }

        /// <summary>Video memory in megabytes.</summary>
        public static int graphicsMemorySize
        {
            get { return 1024; }
        }

        /// <summary>Processor frequency in MHz.</summary>
        public static int processorFrequency
        {
            get { return 2000; }
        }

        public static int processorCount
        {
            get { return 8; }
        }
    }
}
