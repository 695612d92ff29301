// Stand-in for the engine: box colliders, rigidbodies under gravity, raycasts and trigger enter.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Ray
    {
        public Vector3 origin;
        public Vector3 direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }

        public Vector3 GetPoint(float distance)
        {
            return origin + direction * distance;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
        public Collider collider;
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        /// <summary>
        /// The world box that contains the collider.
        /// </summary>
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

        internal bool isLive { get { return enabled && !destroyed && gameObject.activeInHierarchy; } }

        /// <summary>
        /// Distance along the ray to where it enters the collider; a ray starting inside misses.
        /// </summary>
        internal virtual bool Raycast(Ray ray, out float distance)
        {
            distance = 0f;
            return false;
        }
    }

    /// <summary>
    /// An oriented box: center and size in the object's local space.
    /// </summary>
    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        public override Bounds bounds
        {
            get
            {
                Matrix4x4 m = transform.localToWorldMatrix;
                Bounds b = new Bounds(m.MultiplyPoint(center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                {
                    Vector3 corner = new Vector3((i & 1) == 0 ? -0.5f : 0.5f, (i & 2) == 0 ? -0.5f : 0.5f, (i & 4) == 0 ? -0.5f : 0.5f);
                    b.Encapsulate(m.MultiplyPoint(center + Vector3.Scale(corner, size)));
                }
                return b;
            }
        }

        internal override bool Raycast(Ray ray, out float distance)
        {
            Matrix4x4 m = transform.worldToLocalMatrix;
            Vector3 o = m.MultiplyPoint(ray.origin) - center;
            Vector3 d = m.MultiplyVector(ray.direction);
            float[] origin = { o.x, o.y, o.z }, dir = { d.x, d.y, d.z }, half = { size.x / 2f, size.y / 2f, size.z / 2f };
            float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
            for (int a = 0; a < 3; a++)
            {
                if (Math.Abs(dir[a]) < 1e-9f)
                {
                    if (Math.Abs(origin[a]) > half[a])
                    {
                        distance = 0f;
                        return false;
                    }
                    continue;
                }
                float t1 = (-half[a] - origin[a]) / dir[a], t2 = (half[a] - origin[a]) / dir[a];
                enter = Math.Max(enter, Math.Min(t1, t2));
                exit = Math.Min(exit, Math.Max(t1, t2));
            }
            distance = enter;
            return enter >= 0f && enter <= exit;
        }
    }

    /// <summary>
    /// When added, its size and offset are fitted to the object's sprite, pivot included.
    /// </summary>
    public class BoxCollider2D : Behaviour
    {
        public Vector2 offset;
        public Vector2 size = Vector2.one;

        internal void FitToSprite()
        {
            SpriteRenderer sr = GetComponent<SpriteRenderer>();
            if (sr != null && sr.sprite != null)
            {
                Sprite sprite = sr.sprite;
                size = new Vector2(sprite.rect.width / sprite.pixelsPerUnit, sprite.rect.height / sprite.pixelsPerUnit);
                offset = new Vector2((0.5f - sprite.pivot.x / sprite.rect.width) * size.x, (0.5f - sprite.pivot.y / sprite.rect.height) * size.y);
            }
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public bool useGravity = true;
        public bool isKinematic;
        [NonSerialized] internal HashSet<Collider> touching = new HashSet<Collider>();
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

        /// <summary>
        /// How high a ledge a moving body steps onto instead of being blocked by it.
        /// </summary>
        const float StepHeight = 0.55f;
        const float Skin = 1e-3f;

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity)
        {
            hitInfo = new RaycastHit();
            bool found = false;
            foreach (Collider c in Engine.AllComponents<Collider>())
            {
                float distance;
                if (c.isLive && c.Raycast(ray, out distance) && distance <= maxDistance && (!found || distance < hitInfo.distance))
                {
                    found = true;
                    hitInfo.distance = distance;
                    hitInfo.point = ray.GetPoint(distance);
                    hitInfo.collider = c;
                }
            }
            return found;
        }

        static bool Overlaps(Bounds a, Bounds b, int skipAxis)
        {
            for (int axis = 0; axis < 3; axis++)
            {
                if (axis != skipAxis && (Get(a.min, axis) >= Get(b.max, axis) - Skin || Get(a.max, axis) <= Get(b.min, axis) + Skin))
                {
                    return false;
                }
            }
            return true;
        }

        static float Get(Vector3 v, int axis)
        {
            return axis == 0 ? v.x : axis == 1 ? v.y : v.z;
        }

        /// <summary>
        /// Moves each body by its velocity one axis at a time (y first), stopping it against solid
        /// colliders, then sends OnTriggerEnter for each trigger it starts to overlap.
        /// </summary>
        internal static void Simulate(float dt)
        {
            List<Collider> colliders = Engine.AllComponents<Collider>().FindAll(c => c.isLive);
            foreach (Rigidbody body in Engine.AllComponents<Rigidbody>())
            {
                // Kinematic bodies are skipped entirely here, trigger check included, whereas
                // Unity still reports triggers for a kinematic Rigidbody.
                if (body.destroyed || body.isKinematic || !body.gameObject.activeInHierarchy)
                {
                    continue;
                }
                if (body.useGravity)
                {
                    body.velocity += gravity * dt;
                }
                Collider own = body.GetComponent<Collider>();
                List<Bounds> solids = new List<Bounds>();
                foreach (Collider c in colliders)
                {
                    if (!c.isTrigger && c.gameObject != body.gameObject)
                    {
                        // Each solid blocks as its world bounds, an axis-aligned box, so a rotated
                        // BoxCollider blocks over its whole enclosing box rather than its own
                        // shape as in Unity.
                        solids.Add(c.bounds);
                    }
                }
                Vector3 move = body.velocity * dt;
                Vector3 velocity = body.velocity;
                if (own != null && !own.isTrigger)
                {
                    Bounds box = own.bounds;
                    float lift = 0f;
                    for (int axis = 0; axis < 3; axis++)
                    {
                        int a = axis == 0 ? 1 : axis == 1 ? 0 : 2;
                        float d = Get(move, a);
                        foreach (Bounds s in solids)
                        {
                            if (!Overlaps(box, s, a))
                            {
                                continue;
                            }
                            float limit;
                            if (d > 0f && Get(box.max, a) <= Get(s.min, a) + Skin && Get(box.max, a) + d > Get(s.min, a))
                            {
                                limit = Get(s.min, a) - Get(box.max, a);
                            }
                            else if (d < 0f && Get(box.min, a) >= Get(s.max, a) - Skin && Get(box.min, a) + d < Get(s.max, a))
                            {
                                limit = Get(s.max, a) - Get(box.min, a);
                            }
                            else
                            {
                                continue;
                            }
                            // Unlike a Unity Rigidbody, which does not climb, a body hitting a
                            // solid sideways is lifted instead of stopped when the solid's top is
                            // at most StepHeight above the body's bottom: a box with min.y 0
                            // meeting a solid with max.y 0.5 keeps its sideways move and gains 0.5
                            // in y.
                            if (a != 1 && s.max.y - box.min.y <= StepHeight)
                            {
                                lift = Math.Max(lift, s.max.y - box.min.y);
                                continue;
                            }
                            d = limit;
                            velocity = Set(velocity, a, 0f);
                        }
                        move = Set(move, a, d);
                        box.center += Set(Vector3.zero, a, d);
                    }
                    move.y += lift;
                }
                body.transform.position += move;
                body.velocity = velocity;
                SendTriggers(body, own, colliders);
            }
        }

        static Vector3 Set(Vector3 v, int axis, float value)
        {
            if (axis == 0) v.x = value; else if (axis == 1) v.y = value; else v.z = value;
            return v;
        }

        static void SendTriggers(Rigidbody body, Collider own, List<Collider> colliders)
        {
            if (own == null)
            {
                return;
            }
            Bounds box = own.bounds;
            HashSet<Collider> now = new HashSet<Collider>();
            foreach (Collider c in colliders)
            {
                if (c.isTrigger && c.gameObject != body.gameObject && Overlaps(box, c.bounds, -1))
                {
                    now.Add(c);
                    if (!body.touching.Contains(c))
                    {
                        foreach (MonoBehaviour mb in body.GetComponents<MonoBehaviour>())
                        {
                            // Only OnTriggerEnter is sent, and only to the moving body's
                            // behaviours, whereas Unity also sends OnTriggerStay and OnTriggerExit
                            // and sends each message to the trigger's object too.
                            Engine.Send(mb, "OnTriggerEnter", c);
                        }
                    }
                }
            }
            body.touching = now;
        }
    }
}
