// A plain stand-in for the Unity engine, written for this project: colliders are boxes along the
// world axes; rays, the character controller and triggers work on those boxes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        public bool isTrigger;
        public bool enabled = true;

        internal virtual Vector3 extents => size / 2;
        internal Vector3 worldCenter => transform.position + transform.rotation * center;
        internal Vector3 min => worldCenter - extents;
        internal Vector3 max => worldCenter + extents;

        internal bool Overlaps(Collider other)
        {
            const float skin = 1e-4f;
            for (int axis = 0; axis < 3; axis++)
                if (min[axis] >= other.max[axis] - skin || max[axis] <= other.min[axis] + skin) return false;
            return true;
        }

        /// <summary>How far along the ray the box is entered; infinity when it is missed or the ray starts inside it.</summary>
        internal float Entry(Vector3 origin, Vector3 direction)
        {
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            for (int axis = 0; axis < 3; axis++)
            {
                if (direction[axis] == 0)
                {
                    if (origin[axis] < min[axis] || origin[axis] > max[axis]) return float.PositiveInfinity;
                    continue;
                }
                float a = (min[axis] - origin[axis]) / direction[axis], b = (max[axis] - origin[axis]) / direction[axis];
                near = Math.Max(near, Math.Min(a, b));
                far = Math.Min(far, Math.Max(a, b));
            }
            return near > 0 && near <= far ? near : float.PositiveInfinity;
        }
    }

    public class Rigidbody : Component { }

    /// <summary>A box of radius × height × radius whose Move stops at solid colliders.</summary>
    public class CharacterController : Collider
    {
        public float height = 2f;
        public float radius = 0.5f;
        public bool isGrounded { get; private set; }

        internal override Vector3 extents => new Vector3(radius, height / 2, radius);

        /// <summary>Moves an axis at a time, stopping at the face of a non-trigger collider of another object.</summary>
        public void Move(Vector3 motion)
        {
            List<Collider> solids = Physics.Live().Where(c => !c.isTrigger && c.gameObject != gameObject).ToList();
            for (int axis = 0; axis < 3; axis++)
            {
                float wanted = motion[axis], allowed = wanted;
                if (wanted == 0) continue;
                foreach (Collider c in solids)
                {
                    if (!Beside(c, (axis + 1) % 3) || !Beside(c, (axis + 2) % 3)) continue;
                    if (wanted > 0 && c.min[axis] >= max[axis] - 1e-3f) allowed = Math.Min(allowed, c.min[axis] - max[axis]);
                    if (wanted < 0 && c.max[axis] <= min[axis] + 1e-3f) allowed = Math.Max(allowed, c.max[axis] - min[axis]);
                }
                Vector3 p = transform.position;
                p[axis] += allowed;
                transform.position = p;
                if (axis == 1) isGrounded = wanted < 0 && allowed > wanted;
            }
        }

        bool Beside(Collider c, int axis) => min[axis] < c.max[axis] - 1e-4f && max[axis] > c.min[axis] + 1e-4f;
    }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Transform transform => collider.transform;
    }

    public struct LayerMask
    {
        public int value;
        static readonly Dictionary<string, int> layers = new Dictionary<string, int>();

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };

        /// <summary>A name gets the next free layer from 8 the first time it is asked for.</summary>
        public static int NameToLayer(string layerName)
        {
            if (!layers.TryGetValue(layerName, out int layer)) layers[layerName] = layer = 8 + layers.Count;
            return layer;
        }

        public static int GetMask(params string[] layerNames) => layerNames.Aggregate(0, (mask, n) => mask | 1 << NameToLayer(n));
    }

    public static class Physics
    {
        /// <summary>Every layer but Ignore Raycast (2).</summary>
        const int DefaultRaycastLayers = ~(1 << 2);
        internal static readonly HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        internal static IEnumerable<Collider> Live() => EngineHost.Live<Collider>().Where(c => c.enabled);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) =>
            Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance) =>
            Raycast(origin, direction, out _, maxDistance);

        /// <summary>The nearest enabled collider on a layer in the mask; one that holds the start is not hit.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default;
            float nearest = maxDistance;
            foreach (Collider c in Live().Where(c => (layerMask & 1 << c.gameObject.layer) != 0))
            {
                float d = c.Entry(origin, direction.normalized);
                if (d <= nearest && !float.IsInfinity(d)) { nearest = d; hitInfo.collider = c; }
            }
            return hitInfo.collider != null;
        }

        /// <summary>Sends OnTriggerEnter and OnTriggerExit to a trigger's scripts as other colliders start or stop overlapping it.</summary>
        internal static void UpdateTriggers()
        {
            List<Collider> live = Live().ToList();
            var now = new HashSet<(Collider, Collider)>();
            foreach (Collider trigger in live.Where(c => c.isTrigger))
                foreach (Collider other in live)
                    if (other.gameObject != trigger.gameObject && trigger.Overlaps(other)) now.Add((trigger, other));
            foreach (var pair in now.Except(touching).ToList()) Send(pair.Item1, "OnTriggerEnter", pair.Item2);
            foreach (var pair in touching.Except(now).ToList()) Send(pair.Item1, "OnTriggerExit", pair.Item2);
            touching.Clear();
            touching.UnionWith(now);
        }

        static void Send(Collider trigger, string message, Collider other)
        {
            foreach (MonoBehaviour script in trigger.gameObject.components.OfType<MonoBehaviour>().ToList())
                if (trigger.gameObject.activeInHierarchy) EngineHost.Call(script, message, other);
        }
    }
}
