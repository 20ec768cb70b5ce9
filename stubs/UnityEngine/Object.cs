// Stands in for the Unity engine (UnityEngine.dll): the object model (Object, GameObject, Component, Behaviour, MonoBehaviour, ScriptableObject). A plain replacement written for this project, not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        internal string m_Name;
        internal bool m_Destroyed;

        public string name
        {
            get => this is Component c && c.m_GameObject != null ? c.m_GameObject.m_Name : m_Name;
            set
            {
                if (this is Component c && c.m_GameObject != null)
                {
                    c.m_GameObject.m_Name = value;
                }
                else
                {
                    m_Name = value;
                }
            }
        }

        // A destroyed object, or a component made with new (it has no GameObject), counts as null.
        internal static bool Alive(Object o) =>
            !ReferenceEquals(o, null) && !o.m_Destroyed && !(o is Component c && c.m_GameObject == null);

        public static implicit operator bool (Object exists) => Alive(exists);

        public static bool operator ==(Object x, Object y)
        {
            if (ReferenceEquals(x, null))
            {
                return !Alive(y);
            }
            if (ReferenceEquals(y, null))
            {
                return !Alive(x);
            }
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        public override bool Equals(object other) => other is Object o ? this == o : other == null && !Alive(this);
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => (Alive(this) ? name : "null") + " (" + GetType().FullName + ")";

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (Alive(obj))
            {
                PlayerLoop.DestroyLater(obj, t);
            }
        }

        public static void DestroyImmediate(Object obj)
        {
            if (Alive(obj))
            {
                PlayerLoop.DestroyNow(obj);
            }
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (Alive(go))
            {
                // A child object marks its whole root as kept here, whereas Unity keeps only root
                // objects (or components on them) and only logs a warning for a child.
                go.transform.root.gameObject.m_DontDestroyOnLoad = true;
            }
        }

        public static T Instantiate<T>(T original)
            where T : Object => (T)Cloner.Instantiate(original, null, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation)
            where T : Object => (T)Cloner.Instantiate(original, position, rotation);

        // Every live object of the type that is active in the hierarchy, in a typed array.
        public static Object[] FindObjectsOfType(Type type)
        {
            var found = new List<Object>();
            foreach (GameObject go in PlayerLoop.AllGameObjects)
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                if (type.IsInstanceOfType(go))
                {
                    found.Add(go);
                }
                foreach (Component c in go.m_Components)
                {
                    if (type.IsInstanceOfType(c) && !c.m_Destroyed)
                    {
                        found.Add(c);
                    }
                }
            }
            Array result = Array.CreateInstance(type, found.Count);
            for (int i = 0; i < found.Count; i++)
            {
                result.SetValue(found[i], i);
            }
            return (Object[])result;
        }
    }

    public class Component : Object
    {
        internal GameObject m_GameObject;
        internal bool m_Awoken;
        internal bool m_Started;
        internal readonly int m_Serial = PlayerLoop.NextSerial();

        public Transform transform => m_GameObject?.transform;
        public GameObject gameObject => m_GameObject;

        public string tag
        {
            get => m_GameObject.tag;
            set => m_GameObject.tag = value;
        }

        public bool CompareTag(string tag) => m_GameObject.tag == tag;
        public T GetComponent<T>() => m_GameObject.GetComponent<T>();

        // Behaviours are gated by enabled; other components always run.
        internal bool Runs => !(this is Behaviour b) || b.m_Enabled;
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value)
                {
                    return;
                }
                m_Enabled = value;
                if (Alive(this) && m_Awoken && m_GameObject.activeInHierarchy)
                {
                    PlayerLoop.Send(this, value ? "OnEnable" : "OnDisable");
                }
            }
        }

        public bool isActiveAndEnabled => Alive(this) && m_Enabled && m_GameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        public static void print(object message) => Debug.Log(message);

        public void InvokeRepeating(string methodName, float time, float repeatRate) =>
            PlayerLoop.AddInvoke(this, methodName, time, repeatRate);

        public void CancelInvoke() => PlayerLoop.CancelInvokes(this);
    }

    public class ScriptableObject : Object
    {
        // A new asset with its serialized fields filled as a load fills them.
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            var asset = (T)Serializer.New(typeof(T));
            Serializer.ApplyDefaults(asset);
            return asset;
        }
    }

    public sealed class GameObject : Object
    {
        internal bool m_ActiveSelf = true;
        internal bool m_DontDestroyOnLoad;
        internal readonly List<Component> m_Components = new List<Component>();
        readonly Transform m_Transform;

        public GameObject()
            : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            m_Name = name;
            m_Transform = new Transform { m_GameObject = this, m_Awoken = true };
            m_Components.Add(m_Transform);
            PlayerLoop.Register(this);
        }

        public Transform transform => m_Transform;
        /// <summary>
        /// Any string is accepted as a tag in this stub, and CompareTag just compares strings;
        /// Unity throws when a tag that is not defined is set, and logs an error when one is
        /// compared.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// Any int is stored as the layer here, whereas Unity accepts only 0 to 31 and logs an
        /// error for other values.
        /// </summary>
        public int layer { get; set; }
        public bool isStatic { get; set; }
        public bool activeSelf => m_ActiveSelf;

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = m_Transform; t != null; t = t.m_Parent)
                {
                    if (!t.m_GameObject.m_ActiveSelf)
                    {
                        return false;
                    }
                }
                return !m_Destroyed;
            }
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value)
            {
                return;
            }
            bool was = activeInHierarchy;
            m_ActiveSelf = value;
            PlayerLoop.ActivationChanged(this, was);
        }

        public T GetComponent<T>()
        {
            foreach (Component c in m_Components)
            {
                if (c is T found && !c.m_Destroyed)
                {
                    return found;
                }
            }
            return default;
        }

        // Depth first, this object included, inactive objects skipped.
        public T[] GetComponentsInChildren<T>()
        {
            var found = new List<T>();
            CollectInChildren(m_Transform, found);
            return found.ToArray();
        }

        static void CollectInChildren<T>(Transform t, List<T> found)
        {
            if (!t.m_GameObject.activeInHierarchy)
            {
                return;
            }
            foreach (Component c in t.m_GameObject.m_Components)
            {
                if (c is T item && !c.m_Destroyed)
                {
                    found.Add(item);
                }
            }
            foreach (Transform child in t.m_Children)
            {
                CollectInChildren(child, found);
            }
        }

        public T AddComponent<T>()
            where T : Component => (T)AddComponent(typeof(T));

        internal Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.m_GameObject = this;
            Serializer.ApplyDefaults(c);
            m_Components.Add(c);
            PlayerLoop.Register(c);
            if (activeInHierarchy)
            {
                PlayerLoop.Wake(c);
            }
            return c;
        }

        // Active objects only, in the order they were made.
        public static GameObject Find(string name)
        {
            foreach (GameObject go in PlayerLoop.AllGameObjects)
            {
                if (go.m_Name == name && go.activeInHierarchy)
                {
                    return go;
                }
            }
            return null;
        }

        /// <summary>
        /// Only a MeshFilter and a MeshRenderer are added here, with no mesh assigned and no
        /// collider, whereas Unity's primitives come with their mesh and a matching collider.
        /// </summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>();
            go.AddComponent<MeshRenderer>();
            return go;
        }
    }

    public enum PrimitiveType
    {
        Plane = 4
    }
}
