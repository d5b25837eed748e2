// Stand-in for Unity's physics, kept plain: non-kinematic rigidbodies move by their velocity
// (with gravity when useGravity), colliders are axis-aligned boxes and spheres that send
// OnCollisionEnter / OnTriggerEnter / OnTriggerStay when they start to touch (no bouncing or
// pushing apart), and raycasts test those shapes. Camera.ScreenPointToRay maps the screen
// top-down: screen (x, y) is world (x, z), looking straight down.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }

    public struct Ray
    {
        public Vector3 origin;
        public Vector3 direction;

        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }

        public Vector3 GetPoint(float distance) { return origin + direction * distance; }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Collider collider;

        public Transform transform { get { return collider != null ? collider.transform : null; } }
    }

    public struct ContactPoint
    {
        public Vector3 point;
    }

    public class Collision
    {
        public Collider collider;
        public ContactPoint[] contacts;

        public GameObject gameObject { get { return collider.gameObject; } }
    }

    public struct LayerMask
    {
        private static readonly List<string> s_names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };

        public int value;

        public static implicit operator LayerMask(int value) { return new LayerMask { value = value }; }

        /// <summary>The project's own layer names get the next free numbers from 8 on.</summary>
        public static int NameToLayer(string layerName)
        {
            // A name that is not in the list is added and given a number from 8 on. Unity returns
            // -1 for an undefined layer, so GetMask skips it there but sets a bit for it here.
            int index = s_names.IndexOf(layerName);
            if (index >= 0) return index;
            while (s_names.Count < 8) s_names.Add(string.Empty);
            s_names.Add(layerName);
            return s_names.Count - 1;
        }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string n in layerNames) mask |= 1 << NameToLayer(n);
            return mask;
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        /// <summary>
        /// Simulate never reads angularVelocity, so torque changes the value but never turns the
        /// transform. In Unity, a body rotates by its angular velocity.
        /// </summary>
        public Vector3 angularVelocity;
        public float mass = 1f;
        public float maxAngularVelocity = 7f;
        public bool isKinematic;
        public bool useGravity = true;
        internal Vector3 m_force;

        public void AddForce(Vector3 force) { AddForce(force, ForceMode.Force); }

        public void AddForce(float x, float y, float z, ForceMode mode) { AddForce(new Vector3(x, y, z), mode); }

        public void AddForce(Vector3 force, ForceMode mode)
        {
            switch (mode)
            {
                case ForceMode.Force: m_force += force / mass; break;
                case ForceMode.Acceleration: m_force += force; break;
                case ForceMode.Impulse: velocity += force / mass; break;
                case ForceMode.VelocityChange: velocity += force; break;
            }
        }

        public void AddTorque(Vector3 torque, ForceMode mode)
        {
            Vector3 change = mode == ForceMode.Impulse ? torque / mass
                : mode == ForceMode.Force ? torque / mass * Time.deltaTime
                : mode == ForceMode.Acceleration ? torque * Time.deltaTime : torque;
            angularVelocity += change;
            if (angularVelocity.magnitude > maxAngularVelocity) angularVelocity = angularVelocity.normalized * maxAngularVelocity;
        }

        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier, ForceMode mode)
        {
            Vector3 from = explosionPosition - Vector3.up * upwardsModifier;
            Vector3 offset = transform.position - from;
            float distance = offset.magnitude;
            if (explosionRadius > 0f && distance > explosionRadius) return;
            float falloff = explosionRadius > 0f ? 1f - distance / explosionRadius : 1f;
            AddForce(offset.normalized * explosionForce * falloff, mode);
        }
    }

    public class Collider : Component
    {
        private bool m_enabled = true;

        public bool isTrigger;

        public bool enabled { get { return m_enabled; } set { m_enabled = value; } }

        public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }

        internal virtual Vector3 Center() { return transform.position; }

        internal virtual Vector3 ClosestPoint(Vector3 point) { return Center(); }

        internal virtual bool Raycast(Ray ray, out float distance) { distance = 0f; return false; }
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;
        public Vector3 center = Vector3.zero;

        internal float WorldRadius()
        {
            Vector3 s = transform.lossyScale;
            return radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
        }

        internal override Vector3 Center() { return transform.position + center; }

        internal override Vector3 ClosestPoint(Vector3 point)
        {
            Vector3 offset = point - Center();
            float r = WorldRadius();
            return offset.magnitude <= r ? point : Center() + offset.normalized * r;
        }

        internal override bool Raycast(Ray ray, out float distance)
        {
            Vector3 m = ray.origin - Center();
            float r = WorldRadius();
            float b = Vector3.Dot(m, ray.direction);
            float c = Vector3.Dot(m, m) - r * r;
            distance = 0f;
            if (c > 0f && b > 0f) return false;
            float disc = b * b - c;
            if (disc < 0f) return false;
            distance = Math.Max(0f, -b - Mathf.Sqrt(disc));
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;
        public Vector3 center = Vector3.zero;

        internal Vector3 HalfExtents()
        {
            Vector3 s = Vector3.Scale(size, transform.lossyScale);
            return new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)) / 2f;
        }

        internal override Vector3 Center() { return transform.position + center; }

        internal override Vector3 ClosestPoint(Vector3 point)
        {
            Vector3 min = Center() - HalfExtents();
            Vector3 max = Center() + HalfExtents();
            return Vector3.Min(Vector3.Max(point, min), max);
        }

        internal override bool Raycast(Ray ray, out float distance)
        {
            Vector3 min = Center() - HalfExtents();
            Vector3 max = Center() + HalfExtents();
            float tMin = 0f;
            float tMax = float.PositiveInfinity;
            distance = 0f;
            for (int i = 0; i < 3; i++)
            {
                float o = ray.origin[i];
                float d = ray.direction[i];
                if (Math.Abs(d) < 1e-8f)
                {
                    if (o < min[i] || o > max[i]) return false;
                    continue;
                }
                float t1 = (min[i] - o) / d;
                float t2 = (max[i] - o) / d;
                tMin = Math.Max(tMin, Math.Min(t1, t2));
                tMax = Math.Min(tMax, Math.Max(t1, t2));
                if (tMin > tMax) return false;
            }
            distance = tMin;
            return true;
        }
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

        private static HashSet<(Collider, Collider)> s_touching = new HashSet<(Collider, Collider)>();

        internal static void Reset() { s_touching = new HashSet<(Collider, Collider)>(); }

        private static List<Collider> LiveColliders()
        {
            return EngineHost.AllObjects().Where(go => go.activeInHierarchy)
                .SelectMany(go => go.GetComponents<Collider>()).Where(c => c.enabled).ToList();
        }

        internal static void Simulate(float dt)
        {
            if (dt <= 0f) return;
            foreach (GameObject go in EngineHost.AllObjects())
            {
                if (!go.activeInHierarchy) continue;
                foreach (Rigidbody body in go.GetComponents<Rigidbody>())
                {
                    if (body.isKinematic) { body.m_force = Vector3.zero; continue; }
                    body.velocity += body.m_force * dt;
                    if (body.useGravity) body.velocity += gravity * dt;
                    body.m_force = Vector3.zero;
                    body.transform.position += body.velocity * dt;
                }
            }

            List<Collider> colliders = LiveColliders();
            HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();
            List<Action> messages = new List<Action>();
            for (int i = 0; i < colliders.Count; i++)
            {
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider a = colliders[i];
                    Collider b = colliders[j];
                    Rigidbody ra = a.attachedRigidbody;
                    Rigidbody rb = b.attachedRigidbody;
                    if (ra == null && rb == null) continue;
                    if (ra != null && ra == rb) continue;
                    if (!Overlap(a, b)) continue;
                    (Collider, Collider) key = (a, b);
                    touching.Add(key);
                    bool trigger = a.isTrigger || b.isTrigger;
                    bool isNew = !s_touching.Contains(key);
                    if (trigger)
                    {
                        string method = isNew ? "OnTriggerEnter" : "OnTriggerStay";
                        messages.Add(() => Send(a.gameObject, method, b));
                        messages.Add(() => Send(b.gameObject, method, a));
                    }
                    else if (isNew && ((ra != null && !ra.isKinematic) || (rb != null && !rb.isKinematic)))
                    {
                        messages.Add(() => Send(a.gameObject, "OnCollisionEnter", MakeCollision(a, b)));
                        messages.Add(() => Send(b.gameObject, "OnCollisionEnter", MakeCollision(b, a)));
                    }
                }
            }
            s_touching = touching;
            foreach (Action message in messages) message();
        }

        private static void Send(GameObject target, string method, object argument)
        {
            if (target == null || !target.activeInHierarchy) return;
            foreach (MonoBehaviour b in target.GetComponents<MonoBehaviour>())
            {
                // Only enabled behaviours get the message. Unity also sends collision and trigger
                // messages to disabled MonoBehaviours.
                if (b.enabled && !b.m_destroyed) b.CallByName(method, argument, true);
            }
        }

        private static Collision MakeCollision(Collider self, Collider other)
        {
            return new Collision
            {
                collider = other,
                contacts = new[] { new ContactPoint { point = other.ClosestPoint(self.Center()) } }
            };
        }

        private static bool Overlap(Collider a, Collider b)
        {
            SphereCollider sa = a as SphereCollider;
            SphereCollider sb = b as SphereCollider;
            if (sa != null && sb != null) return Vector3.Distance(sa.Center(), sb.Center()) <= sa.WorldRadius() + sb.WorldRadius();
            if (sa != null) return Vector3.Distance(b.ClosestPoint(sa.Center()), sa.Center()) <= sa.WorldRadius();
            if (sb != null) return Vector3.Distance(a.ClosestPoint(sb.Center()), sb.Center()) <= sb.WorldRadius();
            BoxCollider ba = a as BoxCollider;
            BoxCollider bb = b as BoxCollider;
            if (ba == null || bb == null) return false;
            Vector3 d = ba.Center() - bb.Center();
            Vector3 e = ba.HalfExtents() + bb.HalfExtents();
            return Math.Abs(d.x) <= e.x && Math.Abs(d.y) <= e.y && Math.Abs(d.z) <= e.z;
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            bool found = false;
            float best = maxDistance;
            foreach (Collider c in LiveColliders())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                float distance;
                if (c.Raycast(ray, out distance) && distance <= best)
                {
                    best = distance;
                    found = true;
                    hitInfo = new RaycastHit { collider = c, point = ray.GetPoint(distance) };
                }
            }
            return found;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius)
        {
            return LiveColliders().Where(c => Vector3.Distance(c.ClosestPoint(position), position) <= radius).ToArray();
        }
    }

    public class Camera : Behaviour
    {
        /// <summary>Height of the top-down rays' origin above the scene.</summary>
        public float height = 1000f;

        public static Camera main
        {
            get
            {
                // The camera's enabled flag is not checked here. Unity returns the first enabled
                // Camera tagged MainCamera.
                GameObject go = GameObject.FindWithTag("MainCamera");
                return go != null ? go.GetComponent<Camera>() : null;
            }
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            return new Ray(new Vector3(position.x, height, position.y), Vector3.down);
        }
    }
}
