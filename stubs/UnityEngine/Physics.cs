// Stand-in for Unity's engine: Rigidbody, the colliders and Physics' ray casts, which test the scene's colliders for
// real. There is no simulation: bodies move only where scripts move them, and no collision messages are sent.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode
    {
        Force = 0,
        Impulse = 1,
        VelocityChange = 2,
        Acceleration = 5
    }

    public enum RigidbodyInterpolation
    {
        None = 0,
        Interpolate = 1,
        Extrapolate = 2
    }

    public struct RaycastHit
    {
        internal Collider m_Collider;

        public Vector3 point { get; set; }

        public Vector3 normal { get; set; }

        public float distance { get; set; }

        public Collider collider
        {
            get { return m_Collider; }
        }

        public Transform transform
        {
            get { return m_Collider != null ? m_Collider.transform : null; }
        }
    }

    public class Collision
    {
        internal Collider m_Collider;

        public GameObject gameObject
        {
            get { return m_Collider != null ? m_Collider.gameObject : null; }
        }
    }

    public class Rigidbody : Component
    {
        [SerializeField] private float m_Mass = 1f;
        [SerializeField] private float m_AngularDrag = 0.05f;
        [SerializeField] private bool m_IsKinematic;
        [SerializeField] private RigidbodyInterpolation m_Interpolate;
        [SerializeField] private Vector3 m_Velocity;

        public Vector3 position
        {
            get { return transform.position; }
            set { transform.position = value; }
        }

        public Quaternion rotation
        {
            get { return transform.rotation; }
            set { transform.rotation = value; }
        }

        public Vector3 velocity
        {
            get { return m_Velocity; }
            set { m_Velocity = value; }
        }

        public float mass
        {
            get { return m_Mass; }
            set { m_Mass = value; }
        }

        public float angularDrag
        {
            get { return m_AngularDrag; }
            set { m_AngularDrag = value; }
        }

        public bool isKinematic
        {
            get { return m_IsKinematic; }
            set { m_IsKinematic = value; }
        }

        public RigidbodyInterpolation interpolation
        {
            get { return m_Interpolate; }
            set { m_Interpolate = value; }
        }

        /// <summary>
        /// Moves the transform at once; Unity applies MovePosition during the next physics step.
        /// </summary>
        public void MovePosition(Vector3 position)
        {
            transform.position = position;
        }

        public void MoveRotation(Quaternion rot)
        {
            transform.rotation = rot;
        }

        // Changes the held velocity as one physics step of this force would.
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (m_IsKinematic)
                return;
            switch (mode)
            {
                case ForceMode.Force:
                    m_Velocity += force / m_Mass * Time.fixedDeltaTime;
                    break;
                case ForceMode.Acceleration:
                    m_Velocity += force * Time.fixedDeltaTime;
                    break;
                case ForceMode.Impulse:
                    m_Velocity += force / m_Mass;
                    break;
                default:
                    m_Velocity += force;
                    break;
            }
        }
    }

    public abstract class Collider : Component
    {
        [SerializeField] private bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        // The distance along the ray (direction of unit length) to where it enters this collider, and the
        // surface normal there. A ray that starts inside does not hit, as in Unity.
        internal abstract bool Cast(Ray ray, float maxDistance, out float distance, out Vector3 normal);

        // Ray and sphere (world space); the entering hit only.
        internal static bool CastSphere(Ray ray, Vector3 center, float radius, float maxDistance, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            var oc = ray.origin - center;
            var c = Vector3.Dot(oc, oc) - radius * radius;
            if (c < 0f)
                return false;
            var b = Vector3.Dot(oc, ray.direction);
            var disc = b * b - c;
            if (disc < 0f)
                return false;
            var t = -b - Mathf.Sqrt(disc);
            if (t < 0f || t > maxDistance)
                return false;
            distance = t;
            normal = (ray.GetPoint(t) - center).normalized;
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        [SerializeField] private Vector3 m_Center;
        [SerializeField] private Vector3 m_Size = Vector3.one;

        public Vector3 center
        {
            get { return m_Center; }
            set { m_Center = value; }
        }

        public Vector3 size
        {
            get { return m_Size; }
            set { m_Size = value; }
        }

        // Slabs in the box's own space; the ray parameter is the same there because the map is affine.
        internal override bool Cast(Ray ray, float maxDistance, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            var o = transform.InverseTransformPoint(ray.origin) - m_Center;
            var d = transform.InverseTransformVector(ray.direction);
            var half = m_Size * 0.5f;
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            var axis = -1;
            var sign = 0f;
            for (var i = 0; i < 3; i++)
            {
                if (Mathf.Abs(d[i]) < 1e-12f)
                {
                    if (o[i] < -half[i] || o[i] > half[i])
                        return false;
                    continue;
                }
                var t1 = (-half[i] - o[i]) / d[i];
                var t2 = (half[i] - o[i]) / d[i];
                var s = -1f;
                if (t1 > t2)
                {
                    var tmp = t1;
                    t1 = t2;
                    t2 = tmp;
                    s = 1f;
                }
                if (t1 > tmin)
                {
                    tmin = t1;
                    axis = i;
                    sign = s;
                }
                tmax = Mathf.Min(tmax, t2);
            }
            if (axis < 0 || tmin > tmax || tmin < 0f || tmin > maxDistance)
                return false;
            var n = Vector3.zero;
            n[axis] = sign;
            distance = tmin;
            normal = transform.TransformDirection(n);
            return true;
        }
    }

    public class SphereCollider : Collider
    {
        [SerializeField] private Vector3 m_Center;
        [SerializeField] private float m_Radius = 0.5f;

        public Vector3 center
        {
            get { return m_Center; }
            set { m_Center = value; }
        }

        public float radius
        {
            get { return m_Radius; }
            set { m_Radius = value; }
        }

        internal override bool Cast(Ray ray, float maxDistance, out float distance, out Vector3 normal)
        {
            var s = transform.lossyScale;
            var r = m_Radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z));
            return CastSphere(ray, transform.TransformPoint(m_Center), r, maxDistance, out distance, out normal);
        }
    }

    public class CapsuleCollider : Collider
    {
        [SerializeField] private Vector3 m_Center;
        [SerializeField] private float m_Radius = 0.5f;
        [SerializeField] private float m_Height = 2f;
        [SerializeField] private int m_Direction = 1;

        public Vector3 center
        {
            get { return m_Center; }
            set { m_Center = value; }
        }

        public float radius
        {
            get { return m_Radius; }
            set { m_Radius = value; }
        }

        public float height
        {
            get { return m_Height; }
            set { m_Height = value; }
        }

        // 0, 1 or 2: the local X, Y or Z axis.
        public int direction
        {
            get { return m_Direction; }
            set { m_Direction = value; }
        }

        // A cylinder between the two end spheres, in world space.
        internal override bool Cast(Ray ray, float maxDistance, out float distance, out Vector3 normal)
        {
            var s = transform.lossyScale;
            var a = m_Direction;
            var r = m_Radius * Mathf.Max(Mathf.Abs(s[(a + 1) % 3]), Mathf.Abs(s[(a + 2) % 3]));
            var halfSegment = Mathf.Max(m_Height * 0.5f * Mathf.Abs(s[a]) - r, 0f);
            var localAxis = Vector3.zero;
            localAxis[a] = 1f;
            var axis = transform.TransformDirection(localAxis);
            var c = transform.TransformPoint(m_Center);
            var p0 = c - axis * halfSegment;
            var p1 = c + axis * halfSegment;

            distance = float.PositiveInfinity;
            normal = Vector3.zero;
            var inside = DistanceToSegment(ray.origin, p0, p1) < r;
            if (inside)
                return false;
            if (CastSphere(ray, p0, r, maxDistance, out var t0, out var n0) && t0 < distance)
            {
                distance = t0;
                normal = n0;
            }
            if (CastSphere(ray, p1, r, maxDistance, out var t1, out var n1) && t1 < distance)
            {
                distance = t1;
                normal = n1;
            }
            // The ray against the infinite cylinder, kept where the point lies between the end caps.
            var oc = ray.origin - p0;
            var dPerp = ray.direction - axis * Vector3.Dot(ray.direction, axis);
            var oPerp = oc - axis * Vector3.Dot(oc, axis);
            var qa = Vector3.Dot(dPerp, dPerp);
            if (qa > 1e-12f)
            {
                var qb = Vector3.Dot(oPerp, dPerp);
                var qc = Vector3.Dot(oPerp, oPerp) - r * r;
                var disc = qb * qb - qa * qc;
                if (disc >= 0f)
                {
                    var t = (-qb - Mathf.Sqrt(disc)) / qa;
                    var along = Vector3.Dot(ray.GetPoint(t) - p0, axis);
                    if (t >= 0f && t <= maxDistance && along >= 0f && along <= halfSegment * 2f && t < distance)
                    {
                        distance = t;
                        var onAxis = p0 + axis * along;
                        normal = (ray.GetPoint(t) - onAxis).normalized;
                    }
                }
            }
            return !float.IsPositiveInfinity(distance);
        }

        private static float DistanceToSegment(Vector3 p, Vector3 a, Vector3 b)
        {
            var ab = b - a;
            var len = Vector3.Dot(ab, ab);
            var t = len > 0f ? Mathf.Clamp01(Vector3.Dot(p - a, ab) / len) : 0f;
            return (p - (a + ab * t)).magnitude;
        }
    }

    public class MeshCollider : Collider
    {
        [SerializeField] private Mesh m_Mesh;

        public Mesh sharedMesh
        {
            get { return m_Mesh; }
            set { m_Mesh = value; }
        }

        // Each front-facing triangle (Unity does not hit back faces by default), in world space.
        internal override bool Cast(Ray ray, float maxDistance, out float distance, out Vector3 normal)
        {
            distance = float.PositiveInfinity;
            normal = Vector3.zero;
            if (m_Mesh == null)
                return false;
            var local = m_Mesh.vertices;
            var world = new Vector3[local.Length];
            var m = transform.localToWorldMatrix;
            for (var i = 0; i < local.Length; i++)
                world[i] = m.MultiplyPoint3x4(local[i]);
            for (var s = 0; s < m_Mesh.subMeshCount; s++)
            {
                var tris = m_Mesh.GetTriangles(s);
                for (var i = 0; i + 2 < tris.Length; i += 3)
                {
                    Vector3 a = world[tris[i]], b = world[tris[i + 1]], c = world[tris[i + 2]];
                    var e1 = b - a;
                    var e2 = c - a;
                    var n = Vector3.Cross(e1, e2);
                    if (Vector3.Dot(n, ray.direction) >= 0f)
                        continue;
                    // Möller–Trumbore.
                    var p = Vector3.Cross(ray.direction, e2);
                    var det = Vector3.Dot(e1, p);
                    if (Mathf.Abs(det) < 1e-12f)
                        continue;
                    var inv = 1f / det;
                    var tv = ray.origin - a;
                    var u = Vector3.Dot(tv, p) * inv;
                    if (u < 0f || u > 1f)
                        continue;
                    var q = Vector3.Cross(tv, e1);
                    var v = Vector3.Dot(ray.direction, q) * inv;
                    if (v < 0f || u + v > 1f)
                        continue;
                    var t = Vector3.Dot(e2, q) * inv;
                    if (t >= 0f && t <= maxDistance && t < distance)
                    {
                        distance = t;
                        normal = n.normalized;
                    }
                }
            }
            return !float.IsPositiveInfinity(distance);
        }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = Cast(ray, maxDistance, layerMask);
            hitInfo = hits.Count > 0 ? hits[0] : default;
            return hits.Count > 0;
        }

        /// <summary>
        /// Hits are copied nearest first, because Cast sorts them by distance; Unity does not
        /// guarantee any order for RaycastNonAlloc results.
        /// </summary>
        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = Cast(ray, maxDistance, layerMask);
            var n = Math.Min(hits.Count, results.Length);
            for (var i = 0; i < n; i++)
                results[i] = hits[i];
            return n;
        }

        // Every enabled collider on an active object of the masked layers that the ray enters, nearest first.
        private static List<RaycastHit> Cast(Ray ray, float maxDistance, int layerMask)
        {
            var hits = new List<RaycastHit>();
            if (ray.direction == Vector3.zero)
                return hits;
            foreach (var go in SceneRoots.AllGameObjects())
            {
                if (!go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0)
                    continue;
                foreach (var c in go.components)
                {
                    if (c is Collider col && !col.destroyed && col.enabled && col.Cast(ray, maxDistance, out var d, out var n))
                        hits.Add(new RaycastHit { m_Collider = col, distance = d, normal = n, point = ray.GetPoint(d) });
                }
            }
            hits.Sort((x, y) => x.distance.CompareTo(y.distance));
            return hits;
        }
    }
}
