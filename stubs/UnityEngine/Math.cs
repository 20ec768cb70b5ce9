// Stands in for the Unity engine (UnityEngine.dll): the value types and math. A plain replacement written for this project, not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    // ---------------- math / value types ----------------
    public struct Vector2
    {
        public float x;
        public float y;
        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public float magnitude => 0;

        public static Vector2 ClampMagnitude(Vector2 vector, float maxLength) => default;
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;
        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public float magnitude => 0;
        public float sqrMagnitude => 0;
        public Vector3 normalized => default;
        public static Vector3 zero => default;
        public static Vector3 one => default;
        public static Vector3 up => default;
        public static Vector3 down => default;
        public static Vector3 forward => default;

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => default;
        public static float Distance(Vector3 a, Vector3 b) => 0;
        public static Vector3 operator +(Vector3 a, Vector3 b) => default;
        public static Vector3 operator -(Vector3 a, Vector3 b) => default;
        public static Vector3 operator *(Vector3 a, float d) => default;
        public static Vector3 operator *(float d, Vector3 a) => default;
        public static bool operator ==(Vector3 lhs, Vector3 rhs) => false;
        public static bool operator !=(Vector3 lhs, Vector3 rhs) => false;
    }

    public struct Vector4
    {
        public float x;
        public float y;
        public float z;
        public float w;
        public Vector4(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Vector4 zero => default;

        public static bool operator ==(Vector4 lhs, Vector4 rhs) => false;
        public static bool operator !=(Vector4 lhs, Vector4 rhs) => false;
        public static implicit operator Vector4(Vector3 v) => default;
        public static implicit operator Vector3(Vector4 v) => default;
    }

    public struct Quaternion
    {
        public static Quaternion identity => default;

        public Vector3 eulerAngles
        {
            get => default;
            set
            {
            }
        }

        public static Quaternion Euler(Vector3 euler) => default;
        public static Quaternion Euler(float x, float y, float z) => default;
        public static Quaternion Lerp(Quaternion a, Quaternion b, float t) => default;
        public static Vector3 operator *(Quaternion rotation, Vector3 point) => default;
    }

    public struct Matrix4x4
    {
        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s) => default;
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;
        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public Color(float r, float g, float b)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = 1;
        }

        public static Color red => default;
        public static Color green => default;
        public static Color blue => default;
        public static Color white => default;
        public static Color yellow => default;
        public static Color gray => default;
    }

    public struct Color32
    {
        public byte r;
        public byte g;
        public byte b;
        public byte a;
        public Color32(byte r, byte g, byte b, byte a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static implicit operator Color(Color32 c) => default;
    }

    public struct Bounds
    {
        public Vector3 center
        {
            get => default;
            set
            {
            }
        }

        public bool Intersects(Bounds bounds) => false;
    }

    public struct Ray
    {
        public Ray(Vector3 origin, Vector3 direction)
        {
        }
    }

    public struct RaycastHit
    {
        public Vector3 point
        {
            get => default;
            set
            {
            }
        }

        public float distance
        {
            get => 0;
            set
            {
            }
        }

        public Collider collider => null;
        public Transform transform => null;
    }

    public struct LayerMask
    {
        public static implicit operator int (LayerMask mask) => 0;
    }

    public struct Mathf
    {
        public const float Rad2Deg = 57.29578F;
        public static float Lerp(float a, float b, float t) => 0;
        public static float Clamp(float value, float min, float max) => 0;
        public static float Atan2(float y, float x) => 0;
        public static float Abs(float f) => 0;
        public static float Floor(float f) => 0;
    }

    public static class Random
    {
        public static float Range(float minInclusive, float maxInclusive) => 0;
        public static int Range(int minInclusive, int maxExclusive) => 0;
    }

}
