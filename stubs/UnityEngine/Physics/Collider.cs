// Stand-in for UnityEngine.Collider and its Box, Sphere, Capsule and Mesh kinds: simple shapes posed
// by the transform (a mesh collider counts as its mesh's unit bounds box), in the physics world
// while enabled and active.
using System;
using UnityEngine.Hosting;

namespace UnityEngine
{
    public abstract class Collider : Component
    {
        public bool isTrigger;

        public bool enabled
        {
            get { return enabledState; }
            set { SetEnabledState(value); }
        }

        /// <summary>The world-space box around the shape.</summary>
        public Bounds bounds
        {
            // This box is always built from the current transform. Unity instead gives an empty
            // bounding box while the collider is disabled or its object is inactive.
            get { return WorldShape().Bounds(); }
        }

        /// <summary>
        /// Unity's Collider.attachedRigidbody is public; in this stub it is internal.
        /// </summary>
        internal Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Rigidbody rb = t.gameObject.GetComponent<Rigidbody>();
                    if (rb != null)
                    {
                        return rb;
                    }
                }
                return null;
            }
        }

        internal abstract Shape WorldShape();

        internal Shape Box(Vector3 center, Vector3 size)
        {
            Vector3 s = transform.lossyScale;
            Vector3 half = Vector3.Scale(size, new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z))) * 0.5f;
            return new Shape(2, transform.TransformPoint(center), Vector3.zero, transform.rotation, half, 0f);
        }

        protected internal override void EngineEnable()
        {
            Physics.Add(this);
        }

        protected internal override void EngineDisable()
        {
            Physics.Remove(this);
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        internal override Shape WorldShape()
        {
            return Box(center, size);
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f;

        internal override Shape WorldShape()
        {
            Vector3 s = transform.lossyScale;
            float scale = Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
            Vector3 c = transform.TransformPoint(center);
            return new Shape(0, c, c, Quaternion.identity, Vector3.zero, radius * scale);
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f;
        public float height = 2f;
        /// <summary>The axis of the capsule's length: 0 X, 1 Y, 2 Z.</summary>
        public int direction = 1;

        internal override Shape WorldShape()
        {
            Vector3 s = transform.lossyScale;
            float[] k = { Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z) };
            float r = radius * Math.Max(k[(direction + 1) % 3], k[(direction + 2) % 3]);
            float half = Math.Max(height * k[direction] * 0.5f - r, 0f);
            Vector3 axis = transform.rotation * (direction == 0 ? Vector3.right : direction == 1 ? Vector3.up : Vector3.forward) * half;
            Vector3 c = transform.TransformPoint(center);
            return new Shape(1, c - axis, c + axis, Quaternion.identity, Vector3.zero, r);
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;
        public bool convex;

        internal override Shape WorldShape()
        {
            // sharedMesh and convex are ignored here, and the shape is a unit box at the
            // transform's origin, posed and scaled by it. Unity collides with the mesh's
            // triangles, or with their convex hull when convex is set.
            return Box(Vector3.zero, Vector3.one);
        }
    }

    /// <summary>A convex shape as a core (0 point, 1 segment a-b, 2 box at a) grown by a radius.</summary>
    internal struct Shape
    {
        public int kind;
        public Vector3 a;
        public Vector3 b;
        public Quaternion rot;
        public Vector3 half;
        public float radius;

        public Shape(int kind, Vector3 a, Vector3 b, Quaternion rot, Vector3 half, float radius)
        {
            this.kind = kind;
            this.a = a;
            this.b = kind == 2 ? a : b;
            this.rot = rot;
            this.half = half;
            this.radius = radius;
        }

        public Vector3 Center
        {
            get { return (a + b) * 0.5f; }
        }

        /// <summary>The point of the core nearest to p.</summary>
        public Vector3 Closest(Vector3 p)
        {
            if (kind == 2)
            {
                Vector3 l = Quaternion.Inverse(rot) * (p - a);
                l = new Vector3(Mathf.Clamp(l.x, -half.x, half.x), Mathf.Clamp(l.y, -half.y, half.y), Mathf.Clamp(l.z, -half.z, half.z));
                return a + rot * l;
            }
            Vector3 d = b - a;
            float dd = Vector3.Dot(d, d);
            return dd > 0f ? a + d * Mathf.Clamp01(Vector3.Dot(p - a, d) / dd) : a;
        }

        /// <summary>The outward direction of the surface nearest to p (the least-deep face when p is inside a box).</summary>
        public Vector3 Normal(Vector3 p)
        {
            Vector3 n = p - Closest(p);
            if (n.sqrMagnitude > 1e-10f)
            {
                return n.normalized;
            }
            if (kind != 2)
            {
                return Vector3.up;
            }
            Vector3 l = Quaternion.Inverse(rot) * (p - a);
            Vector3 depth = half - new Vector3(Math.Abs(l.x), Math.Abs(l.y), Math.Abs(l.z));
            Vector3 axis = depth.x < depth.y && depth.x < depth.z ? new Vector3(Mathf.Sign(l.x), 0f, 0f)
                : depth.y < depth.z ? new Vector3(0f, Mathf.Sign(l.y), 0f) : new Vector3(0f, 0f, Mathf.Sign(l.z));
            return rot * axis;
        }

        public Bounds Bounds()
        {
            Vector3 ext;
            if (kind == 2)
            {
                ext = Abs(rot * Vector3.right) * half.x + Abs(rot * Vector3.up) * half.y + Abs(rot * Vector3.forward) * half.z;
            }
            else
            {
                ext = Abs(b - a) * 0.5f + Vector3.one * radius;
            }
            return new Bounds(Center, ext * 2f);
        }

        private static Vector3 Abs(Vector3 v)
        {
            return new Vector3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z));
        }

        /// <summary>The distance between two shapes' surfaces (0 or less when they touch); p and q are the nearest core points.</summary>
        public static float Gap(Shape s, Shape o, out Vector3 p, out Vector3 q)
        {
            q = o.Center;
            p = s.Closest(q);
            for (int i = 0; i < 24; i++)
            {
                Vector3 q2 = o.Closest(p);
                Vector3 p2 = s.Closest(q2);
                bool settled = (p2 - p).sqrMagnitude < 1e-12f && (q2 - q).sqrMagnitude < 1e-12f;
                p = p2;
                q = q2;
                if (settled)
                {
                    break;
                }
            }
            return (p - q).magnitude - s.radius - o.radius;
        }

        /// <summary>How far along the unit direction d a sphere of radius r from o first touches the shape, or -1 (also when it starts touching).</summary>
        public float Cast(Vector3 o, Vector3 d, float r, float max)
        {
            if (kind == 2 && r == 0f)
            {
                Quaternion inv = Quaternion.Inverse(rot);
                Vector3 lo = inv * (o - a), ld = inv * d;
                float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
                for (int k = 0; k < 3; k++)
                {
                    float po = k == 0 ? lo.x : k == 1 ? lo.y : lo.z;
                    float pd = k == 0 ? ld.x : k == 1 ? ld.y : ld.z;
                    float h = k == 0 ? half.x : k == 1 ? half.y : half.z;
                    if (Math.Abs(pd) < 1e-9f)
                    {
                        if (Math.Abs(po) > h)
                        {
                            return -1f;
                        }
                        continue;
                    }
                    float t0 = (-h - po) / pd, t1 = (h - po) / pd;
                    enter = Math.Max(enter, Math.Min(t0, t1));
                    exit = Math.Min(exit, Math.Max(t0, t1));
                }
                return enter <= exit && enter >= 0f && enter <= max ? enter : -1f;
            }
            float t = 0f;
            for (int i = 0; i < 128 && t <= max; i++)
            {
                Vector3 p = o + d * t;
                float dist = (p - Closest(p)).magnitude - radius - r;
                if (dist < 1e-4f)
                {
                    return i == 0 ? -1f : t;
                }
                t += dist;
            }
            return -1f;
        }
    }
}
