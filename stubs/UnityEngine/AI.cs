// Stands in for the Unity engine (UnityEngine.dll): navigation (UnityEngine.AI). A plain replacement written for this project, not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    // The navmesh updates here finish at once, so the operation is done when it is returned.
    public class AsyncOperation
    {
        public bool isDone => true;
    }
}

namespace UnityEngine.AI
{
    // Walks its object in a straight line toward the destination at speed each frame, and stops
    // stoppingDistance short of it; there is no path finding.
    public sealed class NavMeshAgent : Behaviour
    {
        private bool hasDestination;
        private Vector3 m_Destination;

        public float speed { get; set; } = 3.5f;
        public float stoppingDistance { get; set; }
        public bool autoRepath { get; set; } = true;
        public int avoidancePriority { get; set; } = 50;

        public Vector3 destination
        {
            get => hasDestination ? m_Destination : transform.position;
            set => SetDestination(value);
        }

        public bool SetDestination(Vector3 target)
        {
            m_Destination = target;
            hasDestination = true;
            return true;
        }

        // Moves the agent there at once and drops the destination it had.
        public bool Warp(Vector3 newPosition)
        {
            transform.position = newPosition;
            hasDestination = false;
            return true;
        }

        private void Update()
        {
            if (!hasDestination)
                return;
            Vector3 p = transform.position;
            float dx = m_Destination.x - p.x, dy = m_Destination.y - p.y, dz = m_Destination.z - p.z;
            float distance = (float)Math.Sqrt(dx * dx + dy * dy + dz * dz);
            float step = Math.Min(speed * Time.deltaTime, distance - stoppingDistance);
            if (step <= 0)
                return;
            float k = step / distance;
            transform.position = new Vector3(p.x + dx * k, p.y + dy * k, p.z + dz * k);
            // It turns about the vertical axis to face the way it moves.
            if (dx != 0 || dz != 0)
                transform.rotation = Quaternion.Euler(0, Mathf.Atan2(dx, dz) * Mathf.Rad2Deg, 0);
        }
    }

    public struct NavMeshHit
    {
        public Vector3 position { get; set; }
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        // The navmesh is taken to cover every point: the nearest point on it is the point itself.
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = sourcePosition };
            return true;
        }

        public static NavMeshDataInstance AddNavMeshData(NavMeshData navMeshData)
        {
            return new NavMeshDataInstance();
        }

        public static NavMeshBuildSettings GetSettingsByID(int agentTypeID) => new NavMeshBuildSettings();
    }

    public struct NavMeshBuildSettings
    {
    }

    // Keeps what its last update was given: the bounds and how many sources.
    public sealed class NavMeshData : Object
    {
        public Bounds sourceBounds { get; internal set; }
        public int sourceCount { get; internal set; }
    }

    public struct NavMeshDataInstance
    {
        public void Remove()
        {
        }
    }

    public static class NavMeshBuilder
    {
        public static bool UpdateNavMeshData(NavMeshData data, NavMeshBuildSettings buildSettings, List<NavMeshBuildSource> sources, Bounds localBounds)
        {
            data.sourceBounds = localBounds;
            data.sourceCount = sources.Count;
            return true;
        }

        public static AsyncOperation UpdateNavMeshDataAsync(NavMeshData data, NavMeshBuildSettings buildSettings, List<NavMeshBuildSource> sources, Bounds localBounds)
        {
            UpdateNavMeshData(data, buildSettings, sources, localBounds);
            return new AsyncOperation();
        }
    }

    public enum NavMeshBuildSourceShape
    {
        Mesh = 0,
        Terrain = 1
    }

    public struct NavMeshBuildSource
    {
        public Matrix4x4 transform { get; set; }
        public NavMeshBuildSourceShape shape { get; set; }
        public int area { get; set; }
        public Object sourceObject { get; set; }
    }
}
