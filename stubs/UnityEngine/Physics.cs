// Stand-in for the Unity engine's physics queries: rays and sphere casts against the box and capsule
// colliders of the active objects, by layer, with the geometry computed for real (no rigid bodies, no
// simulation). The layers: Unity's built-in ones; the project's own layer names (its settings are not
// shipped) get the free user layers 8..31 in the order they are first asked for.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct Ray
    {
        Vector3 m_Origin;
        Vector3 m_Direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            m_Origin = origin;
            m_Direction = direction.normalized;
        }

        public Vector3 origin { get { return m_Origin; } set { m_Origin = value; } }
        public Vector3 direction { get { return m_Direction; } set { m_Direction = value.normalized; } }
        public Vector3 GetPoint(float distance) { return m_Origin + m_Direction * distance; }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; internal set; }
        public Transform transform { get { return collider != null ? collider.transform : null; } }
    }

    public abstract class Collider : Component
    {
        internal static readonly List<Collider> s_Colliders = new List<Collider>();

        protected Collider() { s_Colliders.Add(this); }

        /// <summary>How far a sphere of that radius (0: a point) moving from origin along the unit direction goes
        /// before it touches the collider: 0 if it touches at the start, negative if it does not within maxDistance.</summary>
        internal abstract float Sweep(Vector3 origin, Vector3 direction, float radius, float maxDistance, out Vector3 normal);

        internal override void OnCloned() { s_Colliders.Add(this); }

        internal override void DestroyNow()
        {
            s_Colliders.Remove(this);
            base.DestroyNow();
        }

        protected static Vector3 Abs(Vector3 v) { return new Vector3(Mathf.Abs(v.x), Mathf.Abs(v.y), Mathf.Abs(v.z)); }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        internal override float Sweep(Vector3 origin, Vector3 direction, float radius, float maxDistance, out Vector3 normal)
        {
            normal = Vector3.zero;
            Quaternion rotation = transform.rotation;
            Quaternion inverse = Quaternion.Inverse(rotation);
            // in the box's frame, with the half size grown by the radius (the sphere's rounded corners are not cut)
            Vector3 o = inverse * (origin - transform.TransformPoint(center));
            Vector3 d = inverse * direction;
            Vector3 half = Vector3.Scale(size * 0.5f, Abs(transform.lossyScale)) + Vector3.one * radius;
            float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
            int axis = -1;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(d[i]) < 1e-8f)
                {
                    if (o[i] < -half[i] || o[i] > half[i]) return -1f;
                    continue;
                }
                float t1 = (-half[i] - o[i]) / d[i], t2 = (half[i] - o[i]) / d[i];
                if (t1 > t2) { float t = t1; t1 = t2; t2 = t; }
                if (t1 > enter) { enter = t1; axis = i; }
                if (t2 < exit) exit = t2;
            }
            if (enter > exit || exit < 0f) return -1f;
            if (enter <= 0f) return 0f;
            if (enter > maxDistance) return -1f;
            Vector3 n = Vector3.zero;
            n[axis] = d[axis] > 0f ? -1f : 1f;
            normal = rotation * n;
            return enter;
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        /// <summary>The axis of the capsule: 0 x, 1 y, 2 z.</summary>
        public int direction { get; set; } = 1;

        internal override float Sweep(Vector3 origin, Vector3 dir, float sweepRadius, float maxDistance, out Vector3 normal)
        {
            normal = Vector3.zero;
            Vector3 scale = Abs(transform.lossyScale);
            float r = radius * Mathf.Max(scale[(direction + 1) % 3], scale[(direction + 2) % 3]);
            Vector3 axis = Vector3.zero;
            axis[direction] = Mathf.Max(0f, height * 0.5f - radius);
            Vector3 a = transform.TransformPoint(center - axis), b = transform.TransformPoint(center + axis);
            float R = r + sweepRadius;
            if ((origin - ClosestOnSegment(a, b, origin)).sqrMagnitude <= R * R) return 0f;

            // the ray against the cylinder, then against the end spheres
            Vector3 ba = b - a, oa = origin - a;
            float baba = Vector3.Dot(ba, ba), bard = Vector3.Dot(ba, dir), baoa = Vector3.Dot(ba, oa);
            float rdoa = Vector3.Dot(dir, oa), oaoa = Vector3.Dot(oa, oa);
            float t = -1f;
            float qa = baba - bard * bard, qb = baba * rdoa - baoa * bard, qc = baba * oaoa - baoa * baoa - R * R * baba;
            float h = qb * qb - qa * qc;
            if (h >= 0f && qa > 1e-8f)
            {
                float tc = (-qb - Mathf.Sqrt(h)) / qa;
                float y = baoa + tc * bard;
                if (y > 0f && y < baba) t = tc;
            }
            if (t < 0f)
            {
                foreach (Vector3 end in new[] { a, b })
                {
                    Vector3 oc = origin - end;
                    float sb = Vector3.Dot(dir, oc), sc = Vector3.Dot(oc, oc) - R * R;
                    float sh = sb * sb - sc;
                    if (sh < 0f) continue;
                    float ts = -sb - Mathf.Sqrt(sh);
                    if (ts >= 0f && (t < 0f || ts < t)) t = ts;
                }
            }
            if (t < 0f || t > maxDistance) return -1f;
            Vector3 p = origin + dir * t;
            normal = (p - ClosestOnSegment(a, b, p)).normalized;
            return t;
        }

        static Vector3 ClosestOnSegment(Vector3 a, Vector3 b, Vector3 p)
        {
            Vector3 ab = b - a;
            float len = Vector3.Dot(ab, ab);
            float t = len > 0f ? Mathf.Clamp01(Vector3.Dot(p - a, ab) / len) : 0f;
            return a + ab * t;
        }
    }

    public static class Physics
    {
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            List<RaycastHit> hits = Cast(new Ray(origin, direction), 0f, maxDistance, layerMask);
            hitInfo = hits.Count > 0 ? hits[0] : default(RaycastHit);
            return hits.Count > 0;
        }

        /// <summary>The hits of the ray, nearest first, as many as fit in results.</summary>
        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance, int layerMask)
        {
            return Copy(Cast(ray, 0f, maxDistance, layerMask), results);
        }

        /// <summary>The hits of a sphere swept along the ray, nearest first; a collider the sphere already touches
        /// at the start has distance 0, point zero and the normal against the sweep.</summary>
        public static int SphereCastNonAlloc(Ray ray, float radius, RaycastHit[] results, float maxDistance, int layerMask)
        {
            return Copy(Cast(ray, radius, maxDistance, layerMask), results);
        }

        static List<RaycastHit> Cast(Ray ray, float radius, float maxDistance, int layerMask)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            foreach (Collider c in Collider.s_Colliders.ToArray())
            {
                if (c.gameObject == null || !c.gameObject.activeInHierarchy || !InScene(c.transform) || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                Vector3 normal;
                float distance = c.Sweep(ray.origin, ray.direction, radius, maxDistance, out normal);
                if (distance < 0f) continue;
                if (distance == 0f)
                {
                    // a ray does not hit a collider it starts in
                    if (radius <= 0f) continue;
                    hits.Add(new RaycastHit { point = Vector3.zero, normal = -ray.direction, distance = 0f, collider = c });
                    continue;
                }
                hits.Add(new RaycastHit { point = ray.GetPoint(distance) - normal * radius, normal = normal, distance = distance, collider = c });
            }
            return hits.OrderBy(h => h.distance).ToList();
        }

        // a prefab's colliders stand outside the scene: only its copies are hit
        static bool InScene(Transform t)
        {
            while (t.parent != null) t = t.parent;
            return GameObject.s_Roots.Contains(t.gameObject);
        }

        static int Copy(List<RaycastHit> hits, RaycastHit[] results)
        {
            int n = Math.Min(hits.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = hits[i];
            return n;
        }
    }

    public struct LayerMask
    {
        static readonly string[] s_Names = new string[32];

        static LayerMask()
        {
            s_Names[0] = "Default";
            s_Names[1] = "TransparentFX";
            s_Names[2] = "Ignore Raycast";
            s_Names[4] = "Water";
            s_Names[5] = "UI";
        }

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            int index = Array.IndexOf(s_Names, layerName);
            if (index >= 0) return index;
            for (int i = 8; i < 32; i++)
            {
                if (s_Names[i] != null) continue;
                s_Names[i] = layerName;
                return i;
            }
            return -1;
        }

        public static string LayerToName(int layer)
        {
            return layer >= 0 && layer < 32 ? s_Names[layer] ?? "" : "";
        }
    }
}
