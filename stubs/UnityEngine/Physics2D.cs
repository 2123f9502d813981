// Stand-in for UnityEngine's 2D physics: Rigidbody2D integrates velocity and gravity in the fixed step; there is no
// collision solver and Raycast finds nothing. Plain stand-in apart from the integration.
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
        public RigidbodyInterpolation2D interpolation { get; set; }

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

        public void AddForce(Vector2 force)
        {
            if (!isKinematic && mass > 0f)
            {
                velocity += force / mass * Time.fixedDeltaTime;
            }
        }

        public void MovePosition(Vector2 position)
        {
            this.position = position;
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
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
    }

    public class Collision2D
    {
        public Collider2D collider { get; internal set; }

        public GameObject gameObject
        {
            get { return collider != null ? collider.gameObject : null; }
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public float distance { get; internal set; }
        public Vector2 point { get; internal set; }

        public static implicit operator bool(RaycastHit2D hit)
        {
            return hit.collider != null;
        }
    }

    public class Physics2D
    {
        public static Vector2 gravity { get; set; } = new Vector2(0f, -9.81f);

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            return new RaycastHit2D();
        }

        internal static void Step(float dt)
        {
            foreach (Rigidbody2D rb in EngineLoop.FindAll<Rigidbody2D>())
            {
                rb.Integrate(dt);
            }
        }
    }
}
