// Stands in for the Unity engine (UnityEngine.dll): navigation (UnityEngine.AI). A plain replacement written for this project, not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.AI
{
    public sealed class NavMeshAgent : Behaviour
    {
        public bool Warp(Vector3 newPosition) => false;
        public bool autoRepath
        {
            get => false;
            set
            {
            }
        }

        public int avoidancePriority
        {
            get => 0;
            set
            {
            }
        }
    }

    public struct NavMeshHit
    {
        public Vector3 position
        {
            get => default;
            set
            {
            }
        }
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = default;
            return false;
        }
    }

    public enum NavMeshBuildSourceShape
    {
        Mesh = 0,
        Terrain = 1
    }

    public struct NavMeshBuildSource
    {
        public Matrix4x4 transform
        {
            get => default;
            set
            {
            }
        }

        public NavMeshBuildSourceShape shape
        {
            get => default;
            set
            {
            }
        }

        public int area
        {
            get => 0;
            set
            {
            }
        }

        public Object sourceObject
        {
            get => null;
            set
            {
            }
        }
    }
}
