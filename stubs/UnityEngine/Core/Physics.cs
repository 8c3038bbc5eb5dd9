// Stand-in for the engine's physics: no simulation; ray, line and sphere casts are tested against the enabled box and sphere colliders of active objects; bodies keep what is set.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }
    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }
    public enum CollisionDetectionMode { Discrete = 0, Continuous = 1, ContinuousDynamic = 2, ContinuousSpeculative = 3 }
    public enum RigidbodyInterpolation { None = 0, Interpolate = 1, Extrapolate = 2 }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeRotationX = 16, FreezeRotationY = 32,
        FreezeRotationZ = 64, FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126
    }

    public class PhysicMaterial : Object
    {
        public PhysicMaterial() { }
        public PhysicMaterial(string name) { this.name = name; }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; internal set; }
        public Transform transform => collider?.transform;
    }

    public struct ContactPoint
    {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public float separation { get; internal set; }
    }

    public class Collision
    {
        internal ContactPoint[] m_Contacts = Array.Empty<ContactPoint>();
        public Collider collider { get; internal set; }
        public Transform transform => collider?.transform;
        public GameObject gameObject => collider?.gameObject;
        public Vector3 relativeVelocity { get; internal set; }
        public Vector3 impulse { get; internal set; }
        public ContactPoint[] contacts => m_Contacts;
    }

    public class Collider : Component
    {
        bool m_Enabled = true;
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public bool isTrigger { get; set; }
        public PhysicMaterial sharedMaterial { get; set; }
        /// <summary>
        /// When a material is already set, this returns the shared one itself; Unity's material
        /// getter clones a shared material and assigns the clone to this collider, so later changes
        /// stay on this collider only.
        /// </summary>
        public PhysicMaterial material { get => sharedMaterial ??= new PhysicMaterial(); set => sharedMaterial = value; }

        // The shape in local space, as a box; the kinds override it.
        internal virtual Bounds LocalBounds => new Bounds(Vector3.zero, Vector3.zero);
        public Bounds bounds
        {
            get
            {
                Bounds local = LocalBounds;
                Vector3 c = local.center, e = local.extents;
                var world = new Bounds(transform.TransformPoint(c), Vector3.zero);
                for (int i = 0; i < 8; i++)
                    world.Encapsulate(transform.TransformPoint(c + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
                return world;
            }
        }
        /// <summary>
        /// For spheres and capsules this clamps to the world bounding box, so a point near a box
        /// corner lands off the real surface; Unity returns the nearest point on the actual shape.
        /// </summary>
        public virtual Vector3 ClosestPoint(Vector3 position) => bounds.ClosestPoint(position);
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            return enabled && Physics.Cast(this, ray.origin, ray.direction.normalized, 0f, maxDistance, out hitInfo);
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override Bounds LocalBounds => new Bounds(center, size);
        public override Vector3 ClosestPoint(Vector3 position)
        {
            Vector3 local = transform.InverseTransformPoint(position);
            Vector3 half = size * 0.5f;
            local = Vector3.Max(center - half, Vector3.Min(center + half, local));
            return transform.TransformPoint(local);
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        internal override Bounds LocalBounds => new Bounds(center, Vector3.one * radius * 2f);
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;
        internal override Bounds LocalBounds
        {
            get
            {
                Vector3 size = Vector3.one * radius * 2f;
                size[direction] = Math.Max(height, radius * 2f);
                return new Bounds(center, size);
            }
        }
    }

    /// <summary>
    /// Its local bounds stay the zero-size box from Collider, so bounds is a point at the object's
    /// position; Unity's bounds cover the mesh.
    /// </summary>
    public class MeshCollider : Collider
    {
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public bool detectCollisions { get; set; } = true;
        public Vector3 centerOfMass { get; set; }
        public RigidbodyInterpolation interpolation { get; set; }
        public CollisionDetectionMode collisionDetectionMode { get; set; }
        public RigidbodyConstraints constraints { get; set; }

        /// <summary>
        /// Getting and setting go straight to the transform at once; in Unity, setting
        /// Rigidbody.position moves the body, and the transform is only updated after the next
        /// physics step.
        /// </summary>
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
        /// <summary>
        /// Moves the transform at once, where Unity moves the body during the next physics step,
        /// with interpolation when it is set.
        /// </summary>
        public void MovePosition(Vector3 position) => transform.position = position;
        public void MoveRotation(Quaternion rot) => transform.rotation = rot;

        // Forces change the kept velocities as the engine's next step would; nothing moves the body here.
        Vector3 Change(Vector3 force, ForceMode mode) => mode switch
        {
            ForceMode.Force => force / Math.Max(mass, 1e-7f) * Time.fixedDeltaTime,
            ForceMode.Acceleration => force * Time.fixedDeltaTime,
            ForceMode.Impulse => force / Math.Max(mass, 1e-7f),
            _ => force
        };
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) { if (!isKinematic) velocity += Change(force, mode); }
        public void AddForce(float x, float y, float z, ForceMode mode = ForceMode.Force) => AddForce(new Vector3(x, y, z), mode);
        /// <summary>
        /// Divides by mass as for a linear force; Unity turns a torque into angular velocity
        /// through the body's inertia tensor, so the results differ.
        /// </summary>
        public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force) { if (!isKinematic) angularVelocity += Change(transform.TransformDirection(torque), mode); }
        bool m_Sleeping;
        public void Sleep() { m_Sleeping = true; }
    }

    public class Joint : Component
    {
        public Vector3 anchor { get; set; }
        public Vector3 axis { get; set; } = Vector3.right;
    }

    public class ConfigurableJoint : Joint
    {
        public Quaternion targetRotation { get; set; } = Quaternion.identity;
        public Vector3 targetPosition { get; set; }
    }

    public static class Physics
    {
        const int DefaultRaycastLayers = -5, AllLayers = -1;

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
        public static bool autoSimulation { get; set; } = true;
        public static bool autoSyncTransforms { get; set; }

        /// <summary>
        /// Empty here: Unity's Simulate advances the physics scene by step, moving bodies and
        /// sending collision and trigger messages; in this stub nothing moves and no contacts
        /// arise.
        /// </summary>
        public static void Simulate(float step) { }
        public static void SyncTransforms() { }

        // As the engine by default, queries that do not say otherwise hit triggers.
        const bool queriesHitTriggers = true;

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) => Nearest(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction, out _);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) => Nearest(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction, out hitInfo);
        public static bool Raycast(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) => Nearest(ray.origin, ray.direction, 0f, maxDistance, layerMask, queryTriggerInteraction, out _);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) => Nearest(ray.origin, ray.direction, 0f, maxDistance, layerMask, queryTriggerInteraction, out hitInfo);
        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) => All(ray.origin, ray.direction, 0f, maxDistance, layerMask, queryTriggerInteraction, results);
        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) => All(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction, results);
        public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) => Nearest(start, end - start, 0f, (end - start).magnitude, layerMask, queryTriggerInteraction, out _);
        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) => Nearest(start, end - start, 0f, (end - start).magnitude, layerMask, queryTriggerInteraction, out hitInfo);
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) => Nearest(origin, direction, radius, maxDistance, layerMask, queryTriggerInteraction, out hitInfo);
        public static bool SphereCast(Ray ray, float radius, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) => Nearest(ray.origin, ray.direction, radius, maxDistance, layerMask, queryTriggerInteraction, out _);
        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) => Nearest(ray.origin, ray.direction, radius, maxDistance, layerMask, queryTriggerInteraction, out hitInfo);
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) => Hits(origin, direction, radius, maxDistance, layerMask, queryTriggerInteraction).ToArray();
        public static RaycastHit[] SphereCastAll(Ray ray, float radius, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) => Hits(ray.origin, ray.direction, radius, maxDistance, layerMask, queryTriggerInteraction).ToArray();
        public static int SphereCastNonAlloc(Vector3 origin, float radius, Vector3 direction, RaycastHit[] results, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) => All(origin, direction, radius, maxDistance, layerMask, queryTriggerInteraction, results);
        public static int SphereCastNonAlloc(Ray ray, float radius, RaycastHit[] results, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) => All(ray.origin, ray.direction, radius, maxDistance, layerMask, queryTriggerInteraction, results);

        // Every hit of a sphere of the radius (zero: a ray) moved from the origin along the direction, in no set order.
        static List<RaycastHit> Hits(Vector3 origin, Vector3 direction, float radius, float maxDistance, int layerMask, QueryTriggerInteraction triggers)
        {
            var hits = new List<RaycastHit>();
            if (direction.sqrMagnitude <= 0f)
                return hits;
            direction = direction.normalized;
            bool hitTriggers = triggers == QueryTriggerInteraction.Collide || (triggers == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
            foreach (GameObject go in GameObject.AllSnapshot())
            {
                if (!Object.IsAlive(go) || !go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0)
                    continue;
                foreach (Component c in go.m_Components)
                    if (c is Collider collider && Object.IsAlive(collider) && collider.enabled && (hitTriggers || !collider.isTrigger)
                        && Cast(collider, origin, direction, Math.Max(radius, 0f), maxDistance, out RaycastHit hit))
                        hits.Add(hit);
            }
            return hits;
        }

        static bool Nearest(Vector3 origin, Vector3 direction, float radius, float maxDistance, int layerMask, QueryTriggerInteraction triggers, out RaycastHit hitInfo)
        {
            hitInfo = default;
            List<RaycastHit> hits = Hits(origin, direction, radius, maxDistance, layerMask, triggers);
            foreach (RaycastHit hit in hits)
                if (hitInfo.collider == null || hit.distance < hitInfo.distance)
                    hitInfo = hit;
            return hits.Count > 0;
        }

        static int All(Vector3 origin, Vector3 direction, float radius, float maxDistance, int layerMask, QueryTriggerInteraction triggers, RaycastHit[] results)
        {
            List<RaycastHit> hits = Hits(origin, direction, radius, maxDistance, layerMask, triggers);
            int count = Math.Min(hits.Count, results.Length);
            hits.CopyTo(0, results, 0, count);
            return count;
        }

        // A sphere of the radius moved along the unit direction, against one box or sphere collider; one that it
        // starts in is not hit, as the engine's casts skip those.
        internal static bool Cast(Collider collider, Vector3 origin, Vector3 direction, float radius, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            Transform t = collider.transform;
            Vector3 scale = t.lossyScale;
            float distance;
            Vector3 normal;
            if (collider is SphereCollider sphere)
            {
                Vector3 center = t.TransformPoint(sphere.center);
                float r = sphere.radius * Math.Max(Math.Abs(scale.x), Math.Max(Math.Abs(scale.y), Math.Abs(scale.z))) + radius;
                Vector3 m = origin - center;
                float b = Vector3.Dot(m, direction), c = m.sqrMagnitude - r * r;
                float discriminant = b * b - c;
                if (c <= 0f || b > 0f || discriminant < 0f)
                    return false;
                distance = -b - (float)Math.Sqrt(discriminant);
                normal = (origin + direction * distance - center).normalized;
            }
            else if (collider is BoxCollider box)
            {
                // In the box's own space, widened by the radius, the slabs of its three axes.
                Vector3 from = t.InverseTransformPoint(origin), along = t.InverseTransformPoint(origin + direction) - from;
                float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
                int axis = -1;
                float side = 0f;
                for (int i = 0; i < 3; i++)
                {
                    // Widening each slab by the radius makes a box with square edges and corners,
                    // larger than the rounded shape a swept sphere really touches, so a sphere
                    // passing close to an edge or corner counts as a hit here where Unity's
                    // SphereCast misses; with radius 0 (a ray) the test is exact.
                    float half = Math.Abs(box.size[i]) * 0.5f + (scale[i] != 0f ? radius / Math.Abs(scale[i]) : 0f);
                    float min = box.center[i] - half, max = box.center[i] + half;
                    if (Math.Abs(along[i]) < 1e-9f)
                    {
                        if (from[i] < min || from[i] > max)
                            return false;
                        continue;
                    }
                    float t0 = (min - from[i]) / along[i], t1 = (max - from[i]) / along[i];
                    float s = -Math.Sign(along[i]);
                    if (t0 > t1)
                        (t0, t1) = (t1, t0);
                    if (t0 > enter)
                    {
                        enter = t0;
                        axis = i;
                        side = s;
                    }
                    exit = Math.Min(exit, t1);
                }
                if (axis < 0 || enter < 0f || enter > exit)
                    return false;
                distance = enter;
                Vector3 local = Vector3.zero;
                local[axis] = side;
                normal = t.TransformDirection(local).normalized;
            }
            else
                return false;
            if (distance > maxDistance)
                return false;
            hit = new RaycastHit { point = origin + direction * distance - normal * radius, normal = normal, distance = distance, collider = collider };
            return true;
        }

        /// <summary>
        /// Always reports no hits, unlike Unity, which sweeps the box against the colliders.
        /// </summary>
        public static int BoxCastNonAlloc(Vector3 center, Vector3 halfExtents, Vector3 direction, RaycastHit[] results, Quaternion orientation = default, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) => 0;
        /// <summary>
        /// Always finds nothing, unlike Unity, which fills results with the colliders touching the
        /// sphere.
        /// </summary>
        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) => 0;
        /// <summary>
        /// Always finds nothing, unlike Unity, which fills results with the colliders touching the
        /// box.
        /// </summary>
        public static int OverlapBoxNonAlloc(Vector3 center, Vector3 halfExtents, Collider[] results, Quaternion orientation = default, int mask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) => 0;
        /// <summary>
        /// Position and rotation are ignored and the collider is used where it stands; Unity
        /// computes the point as if the collider were placed at that position and rotation.
        /// </summary>
        public static Vector3 ClosestPoint(Vector3 point, Collider collider, Vector3 position, Quaternion rotation) => collider.ClosestPoint(point);
    }
}
