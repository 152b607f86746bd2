// Stand-in for UnityEngine.Bounds: an axis-aligned box stored as its center and extents (half size).
using System;

namespace UnityEngine
{
    /// <summary>
    /// center and extents are read-only here, while Unity's Bounds lets code set them; Encapsulate,
    /// equality and the hash work as Unity's do.
    /// </summary>
    public struct Bounds : IEquatable<Bounds>
    {
        private Vector3 m_Center;
        private Vector3 m_Extents;

        public Bounds(Vector3 center, Vector3 size)
        {
            m_Center = center;
            m_Extents = size * 0.5f;
        }

        public Vector3 center => m_Center;
        public Vector3 extents => m_Extents;
        public Vector3 size => m_Extents * 2f;

        // Grows the box to contain the point.
        public void Encapsulate(Vector3 point)
        {
            Vector3 min = m_Center - m_Extents;
            Vector3 max = m_Center + m_Extents;
            min = new Vector3(Math.Min(min.x, point.x), Math.Min(min.y, point.y), Math.Min(min.z, point.z));
            max = new Vector3(Math.Max(max.x, point.x), Math.Max(max.y, point.y), Math.Max(max.z, point.z));
            m_Extents = (max - min) * 0.5f;
            m_Center = min + m_Extents;
        }

        public bool Equals(Bounds other) => m_Center.Equals(other.m_Center) && m_Extents.Equals(other.m_Extents);
        public override bool Equals(object other) => other is Bounds b && Equals(b);
        public override int GetHashCode() => m_Center.GetHashCode() ^ (m_Extents.GetHashCode() << 2);
    }
}
