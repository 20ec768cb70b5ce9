// Stands in for the Unity engine (UnityEngine.dll): the object model, attributes, input, time, application, debug, resources and JSON. A plain replacement written for this project, not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    // ---------------- object model ----------------
    public class Object
    {
        public string name
        {
            get => null;
            set
            {
            }
        }

        public static implicit operator bool (Object exists) => false;
        public static bool operator ==(Object x, Object y) => false;
        public static bool operator !=(Object x, Object y) => false;
        public static void Destroy(Object obj)
        {
        }

        public static void Destroy(Object obj, float t)
        {
        }

        public static void DestroyImmediate(Object obj)
        {
        }

        public static void DontDestroyOnLoad(Object target)
        {
        }

        public static T Instantiate<T>(T original)
            where T : Object => null;
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation)
            where T : Object => null;
        public static Object[] FindObjectsOfType(Type type) => null;
    }

    public class Component : Object
    {
        public Transform transform => null;
        public GameObject gameObject => null;

        public string tag
        {
            get => null;
            set
            {
            }
        }

        public bool CompareTag(string tag) => false;
        public T GetComponent<T>() => default;
    }

    public class Behaviour : Component
    {
        public bool enabled
        {
            get => false;
            set
            {
            }
        }

        public bool isActiveAndEnabled => false;
    }

    public class MonoBehaviour : Behaviour
    {
        public static void print(object message)
        {
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
        }

        public void CancelInvoke()
        {
        }
    }

    public class ScriptableObject : Object
    {
    }

    public sealed class GameObject : Object
    {
        public GameObject()
        {
        }

        public GameObject(string name)
        {
        }

        public Transform transform => null;

        public int layer
        {
            get => 0;
            set
            {
            }
        }

        public bool activeSelf => false;
        public bool activeInHierarchy => false;

        public bool isStatic
        {
            get => false;
            set
            {
            }
        }

        public void SetActive(bool value)
        {
        }

        public T GetComponent<T>() => default;
        public T[] GetComponentsInChildren<T>() => null;
        public T AddComponent<T>()
            where T : Component => null;
        public static GameObject Find(string name) => null;
        public static GameObject CreatePrimitive(PrimitiveType type) => null;
    }

    public enum PrimitiveType
    {
        Plane = 4
    }

    public class Transform : Component, IEnumerable
    {
        public Vector3 position
        {
            get => default;
            set
            {
            }
        }

        public Vector3 localPosition
        {
            get => default;
            set
            {
            }
        }

        public Quaternion rotation
        {
            get => default;
            set
            {
            }
        }

        public Quaternion localRotation
        {
            get => default;
            set
            {
            }
        }

        public Vector3 eulerAngles
        {
            get => default;
            set
            {
            }
        }

        public Vector3 localEulerAngles
        {
            get => default;
            set
            {
            }
        }

        public Vector3 localScale
        {
            get => default;
            set
            {
            }
        }

        public Vector3 forward
        {
            get => default;
            set
            {
            }
        }

        public Transform parent
        {
            get => null;
            set
            {
            }
        }

        public Transform root => null;
        public int childCount => 0;
        public Matrix4x4 localToWorldMatrix => default;

        public void SetParent(Transform p)
        {
        }

        public Transform GetChild(int index) => null;
        public Transform Find(string n) => null;
        public Vector3 TransformDirection(Vector3 direction) => default;
        public void Translate(Vector3 translation)
        {
        }

        public void Rotate(Vector3 eulers)
        {
        }

        public void Rotate(float xAngle, float yAngle, float zAngle)
        {
        }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
        }

        public IEnumerator GetEnumerator() => null;
    }

    // ---------------- attributes ----------------
    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = true)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public sealed class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Class | AttributeTargets.Struct, Inherited = true, AllowMultiple = true)]
    public class SpaceAttribute : Attribute
    {
        public SpaceAttribute(float height)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class DefaultExecutionOrder : Attribute
    {
        public DefaultExecutionOrder(int order)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute
    {
        public AddComponentMenu(string menuName)
        {
        }
    }

    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }

    // ---------------- input ----------------
    public enum KeyCode
    {
        Escape = 27,
        Space = 32,
        Alpha0 = 48,
        Alpha1 = 49,
        F = 102,
        G = 103,
        H = 104,
        L = 108,
        M = 109,
        N = 110,
        O = 111,
        P = 112,
        LeftShift = 304
    }

    public class Input
    {
        public static bool GetKey(KeyCode key) => false;
        public static bool GetKeyDown(KeyCode key) => false;
        public static bool GetKeyUp(KeyCode key) => false;
        public static float GetAxis(string axisName) => 0;
    }

    public enum CursorLockMode
    {
        None = 0,
        Locked = 1
    }

    public class Cursor
    {
        public static CursorLockMode lockState
        {
            get => default;
            set
            {
            }
        }

        public static bool visible
        {
            get => false;
            set
            {
            }
        }
    }

    // ---------------- time / application / debug / resources / json ----------------
    public class Time
    {
        public static float deltaTime => 0;
        public static float time => 0;
    }

    public enum LogType
    {
    }

    public class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived
        {
            add
            {
            }

            remove
            {
            }
        }

        public static bool isEditor => false;
        public static bool isPlaying => false;
        public static string dataPath => null;

        public static bool runInBackground
        {
            get => false;
            set
            {
            }
        }

        public static void Quit()
        {
        }
    }

    public class Debug
    {
        public static void Log(object message)
        {
        }

        public static void LogError(object message)
        {
        }
    }

    public sealed class Resources
    {
        public static Object Load(string path) => null;
        public static Object Load(string path, Type systemTypeInstance) => null;
        public static T Load<T>(string path)
            where T : Object => null;
    }

    public static class JsonUtility
    {
        public static string ToJson(object obj) => null;
        public static T FromJson<T>(string json) => default;
    }
}

namespace UnityEngine.SceneManagement
{
    public class SceneManager
    {
        public static void LoadScene(int sceneBuildIndex)
        {
        }
    }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true, Inherited = false)]
    public class FormerlySerializedAsAttribute : Attribute
    {
        public FormerlySerializedAsAttribute(string oldName)
        {
        }
    }
}
