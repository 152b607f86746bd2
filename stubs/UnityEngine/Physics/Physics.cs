// Stand-in for UnityEngine.Physics, RaycastHit, Collision and QueryTriggerInteraction: the world of
// enabled colliders on active scene objects, ray, sphere and overlap queries on their shapes, and
// the step that moves bodies and agents and sends the trigger and collision messages.
using System;
using System.Collections.Generic;
using UnityEngine.Hosting;

namespace UnityEngine
{
    public enum QueryTriggerInteraction
    {
        UseGlobal,
        Ignore,
        Collide
    }

    public struct RaycastHit
    {
        /// <summary>
        /// Unity's RaycastHit lets any code set distance, point and normal. Here only code inside
        /// this assembly can.
        /// </summary>
        public float distance { get; internal set; }
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
    }

    public class Collision
    {
        /// <summary>
        /// Only the other collider is carried. Unity's Collision also reports contact points,
        /// impulse, relative velocity and the other object's rigidbody and transform.
        /// </summary>
        internal Collision(Collider collider)
        {
            this.collider = collider;
        }

        /// <summary>The other collider of the contact.</summary>
        public Collider collider { get; }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;
        private const float ContactOffset = 0.01f;

        private static readonly List<Collider> world = new List<Collider>();
        internal static readonly List<Rigidbody> bodies = new List<Rigidbody>();
        private static readonly HashSet<long> ignored = new HashSet<long>();
        private static Dictionary<long, Collider[]> contacts = new Dictionary<long, Collider[]>();

        private static long Key(Collider a, Collider b)
        {
            int x = a.GetInstanceID(), y = b.GetInstanceID();
            return x < y ? ((long)x << 32) | (uint)y : ((long)y << 32) | (uint)x;
        }

        private static bool Involves(long key, Collider c)
        {
            int id = c.GetInstanceID();
            return (int)(key >> 32) == id || (int)key == id;
        }

        internal static void Add(Collider c)
        {
            world.Add(c);
        }

        /// <summary>A collider leaving the world loses its contacts (without exit messages) and its ignored pairs.</summary>
        internal static void Remove(Collider c)
        {
            world.Remove(c);
            ignored.RemoveWhere(k => Involves(k, c));
            foreach (long k in new List<long>(contacts.Keys))
            {
                if (Involves(k, c))
                {
                    contacts.Remove(k);
                }
            }
        }

        private static bool InWorld(Collider c)
        {
            return !ReferenceEquals(c, null) && !c.destroyed && c.enableCalled;
        }

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
            if (!InWorld(collider1) || !InWorld(collider2))
            {
                return;
            }
            long k = Key(collider1, collider2);
            if (ignore)
            {
                ignored.Add(k);
                contacts.Remove(k);
            }
            else
            {
                ignored.Remove(k);
            }
        }

        private static List<Collider> Candidates(int layerMask, QueryTriggerInteraction query)
        {
            List<Collider> list = new List<Collider>();
            foreach (Collider c in world)
            {
                // UseGlobal is treated here the same as Collide, so only Ignore drops triggers.
                // Unity instead consults Physics.queriesHitTriggers, which is true by default but
                // can be turned off.
                if (!c.destroyed && (layerMask & (1 << c.gameObject.layer)) != 0 && !(c.isTrigger && query == QueryTriggerInteraction.Ignore))
                {
                    list.Add(c);
                }
            }
            return list;
        }

        private static bool Cast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction query)
        {
            hitInfo = default(RaycastHit);
            Vector3 d = direction.normalized;
            if (d == Vector3.zero)
            {
                return false;
            }
            foreach (Collider c in Candidates(layerMask, query))
            {
                float t = c.WorldShape().Cast(origin, d, radius, maxDistance);
                if (t >= 0f && (hitInfo.collider == null || t < hitInfo.distance))
                {
                    hitInfo.collider = c;
                    hitInfo.distance = t;
                }
            }
            if (hitInfo.collider == null)
            {
                return false;
            }
            Vector3 centre = origin + d * hitInfo.distance;
            hitInfo.normal = hitInfo.collider.WorldShape().Normal(centre);
            hitInfo.point = centre - hitInfo.normal * radius;
            return true;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            RaycastHit hit;
            return Cast(origin, 0f, direction, out hit, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Cast(origin, 0f, direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Cast(origin, radius, direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        }

        private static Collider[] Overlap(Shape probe, int layerMask, QueryTriggerInteraction query)
        {
            List<Collider> found = new List<Collider>();
            foreach (Collider c in Candidates(layerMask, query))
            {
                Vector3 p, q;
                if (Shape.Gap(c.WorldShape(), probe, out p, out q) <= 0f)
                {
                    found.Add(c);
                }
            }
            return found.ToArray();
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Overlap(new Shape(0, position, position, Quaternion.identity, Vector3.zero, radius), layerMask, queryTriggerInteraction);
        }

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Overlap(new Shape(2, center, center, orientation, halfExtents, 0f), layerMask, queryTriggerInteraction);
        }

        public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return OverlapSphere(position, radius, layerMask, queryTriggerInteraction).Length > 0;
        }

        /// <summary>One physics step: bodies move, agents walk, then contacts begin, stay and end with their messages.</summary>
        internal static void Simulate(float deltaTime)
        {
            world.RemoveAll(c => c.destroyed);
            bodies.RemoveAll(b => b.destroyed);
            foreach (Rigidbody rb in bodies.ToArray())
            {
                if (!rb.destroyed && rb.enableCalled)
                {
                    rb.Step(deltaTime);
                }
            }
            // Unity's physics step does not move NavMeshAgents. This stub steps them here, after
            // bodies have moved and before contacts are found.
            AI.NavMeshAgent.StepAll(deltaTime);
            FindContacts();
        }

        /// <summary>Takes back the part of a body's move, and of its velocity, that went into static solid colliders it now touches.</summary>
        internal static void StopAtStatic(Rigidbody rb, Vector3 move)
        {
            Collider[] all = world.ToArray();
            foreach (Collider c in all)
            {
                if (c.destroyed || c.isTrigger || c.attachedRigidbody != rb)
                {
                    continue;
                }
                foreach (Collider s in all)
                {
                    if (s.destroyed || s.isTrigger || s.attachedRigidbody != null || ignored.Contains(Key(c, s)))
                    {
                        continue;
                    }
                    Shape body = c.WorldShape(), wall = s.WorldShape();
                    Vector3 p, q = Vector3.zero;
                    float gap = Touch(body.Bounds(), wall.Bounds()) ? Shape.Gap(wall, body, out p, out q) : 1f;
                    if (gap > 0f)
                    {
                        continue;
                    }
                    Vector3 n = wall.Normal(q);
                    float into = Vector3.Dot(rb.velocity, n), back = -Vector3.Dot(move, n);
                    if (into < 0f)
                    {
                        rb.velocity -= n * into;
                    }
                    if (back > 0f)
                    {
                        // Out to touching where the depth is known (cores apart), else the whole step back.
                        back = gap > -body.radius - wall.radius + 1e-4f ? Math.Min(back, -gap) : back;
                        rb.transform.position += n * back;
                        move += n * back;
                    }
                }
            }
        }

        private static void FindContacts()
        {
            Collider[] cs = world.ToArray();
            int n = cs.Length;
            Shape[] shapes = new Shape[n];
            Bounds[] boxes = new Bounds[n];
            Rigidbody[] rbs = new Rigidbody[n];
            for (int i = 0; i < n; i++)
            {
                shapes[i] = cs[i].WorldShape();
                boxes[i] = shapes[i].Bounds();
                rbs[i] = cs[i].attachedRigidbody;
            }
            Dictionary<long, Collider[]> now = new Dictionary<long, Collider[]>();
            for (int i = 0; i < n; i++)
            {
                if (rbs[i] == null)
                {
                    continue;
                }
                for (int j = 0; j < n; j++)
                {
                    if (j == i || (rbs[j] != null && j < i) || rbs[j] == rbs[i])
                    {
                        continue;
                    }
                    bool trigger = cs[i].isTrigger || cs[j].isTrigger;
                    if (!trigger && rbs[i].isKinematic && (rbs[j] == null || rbs[j].isKinematic))
                    {
                        continue;
                    }
                    long k = Key(cs[i], cs[j]);
                    Vector3 p, q;
                    if (ignored.Contains(k) || !Touch(boxes[i], boxes[j]) || Shape.Gap(shapes[i], shapes[j], out p, out q) > ContactOffset)
                    {
                        continue;
                    }
                    now[k] = new Collider[] { cs[i], cs[j] };
                }
            }
            List<KeyValuePair<string, Collider[]>> events = new List<KeyValuePair<string, Collider[]>>();
            foreach (KeyValuePair<long, Collider[]> e in now)
            {
                bool trigger = e.Value[0].isTrigger || e.Value[1].isTrigger;
                bool old = contacts.ContainsKey(e.Key);
                // Solid contacts produce only OnCollisionEnter, on the first step they touch.
                // Unity also sends OnCollisionStay on each later step and OnCollisionExit when the
                // pair parts.
                if (trigger || !old)
                {
                    events.Add(new KeyValuePair<string, Collider[]>(trigger ? (old ? "OnTriggerStay" : "OnTriggerEnter") : "OnCollisionEnter", e.Value));
                }
            }
            foreach (KeyValuePair<long, Collider[]> e in contacts)
            {
                // Exit messages go out only for trigger pairs. A solid pair that stops touching is
                // dropped without the OnCollisionExit that Unity would send.
                if (!now.ContainsKey(e.Key) && (e.Value[0].isTrigger || e.Value[1].isTrigger) && InWorld(e.Value[0]) && InWorld(e.Value[1]))
                {
                    events.Add(new KeyValuePair<string, Collider[]>("OnTriggerExit", e.Value));
                }
            }
            contacts = now;
            foreach (KeyValuePair<string, Collider[]> e in events)
            {
                bool collision = e.Key == "OnCollisionEnter";
                Collider a = e.Value[0], b = e.Value[1];
                Deliver(a, e.Key, collision ? (object)new Collision(b) : b);
                Deliver(b, e.Key, collision ? (object)new Collision(a) : a);
            }
        }

        private static bool Touch(Bounds a, Bounds b)
        {
            Vector3 d = a.center - b.center, e = a.extents + b.extents + Vector3.one * ContactOffset;
            return Math.Abs(d.x) <= e.x && Math.Abs(d.y) <= e.y && Math.Abs(d.z) <= e.z;
        }

        /// <summary>Sends a contact message to the scripts on the collider's object and on its body's object, enabled or not.</summary>
        private static void Deliver(Collider self, string message, object arg)
        {
            if (self.destroyed)
            {
                return;
            }
            Rigidbody rb = self.attachedRigidbody;
            SendTo(self.gameObject, message, arg);
            if (rb != null && rb.gameObject != self.gameObject)
            {
                SendTo(rb.gameObject, message, arg);
            }
        }

        private static void SendTo(GameObject go, string message, object arg)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (c is MonoBehaviour mb && !mb.destroyed && go.activeInHierarchy)
                {
                    Messages.Send(mb, message, new object[] { arg }, false);
                }
            }
        }
    }
}
