// Stand-in for Unity's physics (UnityEngine): colliders as axis-aligned boxes, raycasts, capsule
// checks, trigger messages and rigidbodies pushed out of solid colliders. Not PhysX.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public abstract class Collider : Component
    {
        public bool isTrigger;

        public abstract Bounds bounds { get; }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        /// <summary>
        /// The box ignores the transform's rotation, whereas Unity's bounds grow to enclose a
        /// rotated collider.
        /// </summary>
        public override Bounds bounds => new Bounds(transform.position + Vector3.Scale(transform.lossyScale, center), Vector3.Scale(transform.lossyScale, size));
    }

    //Upright: its box is as wide as the capsule and as tall
    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2;

        public override Bounds bounds => new Bounds(transform.position + Vector3.Scale(transform.lossyScale, center),
            Vector3.Scale(transform.lossyScale, new Vector3(radius * 2, Mathf.Max(height, radius * 2), radius * 2)));
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public float mass = 1;
        public bool useGravity = true;

        //Force mode
        public void AddForce(Vector3 force) => velocity += force / mass * Time.fixedDeltaTime;

        public void AddRelativeForce(Vector3 force) => AddForce(transform.rotation * force);
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);
        internal static readonly HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        private static IEnumerable<Collider> Colliders(bool triggers) => Engine.Live<Collider>().Where(c => c.isTrigger == triggers);

        //The nearest solid collider along the ray; one that holds the origin is not hit
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            direction = direction.normalized;
            // Trigger colliders are never hit and no layer mask is taken, whereas Unity by default
            // also hits triggers.
            foreach (Collider collider in Colliders(false))
            {
                if (Enter(collider.bounds, origin, direction, out float distance, out Vector3 normal) &&
                    distance <= maxDistance && (hitInfo.collider == null || distance < hitInfo.distance))
                {
                    hitInfo = new RaycastHit { point = origin + direction * distance, normal = normal, distance = distance, collider = collider };
                }
            }
            return hitInfo.collider != null;
        }

        //Where the ray enters the box, ahead of its origin
        private static bool Enter(Bounds box, Vector3 origin, Vector3 direction, out float near, out Vector3 normal)
        {
            near = float.NegativeInfinity;
            float far = float.PositiveInfinity;
            normal = Vector3.zero;
            for (int i = 0; i < 3; i++)
            {
                float low = box.min[i] - origin[i], high = box.max[i] - origin[i];
                if (Math.Abs(direction[i]) < 1e-7f)
                {
                    if (low > 0 || high < 0) { return false; }
                    continue;
                }
                float t1 = low / direction[i], t2 = high / direction[i];
                if (Math.Min(t1, t2) > near)
                {
                    near = Math.Min(t1, t2);
                    normal = Vector3.zero;
                    normal[i] = -Math.Sign(direction[i]);
                }
                far = Math.Min(far, Math.Max(t1, t2));
            }
            return near >= 0 && near <= far;
        }

        //The capsule as the box around it
        public static bool CheckCapsule(Vector3 start, Vector3 end, float radius, int layerMask)
        {
            Vector3 size = new Vector3(Math.Abs(end.x - start.x), Math.Abs(end.y - start.y), Math.Abs(end.z - start.z)) + Vector3.one * radius * 2;
            Bounds capsule = new Bounds((start + end) / 2, size);
            // Trigger colliders are left out here, while Unity by default includes them.
            return Colliders(false).Any(c => (layerMask & 1 << c.gameObject.layer) != 0 && capsule.Intersects(c.bounds));
        }

        //The fixed step: moves the bodies, pushes them out of solid colliders, sends trigger messages
        internal static void Simulate()
        {
            // Colliders that have a rigidbody are not treated as solids here, so bodies pass
            // through one another, unlike Unity.
            Collider[] solids = Colliders(false).Where(c => c.rigidbody == null).ToArray();
            foreach (Rigidbody body in Engine.Live<Rigidbody>())
            {
                if (body.useGravity) { body.velocity += gravity * Time.fixedDeltaTime; }
                body.transform.position += body.velocity * Time.fixedDeltaTime;
                foreach (Collider own in body.gameObject.components.OfType<Collider>().Where(c => !c.isTrigger))
                {
                    // Pushing a body out sends no OnCollisionEnter, Stay or Exit messages, which
                    // Unity would send.
                    foreach (Collider solid in solids) { PushOut(body, own, solid); }
                }
            }

            Collider[] bodies = Engine.Live<Collider>().Where(c => c.rigidbody != null).ToArray();
            foreach (Collider trigger in Colliders(true))
            {
                foreach (Collider other in bodies.Where(c => c != trigger))
                {
                    bool inside = trigger.bounds.Intersects(other.bounds);
                    if (inside ? !touching.Add((trigger, other)) : !touching.Remove((trigger, other))) { continue; }
                    // No OnTriggerStay is ever sent, unlike Unity, which sends it on each physics
                    // step while the pair overlaps.
                    string message = inside ? "OnTriggerEnter" : "OnTriggerExit";
                    trigger.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
                    other.SendMessage(message, trigger, SendMessageOptions.DontRequireReceiver);
                }
            }
        }

        //The shortest way out; the body loses its speed that way, and all of it when it lands
        private static void PushOut(Rigidbody body, Collider own, Collider solid)
        {
            Bounds a = own.bounds, b = solid.bounds;
            Vector3 push = Vector3.zero;
            float least = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                float up = b.max[i] - a.min[i], down = a.max[i] - b.min[i];
                if (up <= 0 || down <= 0) { return; }
                if (up < least) { least = up; push = Vector3.zero; push[i] = up; }
                if (down < least) { least = down; push = Vector3.zero; push[i] = -down; }
            }
            body.transform.position += push;
            Vector3 velocity = body.velocity;
            for (int i = 0; i < 3; i++)
            {
                if (push.y > 0 || push[i] * velocity[i] < 0) { velocity[i] = 0; }
            }
            body.velocity = velocity;
        }
    }
}
