// Stand-in for the Unity engine's 2D physics (UnityEngine): axis-aligned shapes (a circle, a capsule or
// a polygon is swept and raycast as its box), casts, raycasts, overlaps, the layer collision matrix,
// layer names from ProjectSettings/TagManager.asset, and OnTriggerEnter2D.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public struct LayerMask
    {
        static string[] names;

        public int value;

        public static implicit operator int(LayerMask mask) { return mask.value; }
        public static implicit operator LayerMask(int value) { return new LayerMask { value = value }; }

        static string[] Names()
        {
            if (names != null) return names;
            string path = Path.Combine(AppContext.BaseDirectory, "ProjectSettings", "TagManager.asset");
            List<string> layers = new List<string>();
            bool inLayers = false;
            foreach (string line in File.ReadAllLines(path))
            {
                if (line.Trim() == "layers:") inLayers = true;
                else if (inLayers && line.TrimStart().StartsWith("-")) layers.Add(line.Trim().Substring(1).Trim());
                else if (inLayers) break;
            }
            return names = layers.ToArray();
        }

        public static int NameToLayer(string layerName) { return Array.IndexOf(Names(), layerName); }

        public static int GetMask(params string[] layerNames)
        {
            return layerNames.Select(NameToLayer).Where(l => l >= 0).Aggregate(0, (mask, l) => mask | 1 << l);
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        public Vector2 point;
        public Vector2 normal;
        public Vector2 centroid;
        public float distance;
    }

    public struct ContactFilter2D
    {
        public bool useTriggers;
        public bool useLayerMask;
        public LayerMask layerMask;

        public void SetLayerMask(LayerMask mask)
        {
            layerMask = mask;
            useLayerMask = true;
        }
    }

    public struct ColliderDistance2D
    {
        public bool isOverlapped;
    }

    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;

        public Rigidbody2D attachedRigidbody { get { return GetComponentInParent<Rigidbody2D>(); } }

        internal abstract Vector2 halfSize { get; }

        public Bounds bounds
        {
            get
            {
                Vector2 center = (Vector2)transform.position + (Vector2)(transform.rotation * offset);
                // Only halfSize is used, so the transform's scale never enlarges the box and its
                // rotation turns only the offset; Unity scales collider bounds by the transform
                // and fits them around the rotated shape.
                return new Bounds(center, halfSize * 2);
            }
        }

        internal bool live { get { return enabled && gameObject.inWorld && gameObject.activeInHierarchy; } }

        public virtual bool OverlapPoint(Vector2 point)
        {
            Bounds b = bounds;
            return Mathf.Abs(point.x - b.center.x) <= b.extents.x && Mathf.Abs(point.y - b.center.y) <= b.extents.y;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1, 1);
        internal override Vector2 halfSize { get { return size * 0.5f; } }
    }

    public class CapsuleCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(0.5f, 1);
        internal override Vector2 halfSize { get { return size * 0.5f; } }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
        internal override Vector2 halfSize { get { return new Vector2(radius, radius); } }
    }

    public class PolygonCollider2D : Collider2D
    {
        public Vector2[] points = new Vector2[0];

        internal override Vector2 halfSize
        {
            // A box centred on the offset that reaches the farthest |x| and |y| of any point, so a
            // polygon lying off its origin gets a larger box than in Unity, where the bounds fit
            // the points.
            get { return points.Aggregate(Vector2.zero, (h, p) => new Vector2(Mathf.Max(h.x, Mathf.Abs(p.x)), Mathf.Max(h.y, Mathf.Abs(p.y)))); }
        }

        /// <summary>Inside the polygon, counted by crossings of a ray to the right.</summary>
        public override bool OverlapPoint(Vector2 point)
        {
            // Position and offset are subtracted but the transform's rotation and scale are not
            // applied, unlike Unity, which tests the point against the collider's transformed
            // shape.
            Vector2 local = point - (Vector2)transform.position - offset;
            bool inside = false;
            for (int i = 0, j = points.Length - 1; i < points.Length; j = i++)
            {
                Vector2 a = points[i], b = points[j];
                if ((a.y > local.y) != (b.y > local.y) && local.x < (b.x - a.x) * (local.y - a.y) / (b.y - a.y) + a.x)
                {
                    inside = !inside;
                }
            }
            return inside;
        }
    }

    public class Rigidbody2D : Component
    {
        public Vector2 position
        {
            get { return transform.position; }
            set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
        }

        public float rotation { get { return transform.rotation.eulerAngles.z; } }

        IEnumerable<Collider2D> Attached()
        {
            return GetComponentsInChildren<Collider2D>().Where(c => c.live && c.attachedRigidbody == this);
        }

        public int GetAttachedColliders(Collider2D[] results)
        {
            Collider2D[] attached = Attached().ToArray();
            int count = Math.Min(attached.Length, results.Length);
            Array.Copy(attached, results, count);
            return count;
        }

        public ColliderDistance2D Distance(Collider2D collider)
        {
            // Only whether the boxes overlap is reported; Unity's ColliderDistance2D also carries
            // the distance, both points, the normal and whether the result is valid.
            return new ColliderDistance2D { isOverlapped = Attached().Any(c => Physics2D.Overlaps(c.bounds, collider.bounds)) };
        }

        /// <summary>Sweeps the body's enabled non-trigger colliders; hits sorted by distance.</summary>
        public int Cast(Vector2 direction, ContactFilter2D contactFilter, RaycastHit2D[] results, float distance)
        {
            Vector2 dir = direction.normalized;
            Collider2D[] own = Attached().ToArray();
            List<RaycastHit2D> hits = new List<RaycastHit2D>();
            foreach (Collider2D mine in own.Where(c => !c.isTrigger))
            {
                Bounds a = mine.bounds;
                foreach (Collider2D other in Physics2D.Colliders(contactFilter.useLayerMask ? contactFilter.layerMask.value : ~0, contactFilter.useTriggers))
                {
                    if (own.Contains(other)) continue;
                    Bounds b = other.bounds;
                    Vector2 expanded = (Vector2)(a.extents + b.extents);
                    if (Physics2D.Sweep(a.center, dir, distance, b.center, expanded, out float t, out Vector2 normal))
                    {
                        Vector2 centroid = (Vector2)a.center + dir * t;
                        Vector2 face = (Vector2)b.center + new Vector2(normal.x * b.extents.x, normal.y * b.extents.y);
                        Vector2 point = new Vector2(normal.x != 0 ? face.x : Mathf.Clamp(centroid.x, b.min.x, b.max.x),
                                                    normal.y != 0 ? face.y : Mathf.Clamp(centroid.y, b.min.y, b.max.y));
                        hits.Add(new RaycastHit2D { collider = other, distance = t, normal = normal, centroid = centroid, point = point });
                    }
                }
            }
            int count = 0;
            foreach (RaycastHit2D hit in hits.OrderBy(h => h.distance).Take(results.Length)) results[count++] = hit;
            return count;
        }
    }

    public static class Physics2D
    {
        static bool[,] ignored = new bool[32, 32];
        static readonly HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();

        public static Vector2 gravity = new Vector2(0, -9.81f);

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            ignored[layer1, layer2] = ignored[layer2, layer1] = ignore;
        }

        public static int GetLayerCollisionMask(int layer)
        {
            int mask = 0;
            for (int other = 0; other < 32; other++)
            {
                if (!ignored[layer, other]) mask |= 1 << other;
            }
            return mask;
        }

        internal static void ResetCollisionMatrix()
        {
            ignored = new bool[32, 32];
            touching.Clear();
        }

        internal static IEnumerable<Collider2D> Colliders(int layerMask, bool triggers)
        {
            return EngineLoop.LiveComponents(typeof(Collider2D)).Cast<Collider2D>()
                .Where(c => c.enabled && (triggers || !c.isTrigger) && (layerMask & 1 << c.gameObject.layer) != 0);
        }

        internal static bool Overlaps(Bounds a, Bounds b)
        {
            return Mathf.Abs(a.center.x - b.center.x) < a.extents.x + b.extents.x
                && Mathf.Abs(a.center.y - b.center.y) < a.extents.y + b.extents.y;
        }

        /// <summary>
        /// A point moving from origin along dir meets a box of the given half size: the distance and
        /// the face's normal. A start inside counts at distance 0 when moving inward.
        /// </summary>
        internal static bool Sweep(Vector2 origin, Vector2 dir, float maxDistance, Vector2 center, Vector2 half, out float distance, out Vector2 normal)
        {
            float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
            normal = Vector2.zero;
            distance = 0;
            for (int axis = 0; axis < 2; axis++)
            {
                float o = axis == 0 ? origin.x : origin.y, d = axis == 0 ? dir.x : dir.y;
                float c = axis == 0 ? center.x : center.y, h = axis == 0 ? half.x : half.y;
                if (Math.Abs(d) < 1e-7f)
                {
                    if (Math.Abs(o - c) >= h) return false;
                    continue;
                }
                float t1 = (c - h - o) / d, t2 = (c + h - o) / d;
                float near = Math.Min(t1, t2), far = Math.Max(t1, t2);
                if (near > tMin)
                {
                    tMin = near;
                    normal = axis == 0 ? new Vector2(-Math.Sign(d), 0) : new Vector2(0, -Math.Sign(d));
                }
                tMax = Math.Min(tMax, far);
            }
            if (tMax <= 0 || tMin > tMax || tMin > maxDistance + 1e-5f) return false;
            if (tMin < 0)
            {
                Vector2 apart = origin - center;
                float px = half.x - Math.Abs(apart.x), py = half.y - Math.Abs(apart.y);
                normal = px < py ? new Vector2(Math.Sign(apart.x), 0) : new Vector2(0, Math.Sign(apart.y));
                if (Vector2.Dot(dir, normal) >= 0) return false;
                tMin = 0;
            }
            distance = tMin;
            return true;
        }

        /// <summary>The closest non-trigger collider on the ray; a ray starting inside one hits it at 0.</summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            RaycastHit2D best = new RaycastHit2D { distance = float.PositiveInfinity };
            Vector2 dir = direction.normalized;
            // Colliders(layerMask, false) drops triggers, so this stub's raycast never hits one;
            // Unity hits triggers while Physics2D.queriesHitTriggers is true, which is its
            // default.
            foreach (Collider2D collider in Colliders(layerMask, false))
            {
                Bounds b = collider.bounds;
                if (collider.OverlapPoint(origin))
                {
                    if (best.distance > 0) best = new RaycastHit2D { collider = collider, point = origin, centroid = origin, distance = 0, normal = -dir };
                }
                else if (Sweep(origin, dir, distance, b.center, b.extents, out float t, out Vector2 normal) && t < best.distance)
                {
                    Vector2 point = origin + dir * t;
                    best = new RaycastHit2D { collider = collider, point = point, centroid = point, distance = t, normal = normal };
                }
            }
            return best.collider is null ? new RaycastHit2D() : best;
        }

        /// <summary>Every collider touching the circle, triggers included.</summary>
        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask)
        {
            return Colliders(layerMask, true).Where(c =>
            {
                Bounds b = c.bounds;
                if (c is CircleCollider2D circle) return Vector2.Distance(point, b.center) <= radius + circle.radius;
                Vector2 closest = new Vector2(Mathf.Clamp(point.x, b.min.x, b.max.x), Mathf.Clamp(point.y, b.min.y, b.max.y));
                return Vector2.Distance(point, closest) <= radius;
            }).ToArray();
        }

        /// <summary>After each fixed step: OnTriggerEnter2D to both sides of each new overlap with a trigger.</summary>
        internal static void Simulate()
        {
            Collider2D[] colliders = Colliders(~0, true).ToArray();
            HashSet<(Collider2D, Collider2D)> now = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < colliders.Length; i++)
            {
                for (int j = i + 1; j < colliders.Length; j++)
                {
                    Collider2D a = colliders[i], b = colliders[j];
                    Rigidbody2D bodyA = a.attachedRigidbody, bodyB = b.attachedRigidbody;
                    if ((!a.isTrigger && !b.isTrigger) || (bodyA is null && bodyB is null) || bodyA == bodyB) continue;
                    if (ignored[a.gameObject.layer, b.gameObject.layer] || !Overlaps(a.bounds, b.bounds)) continue;
                    now.Add((a, b));
                    if (touching.Contains((a, b))) continue;
                    // Only OnTriggerEnter2D is sent; Unity also sends OnTriggerStay2D and
                    // OnTriggerExit2D, and OnCollisionEnter2D for pairs with no trigger, none of
                    // which this stub does.
                    a.SendMessage("OnTriggerEnter2D", b);
                    b.SendMessage("OnTriggerEnter2D", a);
                }
            }
            touching.Clear();
            touching.UnionWith(now);
        }
    }
}
