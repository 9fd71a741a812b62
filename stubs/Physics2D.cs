// Stand-in for Unity: 2D physics. Bodies move with gravity, solid colliders push dynamic bodies out,
// trigger and collision messages are sent when contacts start, and the queries the scripts call.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RigidbodyType2D { Dynamic, Kinematic, Static }

    public sealed class Rigidbody2D : Component
    {
        public Vector2 linearVelocity;
        public float gravityScale = 1f;
        public RigidbodyType2D bodyType = RigidbodyType2D.Dynamic;
    }

    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger;

        public Rigidbody2D attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                    if (t.gameObject.TryGetComponent(out Rigidbody2D body)) return body;
                return null;
            }
        }

        internal bool Live => enabled && !destroyed && gameObject.Live;
        /// <summary>
        /// Each shape takes only the transform's position and scale: no collider offset and no
        /// rotation, so boxes always stay axis-aligned, unlike Unity, which rotates them with their
        /// object.
        /// </summary>
        internal abstract Physics2D.Shape Shape { get; }
    }

    public sealed class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;

        internal override Physics2D.Shape Shape
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return new Physics2D.Shape { center = transform.position, radius = radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y)) };
            }
        }
    }

    public sealed class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;

        internal override Physics2D.Shape Shape
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return new Physics2D.Shape { center = transform.position, box = true, half = new Vector2(size.x * Math.Abs(s.x), size.y * Math.Abs(s.y)) * 0.5f };
            }
        }
    }

    /// <summary>A marker: one-way platforms are the scripts' own logic here.</summary>
    public sealed class PlatformEffector2D : Behaviour { }

    public struct ContactPoint2D
    {
        public Vector2 normal;
    }

    public sealed class Collision2D
    {
        public GameObject gameObject { get; internal set; }
        public Collider2D collider { get; internal set; }
        public ContactPoint2D[] contacts { get; internal set; }
    }

    /// <summary>
    /// Only collider and distance are filled. Unity's hit also carries point, normal and fraction
    /// and converts to bool, which this struct does not, so a miss is told only by a null collider.
    /// </summary>
    public struct RaycastHit2D
    {
        public Collider2D collider;
        public float distance;
    }

    public static class Physics2D
    {
        internal struct Shape
        {
            public Vector2 center, half;
            public float radius;
            public bool box;
        }

        public static Vector2 gravity = new Vector2(0f, -9.81f);
        private const float ContactSlop = 0.01f;
        private static readonly HashSet<(Collider2D, Collider2D)> ignored = new HashSet<(Collider2D, Collider2D)>();
        private static HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();

        private static (Collider2D, Collider2D) Pair(Collider2D a, Collider2D b) => a.id < b.id ? (a, b) : (b, a);

        internal static void Clear()
        {
            ignored.Clear();
            touching.Clear();
        }

        public static void IgnoreCollision(Collider2D collider1, Collider2D collider2, bool ignore = true)
        {
            if (ignore) ignored.Add(Pair(collider1, collider2));
            else ignored.Remove(Pair(collider1, collider2));
        }

        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask)
        {
            Collider2D[] hits = OverlapCircleAll(point, radius, layerMask);
            return hits.Length > 0 ? hits[0] : null;
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = ~4)
        {
            var circle = new Shape { center = point, radius = radius };
            var hits = new List<Collider2D>();
            foreach (Collider2D c in LiveColliders())
                if ((layerMask & (1 << c.gameObject.layer)) != 0 && Depth(circle, c.Shape, out _) > 0f) hits.Add(c);
            return hits.ToArray();
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            Vector2 dir = direction.normalized;
            var nearest = new RaycastHit2D { distance = float.MaxValue };
            foreach (Collider2D c in LiveColliders())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                float d = RayDistance(origin, dir, c.Shape);
                if (d >= 0f && d <= distance && d < nearest.distance)
                    nearest = new RaycastHit2D { collider = c, distance = d };
            }
            return nearest.collider is null ? default : nearest;
        }

        private static List<Collider2D> LiveColliders()
        {
            var list = new List<Collider2D>();
            foreach (Collider2D c in Engine.Find<Collider2D>(false))
                if (c.Live) list.Add(c);
            return list;
        }

        /// <summary>One physics step: move the bodies, push dynamic bodies out of solids, then send the messages of new contacts.</summary>
        internal static void Simulate(float dt)
        {
            List<Collider2D> colliders = LiveColliders();
            var bodies = new List<Rigidbody2D>(Engine.Find<Rigidbody2D>(false));
            foreach (Rigidbody2D body in bodies)
            {
                if (body.bodyType == RigidbodyType2D.Static) continue;
                if (body.bodyType == RigidbodyType2D.Dynamic) body.linearVelocity += gravity * (body.gravityScale * dt);
                body.transform.position += (Vector3)(body.linearVelocity * dt);
            }

            foreach (Rigidbody2D body in bodies)
            {
                if (body.bodyType != RigidbodyType2D.Dynamic) continue;
                foreach (Collider2D a in colliders)
                {
                    if (a.isTrigger || a.attachedRigidbody != body) continue;
                    foreach (Collider2D b in colliders)
                    {
                        if (b.isTrigger || b.attachedRigidbody == body || ignored.Contains(Pair(a, b))) continue;
                        float depth = Depth(a.Shape, b.Shape, out Vector2 normal);
                        if (depth <= 0f) continue;
                        // Overlap is removed by moving the body the full depth and cancelling only
                        // the velocity into the surface. Unlike Unity, there is no friction or
                        // bounciness, so a body slides freely along a surface.
                        body.transform.position += (Vector3)(normal * depth);
                        float into = Vector2.Dot(body.linearVelocity, normal);
                        if (into < 0f) body.linearVelocity -= normal * into;
                    }
                }
            }

            var now = new HashSet<(Collider2D, Collider2D)>();
            var started = new List<(Collider2D a, Collider2D b, Vector2 normal)>();
            for (int i = 0; i < colliders.Count; i++)
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider2D a = colliders[i], b = colliders[j];
                    Rigidbody2D bodyA = a.attachedRigidbody, bodyB = b.attachedRigidbody;
                    if ((object)bodyA == bodyB || ignored.Contains(Pair(a, b))) continue;
                    bool trigger = a.isTrigger || b.isTrigger;
                    float depth = Depth(a.Shape, b.Shape, out Vector2 normal);
                    if (trigger ? depth <= 0f : depth <= -ContactSlop) continue;
                    now.Add(Pair(a, b));
                    if (!touching.Contains(Pair(a, b))) started.Add((a, b, normal));
                }
            touching = now;

            // Only enter messages are sent. Unity also sends stay and exit messages for triggers
            // and collisions, and these never arrive here.
            foreach ((Collider2D a, Collider2D b, Vector2 normal) in started)
            {
                if (a.isTrigger || b.isTrigger)
                {
                    Notify(a, "OnTriggerEnter2D", b);
                    Notify(b, "OnTriggerEnter2D", a);
                }
                else
                {
                    Notify(a, "OnCollisionEnter2D", Collision(b, normal));
                    Notify(b, "OnCollisionEnter2D", Collision(a, -normal));
                }
            }
        }

        private static Collision2D Collision(Collider2D other, Vector2 normal) => new Collision2D
        {
            gameObject = other.gameObject, collider = other, contacts = new[] { new ContactPoint2D { normal = normal } }
        };

        /// <summary>Messages go to the collider's object and, for a child collider, to its rigidbody's object.</summary>
        private static void Notify(Collider2D receiver, string message, object argument)
        {
            Engine.SendToObject(receiver.gameObject, message, argument);
            Rigidbody2D body = receiver.attachedRigidbody;
            if (body != null && body.gameObject != receiver.gameObject) Engine.SendToObject(body.gameObject, message, argument);
        }

        /// <summary>How deep a overlaps b (negative: the gap), and the normal that pushes a out of b.</summary>
        private static float Depth(Shape a, Shape b, out Vector2 normal)
        {
            if (!a.box && !b.box)
            {
                Vector2 d = a.center - b.center;
                float distance = d.magnitude;
                normal = distance > 1e-6f ? d / distance : new Vector2(0f, 1f);
                return a.radius + b.radius - distance;
            }
            if (a.box && b.box)
            {
                Vector2 d = a.center - b.center;
                float dx = a.half.x + b.half.x - Math.Abs(d.x), dy = a.half.y + b.half.y - Math.Abs(d.y);
                normal = dx < dy ? new Vector2(d.x < 0 ? -1 : 1, 0) : new Vector2(0, d.y < 0 ? -1 : 1);
                return Math.Min(dx, dy);
            }
            float depth = a.box ? CircleInBox(b, a, out normal) : CircleInBox(a, b, out normal);
            if (a.box) normal = -normal;
            return depth;
        }

        /// <summary>Depth of a circle in a box, and the normal from the box toward the circle.</summary>
        private static float CircleInBox(Shape circle, Shape box, out Vector2 normal)
        {
            Vector2 local = circle.center - box.center;
            var closest = new Vector2(Mathf.Clamp(local.x, -box.half.x, box.half.x), Mathf.Clamp(local.y, -box.half.y, box.half.y));
            Vector2 gap = local - closest;
            float distance = gap.magnitude;
            if (distance > 1e-6f)
            {
                normal = gap / distance;
                return circle.radius - distance;
            }
            float px = box.half.x - Math.Abs(local.x), py = box.half.y - Math.Abs(local.y);
            normal = px < py ? new Vector2(local.x < 0 ? -1 : 1, 0) : new Vector2(0, local.y < 0 ? -1 : 1);
            return Math.Min(px, py) + circle.radius;
        }

        /// <summary>Distance along a unit ray to the shape, 0 when the origin is inside, -1 for a miss.</summary>
        private static float RayDistance(Vector2 origin, Vector2 dir, Shape s)
        {
            if (!s.box)
            {
                Vector2 m = origin - s.center;
                float b = Vector2.Dot(m, dir), c = m.sqrMagnitude - s.radius * s.radius;
                if (c <= 0f) return 0f;
                float disc = b * b - c;
                if (b > 0f || disc < 0f) return -1f;
                return -b - (float)Math.Sqrt(disc);
            }
            float tMin = 0f, tMax = float.MaxValue;
            for (int axis = 0; axis < 2; axis++)
            {
                float o = axis == 0 ? origin.x - s.center.x : origin.y - s.center.y;
                float d = axis == 0 ? dir.x : dir.y, h = axis == 0 ? s.half.x : s.half.y;
                if (Math.Abs(d) < 1e-8f) { if (Math.Abs(o) > h) return -1f; continue; }
                float t1 = (-h - o) / d, t2 = (h - o) / d;
                tMin = Math.Max(tMin, Math.Min(t1, t2));
                tMax = Math.Min(tMax, Math.Max(t1, t2));
                if (tMin > tMax) return -1f;
            }
            return tMin;
        }
    }
}
