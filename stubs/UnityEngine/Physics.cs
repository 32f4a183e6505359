// Stand-in for the Unity engine: a plain physics. Box colliders, by their world-aligned bounds,
// are what queries hit and bodies collide with; a body's own shape is its box or capsule.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }

    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }

    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public abstract class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        /// <summary>
        /// The collider's own rigidbody or the nearest one on a parent.
        /// </summary>
        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    var rb = t.gameObject.GetComponent<Rigidbody>();
                    if (rb != null) return rb;
                }
                return null;
            }
        }

        internal abstract (Vector3 min, Vector3 max) WorldBounds();
    }

    public class BoxCollider : Collider
    {
        public Vector3 size { get; set; } = Vector3.one;
        public Vector3 center { get; set; }

        internal override (Vector3 min, Vector3 max) WorldBounds()
        {
            Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            Vector3 max = -min;
            for (int i = 0; i < 8; i++)
            {
                Vector3 corner = center + Vector3.Scale(size * 0.5f, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1));
                Vector3 w = transform.TransformPoint(corner);
                for (int a = 0; a < 3; a++)
                {
                    min[a] = Math.Min(min[a], w[a]);
                    max[a] = Math.Max(max[a], w[a]);
                }
            }
            return (min, max);
        }
    }

    /// <summary>
    /// Upright capsule; its bounds are taken as its shape.
    /// </summary>
    public class CapsuleCollider : Collider
    {
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public Vector3 center { get; set; }

        internal override (Vector3 min, Vector3 max) WorldBounds()
        {
            Vector3 c = transform.TransformPoint(center);
            Vector3 half = new Vector3(radius, Math.Max(height * 0.5f, radius), radius);
            return (c - half, c + half);
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 linearVelocity { get; set; }

        public Vector3 velocity
        {
            get => linearVelocity;
            set => linearVelocity = value;
        }

        public float mass { get; set; } = 1f;
        public bool useGravity { get; set; } = true;
        /// <summary>
        /// Simulate never turns a body, so freezeRotation and interpolation are stored but change
        /// nothing. In Unity, a body whose rotation is not frozen spins on contact, and
        /// interpolation smooths the drawn transform between steps.
        /// </summary>
        public bool freezeRotation { get; set; }
        public RigidbodyInterpolation interpolation { get; set; }

        /// <summary>
        /// Only the change of velocity is modelled; the point of application gives no spin.
        /// </summary>
        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
        {
            switch (mode)
            {
                case ForceMode.Impulse: linearVelocity += force / mass; break;
                case ForceMode.VelocityChange: linearVelocity += force; break;
                case ForceMode.Acceleration: linearVelocity += force * Time.fixedDeltaTime; break;
                default: linearVelocity += force / mass * Time.fixedDeltaTime; break;
            }
        }
    }

    public struct Ray
    {
        public Vector3 origin;
        public Vector3 direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public float distance { get; internal set; }
        public Collider collider { get; internal set; }
        public Rigidbody rigidbody => collider == null ? null : collider.attachedRigidbody;
    }

    public static class Physics
    {
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        private const float Skin = 1e-4f;

        private static IEnumerable<BoxCollider> Boxes() =>
            EngineLoop.Components.OfType<BoxCollider>().Where(b => b.enabled && !b.destroyed && b.gameObject.activeInHierarchy).ToList();

        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction) =>
            Cast(ray.origin, 0f, ray.direction, out hit, maxDistance, layerMask, queryTriggerInteraction);

        /// <summary>
        /// Each box is grown by the radius on every axis, so its edges and corners act as square. A
        /// sphere passing just beyond a corner reports a hit here, where Unity's rounded sweep
        /// would miss.
        /// </summary>
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask,
            QueryTriggerInteraction queryTriggerInteraction) =>
            Cast(origin, radius, direction.normalized, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        /// <summary>
        /// The nearest box in the mask that the ray meets, each box widened by the radius; boxes
        /// the cast starts inside are skipped.
        /// </summary>
        private static bool Cast(Vector3 origin, float radius, Vector3 dir, out RaycastHit hit, float maxDistance, int layerMask,
            QueryTriggerInteraction triggers)
        {
            hit = default;
            float best = float.MaxValue;
            foreach (BoxCollider box in Boxes())
            {
                if ((layerMask & (1 << box.gameObject.layer)) == 0) continue;
                // UseGlobal hits triggers just as Collide does. This stub has no
                // Physics.queriesHitTriggers setting for UseGlobal to follow, unlike Unity.
                if (box.isTrigger && triggers == QueryTriggerInteraction.Ignore) continue;
                var (min, max) = box.WorldBounds();
                Vector3 grow = new Vector3(radius, radius, radius);
                if (!Enter(origin, dir, min - grow, max + grow, out float t, out int axis)) continue;
                if (t > maxDistance || t >= best) continue;
                best = t;
                Vector3 normal = Vector3.zero;
                normal[axis] = dir[axis] > 0f ? -1f : 1f;
                hit = new RaycastHit
                {
                    point = origin + dir * t - normal * radius,
                    normal = normal,
                    distance = t,
                    collider = box
                };
            }
            return best < float.MaxValue;
        }

        private static bool Enter(Vector3 origin, Vector3 dir, Vector3 min, Vector3 max, out float enter, out int axis)
        {
            enter = float.MinValue;
            axis = 0;
            float exit = float.MaxValue;
            for (int a = 0; a < 3; a++)
            {
                if (Math.Abs(dir[a]) < 1e-8f)
                {
                    if (origin[a] < min[a] || origin[a] > max[a]) return false;
                    continue;
                }
                float t1 = (min[a] - origin[a]) / dir[a];
                float t2 = (max[a] - origin[a]) / dir[a];
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > enter)
                {
                    enter = t1;
                    axis = a;
                }
                exit = Math.Min(exit, t2);
            }
            return enter >= 0f && enter <= exit;
        }

        /// <summary>
        /// One fixed step: each body moves by its velocity (plus gravity when it uses it), one
        /// axis at a time, height first, and is pushed back out of any box it moved into, losing
        /// the velocity that went into it.
        /// </summary>
        internal static void Simulate(float dt)
        {
            var boxes = Boxes().Where(b => !b.isTrigger);
            foreach (Rigidbody body in EngineLoop.Components.OfType<Rigidbody>().Where(r => !r.destroyed && r.gameObject.activeInHierarchy).ToList())
            {
                if (body.useGravity) body.linearVelocity += gravity * dt;
                Collider shape = (Collider)body.GetComponent<BoxCollider>() ?? body.GetComponent<CapsuleCollider>();
                Vector3 velocity = body.linearVelocity;
                foreach (int axis in new[] { 1, 0, 2 })
                {
                    float move = velocity[axis] * dt;
                    if (move == 0f) continue;
                    Vector3 p = body.transform.position;
                    p[axis] += move;
                    body.transform.position = p;
                    if (shape == null || !shape.enabled) continue;
                    foreach (BoxCollider box in boxes)
                    {
                        // Only the moving body is pushed out, and only its velocity on this axis
                        // is zeroed, with mass ignored. A box on another body never moves or gains
                        // velocity, unlike Unity's two-way contacts, and capsules block nothing.
                        if (box.attachedRigidbody == body) continue;
                        var (min, max) = shape.WorldBounds();
                        var (bmin, bmax) = box.WorldBounds();
                        if (!Overlaps(min, max, bmin, bmax)) continue;
                        p = body.transform.position;
                        p[axis] -= move > 0f ? max[axis] - bmin[axis] : min[axis] - bmax[axis];
                        body.transform.position = p;
                        velocity[axis] = 0f;
                    }
                }
                body.linearVelocity = velocity;
            }
        }

        private static bool Overlaps(Vector3 min, Vector3 max, Vector3 bmin, Vector3 bmax)
        {
            for (int a = 0; a < 3; a++)
            {
                if (Math.Min(max[a], bmax[a]) - Math.Max(min[a], bmin[a]) <= Skin) return false;
            }
            return true;
        }
    }
}
