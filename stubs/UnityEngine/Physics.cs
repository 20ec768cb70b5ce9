// Stands in for the Unity engine (UnityEngine.dll): physics. A plain replacement written for this project, not Unity's code.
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
        public bool enabled
        {
            get => false;
            set
            {
            }
        }

        public bool isTrigger
        {
            get => false;
            set
            {
            }
        }

        public Bounds bounds => default;
    }

    public class BoxCollider : Collider
    {
        public Vector3 size
        {
            get => default;
            set
            {
            }
        }
    }

    public class CharacterController : Collider
    {
        public float height
        {
            get => 0;
            set
            {
            }
        }

        public float skinWidth
        {
            get => 0;
            set
            {
            }
        }

        public Vector3 center
        {
            get => default;
            set
            {
            }
        }

        public CollisionFlags Move(Vector3 motion) => default;
    }

    public class Rigidbody : Component
    {
        public bool isKinematic
        {
            get => false;
            set
            {
            }
        }

        public bool useGravity
        {
            get => false;
            set
            {
            }
        }

        public Vector3 velocity
        {
            get => default;
            set
            {
            }
        }

        public void AddForce(Vector3 force, ForceMode mode)
        {
        }

        public Vector3 GetRelativePointVelocity(Vector3 relativePoint) => default;
    }

    public class Joint : Component
    {
        public Rigidbody connectedBody
        {
            get => null;
            set
            {
            }
        }
    }

    public class FixedJoint : Joint
    {
    }

    public class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            return false;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            return false;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) => false;
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask) => null;
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask) => null;
        public static Collider[] OverlapCapsule(Vector3 point0, Vector3 point1, float radius, int layerMask) => null;

        // The stand-in's own: the player loop calls this once per fixed step, after FixedUpdate.
        internal static void Simulate(float deltaTime)
        {
        }
    }

}
