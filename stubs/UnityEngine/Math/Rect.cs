// Stand-in for UnityEngine.Rect: a 2D rectangle given by its corner (x, y) and its size.
using System;

namespace UnityEngine
{
    public struct Rect : IEquatable<Rect>
    {
        /// <summary>
        /// Unity's Rect exposes x, y, width and height as properties over private fields. Here they
        /// are plain public fields.
        /// </summary>
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public bool Equals(Rect other) => x == other.x && y == other.y && width == other.width && height == other.height;
        public override bool Equals(object other) => other is Rect r && Equals(r);
        public override int GetHashCode() => x.GetHashCode() ^ (width.GetHashCode() << 2) ^ (y.GetHashCode() >> 2) ^ (height.GetHashCode() >> 1);
    }
}
