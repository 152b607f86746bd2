// Stand-in for UnityEngine.AI.NavMesh, NavMeshHit, NavMeshPath and NavMeshPathStatus: the walkable
// surface is the tops of boxes that the scene registers, each with an area index; sampling,
// surface rays and straight paths are computed on them.
using System;
using System.Collections.Generic;

namespace UnityEngine.AI
{
    public struct NavMeshHit
    {
        public Vector3 position { get; set; }
        public float distance { get; set; }
        /// <summary>The area mask (1 &lt;&lt; area index) of the surface found.</summary>
        public int mask { get; set; }
        public bool hit { get; set; }
    }

    public enum NavMeshPathStatus
    {
        PathComplete,
        PathPartial,
        PathInvalid
    }

    public class NavMeshPath
    {
        internal Vector3[] points = new Vector3[0];

        public Vector3[] corners
        {
            get { return (Vector3[])points.Clone(); }
        }

        public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid;
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;
        internal const float OnMeshDistance = 2f;
        private static readonly string[] areaNames = { "Walkable", "Not Walkable", "Jump", "Pickups" };
        private static readonly List<KeyValuePair<Bounds, int>> walkable = new List<KeyValuePair<Bounds, int>>();

        /// <summary>Host: makes the top face of the box walkable, as area index <paramref name="area"/>.</summary>
        public static void AddWalkableBox(Bounds box, int area = 0)
        {
            walkable.Add(new KeyValuePair<Bounds, int>(box, area));
        }

        /// <summary>Host: removes every walkable box (a scene without a NavMesh).</summary>
        public static void ClearWalkable()
        {
            walkable.Clear();
        }

        public static int GetAreaFromName(string areaName)
        {
            return Array.IndexOf(areaNames, areaName);
        }

        /// <summary>The nearest point of the walkable surfaces of the areas in the mask, if within maxDistance.</summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = default(NavMeshHit);
            float best = float.PositiveInfinity;
            foreach (KeyValuePair<Bounds, int> w in walkable)
            {
                if ((areaMask & (1 << w.Value)) == 0)
                {
                    continue;
                }
                Vector3 min = w.Key.center - w.Key.extents, max = w.Key.center + w.Key.extents;
                Vector3 p = new Vector3(Mathf.Clamp(sourcePosition.x, min.x, max.x), max.y, Mathf.Clamp(sourcePosition.z, min.z, max.z));
                float d = Vector3.Distance(sourcePosition, p);
                if (d <= maxDistance && d < best)
                {
                    best = d;
                    hit = new NavMeshHit { position = p, distance = d, mask = 1 << w.Value, hit = true };
                }
            }
            return hit.hit;
        }

        /// <summary>Follows the surface from source toward target; true, with the stopping point, where it leaves the walkable area first.</summary>
        public static bool Raycast(Vector3 sourcePosition, Vector3 targetPosition, out NavMeshHit hit, int areaMask)
        {
            Vector3 d = targetPosition - sourcePosition;
            float reach = 0f;
            int area = -1;
            for (bool grew = true; grew && reach < 1f;)
            {
                grew = false;
                foreach (KeyValuePair<Bounds, int> w in walkable)
                {
                    float t0, t1;
                    if ((areaMask & (1 << w.Value)) != 0 && Span(w.Key, sourcePosition, d, out t0, out t1) && t0 <= reach + 1e-5f && t1 > reach)
                    {
                        reach = Math.Min(t1, 1f);
                        area = w.Value;
                        grew = true;
                    }
                }
            }
            Vector3 end = sourcePosition + d * reach;
            hit = new NavMeshHit { position = end, distance = Vector3.Distance(sourcePosition, end), mask = area < 0 ? 0 : 1 << area, hit = reach < 1f };
            return hit.hit;
        }

        /// <summary>Where the segment's ground track (x, z) runs over the box top, as fractions of the segment.</summary>
        private static bool Span(Bounds box, Vector3 o, Vector3 d, out float t0, out float t1)
        {
            t0 = 0f;
            t1 = 1f;
            return Clip(o.x, d.x, box.center.x, box.extents.x, ref t0, ref t1) && Clip(o.z, d.z, box.center.z, box.extents.z, ref t0, ref t1);
        }

        private static bool Clip(float o, float d, float c, float e, ref float t0, ref float t1)
        {
            if (Math.Abs(d) < 1e-9f)
            {
                return Math.Abs(o - c) <= e;
            }
            float a = (c - e - o) / d, b = (c + e - o) / d;
            t0 = Math.Max(t0, Math.Min(a, b));
            t1 = Math.Min(t1, Math.Max(a, b));
            return t0 <= t1;
        }

        /// <summary>A straight path between the surface points under both ends: complete when both ends are on the mesh.</summary>
        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            NavMeshHit a, b;
            bool ok = SamplePosition(sourcePosition, out a, OnMeshDistance, areaMask) & SamplePosition(targetPosition, out b, OnMeshDistance, areaMask);
            path.points = ok ? new[] { a.position, b.position } : new Vector3[0];
            path.status = ok ? NavMeshPathStatus.PathComplete : NavMeshPathStatus.PathInvalid;
            return ok;
        }
    }
}
