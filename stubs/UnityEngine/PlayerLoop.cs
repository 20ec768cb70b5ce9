// Stands in for the Unity engine (UnityEngine.dll): the player loop (messages, frames, fixed steps, invokes, destruction, scene loads). A plain replacement written for this project, not Unity's code.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class PlayerLoop
    {
        static List<GameObject> s_GameObjects = new List<GameObject>();
        static List<Component> s_Components = new List<Component>();
        static readonly List<Component> s_Unstarted = new List<Component>();
        static readonly List<KeyValuePair<Object, double>> s_Destroys = new List<KeyValuePair<Object, double>>();
        static readonly List<Invoke> s_Invokes = new List<Invoke>();
        static readonly Dictionary<(Type, string), MethodInfo> s_Methods = new Dictionary<(Type, string), MethodInfo>();
        static readonly Dictionary<Type, int> s_Order = new Dictionary<Type, int>();
        internal static readonly Dictionary<int, Action> Scenes = new Dictionary<int, Action>();
        static int s_Serial;
        static int? s_SceneToLoad;
        internal static double s_Time;
        static double s_FixedTime;
        /// <summary>
        /// Every frame moves time on by exactly this many seconds, so 1/60 gives 60 frames per
        /// second of game time. In Unity, a frame's length follows real time.
        /// </summary>
        internal static double s_FrameTime = 1.0 / 60.0;
        internal static bool s_InFixedStep;

        class Invoke
        {
            internal MonoBehaviour target;
            internal string method;
            internal double next;
            internal double rate;
        }

        internal static int NextSerial() => ++s_Serial;

        // Bumped whenever objects or components come, go, or change their active state or parent,
        // so lookups over the live objects (Physics) may keep their answer until it changes.
        internal static int s_WorldVersion;

        internal static void Changed() => s_WorldVersion++;

        // The components that have each message, in execution order; rebuilt after a change.
        static readonly Dictionary<string, List<Component>> s_ByMessage = new Dictionary<string, List<Component>>();

        internal static void Register(GameObject go)
        {
            s_GameObjects.Add(go);
            Changed();
        }

        internal static void Register(Component c)
        {
            Changed();
            s_Components.Add(c);
            s_Unstarted.Add(c);
            s_ByMessage.Clear();
        }

        internal static IEnumerable<GameObject> GameObjects() => s_GameObjects.Where(g => !g.m_Destroyed).ToList();

        // For lookups that change nothing while they run.
        internal static List<GameObject> AllGameObjects => s_GameObjects;

        // ---------------- messages ----------------
        static MethodInfo Method(Type type, string name, Type[] args)
        {
            if (s_Methods.TryGetValue((type, name), out MethodInfo found))
            {
                return found;
            }
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && t != typeof(Object) && found == null; t = t.BaseType)
            {
                found = t.GetMethod(name, flags, null, args, null);
            }
            s_Methods[(type, name)] = found;
            return found;
        }

        internal static bool Has(Component c, string name) => Method(c.GetType(), name, Type.EmptyTypes) != null;

        // Calls the message if the component has it; an exception is logged and the loop goes on.
        internal static void Send(Component c, string name, Collider arg = null)
        {
            MethodInfo m = arg == null
                ? Method(c.GetType(), name, Type.EmptyTypes)
                : Method(c.GetType(), name, new[] { typeof(Collider) });
            if (m == null)
            {
                return;
            }
            try
            {
                m.Invoke(c, arg == null ? null : new object[] { arg });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
        }

        static int Order(Type t)
        {
            if (!s_Order.TryGetValue(t, out int order))
            {
                order = t.GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0;
                s_Order[t] = order;
            }
            return order;
        }

        /// <summary>
        /// Components with the same DefaultExecutionOrder run in creation order, by serial, so two
        /// scripts at order 0 always run oldest first. Unity does not promise any order between
        /// them.
        /// </summary>
        static List<Component> Sorted(IEnumerable<Component> components) =>
            components.OrderBy(c => Order(c.GetType())).ThenBy(c => c.m_Serial).ToList();

        // Awake once, then OnEnable if it runs.
        internal static void Wake(Component c)
        {
            if (!c.m_Awoken)
            {
                c.m_Awoken = true;
                Send(c, "Awake");
            }
            if (Object.Alive(c) && c.Runs && c.m_GameObject.activeInHierarchy)
            {
                Send(c, "OnEnable");
            }
        }

        static void Subtree(Transform t, List<GameObject> into)
        {
            into.Add(t.m_GameObject);
            foreach (Transform child in t.m_Children)
            {
                Subtree(child, into);
            }
        }

        // After an object's activeSelf or parent changed: messages for the part that changed state.
        internal static void ActivationChanged(GameObject go, bool wasActive)
        {
            Changed();
            bool now = go.activeInHierarchy;
            if (now == wasActive)
            {
                return;
            }
            var objects = new List<GameObject>();
            Subtree(go.transform, objects);
            if (now)
            {
                foreach (Component c in Sorted(objects.Where(o => o.activeInHierarchy).SelectMany(o => o.m_Components)))
                {
                    if (!c.m_Destroyed && c.m_GameObject.activeInHierarchy && !(c is Transform))
                    {
                        Wake(c);
                    }
                }
            }
            else
            {
                // Those under an inactive child were not active before either.
                foreach (Component c in Sorted(objects.Where(o => WasActiveUnder(o, go)).SelectMany(o => o.m_Components)))
                {
                    if (!c.m_Destroyed && c.m_Awoken && c.Runs)
                    {
                        Send(c, "OnDisable");
                    }
                }
            }
        }

        static bool WasActiveUnder(GameObject o, GameObject top)
        {
            for (Transform t = o.transform; t != null && t.m_GameObject != top; t = t.m_Parent)
            {
                if (!t.m_GameObject.m_ActiveSelf)
                {
                    return false;
                }
            }
            return true;
        }

        // ---------------- destruction ----------------
        internal static void DestroyLater(Object obj, float t)
        {
            s_Destroys.Add(new KeyValuePair<Object, double>(obj, s_Time + t));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy)
                {
                    bool was = go.m_ActiveSelf;
                    go.m_ActiveSelf = false;
                    ActivationChanged(go, true);
                    go.m_ActiveSelf = was;
                }
                go.transform.m_Parent?.m_Children.Remove(go.transform);
                go.transform.m_Parent = null;
                go.transform.Moved();
                var objects = new List<GameObject>();
                Subtree(go.transform, objects);
                foreach (GameObject o in objects)
                {
                    o.m_Destroyed = true;
                    foreach (Component c in o.m_Components)
                    {
                        if (c.m_Awoken)
                        {
                            Send(c, "OnDestroy");
                        }
                        c.m_Destroyed = true;
                    }
                }
            }
            else if (obj is Transform tr)
            {
                DestroyNow(tr.m_GameObject);
            }
            else if (obj is Component c)
            {
                if (c.m_Awoken && c.Runs && c.m_GameObject.activeInHierarchy)
                {
                    Send(c, "OnDisable");
                }
                if (c.m_Awoken)
                {
                    Send(c, "OnDestroy");
                }
                c.m_GameObject.m_Components.Remove(c);
                c.m_Destroyed = true;
            }
            else
            {
                obj.m_Destroyed = true;
            }
            Changed();
        }

        // ---------------- invokes ----------------
        internal static void AddInvoke(MonoBehaviour target, string method, float time, float rate)
        {
            s_Invokes.Add(new Invoke { target = target, method = method, next = s_Time + time, rate = rate });
        }

        internal static void CancelInvokes(MonoBehaviour target) => s_Invokes.RemoveAll(i => i.target == (object)target);

        // Each due invoke runs once per frame at most.
        static void RunInvokes()
        {
            foreach (Invoke i in s_Invokes.ToList())
            {
                if (!s_Invokes.Contains(i) || i.next > s_Time + 1e-9)
                {
                    continue;
                }
                if (!Object.Alive(i.target))
                {
                    s_Invokes.Remove(i);
                    continue;
                }
                i.next += i.rate;
                if (i.rate <= 0)
                {
                    s_Invokes.Remove(i);
                }
                if (i.target.m_GameObject.activeInHierarchy)
                {
                    Send(i.target, i.method);
                }
            }
        }

        // ---------------- the frame ----------------
        static List<Component> With(string message)
        {
            if (!s_ByMessage.TryGetValue(message, out List<Component> list))
            {
                list = Sorted(s_Components.Where(c => !c.m_Destroyed && Has(c, message)));
                s_ByMessage[message] = list;
            }
            return list.ToList();
        }

        // Start, once, for each component that runs and has not started yet.
        static void RunStarts()
        {
            s_Unstarted.RemoveAll(c => c.m_Destroyed);
            foreach (Component c in Sorted(s_Unstarted))
            {
                if (!c.m_Started && c.m_Awoken && !c.m_Destroyed && c.Runs && c.m_GameObject.activeInHierarchy)
                {
                    c.m_Started = true;
                    s_Unstarted.Remove(c);
                    Send(c, "Start");
                }
            }
        }

        static void RunAll(string message)
        {
            foreach (Component c in With(message))
            {
                if (c.m_Started && !c.m_Destroyed && c.Runs && c.m_GameObject.activeInHierarchy)
                {
                    Send(c, message);
                }
            }
        }

        internal static void Frame()
        {
            s_Time += s_FrameTime;
            RunStarts();
            // Fixed steps run until they catch up with frame time, with no limit on how many. With
            // fixedDeltaTime 0.02 and the 1/60 frame, frames 1 to 4 end at about 0.017, 0.033,
            // 0.050 and 0.067, so they hold zero, one, one and one step, at 0.02, 0.04 and 0.06.
            // Unity also stops catching up at Time.maximumDeltaTime.
            while (s_FixedTime + Time.fixedDeltaTime <= s_Time + 1e-9)
            {
                s_FixedTime += Time.fixedDeltaTime;
                s_InFixedStep = true;
                try
                {
                    RunAll("FixedUpdate");
                    Physics.Simulate(Time.fixedDeltaTime);
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException ?? e);
                }
                finally
                {
                    s_InFixedStep = false;
                }
            }
            RunStarts();
            RunAll("Update");
            RunInvokes();
            EndOfFrame();
            Input.EndOfFrame();
        }

        internal static double FixedTime => s_FixedTime;

        static void EndOfFrame()
        {
            foreach (KeyValuePair<Object, double> d in s_Destroys.ToList())
            {
                if (d.Value <= s_Time + 1e-9)
                {
                    s_Destroys.Remove(d);
                    if (Object.Alive(d.Key))
                    {
                        DestroyNow(d.Key);
                    }
                }
            }
            if (s_SceneToLoad is int index)
            {
                s_SceneToLoad = null;
                LoadScene(index);
            }
            s_GameObjects.RemoveAll(g => g.m_Destroyed);
            if (s_Components.RemoveAll(c => c.m_Destroyed) > 0)
            {
                s_ByMessage.Clear();
            }
        }

        internal static void RequestScene(int index) => s_SceneToLoad = index;

        // Destroys every object not kept with DontDestroyOnLoad, then builds the scene.
        internal static void LoadScene(int index)
        {
            foreach (GameObject go in GameObjects())
            {
                if (!go.m_Destroyed && go.transform.m_Parent == null && !go.m_DontDestroyOnLoad)
                {
                    DestroyNow(go);
                }
            }
            if (Scenes.TryGetValue(index, out Action build))
            {
                build();
            }
            else
            {
                Debug.LogError("Scene with build index " + index + " is not registered");
            }
        }

        internal static void SendToAll(string message)
        {
            foreach (Component c in With(message))
            {
                if (c.m_GameObject.activeInHierarchy)
                {
                    Send(c, message);
                }
            }
        }

        internal static void Reset()
        {
            foreach (GameObject go in s_GameObjects)
            {
                go.m_Destroyed = true;
            }
            foreach (Component c in s_Components)
            {
                c.m_Destroyed = true;
            }
            s_GameObjects = new List<GameObject>();
            s_Components = new List<Component>();
            s_ByMessage.Clear();
            s_Unstarted.Clear();
            s_Destroys.Clear();
            s_Invokes.Clear();
            Scenes.Clear();
            s_SceneToLoad = null;
            s_Time = 0;
            s_FixedTime = 0;
            s_FrameTime = 1.0 / 60.0;
            s_InFixedStep = false;
            Changed();
        }
    }
}
