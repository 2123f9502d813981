// Stand-in for UnityEngine's 2D physics: Rigidbody2D integrates velocity and gravity in the fixed step; circle and box
// colliders that start to overlap get OnTriggerEnter2D / OnCollisionEnter2D by Unity's rules, and Raycast hits them.
// There is no collision solver: bodies pass through each other. Working replacement for the messages and raycasts.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RigidbodyInterpolation2D
    {
        None,
        Interpolate,
        Extrapolate
    }

    public sealed class Rigidbody2D : Component
    {
        public Vector2 velocity { get; set; }
        public float angularVelocity { get; set; }
        public float gravityScale { get; set; } = 1f;
        public bool isKinematic { get; set; }
        public bool simulated { get; set; } = true;
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        /// <summary>
        /// Only stored: the stub never interpolates or extrapolates the transform between fixed
        /// steps.
        /// </summary>
        public RigidbodyInterpolation2D interpolation { get; set; }

        /// <summary>
        /// Reads and writes the transform directly, while Unity's Rigidbody2D.position is the
        /// body's own pose, which reaches the transform on the next physics update.
        /// </summary>
        public Vector2 position
        {
            get { return transform.position; }
            set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
        }

        public float rotation
        {
            get { return transform.eulerAngles.z; }
            set { transform.eulerAngles = new Vector3(0f, 0f, value); }
        }

        internal void Integrate(float dt)
        {
            if (isKinematic || !simulated)
            {
                return;
            }
            velocity = (velocity + Physics2D.gravity * gravityScale * dt) * (1f - Mathf.Clamp01(drag * dt));
            position = position + velocity * dt;
            if (angularVelocity != 0f)
            {
                rotation = rotation + angularVelocity * dt;
            }
        }
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }

        public Rigidbody2D attachedRigidbody
        {
            get { return GetComponentInParent<Rigidbody2D>(); }
        }

        internal Vector2 Center
        {
            get { return transform.position; }
        }

        /// <summary>The world rotation about z, in radians.</summary>
        internal float Angle
        {
            get { return transform.eulerAngles.z * Mathf.Deg2Rad; }
        }

        /// <summary>A point in this collider's own frame: unrotated, centred on it.</summary>
        internal Vector2 ToLocal(Vector2 point)
        {
            return Rotate(point - Center, -Angle);
        }

        internal static Vector2 Rotate(Vector2 v, float radians)
        {
            float c = Mathf.Cos(radians), s = Mathf.Sin(radians);
            return new Vector2(v.x * c - v.y * s, v.x * s + v.y * c);
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;

        internal float WorldRadius
        {
            get
            {
                Vector3 scale = transform.lossyScale;
                return radius * Mathf.Max(Mathf.Abs(scale.x), Mathf.Abs(scale.y));
            }
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;

        internal Vector2 HalfExtents
        {
            get
            {
                Vector3 scale = transform.lossyScale;
                return new Vector2(Mathf.Abs(size.x * scale.x), Mathf.Abs(size.y * scale.y)) * 0.5f;
            }
        }

        internal Vector2[] Corners()
        {
            Vector2 h = HalfExtents;
            Vector2[] corners = { new Vector2(-h.x, -h.y), new Vector2(h.x, -h.y), new Vector2(h.x, h.y), new Vector2(-h.x, h.y) };
            for (int i = 0; i < corners.Length; i++)
            {
                corners[i] = Center + Rotate(corners[i], Angle);
            }
            return corners;
        }
    }

    /// <summary>A contact as the receiving object sees it: collider is the other object's.</summary>
    public class Collision2D
    {
        /// <summary>
        /// Only the other collider is set here, while Unity's Collision2D also carries contact
        /// points, relative velocity and the other body and GameObject.
        /// </summary>
        public Collider2D collider { get; internal set; }
    }

    /// <summary>
    /// Unlike Unity's RaycastHit2D, this has no implicit bool conversion, normal or fraction, so a
    /// miss shows only as collider == null.
    /// </summary>
    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public float distance { get; internal set; }
        public Vector2 point { get; internal set; }
    }

    public class Physics2D
    {
        static HashSet<(Collider2D, Collider2D)> s_touching = new HashSet<(Collider2D, Collider2D)>();

        public static Vector2 gravity { get; set; } = new Vector2(0f, -9.81f);

        /// <summary>The nearest collider on the mask's layers along the ray; one the ray starts in is hit at distance 0.</summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            RaycastHit2D best = new RaycastHit2D();
            if (direction.sqrMagnitude <= 0f)
            {
                return best;
            }
            Vector2 dir = direction.normalized;
            foreach (Collider2D c in EngineLoop.FindAll<Collider2D>())
            {
                if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0)
                {
                    continue;
                }
                float t = RayDistance(c, origin, dir);
                if (t >= 0f && t <= distance && (best.collider == null || t < best.distance))
                {
                    best = new RaycastHit2D { collider = c, distance = t, point = origin + dir * t };
                }
            }
            return best;
        }

        /// <summary>Where a unit ray first meets the collider, or -1.</summary>
        static float RayDistance(Collider2D c, Vector2 origin, Vector2 dir)
        {
            Vector2 o = c.ToLocal(origin);
            Vector2 d = Collider2D.Rotate(dir, -c.Angle);
            if (c is CircleCollider2D circle)
            {
                float r = circle.WorldRadius;
                float b = Vector2.Dot(o, d);
                float q = o.sqrMagnitude - r * r;
                if (q <= 0f)
                {
                    return 0f;
                }
                float disc = b * b - q;
                return disc < 0f || b > 0f ? -1f : -b - Mathf.Sqrt(disc);
            }
            Vector2 h = ((BoxCollider2D)c).HalfExtents;
            float near = 0f, far = float.MaxValue;
            for (int axis = 0; axis < 2; axis++)
            {
                float oa = axis == 0 ? o.x : o.y, da = axis == 0 ? d.x : d.y, ha = axis == 0 ? h.x : h.y;
                if (Mathf.Abs(da) < 1e-6f)
                {
                    if (Mathf.Abs(oa) > ha)
                    {
                        return -1f;
                    }
                    continue;
                }
                float t1 = (-ha - oa) / da, t2 = (ha - oa) / da;
                near = Mathf.Max(near, Mathf.Min(t1, t2));
                far = Mathf.Min(far, Mathf.Max(t1, t2));
            }
            return near <= far ? near : -1f;
        }

        internal static void Step(float dt)
        {
            foreach (Rigidbody2D rb in EngineLoop.FindAll<Rigidbody2D>())
            {
                rb.Integrate(dt);
            }
            SendContacts();
        }

        /// <summary>
        /// Pairs that have started to overlap: triggers when either collider is one, contacts when a
        /// dynamic body is involved; at least one of the two needs a Rigidbody2D, and a body's own
        /// colliders don't meet.
        /// </summary>
        static void SendContacts()
        {
            List<Collider2D> colliders = EngineLoop.FindAll<Collider2D>().FindAll(c => c.enabled);
            HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < colliders.Count; i++)
            {
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider2D a = colliders[i], b = colliders[j];
                    Rigidbody2D ra = a.attachedRigidbody, rb = b.attachedRigidbody;
                    bool trigger = a.isTrigger || b.isTrigger;
                    if ((ra == null && rb == null) || ra == rb || (!trigger && !IsDynamic(ra) && !IsDynamic(rb)) || !Overlap(a, b))
                    {
                        continue;
                    }
                    touching.Add((a, b));
                    if (s_touching.Contains((a, b)))
                    {
                        continue;
                    }
                    // Only the Enter messages are sent here, while Unity also sends
                    // OnTriggerStay2D, OnTriggerExit2D and the collision Stay and Exit messages.
                    if (trigger)
                    {
                        Send(a, "OnTriggerEnter2D", b);
                        Send(b, "OnTriggerEnter2D", a);
                    }
                    else
                    {
                        Send(a, "OnCollisionEnter2D", new Collision2D { collider = b });
                        Send(b, "OnCollisionEnter2D", new Collision2D { collider = a });
                    }
                }
            }
            s_touching = touching;
        }

        static bool IsDynamic(Rigidbody2D body)
        {
            return body != null && body.simulated && !body.isKinematic;
        }

        /// <summary>To the collider's object and, when it differs, its body's.</summary>
        static void Send(Collider2D receiver, string message, object arg)
        {
            List<GameObject> targets = new List<GameObject> { receiver.gameObject };
            Rigidbody2D body = receiver.attachedRigidbody;
            if (body != null && body.gameObject != receiver.gameObject)
            {
                targets.Add(body.gameObject);
            }
            foreach (GameObject target in targets)
            {
                foreach (MonoBehaviour behaviour in target.GetComponents<MonoBehaviour>())
                {
                    if (receiver.gameObject.activeInHierarchy)
                    {
                        EngineLoop.SendMessage(behaviour, message, arg);
                    }
                }
            }
        }

        static bool Overlap(Collider2D a, Collider2D b)
        {
            if (a is CircleCollider2D ca && b is CircleCollider2D cb)
            {
                float r = ca.WorldRadius + cb.WorldRadius;
                return (ca.Center - cb.Center).sqrMagnitude <= r * r;
            }
            if (a is BoxCollider2D ba && b is BoxCollider2D bb)
            {
                return !Separated(ba, bb) && !Separated(bb, ba);
            }
            CircleCollider2D circle = a as CircleCollider2D ?? (CircleCollider2D)b;
            BoxCollider2D box = a as BoxCollider2D ?? (BoxCollider2D)b;
            Vector2 local = box.ToLocal(circle.Center);
            Vector2 h = box.HalfExtents;
            Vector2 closest = new Vector2(Mathf.Clamp(local.x, -h.x, h.x), Mathf.Clamp(local.y, -h.y, h.y));
            return (local - closest).sqrMagnitude <= circle.WorldRadius * circle.WorldRadius;
        }

        /// <summary>True when one of box's own axes separates the two boxes.</summary>
        static bool Separated(BoxCollider2D box, BoxCollider2D other)
        {
            Vector2 h = box.HalfExtents;
            Vector2[] corners = other.Corners();
            for (int axis = 0; axis < 2; axis++)
            {
                float min = float.MaxValue, max = float.MinValue;
                foreach (Vector2 corner in corners)
                {
                    Vector2 local = box.ToLocal(corner);
                    float v = axis == 0 ? local.x : local.y;
                    min = Mathf.Min(min, v);
                    max = Mathf.Max(max, v);
                }
                float extent = axis == 0 ? h.x : h.y;
                if (min > extent || max < -extent)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
