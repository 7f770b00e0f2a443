// Stand-in for Unity's engine: physics as axis-aligned boxes in world space, rotation ignored.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    internal struct Box
    {
        public Vector3 min, max;

        public Box(Vector3 centre, Vector3 size)
        {
            Vector3 half = new(Math.Abs(size.x) / 2f, Math.Abs(size.y) / 2f, Math.Abs(size.z) / 2f);
            min = centre - half;
            max = centre + half;
        }

        public Box Moved(Vector3 delta) => new() { min = min + delta, max = max + delta };

        public bool Overlaps(Box o) => min.x < o.max.x && max.x > o.min.x && min.y < o.max.y && max.y > o.min.y && min.z < o.max.z && max.z > o.min.z;

        public bool Holds(Vector3 p) => p.x > min.x && p.x < max.x && p.y > min.y && p.y < max.y && p.z > min.z && p.z < max.z;

        // Distance along the ray at which it enters the box, or -1.
        public float Enter(Vector3 origin, Vector3 direction)
        {
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            float[] o = { origin.x, origin.y, origin.z }, d = { direction.x, direction.y, direction.z };
            float[] lo = { min.x, min.y, min.z }, hi = { max.x, max.y, max.z };
            for (int axis = 0; axis < 3; axis++)
            {
                if (Math.Abs(d[axis]) < 1e-8f)
                {
                    if (o[axis] < lo[axis] || o[axis] > hi[axis]) return -1f;
                    continue;
                }
                float t1 = (lo[axis] - o[axis]) / d[axis], t2 = (hi[axis] - o[axis]) / d[axis];
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
            }
            return far < near || far < 0f ? -1f : Math.Max(near, 0f);
        }
    }

    public abstract class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        internal abstract IEnumerable<Box> Boxes();

        internal bool Counts => !destroyed && enabled && gameObject.activeInHierarchy;
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = new(1f, 1f, 1f);

        internal override IEnumerable<Box> Boxes()
        {
            // The box always sits on the transform's position; Unity's BoxCollider also has a
            // center offset that this stub lacks.
            yield return new Box(transform.position, Vector3.Scale(size, transform.lossyScale));
        }
    }

    // Each triangle of the mesh counts as a box of its own.
    public class MeshCollider : Collider
    {
        List<Box> boxes = new();
        (Mesh, int, Vector3) cachedFor;

        public Mesh sharedMesh;

        internal override IEnumerable<Box> Boxes()
        {
            if (sharedMesh == null) return Enumerable.Empty<Box>();
            var key = (sharedMesh, sharedMesh.version, transform.position);
            if (!cachedFor.Equals(key))
            {
                Vector3[] v = sharedMesh.vertices;
                int[] t = sharedMesh.triangles;
                boxes = new List<Box>();
                for (int i = 0; i + 2 < t.Length; i += 3)
                {
                    Vector3 a = v[t[i]], b = v[t[i + 1]], c = v[t[i + 2]];
                    Vector3 min = new(Math.Min(a.x, Math.Min(b.x, c.x)), Math.Min(a.y, Math.Min(b.y, c.y)), Math.Min(a.z, Math.Min(b.z, c.z)));
                    Vector3 max = new(Math.Max(a.x, Math.Max(b.x, c.x)), Math.Max(a.y, Math.Max(b.y, c.y)), Math.Max(a.z, Math.Max(b.z, c.z)));
                    // Only position offsets the triangle boxes here; Unity's mesh collider also
                    // takes the transform's scale.
                    boxes.Add(new Box { min = min + transform.position, max = max + transform.position });
                }
                cachedFor = key;
            }
            return boxes;
        }
    }

    // An upright box from radius and height.
    public class CharacterController : Collider
    {
        public float radius = 0.5f;
        public float height = 2f;

        public bool isGrounded { get; private set; }

        internal override IEnumerable<Box> Boxes()
        {
            yield return new Box(transform.position, new Vector3(radius * 2f, Math.Max(height, radius * 2f), radius * 2f));
        }

        // One axis at a time; a step that would newly overlap another collider is not taken.
        public void Move(Vector3 motion)
        {
            if (!Counts) return;
            isGrounded = false;
            List<Box> others = Physics.Solids().Where(c => !IsOwn(c)).SelectMany(c => c.Boxes()).ToList();
            Vector3[] steps = { new(motion.x, 0f, 0f), new(0f, motion.y, 0f), new(0f, 0f, motion.z) };
            foreach (Vector3 step in steps)
            {
                if (step == Vector3.zero) continue;
                Box now = Boxes().First(), next = now.Moved(step);
                if (others.Any(o => next.Overlaps(o) && !now.Overlaps(o)))
                {
                    if (step.y < 0f) isGrounded = true;
                    continue;
                }
                transform.position += step;
            }
        }

        bool IsOwn(Collider other)
        {
            for (Transform t = other.transform; t != null; t = t.parent)
            {
                if (t == transform) return true;
            }
            return false;
        }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Transform transform => collider == null ? null : collider.transform;
    }

    public static class Physics
    {
        /// <summary>
        /// Fixed here, while Unity's Physics.gravity can also be set and only starts at this value.
        /// </summary>
        public static Vector3 gravity => new(0f, -9.81f, 0f);

        internal static IEnumerable<Collider> Colliders() => Object.FindObjectsOfType<Collider>().Where(c => c.Counts);

        internal static IEnumerable<Collider> Solids() => Colliders().Where(c => !c.isTrigger);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
        {
            return Cast(origin, direction, out hitInfo, maxDistance, ~(1 << 2));
        }

        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask)
        {
            return Cast(start, end - start, out hitInfo, (end - start).magnitude, layerMask);
        }

        // The nearest box that the ray enters within reach; a box that holds the origin is skipped.
        static bool Cast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            Vector3 d = Vector3.Normalize(direction);
            float best = float.PositiveInfinity;
            // Trigger colliders are never hit here, while Unity's casts hit them by default unless
            // Physics.queriesHitTriggers is off.
            foreach (Collider collider in Solids().Where(c => (layerMask & (1 << c.gameObject.layer)) != 0))
            {
                foreach (Box box in collider.Boxes())
                {
                    if (box.Holds(origin)) continue;
                    float t = box.Enter(origin, d);
                    if (t >= 0f && t <= maxDistance && t < best)
                    {
                        best = t;
                        hitInfo = new RaycastHit { collider = collider };
                    }
                }
            }
            return hitInfo.collider != null;
        }
    }
}
