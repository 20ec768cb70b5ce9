// Stands in for the Unity engine (UnityEngine.dll): physics. A plain replacement written for this project, not Unity's code.
// Plain physics over the colliders' world-space axis-aligned boxes: queries, rigidbodies moved by
// their velocity (no collision response) and trigger messages from overlapping boxes.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    // ---------------- physics ----------------
    public enum ForceMode
    {
        Acceleration = 5,
        VelocityChange = 2
    }

    [Flags]
    public enum CollisionFlags
    {
    }

    public class Collider : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] bool m_IsTrigger;

        public bool enabled
        {
            get => m_Enabled;
            set => m_Enabled = value;
        }

        public bool isTrigger
        {
            get => m_IsTrigger;
            set => m_IsTrigger = value;
        }

        // The world-space box around the collider's local box, turned and scaled by its transform.
        public Bounds bounds
        {
            get
            {
                Matrix4x4 m = transform.localToWorldMatrix;
                if (!Boxed(transform.m_WorldStamp))
                {
                    m_Box = BoundsAt(m, m_BoxCenter, m_BoxSize);
                }
                return m_Box;
            }
        }

        // Queries see the pose the collider had at the last physics step (or when it was enabled):
        // Unity hands transform changes to physics only before each step.
        internal Matrix4x4? m_SyncedPose;
        [NonSerialized] int m_SyncedStamp;

        internal Bounds QueryBounds
        {
            get
            {
                if (m_SyncedPose == null)
                {
                    return bounds;
                }
                if (!Boxed(m_SyncedStamp))
                {
                    m_Box = BoundsAt(m_SyncedPose.Value, m_BoxCenter, m_BoxSize);
                }
                return m_Box;
            }
        }

        void OnEnable()
        {
            Sync();
        }

        internal void Sync()
        {
            m_SyncedPose = transform.localToWorldMatrix;
            m_SyncedStamp = transform.m_WorldStamp;
        }

        // The last box worked out, with the stamp of the pose and the local box it was made from.
        [NonSerialized] int m_BoxStamp;
        [NonSerialized] Vector3 m_BoxCenter;
        [NonSerialized] Vector3 m_BoxSize;
        [NonSerialized] Bounds m_Box;

        // Whether the last box was made from the pose with this stamp (0: not known) and the local
        // box as it is now; if not, these are taken for the next box.
        bool Boxed(int stamp)
        {
            Vector3 center = LocalCenter, size = LocalSize;
            if (stamp != 0 && stamp == m_BoxStamp && Same(center, m_BoxCenter) && Same(size, m_BoxSize))
            {
                return true;
            }
            m_BoxStamp = stamp;
            m_BoxCenter = center;
            m_BoxSize = size;
            return false;
        }

        static bool Same(Vector3 a, Vector3 b) => a.x == b.x && a.y == b.y && a.z == b.z;

        static Bounds BoundsAt(Matrix4x4 m, Vector3 localCenter, Vector3 localSize)
        {
            Vector3 e = localSize * 0.5f;
            Vector3 ext = new Vector3(
                Math.Abs(m.m00) * e.x + Math.Abs(m.m01) * e.y + Math.Abs(m.m02) * e.z,
                Math.Abs(m.m10) * e.x + Math.Abs(m.m11) * e.y + Math.Abs(m.m12) * e.z,
                Math.Abs(m.m20) * e.x + Math.Abs(m.m21) * e.y + Math.Abs(m.m22) * e.z);
            return new Bounds(m.MultiplyPoint3x4(localCenter), ext * 2f);
        }

        // The collider's box in its own space.
        internal virtual Vector3 LocalCenter => Vector3.zero;
        internal virtual Vector3 LocalSize => Vector3.zero;

        // The Rigidbody on this object or the nearest parent with one, kept while the world's
        // make-up stays the same.
        [NonSerialized] Rigidbody m_Body;
        [NonSerialized] int m_BodyVersion = -1;

        internal Rigidbody attachedRigidbody
        {
            get
            {
                if (m_BodyVersion != PlayerLoop.s_WorldVersion)
                {
                    m_Body = null;
                    m_BodyVersion = PlayerLoop.s_WorldVersion;
                    for (Transform t = transform; t != null && m_Body == null; t = t.parent)
                    {
                        m_Body = t.GetComponent<Rigidbody>();
                    }
                }
                return m_Body;
            }
        }
    }

    public class BoxCollider : Collider
    {
        [SerializeField] Vector3 m_Center = Vector3.zero;
        [SerializeField] Vector3 m_Size = Vector3.one;

        internal Vector3 center
        {
            get => m_Center;
            set => m_Center = value;
        }

        public Vector3 size
        {
            get => m_Size;
            set => m_Size = value;
        }

        internal override Vector3 LocalCenter => m_Center;
        internal override Vector3 LocalSize => m_Size;
    }

    public class CharacterController : Collider
    {
        [SerializeField] float m_Height = 2f;
        [SerializeField] float m_Radius = 0.5f;
        [SerializeField] float m_SkinWidth = 0.08f;
        [SerializeField] Vector3 m_Center = Vector3.zero;

        public float height
        {
            get => m_Height;
            set => m_Height = value;
        }

        internal float radius
        {
            get => m_Radius;
            set => m_Radius = value;
        }

        public float skinWidth
        {
            get => m_SkinWidth;
            set => m_SkinWidth = value;
        }

        public Vector3 center
        {
            get => m_Center;
            set => m_Center = value;
        }

        // The capsule is taken as its box.
        internal override Vector3 LocalCenter => m_Center;
        internal override Vector3 LocalSize =>
            new Vector3(2f * m_Radius, Math.Max(m_Height, 2f * m_Radius), 2f * m_Radius);

        // Moves the object by motion; nothing blocks it.
        public CollisionFlags Move(Vector3 motion)
        {
            transform.position = transform.position + motion;
            return default;
        }
    }

    public class Rigidbody : Component
    {
        [SerializeField] bool m_IsKinematic;
        [SerializeField] bool m_UseGravity = true;
        Vector3 m_Velocity;
        // Forces wait for the next physics step, as velocity changes and accelerations.
        Vector3 m_VelocityChange;
        Vector3 m_Acceleration;

        public bool isKinematic
        {
            get => m_IsKinematic;
            set => m_IsKinematic = value;
        }

        public bool useGravity
        {
            get => m_UseGravity;
            set => m_UseGravity = value;
        }

        public Vector3 velocity
        {
            get => m_Velocity;
            set => m_Velocity = value;
        }

        public void AddForce(Vector3 force, ForceMode mode)
        {
            if (mode == ForceMode.VelocityChange)
            {
                m_VelocityChange += force;
            }
            else
            {
                m_Acceleration += force;
            }
        }

        // No angular velocity is modelled, so every point moves with the body.
        public Vector3 GetRelativePointVelocity(Vector3 relativePoint) => m_Velocity;

        internal void Step(float deltaTime)
        {
            if (m_IsKinematic)
            {
                m_VelocityChange = m_Acceleration = Vector3.zero;
                return;
            }
            Vector3 acceleration = m_Acceleration;
            if (m_UseGravity)
            {
                acceleration += Physics.gravity;
            }
            m_Velocity = m_Velocity + m_VelocityChange + acceleration * deltaTime;
            m_VelocityChange = m_Acceleration = Vector3.zero;
            transform.position = transform.position + m_Velocity * deltaTime;
        }
    }

    public class Joint : Component
    {
        [SerializeField] Rigidbody m_ConnectedBody;

        public Rigidbody connectedBody
        {
            get => m_ConnectedBody;
            set => m_ConnectedBody = value;
        }
    }

    public class FixedJoint : Joint
    {
    }

    public class Physics
    {
        internal static readonly Vector3 gravity = new Vector3(0f, -9.81f, 0f);

        // Every layer but Ignore Raycast (2).
        const int DefaultRaycastLayers = ~(1 << 2);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) =>
            Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, DefaultRaycastLayers);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance) =>
            Raycast(origin, direction, out hitInfo, maxDistance, DefaultRaycastLayers);

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) =>
            Raycast(origin, direction, out RaycastHit hitInfo, maxDistance, layerMask);

        // The nearest box the ray enters within maxDistance; triggers count, and a box the ray
        // starts inside does not.
        static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            Vector3 dir = direction.normalized;
            if (dir == Vector3.zero)
            {
                return false;
            }
            float nearest = maxDistance;
            foreach (Collider c in Colliders())
            {
                if (!Counts(c, layerMask))
                {
                    continue;
                }
                Bounds b = c.QueryBounds;
                if (RayEnters(origin, dir, b.min, b.max, out float t) && t <= nearest)
                {
                    nearest = t;
                    Rigidbody body = c.attachedRigidbody;
                    hitInfo = new RaycastHit
                    {
                        m_Collider = c,
                        m_Transform = body != null ? body.transform : c.transform,
                        point = origin + dir * t,
                        distance = t,
                    };
                }
            }
            return hitInfo.m_Collider != null;
        }

        // Slab test: the distance at which the ray enters the box.
        static bool RayEnters(Vector3 o, Vector3 d, Vector3 min, Vector3 max, out float enter)
        {
            enter = float.NegativeInfinity;
            float leave = float.PositiveInfinity;
            return Slab(o.x, d.x, min.x, max.x, ref enter, ref leave) && Slab(o.y, d.y, min.y, max.y, ref enter, ref leave)
                && Slab(o.z, d.z, min.z, max.z, ref enter, ref leave) && enter >= 0f && enter <= leave;
        }

        // One axis: false when the ray runs beside the slab, else the span narrowed to it.
        static bool Slab(float o, float d, float min, float max, ref float enter, ref float leave)
        {
            if (d == 0f)
            {
                return !(o < min || o > max);
            }
            float t0 = (min - o) / d;
            float t1 = (max - o) / d;
            if (t0 > t1)
            {
                float s = t0;
                t0 = t1;
                t1 = s;
            }
            enter = Math.Max(enter, t0);
            leave = Math.Min(leave, t1);
            return true;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask)
        {
            List<Collider> found = new List<Collider>();
            foreach (Collider c in Colliders(layerMask))
            {
                Bounds b = c.QueryBounds;
                if ((ClosestPoint(b, position) - position).sqrMagnitude <= radius * radius)
                {
                    found.Add(c);
                }
            }
            return found.ToArray();
        }

        // The turned box against each collider's box: separating axes are the world axes, the
        // box's own axes and their cross products.
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask)
        {
            Vector3[] axes = { orientation * new Vector3(1f, 0f, 0f), orientation * new Vector3(0f, 1f, 0f), orientation * new Vector3(0f, 0f, 1f) };
            Vector3[] world = { new Vector3(1f, 0f, 0f), new Vector3(0f, 1f, 0f), new Vector3(0f, 0f, 1f) };
            List<Vector3> tests = new List<Vector3>(world);
            tests.AddRange(axes);
            foreach (Vector3 w in world)
            {
                foreach (Vector3 a in axes)
                {
                    Vector3 n = Vector3.Cross(w, a);
                    if (n.sqrMagnitude > 1E-06f)
                    {
                        tests.Add(n);
                    }
                }
            }
            List<Collider> found = new List<Collider>();
            foreach (Collider c in Colliders(layerMask))
            {
                Bounds b = c.QueryBounds;
                Vector3 between = b.center - center;
                bool separated = false;
                foreach (Vector3 n in tests)
                {
                    float boxReach = Math.Abs(Vector3.Dot(axes[0], n)) * halfExtents.x
                        + Math.Abs(Vector3.Dot(axes[1], n)) * halfExtents.y
                        + Math.Abs(Vector3.Dot(axes[2], n)) * halfExtents.z;
                    float aabbReach = Math.Abs(n.x) * b.extents.x + Math.Abs(n.y) * b.extents.y + Math.Abs(n.z) * b.extents.z;
                    if (Math.Abs(Vector3.Dot(between, n)) > boxReach + aabbReach)
                    {
                        separated = true;
                        break;
                    }
                }
                if (!separated)
                {
                    found.Add(c);
                }
            }
            return found.ToArray();
        }

        // The segment from point0 to point1 grown by radius, against each collider's box.
        public static Collider[] OverlapCapsule(Vector3 point0, Vector3 point1, float radius, int layerMask)
        {
            List<Collider> found = new List<Collider>();
            foreach (Collider c in Colliders(layerMask))
            {
                Bounds b = c.QueryBounds;
                // The distance from the box is convex along the segment: narrow down its minimum.
                float lo = 0f, hi = 1f;
                for (int i = 0; i < 40; i++)
                {
                    float m1 = lo + (hi - lo) / 3f, m2 = hi - (hi - lo) / 3f;
                    if (SqrDistance(b, Vector3.Lerp(point0, point1, m1)) <= SqrDistance(b, Vector3.Lerp(point0, point1, m2)))
                    {
                        hi = m2;
                    }
                    else
                    {
                        lo = m1;
                    }
                }
                if (SqrDistance(b, Vector3.Lerp(point0, point1, (lo + hi) * 0.5f)) <= radius * radius)
                {
                    found.Add(c);
                }
            }
            return found.ToArray();
        }

        static Vector3 ClosestPoint(Bounds b, Vector3 p) => Vector3.Min(Vector3.Max(p, b.min), b.max);

        static float SqrDistance(Bounds b, Vector3 p) => (ClosestPoint(b, p) - p).sqrMagnitude;

        // Enabled colliders on active objects whose layer is in the mask.
        static IEnumerable<Collider> Colliders(int layerMask)
        {
            foreach (Collider c in Colliders())
            {
                if (Counts(c, layerMask))
                {
                    yield return c;
                }
            }
        }

        static bool Counts(Collider c, int layerMask) => c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0;

        // The colliders and rigidbodies on active objects, looked up again after the world's
        // make-up changed.
        static int s_Version = -1;
        static Collider[] s_Colliders;
        static Rigidbody[] s_Bodies;

        static Collider[] Colliders()
        {
            if (s_Version != PlayerLoop.s_WorldVersion)
            {
                s_Colliders = (Collider[])Object.FindObjectsOfType(typeof(Collider));
                s_Bodies = (Rigidbody[])Object.FindObjectsOfType(typeof(Rigidbody));
                s_Version = PlayerLoop.s_WorldVersion;
            }
            return s_Colliders;
        }

        static List<Collider> LiveColliders()
        {
            List<Collider> live = new List<Collider>();
            foreach (Collider c in Colliders())
            {
                if (c.enabled)
                {
                    live.Add(c);
                }
            }
            return live;
        }

        // Pairs of colliders whose boxes overlapped at the last step, with a trigger among them.
        static HashSet<Pair> s_Touching = new HashSet<Pair>();

        // The stand-in's own: the player loop calls this once per fixed step, after FixedUpdate.
        internal static void Simulate(float deltaTime)
        {
            Colliders();
            foreach (Rigidbody body in s_Bodies)
            {
                body.Step(deltaTime);
            }

            List<Collider> live = LiveColliders();
            Bounds[] boxes = new Bounds[live.Count];
            Rigidbody[] bodies = new Rigidbody[live.Count];
            bool[] moves = new bool[live.Count];
            List<int> movers = new List<int>();
            for (int i = 0; i < live.Count; i++)
            {
                live[i].Sync();
                boxes[i] = live[i].QueryBounds;
                bodies[i] = live[i].attachedRigidbody;
                moves[i] = bodies[i] != null || live[i] is CharacterController;
                if (moves[i])
                {
                    movers.Add(i);
                }
            }

            // Unity's rule: a trigger pair counts when one side moves as a body (a Rigidbody on
            // it or a parent, or a CharacterController), and not within one body.
            HashSet<Pair> touching = new HashSet<Pair>();
            List<Pair> order = new List<Pair>();
            foreach (int i in movers)
            {
                for (int j = 0; j < live.Count; j++)
                {
                    Collider a = live[i], b = live[j];
                    if (j == i || moves[j] && j < i || !a.isTrigger && !b.isTrigger
                        || bodies[i] != null && ReferenceEquals(bodies[i], bodies[j]))
                    {
                        continue;
                    }
                    if (boxes[i].Intersects(boxes[j]))
                    {
                        Pair p = new Pair(a, b);
                        touching.Add(p);
                        order.Add(p);
                    }
                }
            }

            HashSet<Pair> before = s_Touching;
            s_Touching = touching;
            foreach (Pair p in order)
            {
                Notify(p, before.Contains(p) ? "OnTriggerStay" : "OnTriggerEnter");
            }
            // A pair that no longer touches is told so; a pair whose collider was disabled,
            // deactivated or destroyed is only forgotten.
            HashSet<Collider> alive = null;
            foreach (Pair p in before)
            {
                if (touching.Contains(p))
                {
                    continue;
                }
                alive = alive ?? new HashSet<Collider>(live, ReferenceComparer.Instance);
                if (alive.Contains(p.a) && alive.Contains(p.b))
                {
                    Notify(p, "OnTriggerExit");
                }
            }
        }

        static void Notify(Pair p, string message)
        {
            Send(p.a, message, p.b);
            Send(p.b, message, p.a);
        }

        // The message goes to the collider's object and to its rigidbody's object, to every
        // component with such a method, enabled or not (as Unity does for trigger messages).
        static void Send(Collider self, string message, Collider other)
        {
            if (self == null || other == null)
            {
                return;
            }
            GameObject go = self.gameObject;
            SendTo(go, message, other);
            Rigidbody body = self.attachedRigidbody;
            if (body != null && !ReferenceEquals(body.gameObject, go))
            {
                SendTo(body.gameObject, message, other);
            }
        }

        static void SendTo(GameObject go, string message, Collider other)
        {
            foreach (Component c in go.m_Components.ToArray())
            {
                if (!c.m_Destroyed)
                {
                    PlayerLoop.Send(c, message, other);
                }
            }
        }

        // An unordered pair of colliders, compared by reference.
        struct Pair : IEquatable<Pair>
        {
            internal readonly Collider a;
            internal readonly Collider b;

            internal Pair(Collider a, Collider b)
            {
                this.a = a;
                this.b = b;
            }

            public bool Equals(Pair other) =>
                ReferenceEquals(a, other.a) && ReferenceEquals(b, other.b) || ReferenceEquals(a, other.b) && ReferenceEquals(b, other.a);

            public override bool Equals(object obj) => obj is Pair p && Equals(p);

            public override int GetHashCode() =>
                System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(a) ^ System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(b);
        }

        sealed class ReferenceComparer : IEqualityComparer<Collider>
        {
            internal static readonly ReferenceComparer Instance = new ReferenceComparer();

            public bool Equals(Collider x, Collider y) => ReferenceEquals(x, y);

            public int GetHashCode(Collider c) => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(c);
        }
    }

}
