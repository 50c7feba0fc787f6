// Stand-in for Unity's colliders and Rigidbody: box, sphere and mesh shapes placed by their transform, for ray casts.
using System;

namespace UnityEngine
{
    public class Collider : Component
    {
        [SerializeField] private bool m_Enabled = true;

        public bool isTrigger;

        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        /// <summary>The world-space axis-aligned box around the collider.</summary>
        public Bounds bounds
        {
            get
            {
                return TryGetLocalBox(out Vector3 center, out Vector3 size)
                    ? Shapes.WorldBounds(transform, center, size)
                    : new Bounds(transform.position, Vector3.zero);
            }
        }

        /// <summary>Where the ray first enters this collider, if within maxDistance (a ray starting inside does not hit).</summary>
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default(RaycastHit);
            if (!RaycastShape(ray, out float distance, out Vector3 normal) || distance > maxDistance)
            {
                return false;
            }
            hitInfo.m_Collider = this;
            hitInfo.distance = distance;
            hitInfo.point = ray.origin + ray.direction.normalized * distance;
            hitInfo.normal = normal;
            return true;
        }

        /// <summary>The point of the collider nearest to the position (the position itself when inside).</summary>
        public virtual Vector3 ClosestPoint(Vector3 position)
        {
            return TryGetLocalBox(out Vector3 center, out Vector3 size) ? Shapes.ClosestPointOnBox(transform, center, size, position) : transform.position;
        }

        // The shape as a box in the transform's local space; false when the collider has no shape.
        internal virtual bool TryGetLocalBox(out Vector3 center, out Vector3 size)
        {
            center = Vector3.zero;
            size = Vector3.zero;
            return false;
        }

        internal virtual bool RaycastShape(Ray ray, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            return TryGetLocalBox(out Vector3 center, out Vector3 size) && Shapes.RaycastBox(transform, center, size, ray, out distance, out normal);
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        internal override bool TryGetLocalBox(out Vector3 boxCenter, out Vector3 boxSize)
        {
            boxCenter = center;
            boxSize = size;
            return true;
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f;

        private Vector3 WorldCenter => transform.TransformPoint(center);

        private float WorldRadius
        {
            get
            {
                Vector3 o = transform.TransformPoint(Vector3.zero);
                float scale = Math.Max((transform.TransformPoint(Vector3.right) - o).magnitude,
                    Math.Max((transform.TransformPoint(Vector3.up) - o).magnitude, (transform.TransformPoint(Vector3.forward) - o).magnitude));
                return Math.Abs(radius) * scale;
            }
        }

        internal override bool TryGetLocalBox(out Vector3 boxCenter, out Vector3 boxSize)
        {
            boxCenter = center;
            // bounds is built from this box's transformed corners, so a rotated or unevenly scaled
            // sphere gets a wider or narrower box here than in Unity, where it is the centre plus
            // and minus the world radius (radius times the largest axis scale).
            boxSize = Vector3.one * (radius * 2f);
            return true;
        }

        public override Vector3 ClosestPoint(Vector3 position)
        {
            Vector3 offset = position - WorldCenter;
            float r = WorldRadius;
            return offset.magnitude <= r ? position : WorldCenter + offset.normalized * r;
        }

        internal override bool RaycastShape(Ray ray, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            Vector3 dir = ray.direction.normalized, oc = ray.origin - WorldCenter;
            float r = WorldRadius, b = Vector3.Dot(oc, dir), c = oc.sqrMagnitude - r * r;
            float disc = b * b - c;
            if (c <= 0f || disc < 0f || b > 0f)
            {
                return false;
            }
            distance = -b - (float)Math.Sqrt(disc);
            normal = (ray.origin + dir * distance - WorldCenter).normalized;
            return true;
        }
    }

    /// <summary>Uses the box of its shared mesh, else of its object's renderer, else a unit box.</summary>
    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;
        public bool convex;

        /// <summary>
        /// Ray casts and ClosestPoint use the box found here, not the mesh's triangles as in Unity;
        /// the renderer's bounds and the unit box are fallbacks of this stub only, whereas in Unity
        /// a MeshCollider with no sharedMesh has no shape and is never hit.
        /// </summary>
        internal override bool TryGetLocalBox(out Vector3 boxCenter, out Vector3 boxSize)
        {
            Renderer renderer = GetComponent<Renderer>();
            if (sharedMesh != null)
            {
                boxCenter = sharedMesh.bounds.center;
                boxSize = sharedMesh.bounds.size;
            }
            else if (renderer != null && renderer.TryGetLocalBounds(out Bounds local))
            {
                boxCenter = local.center;
                boxSize = local.size;
            }
            else
            {
                boxCenter = Vector3.zero;
                boxSize = Vector3.one;
            }
            return true;
        }
    }

    /// <summary>Rigid body state only: nothing is simulated.</summary>
    public class Rigidbody : Component
    {
        public bool isKinematic;
        public bool useGravity = true;
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public float mass = 1f;
    }

    // Box geometry in a transform's local space, seen from world space.
    internal static class Shapes
    {
        public static Bounds WorldBounds(Transform transform, Vector3 center, Vector3 size)
        {
            Vector3 min = Vector3.one * float.PositiveInfinity, max = Vector3.one * float.NegativeInfinity;
            for (int i = 0; i < 8; i++)
            {
                Vector3 corner = center + new Vector3((i & 1) == 0 ? -0.5f : 0.5f, (i & 2) == 0 ? -0.5f : 0.5f, (i & 4) == 0 ? -0.5f : 0.5f).Scaled(size);
                Vector3 p = transform.TransformPoint(corner);
                min = new Vector3(Math.Min(min.x, p.x), Math.Min(min.y, p.y), Math.Min(min.z, p.z));
                max = new Vector3(Math.Max(max.x, p.x), Math.Max(max.y, p.y), Math.Max(max.z, p.z));
            }
            return new Bounds((min + max) * 0.5f, max - min);
        }

        public static Vector3 ClosestPointOnBox(Transform transform, Vector3 center, Vector3 size, Vector3 position)
        {
            Vector3 local = transform.InverseTransformPoint(position) - center, half = size * 0.5f;
            var clamped = new Vector3(Clamp(local.x, half.x), Clamp(local.y, half.y), Clamp(local.z, half.z));
            return transform.TransformPoint(center + clamped);
        }

        /// <summary>Slab test in local space; the ray parameter is the same in both spaces since the map is affine.</summary>
        public static bool RaycastBox(Transform transform, Vector3 center, Vector3 size, Ray ray, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            Vector3 dir = ray.direction.normalized;
            Vector3 lo = transform.InverseTransformPoint(ray.origin), ld = transform.InverseTransformPoint(ray.origin + dir) - lo;
            float[] o = { lo.x, lo.y, lo.z }, d = { ld.x, ld.y, ld.z };
            float[] min = { center.x - Math.Abs(size.x) / 2f, center.y - Math.Abs(size.y) / 2f, center.z - Math.Abs(size.z) / 2f };
            float[] max = { center.x + Math.Abs(size.x) / 2f, center.y + Math.Abs(size.y) / 2f, center.z + Math.Abs(size.z) / 2f };
            float tEnter = float.NegativeInfinity, tExit = float.PositiveInfinity;
            int axis = -1;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-9f)
                {
                    if (o[i] < min[i] || o[i] > max[i])
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (min[i] - o[i]) / d[i], t2 = (max[i] - o[i]) / d[i];
                if (t1 > t2)
                {
                    float swap = t1;
                    t1 = t2;
                    t2 = swap;
                }
                if (t1 > tEnter)
                {
                    tEnter = t1;
                    axis = i;
                }
                tExit = Math.Min(tExit, t2);
            }
            if (axis < 0 || tEnter > tExit || tEnter < 0f)
            {
                return false;
            }
            distance = tEnter;
            Vector3 localNormal = axis == 0 ? Vector3.right : axis == 1 ? Vector3.up : Vector3.forward;
            normal = (transform.TransformPoint(localNormal) - transform.TransformPoint(Vector3.zero)).normalized;
            if (Vector3.Dot(normal, dir) > 0f)
            {
                normal = -normal;
            }
            return true;
        }

        private static float Clamp(float value, float half)
        {
            half = Math.Abs(half);
            return Math.Max(-half, Math.Min(half, value));
        }

        private static Vector3 Scaled(this Vector3 a, Vector3 b)
        {
            return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        }
    }
}
